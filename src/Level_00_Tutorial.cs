/*
 * Runs a tutorial overlay through a singleton that records the current tutorial step and shows
 * on-screen key prompts for movement and jump. From the JumpCompleted step on, it turns item
 * highlight, pick-up, throw and activate events into a floating key hint on the main player, until
 * each item action has happened once. FixedUpdate moves the hint object onto its target, and a
 * small state machine driven by LeanTween makes a new hint wait until the previous one has
 * finished hiding. Update ticks the active prompt buttons.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Level_00_Tutorial : MonoBehaviour
{
	/// <summary>
	/// Handlers compare steps with "&lt; JumpCompleted", so the declaration order decides which
	/// steps allow item hints.
	/// </summary>
	public enum TutorialStep { BasicMovement, JumpShow, JumpCompleted, ShowTask, HideTasks, ShowBallPick, PlaceBallInside, PressMagicButton, Finished}
	public enum TutorialStepToLearn { ItemPick, ItemDrop, ItemActivate }

	public static Level_00_Tutorial Instance { get; private set; }

	[SerializeField] GameObject followKey;
	GameObject objectToFollow;

	LTDescr removeFollowTween;

	[SerializeField] List<TutorialActionButton> tutorialActionList = new List<TutorialActionButton>();
	[SerializeField] TutorialActionButton tutorialActionDynamic;

	TutorialStep currentStep = TutorialStep.BasicMovement;
	/// <summary>
	/// A hint is offered only while its entry is still here, and entries are removed on the first
	/// matching action. Removing an entry that is already gone does nothing.
	/// </summary>
	List<TutorialStepToLearn> stepsToLearn = new List<TutorialStepToLearn> { TutorialStepToLearn.ItemDrop, TutorialStepToLearn.ItemPick, TutorialStepToLearn.ItemActivate };

	bool DoNeedToLearnStep(TutorialStepToLearn step)
	{
		return stepsToLearn.Contains(step);
	}
	void OnLearnedStep(TutorialStepToLearn step)
	{
		stepsToLearn.Remove(step);
	}

	/// <summary>
	/// ShowingUp turns into Visible when the scale tween completes. Hiding turns into NotVisible,
	/// or back into ShowingUp if a target is queued.
	/// </summary>
	enum FollowObjectState { NotVisible , ShowingUp, Visible, Hiding}
	/// <summary>
	/// Pending target queued while the current hint hides; the delayed removal callback shows it.
	/// </summary>
	GameObject objectToFollowAfter;
	KeyFunction objectToFollowKey;
	string objectToFollowAfterHint;
	FollowObjectState objectToFollowState = FollowObjectState.NotVisible;

	void Awake()
	{
		// Only the first instance registers and resets the buttons. The follow key starts at zero
		// scale, so it stays hidden until a hint is shown.
		if (Instance == null)
		{
			Instance = this;

			foreach (TutorialActionButton button in tutorialActionList)
			{
				button.OnSetStartState();
			}

			followKey.transform.localScale = Vector3.zero;
		}
	}

	private void Start()
	{
		TaskController.Instance.OnHideAll();
	}

	public void OnObjectHighlight(GameObject obj)
	{
		if (currentStep < TutorialStep.JumpCompleted)
			return;

		ItemBase item = obj.GetComponent<ItemBase>();
		string hintText;
		// An object without ItemBase gets the pick hint. An ItemBase gets the activate hint only
		// when it is a Button. In both cases the hint follows the main player, not the highlighted
		// object.
		if (item == null)
		{
			if (DoNeedToLearnStep(TutorialStepToLearn.ItemPick))
			{
				hintText = LocalizationManager.OnGetValue("PICK_BALL_UP");
				OnSetObjectToFollow(GameLogic.Instance.OnGetMainPlayer.gameObject, KeyFunction.PickDrop, hintText);
			}
		} else
		{
			if(item.itemType == ItemType.Button)
			{
				if (DoNeedToLearnStep(TutorialStepToLearn.ItemActivate))
				{
					hintText = LocalizationManager.OnGetValue("ACTIVATE");
					OnSetObjectToFollow(GameLogic.Instance.OnGetMainPlayer.gameObject, KeyFunction.Activate, hintText);
				}
			}
		}
	}

	public void OnObjectDeHighlight(GameObject obj)
	{
		if (currentStep < TutorialStep.JumpCompleted || obj == null)
			return;

		OnForceHideObjectFollow();
	}

	public void OnObjectPickedUp(GameObject obj)
	{
		if (currentStep < TutorialStep.JumpCompleted)
			return;

		// The throw hint replaces the visible pick hint through OnSetObjectToFollow, so it appears
		// only after the old hint has hidden.
		OnLearnedStep(TutorialStepToLearn.ItemPick);

		if (DoNeedToLearnStep(TutorialStepToLearn.ItemDrop))
		{
			string hintText = LocalizationManager.OnGetValue("THROW_BALL_AWAY");
			OnSetObjectToFollow(GameLogic.Instance.OnGetMainPlayer.gameObject, KeyFunction.PickDrop, hintText);
		}
	}

	public void OnObjectActivated(GameObject obj)
	{
		if (currentStep < TutorialStep.JumpCompleted)
			return;

		OnLearnedStep(TutorialStepToLearn.ItemActivate);
		OnForceHideObjectFollow();
	}

	public void OnObjectThrow(GameObject obj)
	{
		if (currentStep < TutorialStep.JumpCompleted)
			return;

		// This only marks the step as learned; the drop hint stays until something else hides it.
		OnLearnedStep(TutorialStepToLearn.ItemDrop);
	}




	void FixedUpdate()
	{
		if(objectToFollow != null)
		{
			followKey.transform.position = objectToFollow.transform.position;
		}
	}

	void Update()
	{
		foreach(TutorialActionButton button in tutorialActionList)
		{
			// Listed buttons tick while they are active and not completed. The dynamic button
			// ticks whenever it is active.
			if (!button.isCompleted && button.isActive)
			{
				button.OnUpdate();
			}
		}

		if(tutorialActionDynamic != null)
		{
			if (tutorialActionDynamic.isActive)
			{
				tutorialActionDynamic.OnUpdate();
			}
		}
	}

	public void OnTriggerStep(int step)
	{
		if (Debug.isDebugBuild) Debug.Log("<b>Do Tutorial Step </b>[ " + step + " ]");

		// The integer maps to the enum by position, e.g. 2 is JumpCompleted.
		OnShowTutorialStep((TutorialStep)step);
	}

	public void OnShowTutorialStep(TutorialStep step)
	{
		// Set before branching, so steps with no branch of their own, such as HideTasks, still
		// move the gate.
		currentStep = step;

		if (Debug.isDebugBuild)Debug.Log("<b>Current Step:</b>" + currentStep);
		if(step == TutorialStep.BasicMovement)
		{
			List<KeyFunction> keysToShow = new List<KeyFunction> { KeyFunction.MoveVertical, KeyFunction.MoveHorizontal };
			OnShowHardKeys(keysToShow);
		}
		else if (step == TutorialStep.JumpShow)
		{
			List<KeyFunction> keysToShow = new List<KeyFunction> { KeyFunction.Jump };
			OnShowHardKeys(keysToShow);
		}
		else if (step == TutorialStep.JumpCompleted)
		{
			foreach(TutorialActionButton button in tutorialActionList)
			{
				if(button.assignedKeyFunction == KeyFunction.Jump)
				{
					// Only the first Jump button in the list is flagged.
					button.forceRemove = true;
					break;
				}
			}
		}
		else if (step == TutorialStep.ShowTask)
		{
			StartCoroutine(TaskController.Instance.ShowTaskTabHint());
		}
	}

	void OnShowHardKeys(List<KeyFunction> values)
	{
		float timerSpeed = 0.008f;
		float spacer = 0.0f;
		// Matching buttons are staggered in list order. For BasicMovement with two matching
		// buttons, the spacers are 0 and 0.15.
		foreach (TutorialActionButton btn in tutorialActionList)
		{
			if (values.Contains(btn.assignedKeyFunction))
			{
				btn.customTimerSpeed = timerSpeed;
				btn.OnInitButton(spacer, true);
				spacer += 0.15f;
			}
		}
	}
	
	public void OnForceHideObjectFollow()
	{
		// Clearing the queued target first keeps the delayed removal from reopening a hint.
		objectToFollowAfter = null;
		objectToFollow = null;
		OnRemoveObjectToFollow();
	}

	void OnSetObjectToFollow(GameObject obj, KeyFunction actionKey, string actionHint)
	{
		objectToFollowAfter = obj;
		objectToFollowKey = actionKey;
		objectToFollowAfterHint = actionHint;

		// In any state other than NotVisible, including ShowingUp and Hiding, the new target is
		// only queued and the hide restarts. The callback then shows it.
		if (objectToFollowState != FollowObjectState.NotVisible)
		{
			OnRemoveObjectToFollow();
			return;
		}
		OnCompleteObjectToFollow();
	}

	void OnCompleteObjectToFollow()
	{
		objectToFollowState = FollowObjectState.ShowingUp;
		followKey.transform.localScale = Vector3.zero;
		objectToFollow = objectToFollowAfter;

		LeanTween.scale(followKey, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack).setOnComplete(()=>
		 {
			 objectToFollowState = FollowObjectState.Visible;
		 });

		tutorialActionDynamic.OnInitDynamic(objectToFollowAfterHint, objectToFollowKey, true);
		// Clearing marks the queued target as consumed, so the next removal ends in NotVisible.
		objectToFollowAfter = null;
	}

	void OnRemoveObjectToFollow()
	{
		float btnHideTime = 0.3f;
		objectToFollowState = FollowObjectState.Hiding;
		if (tutorialActionDynamic != null)
		{
			tutorialActionDynamic.forceRemove = true;
		}

		// Cancelling keeps a single pending callback, so each call restarts the 0.3 s wait.
		if(removeFollowTween != null)
		{
			LeanTween.cancel(removeFollowTween.id);
			removeFollowTween = null;
		}
		removeFollowTween = LeanTween.delayedCall(btnHideTime, ()=> 
		{
			removeFollowTween = null;
			objectToFollow = null;
			// The callback may fire after followKey has been destroyed.
			if (followKey != null && followKey.transform != null)
			{
				followKey.transform.localScale = Vector3.zero;
			}
			if (objectToFollowAfter != null)
			{
				OnCompleteObjectToFollow();
				return;
			}
			objectToFollowState = FollowObjectState.NotVisible;
		});
	}
}
