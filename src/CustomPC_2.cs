/*
 * A power-gated light puzzle. The incoming power must equal a random target shown on a wall: equal
 * power starts a round, while higher power, or lower power during a round, starts a 5-second
 * warning that ends in a cable break or a low-power state. During a round, four rows of lights
 * each move a highlight in their own pattern and at their own speed. Each press through
 * OnActivateDot locks the highlighted light and moves to the next row. After the fourth row the
 * locked lights slide out, and the next press starts a new round. Presses and power updates are
 * ignored while reqFixSpot is not fixed, and indX, indY, canAcceptInput, waitForRestart and
 * warningTime are shared across all these paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class CustomPC_2 : MonoBehaviour
{
	/// <summary>
	/// One light of a row: meshRender shows the highlight material, and index is the column that
	/// OnSetIndexMaterial matches against. obj is the door whose second material is tinted, and
	/// OnActivateWall pushes it out to moveOutsideZ.
	/// </summary>
	[Serializable]
	public class PCLight
	{
		public MeshRenderer meshRender;

		public int index;

		[Header("Assigned Object")]
		public GameObject obj;

		public float moveOutsideZ;
	}

	[Header("Data")]
	[SerializeField]
	private List<PCLight> lightList_1 = new List<PCLight>();

	[SerializeField]
	private List<PCLight> lightList_2 = new List<PCLight>();

	[SerializeField]
	private List<PCLight> lightList_3 = new List<PCLight>();

	[SerializeField]
	private List<PCLight> lightList_4 = new List<PCLight>();

	/// <summary>
	/// Lights locked by presses in the current round, in press order; OnActivateWall slides them
	/// out, and OnClearWall slides them back and empties the list.
	/// </summary>
	private List<PCLight> activatedLights = new List<PCLight>();

	private bool canAcceptInput;

	private bool waitForRestart;

	/// <summary>
	/// Current row, 0 to 3 during a round; it is -1 before the first row and 4 once all rows are
	/// locked.
	/// </summary>
	private int indY = -1;

	[SerializeField]
	private Color colorError = Color.white;

	[SerializeField]
	private Color ColorReady = Color.white;

	private Color currentStatusColor = Color.white;

	private int requiredPower = 86;

	private bool isInWorkingCondition;

	[SerializeField]
	private Color displayColorCable = Color.white;

	[SerializeField]
	private Color displayColorWarning = Color.white;

	[Space(5f)]
	[SerializeField]
	private Color doorClosed = Color.white;

	[SerializeField]
	private Color doorOpening = Color.green;

	[Header("Extras")]
	[SerializeField]
	private TextMeshPro wallTextForPower;

	private int indX;

	private bool indInverse;

	private float indexMaxTime;

	private float indexCurrentTime;

	[SerializeField]
	private Material IndexMat_Green;

	[SerializeField]
	private Material IndexMat_Orange;

	[SerializeField]
	private Material IndexMat_Black;

	[SerializeField]
	private FixSpot reqFixSpot;

	/// <summary>
	/// True only while reqFixSpot is set and reports itself fixed.
	/// </summary>
	private bool isCableFixed
	{
		get
		{
			if (reqFixSpot != null && reqFixSpot.isFixed)
			{
				return true;
			}
			return false;
		}
	}

	[SerializeField]
	private Material errorMaterial;

	[SerializeField]
	private GameObject holderStatus;

	[SerializeField]
	private GameObject holderPowerBar;

	private int currentPower;

	[SerializeField]
	private FixSpot cableAttachedForPower;

	[SerializeField]
	private TextMeshPro textDisplay;

	[SerializeField]
	private SpriteRenderer spriteDisplayBacklight;

	[SerializeField]
	private GameObject holderGateDoors;

	[Header("Audio")]
	[SerializeField]
	private AudioClip audioError;

	[SerializeField]
	private AudioClip audioSuccess;

	[SerializeField]
	private AudioSource audioSource;

	[SerializeField]
	private AudioSource slideBoxAudio;

	/// <summary>
	/// Seconds left on the over- or under-power warning; 0 means no warning is running.
	/// </summary>
	private float warningTime;

	private void Start()
	{
		OnReseDoors();
		// The status material starts in the error color, and the same assignment seeds
		// currentStatusColor, whose alpha the blink tween then animates.
		errorMaterial.color = (currentStatusColor = colorError);
		OnManageLightStatus(hasError: true);
		OnBreakPC();
		// The int overload of Random.Range excludes its upper bound, so this gives 80 to 89; 80
		// and 85 are replaced by 86, leaving 81–84 or 86–89.
		requiredPower = UnityEngine.Random.Range(80, 90);
		if (requiredPower == 85 || requiredPower == 80 || requiredPower == 90)
		{
			requiredPower = 86;
		}
		wallTextForPower.SetText(requiredPower.ToString());
	}

	private void OnReseDoors()
	{
		foreach (PCLight light in lightList_1)
		{
			light.obj.GetComponent<MeshRenderer>().materials[1].color = doorClosed;
		}
		foreach (PCLight light in lightList_2)
		{
			light.obj.GetComponent<MeshRenderer>().materials[1].color = doorClosed;
		}
		foreach (PCLight light in lightList_3)
		{
			light.obj.GetComponent<MeshRenderer>().materials[1].color = doorClosed;
		}
		foreach (PCLight light in lightList_4)
		{
			light.obj.GetComponent<MeshRenderer>().materials[1].color = doorClosed;
		}
	}

	private void OnAudioError()
	{
		audioSource.clip = audioError;
		audioSource.Play();
	}

	private void OnAudioSuccess()
	{
		audioSource.clip = audioSuccess;
		audioSource.Play();
	}

	private void OnManageLightStatus(bool hasError)
	{
		// Cancelling first keeps an earlier blink tween from overwriting the ready color.
		LeanTween.cancel(holderStatus);
		if (hasError)
		{
			// Blinks the error color by ping-ponging its alpha between 1 and 0 over one second
			// each way.
			LeanTween.value(holderStatus, delegate(float alpha)
			{
				currentStatusColor.a = alpha;
				errorMaterial.color = currentStatusColor;
			}, 1f, 0f, 1f).setEase(LeanTweenType.easeOutQuad).setLoopPingPong();
		}
		else
		{
			errorMaterial.color = ColorReady;
		}
	}

	private void Update()
	{
		if (warningTime > 0f)
		{
			warningTime -= Time.deltaTime;
			// When the warning runs out, power below the target drops to the low-power state, and
			// otherwise the cable breaks.
			if (warningTime <= 0f)
			{
				if (currentPower < requiredPower)
				{
					OnLowPowerPC();
				}
				else
				{
					OnBreakPC();
				}
			}
		}
		if (canAcceptInput)
		{
			OnUpdateLightIndex();
		}
		// Reacts only when the fix state changes, so the status tween restarts once per change
		// rather than every frame.
		if (isInWorkingCondition != isCableFixed)
		{
			isInWorkingCondition = isCableFixed;
			OnManageLightStatus(!isInWorkingCondition);
		}
	}

	public void OnIncomingPower(int value)
	{
		if (Debug.isDebugBuild)
		{
			UnityEngine.Debug.Log("Incomming power:" + value + "Req[" + requiredPower + "]");
		}
		// The value is stored even while the cable is broken, so OnCableFixedCall can replay it
		// after the repair.
		currentPower = value;
		if (!isCableFixed)
		{
			return;
		}
		textDisplay.text = currentPower.ToString();
		// Power over the target always warns. Power under it warns only while the number display
		// is hidden, that is during a round, and otherwise just updates the number.
		if (currentPower > requiredPower)
		{
			OnManageWarningScreen(enable: true);
		}
		else if (currentPower == requiredPower)
		{
			OnManageWarningScreen(enable: false);
			OnStartPC();
		}
		else if (!textDisplay.gameObject.activeSelf && currentPower < requiredPower)
		{
			OnManageWarningScreen(enable: true);
		}
		else
		{
			OnManageWarningScreen(enable: false);
		}
		// Bar height is the fraction of the target reached; for example, 43 of 86 gives 0.5.
		// Values over the target cap at 1, and 0 still leaves 0.01.
		float barScale = Mathf.Clamp((float)currentPower / (float)requiredPower, 0.01f, 1f);
		LeanTween.cancel(holderPowerBar);
		LeanTween.scaleY(holderPowerBar, barScale, 1f).setEase(LeanTweenType.easeOutSine);
	}

	private void OnManageWarningScreen(bool enable)
	{
		LeanTween.cancel(spriteDisplayBacklight.gameObject);
		spriteDisplayBacklight.color = displayColorCable;
		// Enabling arms a 5-second countdown that Update handles; disabling clears it, so Update
		// does nothing.
		warningTime = ((!enable) ? 0f : 5f);
		if (enable)
		{
			// The backlight pulses between the cable and warning colors every 0.5 s, and the error
			// sound plays on every repeat because completion fires on each loop.
			LeanTween.value(spriteDisplayBacklight.gameObject, delegate(Color color)
			{
				spriteDisplayBacklight.color = color;
			}, displayColorCable, displayColorWarning, 0.5f).setEase(LeanTweenType.easeInOutQuad).setLoopPingPong()
				.setOnCompleteOnRepeat(isOn: true)
				.setOnComplete(OnAudioError);
		}
	}

	private void OnUpdateLightIndex()
	{
		if (indexCurrentTime > 0f)
		{
			indexCurrentTime -= Time.deltaTime;
			return;
		}
		// Row 0 steps up through 0–5 and wraps to 0, row 1 steps down and wraps to 5, row 2
		// bounces, and row 3 follows a fixed order.
		if (indY == 0)
		{
			indX++;
			if (indX >= 6)
			{
				indX = 0;
			}
			OnSetIndexMaterial(lightList_1, indX);
		}
		else if (indY == 1)
		{
			indX--;
			if (indX < 0)
			{
				indX = 5;
			}
			OnSetIndexMaterial(lightList_2, indX);
		}
		else if (indY == 2)
		{
			// At either end the index is held, so the end light shows twice: going up from 5 shows
			// 5 again and then 4, and going down from 0 shows 0 again and then 1.
			if (indInverse)
			{
				indX++;
				if (indX >= 6)
				{
					indInverse = false;
					indX = 5;
				}
			}
			else
			{
				indX--;
				if (indX < 0)
				{
					indInverse = true;
					indX = 0;
				}
			}
			OnSetIndexMaterial(lightList_3, indX);
		}
		else if (indY == 3)
		{
			// Cycles 0, 2, 1, 5, 3, 4 and back to 0; a value outside 0–5 is left unchanged.
			if (indX == 0)
			{
				indX = 2;
			}
			else if (indX == 2)
			{
				indX = 1;
			}
			else if (indX == 1)
			{
				indX = 5;
			}
			else if (indX == 5)
			{
				indX = 3;
			}
			else if (indX == 3)
			{
				indX = 4;
			}
			else if (indX == 4)
			{
				indX = 0;
			}
			OnSetIndexMaterial(lightList_4, indX);
		}
		// This timer sets the step rate, and OnSetIndexValue zeroes it so that a new row steps at
		// once.
		indexCurrentTime = indexMaxTime;
	}

	/// <summary>
	/// Highlights the light whose index field equals index and gives its door the opening color,
	/// and darkens every other light. An index no light uses, such as -1, turns the whole row off.
	/// </summary>
	private void OnSetIndexMaterial(List<PCLight> lightList, int index, bool green = true)
	{
		foreach (PCLight light in lightList)
		{
			if (light.index == index)
			{
				light.meshRender.material = ((!green) ? IndexMat_Orange : IndexMat_Green);
				light.obj.GetComponent<MeshRenderer>().materials[1].color = doorOpening;
			}
			else
			{
				light.meshRender.material = IndexMat_Black;
				light.obj.GetComponent<MeshRenderer>().materials[1].color = doorClosed;
			}
		}
	}

	/// <summary>
	/// Picks by list position indX, while the highlight matches the index field, so both refer to
	/// the same light only when each light's index equals its position.
	/// </summary>
	private void OnSaveActivatedLight()
	{
		if (indY == 0)
		{
			activatedLights.Add(lightList_1[indX]);
		}
		else if (indY == 1)
		{
			activatedLights.Add(lightList_2[indX]);
		}
		else if (indY == 2)
		{
			activatedLights.Add(lightList_3[indX]);
		}
		else if (indY == 3)
		{
			activatedLights.Add(lightList_4[indX]);
		}
	}

	private void OnRestart()
	{
		indX = 0;
		indY = -1;
		// A coroutine runs up to its first wait inside StartCoroutine, so input is already off
		// when this line returns.
		StartCoroutine(OnClearWall());
		OnSetIndexMaterial(lightList_1, -1);
		OnSetIndexMaterial(lightList_2, -1);
		OnSetIndexMaterial(lightList_3, -1);
		OnSetIndexMaterial(lightList_4, -1);
	}

	public void OnActivateDot()
	{
		if (!isCableFixed)
		{
			return;
		}
		// After all four rows are locked, a press starts a new round; during a round, it locks the
		// highlighted light.
		if (waitForRestart)
		{
			waitForRestart = false;
			OnStartPC();
		}
		else if (canAcceptInput)
		{
			// Input goes off before the row advances, and OnSetIndexValue turns it back on for the
			// next row.
			canAcceptInput = false;
			OnSaveActivatedLight();
			OnSetIndexValue();
		}
	}

	private void OnSetIndexValue(bool fromInteract = true)
	{
		// Each row gets its own step interval: 0.5, 0.3, 0.1, then 0.2 s. Passing row 3 ends the
		// round instead.
		indY++;
		if (indY == 0)
		{
			indexMaxTime = 0.5f;
		}
		else if (indY == 1)
		{
			indexMaxTime = 0.3f;
		}
		else if (indY == 2)
		{
			indexMaxTime = 0.1f;
		}
		else if (indY == 3)
		{
			indexMaxTime = 0.2f;
		}
		else
		{
			StartCoroutine(OnActivateWall());
			return;
		}
		indX = UnityEngine.Random.Range(0, 6);
		indexCurrentTime = 0f;
		// When called from OnStartPC this is false, so the first row waits until OnClearWall has
		// slid the old lights back and turned input on.
		canAcceptInput = fromInteract;
	}

	private IEnumerator OnActivateWall()
	{
		// Lights slide out 0.1 s apart, and 0.6 s after the sound the next press restarts the
		// round, since input stays off.
		for (int i = 0; i < activatedLights.Count; i++)
		{
			yield return new WaitForSeconds(0.1f);
			LeanTween.moveLocalZ(activatedLights[i].obj, activatedLights[i].moveOutsideZ, 0.5f).setEase(LeanTweenType.easeOutSine);
		}
		slideBoxAudio.Play();
		yield return new WaitForSeconds(0.6f);
		waitForRestart = true;
	}

	private IEnumerator OnClearWall()
	{
		canAcceptInput = false;
		// Lights slide back 0.1 s apart, and input turns on 0.2 s after the last one, even when
		// the list was empty.
		foreach (PCLight item in activatedLights)
		{
			yield return new WaitForSeconds(0.1f);
			LeanTween.moveLocalZ(item.obj, 0f, 0.5f).setEase(LeanTweenType.easeInSine);
		}
		yield return new WaitForSeconds(0.2f);
		activatedLights.Clear();
		canAcceptInput = true;
	}

	public void OnStartPC()
	{
		// A start by power as well as by a press begins the new round with presses locking lights.
		waitForRestart = false;
		OnAudioSuccess();
		holderGateDoors.SetActive(value: true);
		spriteDisplayBacklight.color = displayColorCable;
		// Hiding the number display also makes later power below the target raise a warning.
		textDisplay.gameObject.SetActive(value: false);
		OnRestart();
		OnSetIndexValue(fromInteract: false);
	}

	private void OnLowPowerPC()
	{
		OnManageWarningScreen(enable: false);
		canAcceptInput = false;
		holderGateDoors.SetActive(value: false);
		LeanTween.cancel(spriteDisplayBacklight.gameObject);
		spriteDisplayBacklight.color = displayColorCable;
		textDisplay.gameObject.SetActive(value: true);
		// With the display shown again, re-applying the power updates the number and bar without
		// warning when below target, and starts a round if the power now matches.
		OnIncomingPower(currentPower);
	}

	private void OnBreakPC()
	{
		OnManageWarningScreen(enable: false);
		// Unlike OnCableBreakCall, this also breaks the power cable spot.
		cableAttachedForPower.OnBreakSpot();
		canAcceptInput = false;
		holderGateDoors.SetActive(value: false);
		LeanTween.cancel(spriteDisplayBacklight.gameObject);
		LocalizationManager.OnSetValue(textDisplay, "CABLE_ERROR", LanguageFontStyle.game_simple);
		spriteDisplayBacklight.color = displayColorCable;
		textDisplay.gameObject.SetActive(value: true);
	}

	public void OnCableFixedCall()
	{
		// Replays the power stored while the cable was broken before reporting the task.
		OnIncomingPower(currentPower);
		TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Activate_2);
	}

	public void OnCableBreakCall()
	{
		OnManageWarningScreen(enable: false);
		canAcceptInput = false;
		holderGateDoors.SetActive(value: false);
		LeanTween.cancel(spriteDisplayBacklight.gameObject);
		LocalizationManager.OnSetValue(textDisplay, "CABLE_ERROR", LanguageFontStyle.none);
		spriteDisplayBacklight.color = displayColorCable;
		textDisplay.gameObject.SetActive(value: true);
	}
}
