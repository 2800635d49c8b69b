/*
 * Shows a UI card for one GameAI robot. OnAssighRobot subscribes to the robot's state and
 * unlock-value delegates and activates the card, and OnClearRobot unsubscribes and slides the card
 * down, deactivating it when the hide tween ends. Unlock values animate a percentage label and
 * hide a matching share of the child block objects, chosen at random. Reaching 100% blinks the
 * label three times, swaps the unlock pass for the robot icon and shows the latest state. Update
 * shows the card whenever the robot is busy, and when it is idle or following only while it is
 * within 10 units of the main player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class RobotSlot : MonoBehaviour
{
    #region Fields

    [Header("References")]
    [SerializeField] private GameObject holderContent;
    [SerializeField] private TextMeshProUGUI textStatus;
    [SerializeField] private GameObject holderUnlockPass;
    [SerializeField] private Image holderRobotIcon;

    /// <summary>
    /// Every child of holderBlocks is in one of these lists; blocks move between them as they are
    /// hidden or revealed.
    /// </summary>
    List<GameObject> listOfVisibleBlocks = new List<GameObject>();
    List<GameObject> listOfHidenBlocks = new List<GameObject>();

    [ReadOnly]
    public GameAI assignedRobot;

    [Space(5f)]
    [SerializeField] private Transform holderBlocks;

    [Space(5f)]
    [SerializeField] private AudioClip audioAcceptRobot;
    [SerializeField] private AudioClip audioChangeState;

    int totalBlocks;
    /// <summary>
    /// unlockPercentage is the rounded value the tween last wrote, and currentUnlockPercentage is
    /// the value last shown, so the label changes only when the whole number changes.
    /// </summary>
    int unlockPercentage;
    int currentUnlockPercentage;
    /// <summary>
    /// While the unlock blink runs, incoming states are stored in robotStateAfterUnlock and shown
    /// when the blink ends.
    /// </summary>
    bool robotUnlockging;
    RobotState robotStateAfterUnlock = RobotState.IDLE;
    Transform playerReference;
    bool _isCardVisible;
    
    #endregion

    #region Properties
    /// <summary>
    /// Setting this cancels any running tween on holderContent and slides it to local y 142 (shown)
    /// or 0 (hidden) over 0.4 seconds. Setting the same value again restarts the slide, so callers
    /// set it only on change.
    /// </summary>
    bool isCardVisible {
        get {
            return _isCardVisible;
        }
        set {
            if (value) {// Show
                if (LeanTween.isTweening(holderContent)) {
                    LeanTween.cancel(holderContent);
                }
                LeanTween.moveLocalY(holderContent, 142f, 0.4f).setEase(LeanTweenType.easeOutQuad);
            }
            else {// Hide
                if (LeanTween.isTweening(holderContent)) {
                    LeanTween.cancel(holderContent);
                }
                LeanTween.moveLocalY(holderContent, 0f, 0.4f).setEase(LeanTweenType.easeInQuad).setOnComplete(OnCheckCardState);
            }
            _isCardVisible = value;
        }
    }

    #endregion

    /// <summary>
    /// Called when the hide slide ends; the slot is deactivated only if no robot was assigned in
    /// the meantime.
    /// </summary>
    void OnCheckCardState() {
        if(assignedRobot == null) {
            gameObject.SetActive(false);
        }
    }

    #region Callbacks

    /// <summary>
    /// The status text is the state's name passed through LocalizationManager. The change sound
    /// plays even during the blink.
    /// </summary>
    void OnStateChange(RobotState state) {
        if (robotUnlockging) {
            robotStateAfterUnlock = state;
        }
        else {
            LocalizationManager.OnSetValue(textStatus, state.ToString(), LanguageFontStyle.none);
        }
        AudioManager.instance.OnPlaySound(audioChangeState, Vector2.one, 0.15f);
    }

    void OnUnlockValueChange(float value) {
       
        // The value is multiplied by 100 to give a percentage; for example, 0.4 becomes 40.
        OnManageLockedBlocks(value * 100f);
    }
    #endregion

    private void Awake() {
        listOfVisibleBlocks.Clear();
        listOfHidenBlocks.Clear();
        // The block count is fixed here, and every block starts in the visible list.
        totalBlocks = holderBlocks.childCount;
        for(int i=0; i< totalBlocks; i++) {
            listOfVisibleBlocks.Add(holderBlocks.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Cancels the previous percentage tween and animates the label from the last value to the new
    /// one over one second, then checks for unlock.
    /// </summary>
    void OnManageLockedBlocks(float percentage) {
        int currentPercentage = unlockPercentage;

        LeanTween.cancel(gameObject);

        LeanTween.value(gameObject, (float value) => {
            unlockPercentage = Mathf.RoundToInt(value);
            if(currentUnlockPercentage != unlockPercentage) {
                currentUnlockPercentage = unlockPercentage;
                textStatus.text = currentUnlockPercentage + "%";
            }
        }, currentPercentage, percentage, 1f).setEase(LeanTweenType.easeOutSine).setOnComplete(CheckRobotUnlock);

        // For example, with 20 blocks at 45%, 9 should be hidden. If 5 are hidden already, 4
        // random visible blocks are hidden; a lower percentage reveals random hidden blocks
        // instead.
        int shouldBeHidden = Mathf.RoundToInt(totalBlocks * percentage / 100f);
        int delta = 0;
        bool shouldReveal = false;
        if (shouldBeHidden > listOfHidenBlocks.Count) {
            shouldReveal = false;
            delta = shouldBeHidden - listOfHidenBlocks.Count;
        }
        else if (shouldBeHidden < listOfHidenBlocks.Count) {
            shouldReveal = true;
            delta = listOfHidenBlocks.Count - shouldBeHidden;
        }

        int rndIndex = 0;
        for (int i = 0; i < delta; i++) {
            if (shouldReveal) {
                rndIndex = Random.Range(0, listOfHidenBlocks.Count);
                listOfHidenBlocks[rndIndex].SetActive(true);
                listOfVisibleBlocks.Add(listOfHidenBlocks[rndIndex]);
                listOfHidenBlocks.RemoveAt(rndIndex);
            }
            else {
                rndIndex = Random.Range(0, listOfVisibleBlocks.Count);
                listOfVisibleBlocks[rndIndex].SetActive(false);
                listOfHidenBlocks.Add(listOfVisibleBlocks[rndIndex]);
                listOfVisibleBlocks.RemoveAt(rndIndex);
            }
        }
    }

    /// <summary>
    /// Runs at the end of each percentage tween and starts the unlock sequence only once the
    /// displayed value reaches 100.
    /// </summary>
    void CheckRobotUnlock() {
        if (currentUnlockPercentage >= 100) { // Robot is unlocked
            StartCoroutine(OnShowRobotUnlock());
        }
    }

    IEnumerator OnShowRobotUnlock() {
        robotUnlockging = true;
        // The robot's state now, unless it changes during the blink.
        robotStateAfterUnlock = assignedRobot.currentState;
        // Three blinks of 0.3 seconds each, with the accept sound on every blink.
        for(int i=0; i<3;i++) {
            AudioManager.instance.OnPlaySound(audioAcceptRobot, Vector2.one, 1f);
            textStatus.text = "";
            yield return new WaitForSeconds(0.15f);
            textStatus.text = "100%";
            yield return new WaitForSeconds(0.15f);
        }
        holderUnlockPass.SetActive(false);
        holderRobotIcon.gameObject.SetActive(true);
        robotUnlockging = false;
        // Clears the blink flag first so that this call updates the label instead of being stored.
        OnStateChange(robotStateAfterUnlock);
    }


    private void Start() {
        // Update depends on this reference, so GameLogic must provide a main player by Start.
        playerReference = GameLogic.Instance.OnGetMainPlayer.transform;
    }

    /// <summary>
    /// Each call adds handlers, so a slot should be cleared before it is given another robot.
    /// </summary>
    public void OnAssighRobot(GameAI gameAI) {
        assignedRobot = gameAI;
        assignedRobot.robotStateChangeDelegate += OnStateChange;
        assignedRobot.robotUnlockValueChangeDelegate += OnUnlockValueChange;
        gameObject.SetActive(true);
    }

    public void OnClearRobot() {
        if(assignedRobot != null) {
            assignedRobot.robotStateChangeDelegate -= OnStateChange;
            assignedRobot.robotUnlockValueChangeDelegate -= OnUnlockValueChange;
            // Setting the delegate to null also drops any other subscribers to the robot's state
            // changes.
            assignedRobot.robotStateChangeDelegate = null;
            assignedRobot = null;
        }
        isCardVisible = false;
    }

    void Update() {
        // Nothing changes while there is no robot or the robot is unavailable. For example, an
        // idle robot 12 units away hides the card, and any other state shows it regardless of
        // distance.
        if (assignedRobot != null && assignedRobot.isRobotAvailable) {
            if ( assignedRobot.currentState == RobotState.IDLE || assignedRobot.currentState == RobotState.FOLLOW) {
                if (Vector3.Distance(assignedRobot.transform.position, playerReference.position) < 10f) {
                    if (!isCardVisible) isCardVisible = true;
                }
                else {
                    if (isCardVisible) isCardVisible = false;
                }
            }
            else {
                if (!isCardVisible) isCardVisible = true;
            }
        }
    }
}
