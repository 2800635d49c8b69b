/*
 * Fades groups of wall meshes and sprites in or out, and moves the shared camera's X and Z limits
 * when the left, center or right trigger method is called. Groups A and B each have a visibility
 * flag, so a repeated call for the same state does nothing. Hiding swaps a renderer's instanced
 * materials to a fade shader, tweens alpha to 0 and then disables the renderer. Showing re-enables
 * it, tweens alpha to 1 and restores the materials cached on its first fade. Group B also picks up
 * meshes found inside box volumes each time it is hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraWallSwitch : MonoBehaviour
{
	/// <summary>
	/// Cache of each renderer's shared materials, taken on its first fade and used to restore it
	/// after a fade-in; entries are only ever added.
	/// </summary>
	private List<WallMaterialData> listOfMaterials = new List<WallMaterialData>();

	[SerializeField]
	private List<WallFadeData> listOfWallsToHideA = new List<WallFadeData>();

	[SerializeField]
	private List<SpriteRenderer> listOfSpritesToHide = new List<SpriteRenderer>();

	[SerializeField]
	private List<WallFadeData> listOfWallsToHideB = new List<WallFadeData>();

	[SerializeField]
	private List<SpriteRenderer> listOfSpritesToHideExtra = new List<SpriteRenderer>();

	[SerializeField]
	private List<Transform> spaceToHideB = new List<Transform>();

	/// <summary>
	/// Meshes found in the spaceToHideB boxes at the last hide.
	/// </summary>
	private List<WallFadeData> listOfSpaceItemsB = new List<WallFadeData>();

	private bool currentWallsVisible = true;

	private bool currentRightWallsVisible = true;

	/// <summary>
	/// x and y are the X limits and z and w are the Z limits used by OnTriggerLeft; the mid and
	/// right vectors work the same way.
	/// </summary>
	[SerializeField]
	private Vector4 camLeftVec = new Vector2(0f, 0f);

	[SerializeField]
	private Vector4 camMidVec = new Vector2(0f, 0f);

	[SerializeField]
	private Vector4 camRightVec = new Vector2(0f, 0f);

	public void OnUnlockSwitch()
	{
		if (!base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(true);
		}
	}

	public void OnManageSwitch(bool value)
	{
		base.gameObject.SetActive(value);
	}

	public void OnManageWalls(bool visible)
	{
		if (currentWallsVisible != visible)
		{
			currentWallsVisible = visible;
			OnManageWalls(listOfWallsToHideA, visible);
			OnManageSprites(listOfSpritesToHide, visible);
		}
	}

	public void OnManageWallsRight(bool visible)
	{
		if (currentRightWallsVisible != visible)
		{
			currentRightWallsVisible = visible;
			OnManageWalls(listOfWallsToHideB, visible);
			OnManageSprites(listOfSpritesToHideExtra, visible);
			OnManageSpace(spaceToHideB, visible);
		}
	}

	private void OnManageSpace(List<Transform> listOfSpace, bool visible)
	{
		if (!visible)
		{
			// Each hide rebuilds this list from what the boxes overlap now, while a show reuses
			// the last list so the same meshes come back.
			listOfSpaceItemsB.Clear();
			foreach (Transform item in listOfSpace)
			{
				// Each box Transform's scale is its full size, so half of it is passed as half
				// extents; the box's rotation is not used.
				foreach (Collider collider in Physics.OverlapBox(item.position, item.localScale * 0.5f))
				{
					MeshRenderer meshRenderer = collider.GetComponent<MeshRenderer>();
					if (meshRenderer == null)
					{
						meshRenderer = collider.GetComponentInChildren<MeshRenderer>();
					}
					// Renderers that are already disabled are skipped, and the inner loop keeps
					// one entry per renderer when several colliders lead to the same mesh.
					if (meshRenderer != null && meshRenderer.enabled)
					{
						bool alreadyListed = false;
						foreach (WallFadeData spaceItem in listOfSpaceItemsB)
						{
							if (spaceItem.target == meshRenderer)
							{
								alreadyListed = true;
								break;
							}
						}
						if (!alreadyListed)
						{
							listOfSpaceItemsB.Add(new WallFadeData(meshRenderer));
						}
					}
				}
			}
		}
		OnManageWalls(listOfSpaceItemsB, visible);
	}

	private void OnManageSprites(List<SpriteRenderer> listOfData, bool visible)
	{
		foreach (SpriteRenderer item in listOfData)
		{
			// Cancelling first lets a reversed call start from the alpha reached so far instead of
			// stacking tweens.
			LeanTween.cancel(item.gameObject);
			Color baseColor = item.color;
			float startAlpha = baseColor.a;
			float endAlpha = (visible ? 1f : 0f);
			LeanTween.value(item.gameObject, delegate(float value)
			{
				baseColor.a = value;
				item.color = baseColor;
			}, startAlpha, endAlpha, 0.5f);
		}
	}

	private WallMaterialData OnManageMaterial(MeshRenderer wallToCheck)
	{
		foreach (WallMaterialData storedData in listOfMaterials)
		{
			if (storedData.wall == wallToCheck)
			{
				return storedData;
			}
		}
		// The first time a renderer is seen, its sharedMaterials array is stored; the fade itself
		// works on the instanced copies from materials.
		listOfMaterials.Add(new WallMaterialData(wallToCheck, wallToCheck.sharedMaterials));
		return listOfMaterials[listOfMaterials.Count - 1];
	}

	private void OnManageWalls(List<WallFadeData> listOfData, bool visible)
	{
		foreach (WallFadeData item in listOfData)
		{
			// Cancelling stops an unfinished fade, so its completion cannot disable or restore the
			// renderer after this call.
			LeanTween.cancel(item.target.gameObject);
			WallMaterialData materialData = OnManageMaterial(item.target);
			Material[] arrayOfMaterials = materialData.arrayOfMaterials;
			Material[] materials = item.target.materials;
			if (!visible)
			{
				for (int i = 0; i < materials.Length; i++)
				{
					// Each material switches to the fade shader and is set 0.1 below its cached
					// _Brightness, so 1.0 becomes 0.9, or to 0.9 when it has none. It also moves
					// to queue 3000 so it draws as transparent. The cached array is indexed in
					// step with materials, so both need the same length.
					materials[i].shader = GameLogic.stuffDB.shaderSimpleFade;
					if (arrayOfMaterials[i].HasProperty("_Brightness"))
					{
						materials[i].SetFloat("_Brightness", arrayOfMaterials[i].GetFloat("_Brightness") - 0.1f);
					}
					else
					{
						materials[i].SetFloat("_Brightness", 0.9f);
					}
					materials[i].renderQueue = 3000;
				}
			}
			else
			{
				item.target.enabled = true;
			}
			// The tween starts from the first material's current _Color alpha, so the renderer
			// needs at least one material with that property.
			Color baseColor = materials[0].GetColor("_Color");
			float startAlpha = baseColor.a;
			float endAlpha = (visible ? 1f : 0f);
			LeanTween.value(item.target.gameObject, delegate(float value)
			{
				baseColor.a = value;
				for (int j = 0; j < materials.Length; j++)
				{
					materials[j].SetColor("_Color", baseColor);
				}
				item.target.materials = materials;
			}, startAlpha, endAlpha, 0.5f).setOnComplete(() =>
			{
				// A finished show puts back the cached original materials, which drops the fade
				// shader; a finished hide turns the renderer off.
				if (visible)
				{
					item.target.materials = arrayOfMaterials;
				}
				else
				{
					item.target.enabled = false;
				}
			});
		}
	}

	/// <summary>
	/// Applies unsmoothed limits from camLeftVec and shows group B, leaving group A as it is.
	/// </summary>
	public void OnTriggerLeft()
	{
		GameCamera.Instance.OnManageCameraSmoothX(false);
		GameCamera.Instance.camLimitX1.transform.localPosition = new Vector3(camLeftVec.x, 0f, 0f);
		GameCamera.Instance.camLimitX2.transform.localPosition = new Vector3(camLeftVec.y, 0f, 0f);
		GameCamera.Instance.OnForceCameraX();
		GameCamera.Instance.OnManageCameraSmoothZ(false);
		GameCamera.Instance.camLimitZ1.transform.localPosition = new Vector3(0f, 0f, camLeftVec.z);
		GameCamera.Instance.camLimitZ2.transform.localPosition = new Vector3(0f, 0f, camLeftVec.w);
		GameCamera.Instance.OnForceCameraZ();
		OnManageWallsRight(true);
	}

	/// <summary>
	/// Turns smoothing on for both axes, applies camMidVec and hides both groups.
	/// </summary>
	public void OnTriggerCenter()
	{
		GameCamera.Instance.OnManageCameraSmoothX(true);
		GameCamera.Instance.camLimitX1.transform.localPosition = new Vector3(camMidVec.x, 0f, 0f);
		GameCamera.Instance.camLimitX2.transform.localPosition = new Vector3(camMidVec.y, 0f, 0f);
		GameCamera.Instance.OnForceCameraX();
		GameCamera.Instance.OnManageCameraSmoothZ(true);
		GameCamera.Instance.camLimitZ1.transform.localPosition = new Vector3(0f, 0f, camMidVec.z);
		GameCamera.Instance.camLimitZ2.transform.localPosition = new Vector3(0f, 0f, camMidVec.w);
		GameCamera.Instance.OnForceCameraZ();
		OnManageWalls(false);
		OnManageWallsRight(false);
	}

	/// <summary>
	/// Applies camRightVec without smoothing and shows group A only.
	/// </summary>
	public void OnTriggerRight()
	{
		GameCamera.Instance.OnManageCameraSmoothX(false);
		GameCamera.Instance.camLimitX1.transform.localPosition = new Vector3(camRightVec.x, 0f, 0f);
		GameCamera.Instance.camLimitX2.transform.localPosition = new Vector3(camRightVec.y, 0f, 0f);
		GameCamera.Instance.OnForceCameraX();
		GameCamera.Instance.OnManageCameraSmoothZ(false);
		GameCamera.Instance.camLimitZ1.transform.localPosition = new Vector3(0f, 0f, camRightVec.z);
		GameCamera.Instance.camLimitZ2.transform.localPosition = new Vector3(0f, 0f, camRightVec.w);
		GameCamera.Instance.OnForceCameraZ();
		OnManageWalls(true);
	}
}
