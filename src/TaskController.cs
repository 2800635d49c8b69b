/*
 * Manages the in-level task list UI. It loads the current level's tasks into a pool of
 * inspector-configured slots, tracks progress reported through OnCompletedTask, and drives
 * completion banners, a compact counter bar, a full task list and tutorial overlays.
 * PrepeareAvailableTasks runs from Start and fills slots through OnAddTaskToList and OnAssignTask,
 * which also record each shown slot's ID in visibleTaskIDs for navigation and hints. When a
 * progress report reaches a slot's required amount, OnTaskCompleted hides the slot, updates the
 * counter and drops a banner that Update then moves and removes. During the first tutorial level,
 * the tab hint and task-holder hints chain from ShowTaskTabHint through OnDisableTabHint to
 * OnHideTaskHolderHint as the player opens and closes the list.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class TaskController : MonoBehaviour
{
    #region Variables.

    /// <summary>
    /// Set by the first instance to run Awake; later instances leave it unchanged.
    /// </summary>
    public static TaskController Instance { get; private set; }

    /// <summary>
    /// True while the full task list is open, which is the state where taskTabVisible is false;
    /// false when no instance exists.
    /// </summary>
    public static bool IsTasksVisible => Instance != null && !Instance.taskTabVisible;

    public enum ExtraHintType
    {
        None = 0,
        ThrowItem = 1,
        ActivateItem = 2,
        MoveSideWays = 3,
    }
    public ExtraHintType currentExtraHintVisible => currentExtraHintType;


    /// <summary>
    /// Shows the throw-item hint only when no extra hint is up, so an active hint of any type is
    /// never replaced; the holder slides up by its own height (sizeDelta.y) with an overshooting
    /// ease.
    /// </summary>
    public void OnShowExtraHint()
    {
        if (currentExtraHintType != ExtraHintType.None)
        {
            return;
        }

        currentExtraHintType = ExtraHintType.ThrowItem;

        LocalizationManager.OnSetValue(extraText, "HINT_THROW_ITEM", LanguageFontStyle.none);
        extraButton.OnInitDynamic("", KeyFunction.PickDrop, false);

        // Cancelling first stops a running hide tween from fighting this show tween on the same
        // RectTransform.
        LeanTween.cancel(extraHolder);
        LeanTween.moveY(extraHolder, extraHolder.sizeDelta.y, 0.3f).setEase(LeanTweenType.easeOutBack);
    }

    /// <summary>
    /// Same flow as OnShowExtraHint but with the side-move text and key prompt; it is likewise
    /// ignored while any hint is shown.
    /// </summary>
    public void OnShowExtraHint_MoveSideWays()
    {
        if (currentExtraHintType != ExtraHintType.None)
        {
            return;
        }

        currentExtraHintType = ExtraHintType.MoveSideWays;

        LocalizationManager.OnSetValue(extraText, "HINT_MOVE_SIDE_WAYS", LanguageFontStyle.none);
        extraButton.OnInitDynamic("", KeyFunction.SideMove, false);

        LeanTween.cancel(extraHolder);
        LeanTween.moveY(extraHolder, extraHolder.sizeDelta.y, 0.3f).setEase(LeanTweenType.easeOutBack);
    }

    /// <summary>
    /// Hides only when the caller names the hint currently shown, so a hide request for another
    /// type leaves the active hint in place; passing None while nothing is shown just replays the
    /// slide to 0.
    /// </summary>
    public void OnHideExtraHint(ExtraHintType hideType)
    {
        if (hideType != currentExtraHintType)
        {
            return;
        }

        currentExtraHintType = ExtraHintType.None;

        LeanTween.cancel(extraHolder);
        LeanTween.moveY(extraHolder, 0f, 0.3f).setEase(LeanTweenType.easeInBack);
    }

    [SerializeField]
    public List<TaskItem> availableTaskItems = new List<TaskItem>();
    /// <summary>
    /// Slot taskIDs of the tasks currently shown, in assignment order; currentTaskIndex points into
    /// this list for navigation, and completion removes entries.
    /// </summary>
    private List<int> visibleTaskIDs = new List<int>();

    [Space(10)]
    [Header("Task Holders")]
    public RectTransform AllTaskBar;
    [Space(3)]
    [Header("Special Icons")]
    public List<SpecialSprites> specialIcons = new List<SpecialSprites>();
    public Color mainTaskHigh;
    public Color sideTaskHigh;
    [Space(5)]
    public RectTransform QuickTaskBar;
    public TextMeshProUGUI TaskCounter;
    public GameObject allTasksCompleted;
    public GameObject QuickTaskBarIcon;

    [HideInInspector] public float spaceBetweenTasks = 108f;
    /// <summary>
    /// Counts every task passed to OnAddTaskToList, even one that found no free slot; it is
    /// TaskCounter's denominator and the loop bound in the tutorial alpha methods.
    /// </summary>
    private int totalTasksToComplete;
    private int currentTasksCompleted;
    private int currentTaskIndex;
    /// <summary>
    /// True while the compact quick bar is shown and the full list is closed;
    /// OnShowHideTaskBar(false) opens the list.
    /// </summary>
    private bool taskTabVisible = true;
    /// <summary>
    /// Set while the tutorial has dimmed the tasks and waits for the player to select another task;
    /// cleared by OnFadeBackAlphaTasks.
    /// </summary>
    private bool tutorialWaitSideMove;

    [Space(3)]
    [Header("Hint Tutorial")]
    public GameObject TutorialTabHolder;
    public GameObject TutorialTab;
    public GameObject TutorialTabHint;
    [SerializeField] private TutorialActionButton TutorialTabButton;

    [Space(3)]
    public GameObject TutorialTaskHolder;
    public GameObject TutorialTaskButtonHint;

    [Space(3)]
    public GameObject TutorialTMText;
    public GameObject TutorialTMArrow;
    public Image TutorialTMCircle;
    public RectTransform TutorialTMHolder;

    [Space(3)]
    public GameObject TutorialTSText;
    public GameObject TutorialTSArrow;
    public Image TutorialTSCircle;
    public RectTransform TutorialTSHolder;

    [Space(5)]
    [SerializeField] private TutorialActionButton tutorialKeyLeft;
    [SerializeField] private TutorialActionButton tutorialKeyRight;


    /// <summary>
    /// While true, OnCompletedTask ignores every report; set for zone 0 level 0 in
    /// PrepeareAvailableTasks and cleared when ShowTaskTabHint runs.
    /// </summary>
    private bool blockedComplete;
    private bool tutorialTabActive;
    private bool tutorialTaskBarActive;
    /// <summary>
    /// Handle to the pending delayed call in the tab-hint bump loop, kept so the loop can be
    /// cancelled.
    /// </summary>
    private LTDescr _tweenTabHintBump;

    [Space(4)]
    [Header("Extra Help")]
    public RectTransform extraHolder;
    public TextMeshProUGUI extraText;
    [SerializeField]
    private TutorialActionButton extraButton;
    /// <summary>
    /// Which extra hint is on screen; None means the holder is down and a new hint may be shown.
    /// </summary>
    private ExtraHintType currentExtraHintType;

    #endregion

    /// <summary>
    /// One UI slot of the task list. taskID identifies the slot itself, not the task; data,
    /// progress and flags are filled at runtime by OnAssignTask and OnCompletedTask.
    /// </summary>
    [System.Serializable]
    public class TaskItem
    {
        public int taskID;
        [Space(3)]
        [Header("Basic")]
        public GameObject holder;
        public Image icon;
        
        [Space(3)]
        [Header("TypeIcons")]
        public GameObject mainTaskIcon;
        public GameObject sideTaskIcon;
        
        [Space(3)]
        [Header("Texts")]
        public GameObject counter;
        public TextMeshProUGUI counterText;

        [Space(3)]
        [Header("Logic")]
        public GameTaskHint hintHolder;

        [HideInInspector] public TaskInfo data;

        public int sortingIndex = -1;

        [HideInInspector] public float currentAmount;
        [HideInInspector] public bool isCompleted;
        /// <summary>
        /// Set on assignment and cleared on completion; only visible slots receive progress in
        /// OnCompletedTask.
        /// </summary>
        [HideInInspector] public bool isVisible;
        /// <summary>
        /// Marks the slot as holding a task for this level; cleared for every slot at the start of
        /// PrepeareAvailableTasks.
        /// </summary>
        [HideInInspector] public bool isAssigned;
    }

    [System.Serializable]
    public class SpecialSprites
    {
        public Sprite icon;
        public SpecSpriteType type;
    }

    #region Drop Logic.

    [SerializeField] private Transform CompletedTaskHolder;
    [SerializeField] private GameObject CompletedTaskPref;
    /// <summary>
    /// Banners on screen, newest at index 0 and oldest at the end; OnCheckCompletedDrop positions
    /// each banner by its index.
    /// </summary>
    List<DropTaskItem> dropedTaskList = new List<DropTaskItem>();

    /// <summary>
    /// Tracks one completion banner: targetY is the y its last move tween aims at, and showTime
    /// counts down the seconds before the fade-out starts.
    /// </summary>
    [System.Serializable]
    public class DropTaskItem
    {
        public RectTransform baseHolder;
        public CanvasGroup canvasGroup;
        public int targetY;
        public bool canRemove;
        public float showTime = 3f;
    }

    #endregion

    #region Instance Logic.

    /// <summary>
    /// Only the first instance claims Instance and resets the task total; a later instance stays in
    /// the scene but cannot be reached through Instance.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            totalTasksToComplete = 0;
            Instance = this;
        }
    }

    #endregion

    #region Mono Logic.

    /// <summary>
    /// The tutorial widgets are collapsed and localized only when TutorialTab is assigned, so
    /// levels without the tutorial skip that block; tasks load afterwards in every case.
    /// </summary>
    void Start()
    {
        #region Tuto Setup.

        if (TutorialTab != null)
        {
            // Each tutorial element starts collapsed along the axis its show tween later grows:
            // the tab fully, the hint text to zero width, and the key prompts to zero height.
            TutorialTab.transform.localScale = new Vector3(0f, 0f, 1f);
            TutorialTabHint.transform.localScale = new Vector3(0f, 1f, 1f);
            TutorialTabButton.transform.localScale = new Vector3(1f, 0f, 1f);

            TutorialTaskHolder.SetActive(false);
            TutorialTaskButtonHint.transform.localScale = new Vector3(1f, 0f, 1f);

            TutorialTMText.transform.localScale = new Vector3(0f, 1f, 1f);
            TutorialTMArrow.transform.localScale = Vector3.zero;
            TutorialTMCircle.fillAmount = 0f;

            TutorialTSText.transform.localScale = new Vector3(0f, 1f, 1f);
            TutorialTSArrow.transform.localScale = Vector3.zero;
            TutorialTSCircle.fillAmount = 0f;

            TutorialTabHint.GetComponent<TextMeshProUGUI>().text = LocalizationManager.OnGetValue("TASKS");

            TutorialTabButton.OnInitButton(0f, false);

            LocalizationManager.OnSetValue(allTasksCompleted.GetComponent<TextMeshProUGUI>(), "HINT_ALL_TASKS_DONE", LanguageFontStyle.outline);
            LocalizationManager.OnSetValue(TutorialTaskButtonHint.GetComponent<TextMeshProUGUI>(), "HINT_TASK_NAVIGATE", LanguageFontStyle.outline);
            LocalizationManager.OnSetValue(TutorialTMText.GetComponent<TextMeshProUGUI>(), "HINT_MAIN_TASK", LanguageFontStyle.outline);
            LocalizationManager.OnSetValue(TutorialTSText.GetComponent<TextMeshProUGUI>(), "HINT_SIDE_TASK", LanguageFontStyle.outline);

            OnUpdateTaskButtons();
        }

        #endregion

        PrepeareAvailableTasks();
    }

    /// <summary>
    /// Re-initialises the left/right key prompts, skipping whichever one is not assigned.
    /// </summary>
    public void OnUpdateTaskButtons()
    {
        if (tutorialKeyLeft != null)
        {
            tutorialKeyLeft.OnInitButton(0f, true);
        }

        if (tutorialKeyRight != null)
        {
            tutorialKeyRight.OnInitButton(0f, true);
        }
    }


    /// <summary>
    /// Sets fadeIn on every slot's hint, true only for the slot whose taskID matches, so at most
    /// one hint shows. currentTaskIndex becomes that ID's position in visibleTaskIDs, or -1 when
    /// the ID is not visible.
    /// </summary>
    public void OnShowTaskHint(int taskID)
    {
        for (int i = 0; i < availableTaskItems.Count; i++)
        {
            availableTaskItems[i].hintHolder.fadeIn = availableTaskItems[i].taskID == taskID;
        }

        currentTaskIndex = visibleTaskIDs.IndexOf(taskID);
    
        // During the tutorial's dim step, selecting any task other than the first in
        // visibleTaskIDs ends the wait and restores full alpha.
        if (tutorialWaitSideMove)
        {
            if (currentTaskIndex != 0)
            {
                OnFadeBackAlphaTasks();
            }
        }
    }

    /// <summary>
    /// Clears fadeIn on every slot so that no hint stays selected.
    /// </summary>
    public void OnHideTaskHint()
    {
        for (int i = 0; i < availableTaskItems.Count; i++)
        {
            availableTaskItems[i].hintHolder.fadeIn = false;
        }
    }

    #region Move Task Logic.

    /// <summary>
    /// Snaps the quick bar to the off-screen position that OnShowHideTaskBar(false) tweens it to,
    /// with no animation.
    /// </summary>
    public void OnHideAll()
    {
        QuickTaskBar.anchoredPosition = new Vector2(-100f, -50f);
    }

    /// <summary>
    /// false opens the full list: the quick bar slides out, the full bar slides to y -44, movement
    /// input is disabled, the cursor shows and the hint at currentTaskIndex is reselected; true
    /// reverses this. Each branch cancels running tweens on both bars first, so rapid toggles start
    /// from the bars' current positions.
    /// </summary>
    public void OnShowHideTaskBar(bool value)
    {
        taskTabVisible = value;

        if (!taskTabVisible)
        {
            GameLogic.IsMoveInputEnabled = false;

            LeanTween.cancel(QuickTaskBar);
            LeanTween.move(QuickTaskBar, new Vector3(-100f, -50f, 0f), 0.25f).setEase(LeanTweenType.easeInBack);

            LeanTween.cancel(AllTaskBar);
            LeanTween.move(AllTaskBar, new Vector3(0f, -44, 0f), 0.25f).setEase(LeanTweenType.easeOutBack);

            AudioManager.instance.OnPlaySound(SoundType.TabActivate, 0f);

            if (visibleTaskIDs.Count > 0)
            {
                Cursor.visible = true;
                OnShowTaskHint(visibleTaskIDs[currentTaskIndex]);
            }

            // The first time the list is opened during the tutorial, the tab hint is dismissed and
            // the task-holder hint chain starts.
            if (tutorialTabActive)
            {
                OnDisableTabHint();
            }
        }
        else
        {
            GameLogic.IsMoveInputEnabled = true;

            LeanTween.cancel(QuickTaskBar);
            LeanTween.move(QuickTaskBar, new Vector3(50f, -50f, 0f), 0.25f).setEase(LeanTweenType.easeOutBack);

            LeanTween.cancel(AllTaskBar);
            LeanTween.move(AllTaskBar, new Vector3(0f, 200, 0f), 0.25f).setEase(LeanTweenType.easeInBack);
            AudioManager.instance.OnPlaySound(SoundType.TabActivate, 0f);

            // Closing the list while the task-holder hint is up ends that tutorial step and
            // advances to the next one.
            if (tutorialTaskBarActive)
            {
                OnHideTaskHolderHint();
            }

            Cursor.visible = false;
        }
    }

    #endregion

    /// <summary>
    /// Banner animation runs before the disabledInteraction and input checks, so banners keep
    /// moving and expiring while interaction is blocked.
    /// </summary>
    void Update()
    {
        if (MenuController.Instance == null)
        {
            return;
        }

        OnCheckCompletedDrop();

        if (disabledInteraction)
        {
            return;
        }

        if (MenuController.Instance.currentMenuStep == menuStep.GamePlay)
        {
            if (!GameLogic.IsInputEnabled)
            {
                return;
            }

            // The Tasks key toggles the list and ends the frame, so that press is not also read as
            // navigation or as the any-key close below.
            if (InputController.isButtonDown(KeyFunction.Tasks))
            {
                OnShowHideTaskBar(!taskTabVisible);
                return;
            }

            if (!taskTabVisible)
            {
                if (visibleTaskIDs.Count > 0)
                {
                    // Left and right wrap around: with three visible tasks, left from index 0 goes
                    // to 2 and right from 2 goes to 0.
                    if (InputController.isNavigationLeftPressed)
                    {
                        if (currentTaskIndex - 1 < 0)
                        {
                            currentTaskIndex = visibleTaskIDs.Count - 1;
                        }
                        else
                        {
                            currentTaskIndex--;
                        }
                        OnShowTaskHint(visibleTaskIDs[currentTaskIndex]);
                    }
                    else if (InputController.isNavigationRightPressed)
                    {

                        if (currentTaskIndex + 1 < visibleTaskIDs.Count)
                        {
                            currentTaskIndex++;
                        }
                        else
                        {
                            currentTaskIndex = 0;
                        }
                        OnShowTaskHint(visibleTaskIDs[currentTaskIndex]);
                    }
                    else
                    {
                        // Any other button press closes the open list.
                        if (InputController.isAnyButtonDown
                            && !InputController.isNavigationLeftPressed && !InputController.isNavigationRightPressed)
                        {
                            OnShowHideTaskBar(true);
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region TaskItems.

    /// <summary>
    /// Binds TaskInfo to a slot: it sets the icon, the main-or-side badge, an optional counter, and
    /// the localized hint text with the highlight colour for its kind, then shows the slot.
    /// </summary>
    private void OnAssignTask(TaskItem dummyTask, TaskInfo data)
    {
        dummyTask.data = data;
        dummyTask.isAssigned = true;
        dummyTask.icon.sprite = data.icon;

        dummyTask.mainTaskIcon.SetActive(data.isMain);
        dummyTask.sideTaskIcon.SetActive(!data.isMain);

        // A counter appears only for summing tasks that need more than one unit. For example,
        // amountReq 5 starts as "0/5", while a task with amountReq 1 or a non-summing task shows
        // no counter.
        if (data.amountReq > 1 && data.sumAmount)
        {
            dummyTask.counter.SetActive(true);
            dummyTask.counterText.text = "0/" + data.amountReq;
        }
        else
        {
            dummyTask.counter.SetActive(false);
        }

        if (dummyTask.hintHolder != null)
        {
            LocalizationManager.OnSetValue(dummyTask.hintHolder.textField, data.desc, LanguageFontStyle.none);
            dummyTask.hintHolder.fadeColor = data.isMain ? mainTaskHigh : sideTaskHigh;
        }

        dummyTask.isVisible = true;
        dummyTask.holder.SetActive(true);

        // The slot's own ID is added, as OnShowTaskHint and OnTaskCompleted match these against
        // TaskItem.taskID.
        visibleTaskIDs.Add(dummyTask.taskID);

        // Any newly assigned task hides the all-done label.
        allTasksCompleted.SetActive(false);
    }

    /// <summary>
    /// A sortingIndex of -1 takes the first unassigned slot; any other value writes straight into
    /// that slot index, replacing what it held, and must be inside the list. The total is
    /// incremented before the search, so with no free slot the task still counts toward
    /// TaskCounter's total but is not shown.
    /// </summary>
    public void OnAddTaskToList(TaskInfo data)
    {
        int loadIndex = data.sortingIndex;

        totalTasksToComplete += 1;

        if (loadIndex == -1)
        {
            for (int i = 0; i < availableTaskItems.Count; i++)
            {
                if (!availableTaskItems[i].isAssigned)
                {
                    OnAssignTask(availableTaskItems[i], data);
                    break;
                }
            }
        }
        else
        {
            OnAssignTask(availableTaskItems[loadIndex], data);
        }

        OnRealignTasks();
    }

    public int OnGetCollectedSecretCount()
    {
        return 0;
    }

    /// <summary>
    /// Counts slots that hold a task; this can be lower than totalTasksToComplete when tasks ran
    /// out of slots.
    /// </summary>
    public int OnGetTotalTaskCount()
    {
        int taskCount = 0;

        for (int i = 0; i < availableTaskItems.Count; i++)
        {
            if (availableTaskItems[i].isAssigned)
            {
                taskCount += 1;
            }
        }

        return taskCount;
    }

    /// <summary>
    /// Counts assigned slots whose task is main and completed; the side variant below is the same
    /// test with isMain negated.
    /// </summary>
    public int OnGetMainTaskCompletedCount()
    {
        TaskItem tempItem = null;

        int totalMainTasks = 0;

        for (int i = 0; i < availableTaskItems.Count; i++)
        {
            tempItem = availableTaskItems[i];

            if (tempItem.isAssigned && tempItem.data.isMain && tempItem.isCompleted)
            {
                totalMainTasks++;
            }
        }
        return totalMainTasks;
    }

    public int OnGetSideTaskCompletedCount()
    {
        TaskItem tempItem = null;

        int totalSideTask = 0;

        for (int i = 0; i < availableTaskItems.Count; i++)
        {
            tempItem = availableTaskItems[i];

            if (tempItem.isAssigned && !tempItem.data.isMain && tempItem.isCompleted)
            {
                totalSideTask++;
            }
        }

        return totalSideTask;
    }

    /// <summary>
    /// Expects the caller to have already set isCompleted. Finds the first slot whose data has the
    /// same id, hides it and counts one completion. If no slot matches, the completion count and
    /// visible list stay unchanged, but signs, sound, counter text and banner still run.
    /// </summary>
    private void OnTaskCompleted(TaskInfo completedInfo)
    {
        TaskItem tempItem = null;
        int tempID = -1;
        for (int i = 0; i < availableTaskItems.Count; i++)
        {
            tempItem = availableTaskItems[i];
            if (tempItem.data != null && tempItem.data.id == completedInfo.id)
            {
                tempItem.isVisible = false;
                tempItem.holder.SetActive(false);

                tempID = tempItem.taskID;

                currentTasksCompleted += 1;
                break;
            }
        }

        // Resetting to 0 keeps currentTaskIndex inside the shortened visibleTaskIDs, which the
        // open-list navigation indexes directly.
        currentTaskIndex = 0;

        if (tempID != -1)
        {
            visibleTaskIDs.Remove(tempID);
        }

        // With no task left, the tutorial tab is force-hidden if active, the all-done label
        // appears, and every slot's hint text is scaled to zero so no hint can show.
        if (visibleTaskIDs.Count <= 0)
        {
            if (tutorialTabActive)
            {
                OnForceHideTutorial();
            }
            allTasksCompleted.SetActive(true);

            foreach (TaskItem hintItem in availableTaskItems)
            {
                hintItem.hintHolder.textField.transform.localScale = Vector3.zero;
            }
        }

        // Every TaskSignLogic in the scene is notified with the task's type and id, found by a
        // scene search on each completion.
        foreach (TaskSignLogic sign in FindObjectsOfType<TaskSignLogic>())
        {
            sign.OnTaskCompleted(completedInfo.type, completedInfo.id);
        }

        AudioManager.instance.OnPlaySound(SoundType.TaskCompleted, 0f);

        OnRealignTasks();
        OnDropCompletedTask(completedInfo);
    }

    [HideInInspector]
    public bool disabledInteraction;

    #endregion

    #region Drop Logic.

    /// <summary>
    /// Row i aims at y = -90 - 90·i, so rows 0, 1 and 2 aim at -90, -180 and -270. A new banner is
    /// inserted at index 0 with targetY 0, so the next frame slides it to -90 and every older
    /// banner moves down one row.
    /// </summary>
    private void OnCheckCompletedDrop()
    {
        for (int i = 0; i < dropedTaskList.Count; i++)
        {
            int targetY = (i * -90) - 90;

            if (dropedTaskList[i].targetY != targetY)
            {
                dropedTaskList[i].targetY = targetY;
                LeanTween.moveY(dropedTaskList[i].baseHolder, targetY, 0.3f).setEase(LeanTweenType.easeInOutSine);
            }

            // showTime starts at 3 seconds and drops by frame time each frame. The fade starts in
            // the frame it first reaches zero, and the > 0 guard keeps it from starting again.
            if (dropedTaskList[i].showTime > 0f)
            {
                dropedTaskList[i].showTime -= Time.deltaTime;

                if (dropedTaskList[i].showTime <= 0f)
                {
                    LeanTween.alphaCanvas(dropedTaskList[i].canvasGroup, 0f, 0.3f).setOnComplete(OnRemoveLastCompleted);
                }
            }
        }
    }

    /// <summary>
    /// Uses the first icon entry whose type matches; with no match it falls back to entry 0, so
    /// specialIcons must not be empty. The banner carries neither a main nor a side badge.
    /// </summary>
    public void OnShowSpecial(string _text, SpecSpriteType _type)
    {
        int specialIndex = 0;

        for (int i = 0; i < specialIcons.Count; i++)
        {
            if (specialIcons[i].type == _type)
            {
                specialIndex = i;
                break;
            }
        }

        OnDropSideInformation(_text, specialIcons[specialIndex].icon, false, false);
    }

    /// <summary>
    /// Builds a banner from the prefab by child position: child 0 is the base and child 1 the text.
    /// Under the base, child 0 is the long bar, 1 the icon image, 2 and 3 the main and side badges,
    /// and 4 the flash. Reordering the prefab's children changes which objects these lines drive.
    /// </summary>
    private void OnDropSideInformation(string text, Sprite icon, bool isMain, bool isSide)
    {
        GameObject completedItem = Instantiate(CompletedTaskPref, CompletedTaskHolder, false);

        RectTransform target = completedItem.GetComponent<RectTransform>();

        Transform itemBase = completedItem.transform.GetChild(0);
        Transform itemText = completedItem.transform.GetChild(1);
        Transform itemLongBar = itemBase.GetChild(0);
        Transform itemFlash = itemBase.GetChild(4);

        Image iconIMG = itemBase.GetChild(1).GetComponent<Image>();
        GameObject iconMain = itemBase.GetChild(2).gameObject;
        GameObject iconSide = itemBase.GetChild(3).gameObject;

        LocalizationManager.OnSetValue(itemText.GetComponent<TextMeshProUGUI>(), text, LanguageFontStyle.outline);

        iconIMG.sprite = icon;

        // isMain wins when both flags are set; with neither flag set, both badges are hidden.
        if (isMain)
        {
            iconMain.SetActive(true);
            iconSide.SetActive(false);
        }
        else
        {
            if (isSide)
            {
                iconMain.SetActive(false);
                iconSide.SetActive(true);
            }
            else
            {
                iconMain.SetActive(false);
                iconSide.SetActive(false);
            }
        }

        // INIT
        completedItem.transform.GetChild(0).localScale = new Vector3(0f, 0f, 1);
        completedItem.transform.GetChild(1).localScale = new Vector3(0f, 1f, 1);

        // The base grows in width over 0.5 s, then to a y scale of -0.8 from 0.2 s, so it ends
        // mirrored vertically; the text widens from 0.4 s.
        LeanTween.scaleX(itemBase.gameObject, 0.8f, 0.5f).setEase(LeanTweenType.easeOutBack).setDelay(0f);
        LeanTween.scaleY(itemBase.gameObject, -0.8f, 0.3f).setEase(LeanTweenType.easeOutBack).setDelay(0.2f);
        LeanTween.scale(itemText.gameObject, new Vector3(1f, 1f, 1f), 0.3f).setEase(LeanTweenType.easeOutBack).setDelay(0.4f);

        // The flash shrinks from 1.5 to 1 with the same negative y sign as the base, and fades in
        // from 0.3 s.
        itemFlash.localScale = new Vector3(1.5f, -1.5f, 1f);
        LeanTween.scale(itemFlash.gameObject, new Vector3(1f, -1f, 1f), 0.4f).setEase(LeanTweenType.easeOutBack).setDelay(0.3f);
        LeanTween.alpha(itemFlash.GetComponent<RectTransform>(), 1f, 0.2f).setDelay(0.3f);

        // The long bar starts transparent at 0.8 scale, grows to 1.1 from 0.5 s, and settles to
        // 1.025 from 0.8 s, the moment the first scale tween ends.
        itemLongBar.localScale = new Vector3(0.8f, 0.8f, 1f);
        itemLongBar.GetComponent<Image>().color = new Color32(170, 255, 0, 0);
        LeanTween.scale(itemLongBar.gameObject, new Vector3(1.1f, 1.1f, 1f), 0.3f).setEase(LeanTweenType.easeOutBack).setDelay(0.5f);
        LeanTween.scale(itemLongBar.gameObject, new Vector3(1.025f, 1.025f, 1f), 0.3f).setEase(LeanTweenType.easeOutBack).setDelay(0.8f);
        LeanTween.alpha(itemLongBar.GetComponent<RectTransform>(), 1f, 0.2f).setDelay(0.5f);

        // targetY 0 differs from every row target, which makes OnCheckCompletedDrop start the
        // slide on the next frame.
        DropTaskItem dropItem = new DropTaskItem();
        dropItem.baseHolder = target;
        dropItem.canvasGroup = completedItem.GetComponent<CanvasGroup>();
        dropItem.targetY = 0;

        completedItem.SetActive(true);
        dropedTaskList.Insert(0, dropItem);
    }

    /// <summary>
    /// Completed tasks always show exactly one badge, since isSide is passed as the opposite of
    /// isMain.
    /// </summary>
    private void OnDropCompletedTask(TaskInfo data)
    {
        OnDropSideInformation(data.desc, data.icon, data.isMain, !data.isMain);
    }

    /// <summary>
    /// Destroys and removes the last list entry, the oldest banner, each time a fade finishes.
    /// </summary>
    private void OnRemoveLastCompleted()
    {
        Destroy(dropedTaskList[dropedTaskList.Count - 1].baseHolder.gameObject);
        dropedTaskList.RemoveAt(dropedTaskList.Count - 1);
    }
    #endregion

    #region TaskBar Logic.

    /// <summary>
    /// Writes completed over total; for example, "2/5" after two of five added tasks finish.
    /// </summary>
    private void OnRealignTasks()
    {
        TaskCounter.text = currentTasksCompleted + "/" + totalTasksToComplete;
    }

    #endregion

    #region Tutorial

    /// <summary>
    /// Like OnDisableTabHint but without starting the task-holder step. It also hides the
    /// tutorial's follow object, cancels the bump loop and tab tweens, scales the tab parts out,
    /// and deactivates the holder at 0.3 s.
    /// </summary>
    private void OnForceHideTutorial()
    {
        Level_00_Tutorial.Instance.OnForceHideObjectFollow();

        tutorialTabActive = false;

        if (_tweenTabHintBump != null)
        {
            LeanTween.cancel(_tweenTabHintBump.id);
            _tweenTabHintBump = null;
        }

        LeanTween.cancel(TutorialTab);
        LeanTween.cancel(TutorialTabHint);
        LeanTween.cancel(TutorialTabButton.gameObject);

        LeanTween.scale(TutorialTabButton.gameObject, Vector3.zero, 0.25f).setEase(LeanTweenType.easeOutBack);
        LeanTween.scale(TutorialTabHint, Vector3.zero, 0.25f).setEase(LeanTweenType.easeOutBack).setDelay(0.1f);
        LeanTween.scale(TutorialTab, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack);
        LeanTween.delayedCall(0.3f, () =>
        {
            TutorialTabHolder.SetActive(false);
        });
    }


    /// <summary>
    /// Coroutine that re-enables task completion, slides the quick bar in, and shows the tab hint
    /// after 0.5 s. Interaction is re-enabled and tutorialTabActive is set only after that wait.
    /// </summary>
    public IEnumerator ShowTaskTabHint()
    {
        blockedComplete = false;

        LeanTween.move(QuickTaskBar, new Vector3(50f, -50f, 0f), 0.25f).setEase(LeanTweenType.easeOutBack);
        AudioManager.instance.OnPlaySound(SoundType.TabActivate, 0f);

        yield return new WaitForSeconds(0.5f);
        OnActivateTabHint();

        disabledInteraction = false;
        tutorialTabActive = true;
    }

    /// <summary>
    /// Scales the tab parts in with small staggers and starts the bump loop one second later.
    /// </summary>
    private void OnActivateTabHint()
    {
        TutorialTabHolder.SetActive(true);
        LeanTween.scale(TutorialTab, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack).setDelay(0.1f);
        LeanTween.scale(TutorialTabHint, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack).setDelay(0.2f);
        LeanTween.scale(TutorialTabButton.gameObject, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack).setDelay(0.1f);

        _tweenTabHintBump = LeanTween.delayedCall(1f, OnBumpTabHint);
    }

    /// <summary>
    /// Pulses the key prompt to 1.1 and back once, then reschedules itself every 2 s. The handle
    /// always points at the next pending call, so cancelling it stops the chain.
    /// </summary>
    private void OnBumpTabHint()
    {
        _tweenTabHintBump = null;
        LeanTween.scale(TutorialTabButton.gameObject, new Vector3(1.1f, 1.1f, 1f), 0.2f).setEase(LeanTweenType.easeInOutSine).setLoopPingPong(1);
        _tweenTabHintBump = LeanTween.delayedCall(2f, OnBumpTabHint);
    }

    /// <summary>
    /// Runs when the list is first opened during the tutorial. It hides the tab hint the same way
    /// OnForceHideTutorial does, then starts ShowTaskHolderHint to point at tasks in the opened
    /// list.
    /// </summary>
    private void OnDisableTabHint()
    {
        tutorialTabActive = false;

        if (_tweenTabHintBump != null)
        {
            LeanTween.cancel(_tweenTabHintBump.id);
            _tweenTabHintBump = null;
        }

        LeanTween.cancel(TutorialTab);
        LeanTween.cancel(TutorialTabHint);
        LeanTween.cancel(TutorialTabButton.gameObject);

        LeanTween.scale(TutorialTabButton.gameObject, Vector3.zero, 0.25f).setEase(LeanTweenType.easeOutBack);
        LeanTween.scale(TutorialTabHint, Vector3.zero, 0.25f).setEase(LeanTweenType.easeOutBack);
        LeanTween.scale(TutorialTab, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack);
        LeanTween.delayedCall(0.3f, () =>
        {
            TutorialTabHolder.SetActive(false);
        });

        StartCoroutine(ShowTaskHolderHint());
    }

    /// <summary>
    /// Blocks interaction for the 0.6 s it takes to show the markers and advance the tutorial to
    /// HideTasks. Update returns early meanwhile, so the list cannot be toggled mid-setup.
    /// </summary>
    public IEnumerator ShowTaskHolderHint()
    {
        disabledInteraction = true;
        Level_00_Tutorial.Instance.OnForceHideObjectFollow();

        tutorialTaskBarActive = true;
        yield return new WaitForSeconds(0.3f);
        OnActivateTaskHolderHint();
        yield return new WaitForSeconds(0.3f);
        Level_00_Tutorial.Instance.OnShowTutorialStep(Level_00_Tutorial.TutorialStep.HideTasks);
        disabledInteraction = false;
    }

    /// <summary>
    /// Runs at most once per OnSetAlphaTasks, guarded by tutorialWaitSideMove. It restores full
    /// alpha on visible slots and collapses the navigation hint. The loop indexes
    /// availableTaskItems up to totalTasksToComplete, so the pool must hold at least that many
    /// slots.
    /// </summary>
    private void OnFadeBackAlphaTasks()
    {
        CanvasGroup tempGroup;

        if (tutorialWaitSideMove == false) return;
        tutorialWaitSideMove = false;

        for (int i = 0; i < totalTasksToComplete; i++)
        {
            if (availableTaskItems[i].isVisible)
            {
                tempGroup = availableTaskItems[i].holder.GetComponent<CanvasGroup>();

                if (tempGroup != null)
                {
                    LeanTween.cancel(tempGroup.gameObject);
                    LeanTween.alphaCanvas(tempGroup, 1f, 0.3f).setEase(LeanTweenType.easeInSine);
                }
            }
        }

        LeanTween.cancel(TutorialTaskButtonHint);
        LeanTween.scale(TutorialTaskButtonHint, new Vector3(1f, 0f, 1f), 0.3f).setEase(LeanTweenType.easeInBack);
    }

    /// <summary>
    /// Dims visible slots to 0.2 alpha and starts waiting for the player to select another task.
    /// </summary>
    private void OnSetAlphaTasks()
    {
        CanvasGroup tempGroup;

        tutorialWaitSideMove = true;

        for (int i = 0; i < totalTasksToComplete; i++)
        {
            if (availableTaskItems[i].isVisible)
            {
                tempGroup = availableTaskItems[i].holder.GetComponent<CanvasGroup>();

                if (tempGroup != null)
                {
                    LeanTween.alphaCanvas(tempGroup, 0.2f, 0.3f).setEase(LeanTweenType.easeInSine);
                }
            }
        }
    }

    /// <summary>
    /// Picks the first visible main task and the last visible side task; for example, slots [main,
    /// side, main, side] give mainIndex 0 and sideIndex 3. Each marker moves onto its slot, then
    /// text, arrow and circle fill appear in sequence (main from 0 s, side from 0.5 s). Each circle
    /// then pulses until OnHideTaskHolderHint cancels it, and a kind with no visible task gets no
    /// marker.
    /// </summary>
    private void OnActivateTaskHolderHint()
    {
        // Returns if the task-holder step already ended before the 0.3 s wait in
        // ShowTaskHolderHint finished.
        if (!tutorialTaskBarActive) return;

        int sideIndex = -1;
        int mainIndex = -1;

        OnSetAlphaTasks();

        TutorialTaskHolder.SetActive(true);

        for (int i = 0; i < totalTasksToComplete; i++)
        {
            if (availableTaskItems[i].isVisible)
            {
                if (mainIndex == -1 && availableTaskItems[i].data.isMain)
                {
                    mainIndex = i;

                }
                else
                {
                    if (!availableTaskItems[i].data.isMain && i > sideIndex)
                    {
                        sideIndex = i;
                    }
                }
            }
        }

        if (mainIndex != -1)
        {
            TutorialTMHolder.position = availableTaskItems[mainIndex].holder.transform.position;

            LeanTween.scale(TutorialTMText, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack).setDelay(0f);
            LeanTween.scale(TutorialTMArrow, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack).setDelay(0.25f);

            LeanTween.value(gameObject, (float valueA) =>
            {
                TutorialTMCircle.fillAmount = valueA;
            }, 0f, 1f, 0.3f).setDelay(0.5f).setOnComplete(() =>
            {
                LeanTween.scale(TutorialTMCircle.gameObject, new Vector3(1.1f, 1.1f, 1f), 0.8f).setEase(LeanTweenType.easeOutSine).setLoopPingPong();
            });
        }

        if (sideIndex != -1)
        {
            TutorialTSHolder.position = availableTaskItems[sideIndex].holder.transform.position;

            LeanTween.scale(TutorialTSText, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack).setDelay(0.5f);
            LeanTween.scale(TutorialTSArrow, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack).setDelay(0.75f);

            LeanTween.value(gameObject, (float valueB) =>
            {
                TutorialTSCircle.fillAmount = valueB;
            }, 0f, 1f, 0.3f).setDelay(1f).setOnComplete(() =>
            {
                LeanTween.scale(TutorialTSCircle.gameObject, new Vector3(1.1f, 1.1f, 1f), 0.8f).setEase(LeanTweenType.easeOutSine).setLoopPingPong();
            });
        }

        LeanTween.scale(TutorialTaskButtonHint, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack);
    }

    /// <summary>
    /// Ends the task-holder step: it restores task alpha, cancels marker tweens including the
    /// pulses, and collapses the markers in a 0.4 s stagger. It then deactivates the holder after 1
    /// s and moves the tutorial on to ShowBallPick.
    /// </summary>
    private void OnHideTaskHolderHint()
    {
        tutorialTaskBarActive = false;
        OnFadeBackAlphaTasks();

        LeanTween.cancel(TutorialTMText);
        LeanTween.cancel(TutorialTMArrow);
        LeanTween.cancel(TutorialTMCircle.gameObject);

        LeanTween.cancel(TutorialTSText);
        LeanTween.cancel(TutorialTSArrow);
        LeanTween.cancel(TutorialTSCircle.gameObject);

        LeanTween.scale(TutorialTMText, new Vector3(0f, 1f, 1f), 0.3f).setEase(LeanTweenType.easeInBack);
        LeanTween.scale(TutorialTMArrow, Vector3.zero, 0.3f).setEase(LeanTweenType.easeInBack).setDelay(0.2f);
        LeanTween.scale(TutorialTMCircle.gameObject, Vector3.zero, 0.3f).setEase(LeanTweenType.easeInBack).setDelay(0.4f);

        LeanTween.scale(TutorialTSText, new Vector3(0f, 1f, 1f), 0.3f).setEase(LeanTweenType.easeInBack);
        LeanTween.scale(TutorialTSArrow, Vector3.zero, 0.3f).setEase(LeanTweenType.easeInBack).setDelay(0.2f);
        LeanTween.scale(TutorialTSCircle.gameObject, Vector3.zero, 0.3f).setEase(LeanTweenType.easeInBack).setDelay(0.4f);
   
        LeanTween.delayedCall(1f, () =>
        {
            TutorialTaskHolder.SetActive(false);
        });

        Level_00_Tutorial.Instance.OnShowTutorialStep(Level_00_Tutorial.TutorialStep.ShowBallPick);
    }

    /// <summary>
    /// Cancels the pending bump call so the self-rescheduling loop does not run on a destroyed
    /// controller.
    /// </summary>
    private void OnDestroy()
    {
        if (_tweenTabHintBump != null)
        {
            LeanTween.cancel(_tweenTabHintBump.id);
            _tweenTabHintBump = null;
        }
    }

    #endregion

    #region Level Loader.

    /// <summary>
    /// Clears every slot's assignment, then requests the level's task count and adds each non-null
    /// task in index order, so with sortingIndex -1 earlier tasks take earlier free slots. Does
    /// nothing when no MenuController exists.
    /// </summary>
    private void PrepeareAvailableTasks()
    {
        if (MenuController.Instance == null)
        {
            return;
        }

        int currentZoneIndex = MenuController.Instance.currentZoneIndex;
        int currentLevelIndex = MenuController.Instance.currentLevelIndex;

        int totalTaskCount;
        TaskInfo levelTask;

        for (int i = 0; i < availableTaskItems.Count; i++)
        {
            availableTaskItems[i].isAssigned = false;
            availableTaskItems[i].data = null;
        }

        // Zone 0 level 0 starts with completion blocked until ShowTaskTabHint clears it.
        if (currentZoneIndex == 0 && currentLevelIndex == 0)
        {
            blockedComplete = true;
        }

        totalTaskCount = LevelDataManager.instance.OnGetZoneLevelTaskCount(currentZoneIndex, currentLevelIndex);
        levelTask = null;

        for (int i = 0; i < totalTaskCount; i++)
        {
            levelTask = LevelDataManager.instance.OnGetLevelTask(currentZoneIndex, currentLevelIndex, i);

            if (levelTask != null)
            {
                OnAddTaskToList(levelTask);
            }
        }
    }

    #endregion

    #region External Logic.

    /// <summary>
    /// Returns the isCompleted flag of the first slot matching type and objType whose progress has
    /// reached amount. Matching slots below amount are skipped, and the result is false when none
    /// qualifies.
    /// </summary>
    public bool isTaskCompleted(TaskType type, float amount, TaskObjectType objType = TaskObjectType.None)
    {
        foreach (TaskItem item in availableTaskItems)
        {
            if (item.data != null && item.data.type == type && item.data.objType == objType)
            {
                if (item.currentAmount >= amount)
                {
                    return item.isCompleted;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// This is the task invoker, lite event.
    /// </summary>

    public void OnCompletedTask(TaskType type, float amount, TaskObjectType objType = TaskObjectType.None)
    {
        // Blocked reports are dropped entirely rather than queued, and no TaskData receives them
        // either.
        if (blockedComplete)
        {
            return;
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("Completed Task with type [" + type + "] & amount[" + amount + "]");
        }

        // Every TaskData in the scene receives type and amount, whether or not any slot matches.
        foreach (TaskData taskData in FindObjectsOfType<TaskData>())
        {
            taskData.OnTaskTypeCompleted(type, amount);
        }

        for (int i = 0; i < availableTaskItems.Count; i++)
        {
            if (availableTaskItems[i].isVisible && !availableTaskItems[i].isCompleted)
            {
                if (availableTaskItems[i].data.type == type)
                {
                    if (availableTaskItems[i].data.objType == objType)
                    {
                        // Summing tasks accumulate reports, while others keep only the latest
                        // amount. With amountReq 5 and sumAmount, reports of 2 and 3 give 2 then 5
                        // and complete; without sumAmount, a report of 4 leaves 4 and does not
                        // complete.
                        if (availableTaskItems[i].data.sumAmount)
                        {
                            availableTaskItems[i].currentAmount += amount;
                        }
                        else
                        {
                            availableTaskItems[i].currentAmount = amount;
                        }
                    }

                    // The threshold test sits inside the type match but outside the objType match,
                    // so a same-type slot with a different objType is re-tested against its
                    // unchanged amount.
                    if (availableTaskItems[i].currentAmount >= availableTaskItems[i].data.amountReq)
                    {
                        availableTaskItems[i].isCompleted = true;

                        OnTaskCompleted(availableTaskItems[i].data);
                    }
                    else
                    {
                        // Only slots that showed a counter at assignment get a text update, such
                        // as "3/5".
                        if (availableTaskItems[i].counter.activeSelf)
                        {
                            availableTaskItems[i].counterText.text =
                            availableTaskItems[i].currentAmount + "/" + availableTaskItems[i].data.amountReq;
                        }
                    }
                }
            }
        }
    }

    #endregion
}
