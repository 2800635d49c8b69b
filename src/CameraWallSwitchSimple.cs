/*
 * Hides a list of wall meshes and sprites while the player is inside this trigger and shows them
 * again on exit. It can also move the camera's X and Z limits at each edge. A visibility flag
 * makes a repeated call for the same state do nothing. Fades run for 0.5 seconds through LeanTween
 * on the instanced materials. The original shared materials are cached per renderer and put back
 * after a fade-in.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraWallSwitchSimple : MonoBehaviour
{
	private List<WallMaterialData> listOfMaterials = new List<WallMaterialData>();

	private List<WallFadeData> listOfSpaceItems = new List<WallFadeData>();

	[SerializeField]
	private List<WallFadeData> listOfWallsToHide = new List<WallFadeData>();

	[SerializeField]
	private List<SpriteRenderer> listOfSpritesToHide = new List<SpriteRenderer>();

	private bool currentWallsVisible = true;

	[Space(5f)]
	[SerializeField]
	private Vector4 cameraLimitsEnter;

	[SerializeField]
	private Vector4 cameraLimitsExit;

	public void OnManageWalls(bool visible)
	{
		if (currentWallsVisible != visible)
		{
			currentWallsVisible = visible;
			OnManageWalls(listOfWallsToHide, visible);
			OnManageSprites(listOfSpritesToHide, visible);
		}
	}

	private void OnManageSpace(List<Transform> listOfSpace, bool visible)
	{
		if (!visible)
		{
			listOfSpaceItems.Clear();
			foreach (Transform item in listOfSpace)
			{
				foreach (Collider collider in Physics.OverlapBox(item.position, item.localScale * 0.5f))
				{
					MeshRenderer meshRenderer = collider.GetComponent<MeshRenderer>();
					if (meshRenderer == null)
					{
						meshRenderer = collider.GetComponentInChildren<MeshRenderer>();
					}
					if (meshRenderer != null && meshRenderer.enabled)
					{
						bool alreadyListed = false;
						foreach (WallFadeData spaceItem in listOfSpaceItems)
						{
							if (spaceItem.target == meshRenderer)
							{
								alreadyListed = true;
								break;
							}
						}
						if (!alreadyListed)
						{
							listOfSpaceItems.Add(new WallFadeData(meshRenderer));
						}
					}
				}
			}
		}
		OnManageWalls(listOfSpaceItems, visible);
	}

	private void OnManageSprites(List<SpriteRenderer> listOfData, bool visible)
	{
		foreach (SpriteRenderer item in listOfData)
		{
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
		// The array is stored on a renderer's first fade and reused for every later restore.
		listOfMaterials.Add(new WallMaterialData(wallToCheck, wallToCheck.sharedMaterials));
		return listOfMaterials[listOfMaterials.Count - 1];
	}

	private void OnManageWalls(List<WallFadeData> listOfData, bool visible)
	{
		foreach (WallFadeData item in listOfData)
		{
			// Cancelling stops an unfinished fade so it cannot disable or restore the renderer
			// after this call, and the new fade starts from the value already reached.
			LeanTween.cancel(item.target.gameObject);
			WallMaterialData materialData = OnManageMaterial(item.target);
			Material[] arrayOfMaterials = materialData.arrayOfMaterials;
			Material[] materials = item.target.materials;
			if (!visible)
			{
				// Glass and hologram materials keep their own shader. Other materials switch to
				// the fade shader, are set 0.1 below their cached _Brightness (or to 0.9 when they
				// have none) and move to queue 3000 for transparency. The cached array must match
				// the material count.
				if (!item.caseGlass && !item.caseHologram)
				{
					for (int i = 0; i < materials.Length; i++)
					{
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
			}
			else
			{
				item.target.enabled = true;
			}
			Color baseColor = Color.white;
			float startValue;
			float endValue;
			// Hologram fades its _Alpha float between 0.36 and 0, glass fades its _Color alpha
			// between 0.5 and 0, and others fade between 1 and 0. Each starts from the first
			// material's current value.
			if (item.caseHologram)
			{
				startValue = materials[0].GetFloat("_Alpha");
				endValue = (visible ? 0.36f : 0f);
			}
			else if (item.caseGlass)
			{
				baseColor = materials[0].GetColor("_Color");
				startValue = baseColor.a;
				endValue = (visible ? 0.5f : 0f);
			}
			else
			{
				baseColor = materials[0].GetColor("_Color");
				startValue = baseColor.a;
				endValue = (visible ? 1f : 0f);
			}
			LeanTween.value(item.target.gameObject, delegate(float value)
			{
				if (item.caseHologram)
				{
					for (int j = 0; j < materials.Length; j++)
					{
						materials[j].SetFloat("_Alpha", value);
					}
				}
				else
				{
					baseColor.a = value;
					for (int k = 0; k < materials.Length; k++)
					{
						materials[k].SetColor("_Color", baseColor);
					}
				}
				item.target.materials = materials;
			}, startValue, endValue, 0.5f).setOnComplete(() =>
			{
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

	public void OnTriggerEnter(Collider other)
	{
		// Only colliders tagged Player move the camera or the walls.
		if (other.tag != "Player")
		{
			return;
		}
		// Example: enter limits of (0, 0, -5, 5) skip the X block and set the Z limits to -5 and 5
		// with smoothing on.
		if (Mathf.Abs(cameraLimitsEnter.x) > Mathf.Epsilon || Mathf.Abs(cameraLimitsEnter.y) > Mathf.Epsilon)
		{
			GameCamera.Instance.OnManageCameraSmoothX(true);
			GameCamera.Instance.camLimitX1.transform.localPosition = new Vector3(cameraLimitsEnter.x, 0f, 0f);
			GameCamera.Instance.camLimitX2.transform.localPosition = new Vector3(cameraLimitsEnter.y, 0f, 0f);
			GameCamera.Instance.OnForceCameraX();
		}
		if (Mathf.Abs(cameraLimitsEnter.z) > Mathf.Epsilon || Mathf.Abs(cameraLimitsEnter.w) > Mathf.Epsilon)
		{
			GameCamera.Instance.OnManageCameraSmoothZ(true);
			GameCamera.Instance.camLimitZ1.transform.localPosition = new Vector3(0f, 0f, cameraLimitsEnter.z);
			GameCamera.Instance.camLimitZ2.transform.localPosition = new Vector3(0f, 0f, cameraLimitsEnter.w);
			GameCamera.Instance.OnForceCameraZ();
		}
		OnManageWalls(false);
	}

	public void OnTriggerExit(Collider other)
	{
		if (other.tag != "Player")
		{
			return;
		}
		if (Mathf.Abs(cameraLimitsExit.x) > Mathf.Epsilon || Mathf.Abs(cameraLimitsExit.y) > Mathf.Epsilon)
		{
			GameCamera.Instance.OnManageCameraSmoothX(true);
			GameCamera.Instance.camLimitX1.transform.localPosition = new Vector3(cameraLimitsExit.x, 0f, 0f);
			GameCamera.Instance.camLimitX2.transform.localPosition = new Vector3(cameraLimitsExit.y, 0f, 0f);
			GameCamera.Instance.OnForceCameraX();
		}
		if (Mathf.Abs(cameraLimitsExit.z) > Mathf.Epsilon || Mathf.Abs(cameraLimitsExit.w) > Mathf.Epsilon)
		{
			GameCamera.Instance.OnManageCameraSmoothZ(true);
			GameCamera.Instance.camLimitZ1.transform.localPosition = new Vector3(0f, 0f, cameraLimitsExit.z);
			GameCamera.Instance.camLimitZ2.transform.localPosition = new Vector3(0f, 0f, cameraLimitsExit.w);
			GameCamera.Instance.OnForceCameraZ();
		}
		OnManageWalls(true);
	}
}
