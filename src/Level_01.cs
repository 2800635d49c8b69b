/*
 * Scripts the first level. On start it opens the entrance door, walks the player in with input
 * disabled, then closes the door and gives control back. Public handlers called from level events
 * move doors with LeanTween, play sounds and report completions to TaskController, and most use a
 * bool so they act only once. The freezer door opens after a timed countdown that steps an LCD
 * texture offset and beeps at falling pitch. Breaking the office stairs releases each stair
 * rigidbody in turn, with particles, one camera shake and a later reset of the physics materials.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Level_01 : Level_Base
{
	[Header("Level Features")]
	[SerializeField] GameObject LeftColissionWall;
	[SerializeField] GameObject EnteranceDoor;
	[SerializeField] AudioSource EnterLevelSound;
	[SerializeField] AudioSource OfficeBreakStart;
	[SerializeField] AudioSource OfficeBreakGround;

	[Header("Storage Room")]
	[SerializeField] GameObject storageDoor;
	[SerializeField] AudioSource storageDoorSFX;
	bool storageDoorOpen;

	[Header("Freezer Room")]
	[SerializeField] GameObject freezerDoor;
	[SerializeField] AudioSource freezerDoorSFX;
	bool freezerDoorOpen;

	[SerializeField] GameObject freezerMachine;
	Material freezerLCD;
	[SerializeField] AudioSource freezerBeepSource;
	[SerializeField] AudioClip freezerBeep_1;
	[SerializeField] AudioClip freezerBeep_2; 

	bool playerDidEnterOffice;
	bool playerDidCheckBox;
	bool didOpenOfficeDoor;

	[Header("Office stairs")]
	[SerializeField] List<OfficeStairItem> officeStairs = new List<OfficeStairItem>();

	[SerializeField] List<ParticleSystem> officeIdleParticles = new List<ParticleSystem>();

	/// <summary>
	/// Serializable so stair entries can be filled in the inspector.
	/// </summary>
	[Serializable]
	class OfficeStairItem
	{
		public Rigidbody rig;
		public Collider col;
		public ParticleSystem particle;
	}

	[Header("Office Doors")]
	[SerializeField] GameObject officeDoor;
	[SerializeField] AudioSource officeDoorSFX;
	bool didBreakStairs;

	public override void Awake()
	{
		base.Awake();
		// Input stays off until OnMovePlayerToStart ends.
		GameLogic.IsInputEnabled = false;

		MenuController.Instance.currentLevelIndex = 1;
		MenuController.Instance.currentZoneIndex = 0;

		if(freezerMachine != null)
		{
			// Uses the second material slot. Editing a shared material affects every renderer
			// using it, so the offset is reset here to start each load at the same frame.
			freezerLCD = freezerMachine.GetComponent<MeshRenderer>().sharedMaterials[1];
			freezerLCD.SetTextureOffset("_MainTex", new Vector2(0, 0));
		}
	}

	public override void Start()
	{
		base.Start();
		StartCoroutine(OnMovePlayerToStart());
	}

	/// <summary>
	/// Each type 1 beep lowers this by 0.1 before playing, so the six countdown beeps play at 1.0,
	/// 0.9, down to 0.5. The final type 2 beep keeps 0.5.
	/// </summary>
	float freezerBeepPitch = 1.1f;

	IEnumerator OnMovePlayerToStart()
	{
		// The wall is disabled so the player can pass the entrance, and it is re-enabled once the
		// player is inside.
		LeftColissionWall.SetActive(false);
		GameLogic.Instance.disableMovementSoundStop = true;
		EnterLevelSound.Play();

		LeanTween.moveLocalZ(EnteranceDoor, -30.4f, 0.2f).setEase(LeanTweenType.easeInOutSine);
		LeanTween.moveLocalY(EnteranceDoor, 9, 0.3f).setEase(LeanTweenType.easeOutSine).setDelay(0.2f);
		yield return new WaitForSeconds(0.4f);
		float moveSpeed = 1;
		// Speed grows by 12 per second from 1 until it reaches 10, which takes about 0.75 s. The
		// walk ends once the player's x reaches -8.
		while (true)
		{
			if(moveSpeed < 10)
			{
				moveSpeed += Time.deltaTime * 12;
			}
			GameLogic.Instance.OnGetMainPlayer.OnForceCharMove(new Vector3(1, 0, 0), moveSpeed);
			if(GameLogic.Instance.OnGetMainPlayer.transform.position.x >= -8)
			{
				break;
			}
			yield return null;
		}

		LeanTween.moveLocalZ(EnteranceDoor, -30.1f, 0.2f).setEase(LeanTweenType.easeInOutSine).setDelay(0.3f);
		LeanTween.moveLocalY(EnteranceDoor, 3f, 0.3f).setEase(LeanTweenType.easeOutSine);
		LeftColissionWall.SetActive(true);

		yield return new WaitForSeconds(0.2f);
		GameLogic.IsInputEnabled = true;
		GameLogic.Instance.disableMovementSoundStop = false;
	}	

	public void OnOpenStorageDoor()
	{
		if (storageDoorOpen) return;
		storageDoorOpen = true;

		LeanTween.moveLocalY(storageDoor, 7.2f, 2).setEase(LeanTweenType.easeInOutSine);
		storageDoorSFX.Play();

		TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1, TaskObjectType.Activate_3);
	}

	public void OnShowFreezerDoorHint()
	{
		if (freezerDoorOpen == true) return;
	}
	public void OnHideFreezerDoorHint()
	{
		if (freezerDoorOpen == true) return;
	}

	public void OnOpenFreezerDoor()
	{
		if (freezerDoorOpen) return;
		freezerDoorOpen = true;

		StartCoroutine(StartFreezerCooldown());
	}

	private void FreezerBeep(int type = 1)
	{
		// A value of 1 selects the first clip and lowers the pitch; any other value selects the
		// second clip and keeps the pitch.
		freezerBeepSource.clip = (type == 1) ? freezerBeep_1 : freezerBeep_2;
		if (type == 1)
		{
			freezerBeepPitch -= 0.1f;
			freezerBeepSource.pitch = freezerBeepPitch;
		}
		freezerBeepSource.Play();
	}

	IEnumerator StartFreezerCooldown()
	{
		// The waits add up to 6 s before the door moves. The offsets step down in 0.25 increments,
		// first at x 0 and then at x 0.5.
		yield return new WaitForSeconds(1.0f);
		freezerLCD.SetTextureOffset("_MainTex", new Vector2(0, 0.75f));
		FreezerBeep();

		yield return new WaitForSeconds(1.0f);
		freezerLCD.SetTextureOffset("_MainTex", new Vector2(0, 0.5f));
		FreezerBeep();

		yield return new WaitForSeconds(1.0f);
		freezerLCD.SetTextureOffset("_MainTex", new Vector2(0, 0.25f));
		FreezerBeep();

		yield return new WaitForSeconds(0.75f);
		freezerLCD.SetTextureOffset("_MainTex", new Vector2(0.5f, 1f));
		FreezerBeep();

		yield return new WaitForSeconds(0.75f);
		freezerLCD.SetTextureOffset("_MainTex", new Vector2(0.5f, 0.75f));
		FreezerBeep();

		yield return new WaitForSeconds(0.5f);
		freezerLCD.SetTextureOffset("_MainTex", new Vector2(0.5f, 0.5f));
		FreezerBeep();

		yield return new WaitForSeconds(0.5f);
		freezerLCD.SetTextureOffset("_MainTex", new Vector2(0.5f, 0.25f));
		FreezerBeep(2);

		yield return new WaitForSeconds(0.5f);
		LeanTween.moveLocalY(freezerDoor, -2.45f, 2).setEase(LeanTweenType.easeInOutSine);
		freezerDoorSFX.Play();

		TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1, TaskObjectType.Activate_1);
	}

	public void OnPlayerEnteredControlRoom()
	{
		// The task is reported once, but the camera offset is applied on every entry; exiting sets
		// it back to (0, 0).
		if (!playerDidEnterOffice)
		{
			playerDidEnterOffice = true;
			TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1, TaskObjectType.RoomEnter_1);
		}

		GameCamera.Instance.OnAddCameraOffset(-5, -5);
	}

	public void OnPlayerExitedControlRoom()
	{
		GameCamera.Instance.OnAddCameraOffset(0, 0);
	}

	public void OnActivatedExit()
	{
		 // There is no guard here, so every call reports again; the same is true of
		 // OnBreakedGlass.
		 TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1, TaskObjectType.Activate_2);
	}

	public void OnJumpedInsideBox()
	{
		if (playerDidCheckBox) return;
		playerDidCheckBox = true;

		TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1, TaskObjectType.RoomEnter_2);
	}
	
	public void OnBreakedGlass()
	{
		TaskController.Instance.OnCompletedTask(TaskType.BREAK_ITEM, 1, TaskObjectType.Glass);
	}

	public void OnOpenOfficeDoor()
	{
		if (didOpenOfficeDoor) return;
		didOpenOfficeDoor = true;

		TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1, TaskObjectType.Activate_4);

		LeanTween.moveLocalZ(officeDoor, 3.11f, 1).setEase(LeanTweenType.easeInOutSine);
		officeDoorSFX.Play();
	}

	public void OnBreakStairs(Rigidbody body)
	{
		// Only the first call acts. The given body is released even if it is not in officeStairs,
		// and its particle plays only when it is listed.
		if (didBreakStairs) return;
		OfficeBreakStart.Play();
		didBreakStairs = true;
		foreach (ParticleSystem idlePart in officeIdleParticles)
		{
			idlePart.Stop();
		}
		foreach (OfficeStairItem stairItem in officeStairs)
		{
			if (stairItem.rig == body)
			{
				if (stairItem.particle != null)
				{
					stairItem.particle.Play();
				}
				break;
			}
		}
		// Once this body is non-kinematic, StairBreakVisual skips it, because that routine only
		// releases stairs that are still kinematic.
		body.isKinematic = false;
		StartCoroutine(StairBreakVisual());
	}

	IEnumerator StairBreakVisual()
	{
		bool didPlayCameraShake = false;
		// The ground sound plays 1 s after the break starts, independently of the stair loop.
		LeanTween.delayedCall(1, () => 
		{
			OfficeBreakGround.Play();
		});
		foreach (OfficeStairItem stairItem in officeStairs)
		{
			if(stairItem.rig.isKinematic == true)
			{
				// Stairs fall 0.1–0.3 s apart, and the shake runs once, after the first wait.
				float breakDelay = UnityEngine.Random.Range(0.1f, 0.3f);
				stairItem.rig.isKinematic = false;
				if (stairItem.particle != null)
				{
					stairItem.particle.Play();
				}
				yield return new WaitForSeconds(breakDelay);
				if (didPlayCameraShake == false)
				{
					didPlayCameraShake = true;
					GameCamera.Instance.OnShakeCamera(0.1f, 0.5f, 0.1f);
				}
			}
		}

		// One second after the last stair, the colliders drop their material and fall back to the
		// default physics material.
		yield return new WaitForSeconds(1);
		foreach(OfficeStairItem stairItem in officeStairs)
		{
			if(stairItem.col != null)
			{
				stairItem.col.material = null;
			}
		}
	}
}
