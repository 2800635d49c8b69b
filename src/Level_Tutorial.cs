/*
 * Shows one tutorial hint bubble that follows an object, and retires tutorial steps once they are
 * performed. Level_Base passes a matching step to OnCheckTutorial. If that step is still to learn,
 * it is either marked learned or queues the main player as the target, with a localized hint. A
 * state machine switches targets: from NotVisible the bubble scales up at once, otherwise it hides
 * over 0.3 s and then shows the queued target. FixedUpdate keeps the holder on the followed
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

public class Level_Tutorial : MonoBehaviour
{
    public static Level_Tutorial Instance { get; private set; }

    [Header("Info")]
    [SerializeField]
    private GameObject holder;
    [SerializeField]
    private TutorialActionButton tutorialActionDynamic;

    private LTDescr removeFollowTween;
    private TutorialFollowObjectState objectToFollowState;

    private GameObject objectToFollow;
    private GameObject objectToFollowAfter;
    private KeyFunction objectToFollowKey;
    private string objectToFollowAfterHint;

    /// <summary>
    /// Steps still to learn; once a step's own action is done it is removed, and OnCheckTutorial
    /// ignores it afterwards.
    /// </summary>
    private List<TutorialStepToLearn> stepsToLearn = new List<TutorialStepToLearn>()
    {
        TutorialStepToLearn.RobotFirstInteract
    };

    // ===== T U T O R I A L   S T E P S : 

    private bool DoNeedToLearnStep(TutorialStepToLearn step)
    {
        return stepsToLearn.Contains(step);
    }

    private void OnLearnedStep(TutorialStepToLearn step)
    {
        if(stepsToLearn.Contains(step))
        {
            stepsToLearn.Remove(step);
        }
    }

    // ===== B A S E

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

            // The bubble starts at scale zero until a target is shown.
            holder.transform.localScale = Vector3.zero;
        }
        else
        {
            if (Instance != this)
            {
                // A later instance destroys its whole GameObject and keeps the first as the
                // singleton.
                Destroy(gameObject);
            }
        }
    }

    void Update()
    {
        if(tutorialActionDynamic != null && tutorialActionDynamic.isActive)
        {
            tutorialActionDynamic.OnUpdate();
        }
    }

    private void FixedUpdate()
    {
        if (objectToFollow != null)
        {
            // Only position is copied, so rotation is left alone and scale stays under the tweens'
            // control.
            holder.transform.position = objectToFollow.transform.position;
        }
    }

    // ========== F O L L O W   O B J E C T : 

    public void OnForceHideObjectFollow()
    {
        // Clearing the queued target first makes the hide callback end in NotVisible instead of
        // showing another target.
        objectToFollowAfter = null;
        objectToFollow = null;

        OnRemoveObjectToFollow();
    }

    private void OnRemoveObjectToFollow()
    {
        float animTime = 0.3f;

        objectToFollowState = TutorialFollowObjectState.Hiding;

        tutorialActionDynamic.forceRemove = true;

        // Cancelling a pending hide restarts the 0.3 s delay, so repeated calls postpone one
        // callback rather than stacking several.
        if (removeFollowTween != null)
        {
            LeanTween.cancel(removeFollowTween.id);
            removeFollowTween = null;
        }

        removeFollowTween = LeanTween.delayedCall(animTime, () =>
        {
            removeFollowTween = null;

            objectToFollow = null;
            holder.transform.localScale = Vector3.zero;

            // A target queued while hiding is shown once the hide finishes.
            if (objectToFollowAfter != null)
            {
                OnCompleteObjectToFollow();
            }
            else
            {
                objectToFollowState = TutorialFollowObjectState.NotVisible;
            }
        });
    }

    private void OnCompleteObjectToFollow()
    {
        objectToFollowState = TutorialFollowObjectState.ShowingUp;
        holder.transform.localScale = Vector3.zero;

        // The queued target becomes current here, and its slot is cleared at the end.
        objectToFollow = objectToFollowAfter;

        LeanTween.scale(holder, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
        {
            objectToFollowState = TutorialFollowObjectState.Visible;
        });

        tutorialActionDynamic.OnInitDynamic(objectToFollowAfterHint, objectToFollowKey, true);

        objectToFollowAfter = null;
    }

    private void OnSetObjectToFollow(GameObject obj, KeyFunction actionKey, string actionHint)
    {
        objectToFollowAfter = obj;
        objectToFollowKey = actionKey;
        objectToFollowAfterHint = actionHint;

        // Any state other than NotVisible, including ShowingUp, hides the current bubble first.
        if (objectToFollowState == TutorialFollowObjectState.NotVisible)
        {
            OnCompleteObjectToFollow();
        }
        else
        {
            OnRemoveObjectToFollow();
        }
    }

    public void OnCheckTutorial(TutorialObject tutorialData, TutorialActionType actionType)
    {
        if (DoNeedToLearnStep(tutorialData.stepToLearn))
        {
            // Doing the step's own action marks it learned and hides the hint; any other action
            // shows the hint again on the main player.
            if (tutorialData.stepAction == actionType)
            {
                OnLearnedStep(tutorialData.stepToLearn);
                OnCancelTutorial();
            }
            else
            {
                string hint = LocalizationManager.OnGetValue(tutorialData.hintString);

                OnSetObjectToFollow(GameLogic.Instance.OnGetMainPlayer.gameObject, tutorialData.keyToDoAction, hint);
            }
        }
    }

    public void OnCancelTutorial()
    {
        OnForceHideObjectFollow();
    }
}
