using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One configurable tutorial step. It stays inactive until OnEnableTutorial unlocks its
/// stepToLearn.
/// </summary>
[System.Serializable]
public class TutorialObject
{
    public bool canBeActivated;

    [Space]

    public GameObject highlightObject = null;
    public GameObject dehighlightObject = null;

    [Space]

    public TutorialStepToLearn stepToLearn = TutorialStepToLearn.None;
    public string hintString = "";
    public KeyFunction keyToDoAction = KeyFunction.Null;
    public TutorialActionType stepAction = TutorialActionType.None;
}

// ==========

public partial class Level_Base : MonoBehaviour
{
    /// <summary>
    /// The first level to wake claims Instance and later ones do not replace it.
    /// </summary>
    public static Level_Base Instance { get; private set; }

    [Space]
    [SerializeField]
    private Transform levelPhysicsBounds;

    [Space]
    [SerializeField]
    private List<TutorialObject> listOfTutorialSteps = new List<TutorialObject>();

    [HideInInspector]
    public bool didWeShowExit = false;
    [HideInInspector]
    public bool showingIntro = false;
    [HideInInspector]
    public bool didCompleteLevel = false;

    // ===== B A S E

    /// <summary>
    /// Before the scene start,
    /// this should used for preparing
    /// initalization of the level.
    /// </summary>
    public virtual void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        // Fix particles bug... (level death zone...)
        Vector3 cameraBounds_Pos = new Vector3(42f, 6f, 2f);
        Vector3 cameraBounds_Size = new Vector3(75f, 15f, 18f);

        // Without an assigned bounds transform the region is centred at (42, 6, 2) with size
        // 75x15x18, spanning x 4.5 to 79.5. The transform's localScale is used as the size, so
        // parent scaling is ignored.
        if (levelPhysicsBounds != null)
        {
            cameraBounds_Pos = levelPhysicsBounds.position;
            cameraBounds_Size = levelPhysicsBounds.localScale;
        }

        // Rebuilds the physics broadphase regions over these bounds with 8 subdivisions.
        Physics.RebuildBroadphaseRegions(new Bounds(cameraBounds_Pos, cameraBounds_Size), 8);

        //Restore Game Progress properties before level begin.
        if (GameProgress.Instance) {
            //Set variables
            Rigidbody robotHome = GameProgress.Instance.robotHomeRef.GetComponent<Rigidbody>();
            // The home robot's gravity is turned off before the level begins.
            robotHome.useGravity = false;

            //Disable save button from home
            GameObject saveGameButton = GameProgress.Instance.robotHomeRef.OnGetSaveRobotButton();
            // The save button is hidden in every level. Once any robot is saved, its collider is
            // disabled as well.
            if(saveGameButton != null) {
                saveGameButton.SetActive(false);

                //Save robot did saved and
                //The robot is no longer at home.
                if (GameProgress.Instance.didSaveRobot()) {
                    BoxCollider decisionBox = saveGameButton.GetComponent<BoxCollider>();
                    if (decisionBox != null) {
                        decisionBox.enabled = false;
                    }
                }
            }

            //First level info for intro if this is the
            //first time the game has been played.
            if(MenuController.Instance.currentLevelIndex == 0 && MenuController.Instance.currentZoneIndex == 0) {
                // The info object is destroyed only at level 0, zone 0 when robot (0,1) is not
                // saved.
                if (!GameProgress.Instance.didSaveRobot(0,1)) {
                    GameObject.Destroy(GameProgress.Instance.OnGetGameInfo);
                }
            }
        }

        //Background scale
        if(MenuController.Instance != null) {
            // Sky settings apply only when the menu, the settings and the background controller
            // all exist; otherwise the background is unchanged.
            SkySettings skySettings = MenuController.Instance.OnGetCurrentSkySettings();
            if(skySettings != null) {
                if(BackgroundController.Instance != null) {
                    BackgroundController.Instance.OnSetupBackgroundScale(
                        skySettings.skyLightColor,
                        skySettings.skyPointColor,
                        skySettings.skyAmbientColor
                    );

                    //Light intesity
                    BackgroundController.Instance.OnSetLightInfo(
                        skySettings.skyPointIntensity,
                        skySettings.skyAmbientIntensity
                    );
                }
            }
        }
    }

    /// <summary>
    /// When level scene has started.
    /// Level should be setup by now.
    /// </summary>
    public virtual void Start()
    {
        if (MenuController.Instance)
        {
            // Show GamePlay...
            MenuController.Instance.currentMenuStep = menuStep.GamePlay;

            // ========== Track scene...

            GameAnalytics.Instance.OnTrackEvent("LevelStarted",
                new Dictionary<string, object>
                {
                    { "ID", MenuController.Instance.currentLevelIndex },
                    { "ZoneID", MenuController.Instance.currentZoneIndex },
                });

            // ========== Check fix useless walk shoes...
            MenuController.Instance.GetComponentInChildren<PlayerOutfit>().OnRefreshOutfit();
        }

        // The cursor is hidden even without a menu, and OnDestroy shows it again.
        Cursor.visible = false;

        // PlayerLogic starts the timer on its first move; a PlayerMovement level is timed from here.
        if (GameLogic.Instance != null && GameLogic.Instance.OnGetMainPlayer != null)
        {
            GameLogic.Instance.OnStartLevelTimer();
        }
    }

    /// <summary>
    /// The level code which should be updated every frame.
    /// </summary>
    public virtual void Update()
    {

    }

    public virtual void FixedUpdate()
    {

    }

    public virtual void OnDestroy()
    {
        Cursor.visible = true;
    }

    public virtual void OnIntroCompleted()
    {

    }

    public virtual void OnEnable()
    {

    }

    public virtual void OnDisable()
    {

    }

    // ===== L E V E L   T A S K  &   T U T O R I A L
    public virtual void OnObjectHighlight(GameObject obj)
    {
        // The tutorial hooks do nothing unless a Level_Tutorial exists in the scene.
        if (Level_Tutorial.Instance != null)
        {
            OnCheckTutorial(TutorialActionType.Highlight, obj);
        }
    }

    public virtual void OnObjectDehighlight(GameObject obj)
    {
        if (Level_Tutorial.Instance != null)
        {
            OnCheckTutorial(TutorialActionType.Dehighlight, obj);
        }
    }

    public virtual void OnObjectPickedUp(GameObject obj)
    {
        if (Level_Tutorial.Instance != null)
        {
            OnCheckTutorial(TutorialActionType.Pickup, obj);
        }
    }

    public virtual void OnObjectActivated(GameObject obj)
    {
        if(Level_Tutorial.Instance != null)
        {
            OnCheckTutorial(TutorialActionType.Activate, obj);
        }
    }

    public virtual void OnObjectThrowAway(GameObject obj)
    {
        if (Level_Tutorial.Instance != null)
        {
            OnCheckTutorial(TutorialActionType.ThrowAway, obj);
        }
    }

    // =====================================================================================
    // == L E V E L   C O M P L E T E D :
    // =====================================================================================

    public void OnLevelCompleted()
    {
        // Repeat finish triggers are ignored, so progress is saved and tracked only once.
        if(didCompleteLevel)
        {
            return;
        }

        // Call complete level...
        didCompleteLevel = true;

        // Stop the timer...
        GameLogic.Instance.OnEndLevelTimer();

        // Show task bar...
        TaskController.Instance.OnShowHideTaskBar(true);

        // Hide tutorial...
        TaskController.Instance.OnHideTaskHint();

        // Disable any inputs...
        GameLogic.IsInputEnabled = false;

        // Get completed task count...
        int taskMain = TaskController.Instance.OnGetMainTaskCompletedCount();
        int taskSub = TaskController.Instance.OnGetSideTaskCompletedCount();

        // Main plus side tasks is the count passed to the save.
        int totalTask = taskMain + taskSub;
        int totalCount = TaskController.Instance.OnGetTotalTaskCount();

        int secretCount = TaskController.Instance.OnGetCollectedSecretCount();

        // Save progress...
        GameProgress.Instance.OnSaveProgress(MenuController.Instance.currentZoneIndex,
                                             MenuController.Instance.currentLevelIndex,
                                             true, totalTask);

        // show level completed...
        MenuController.Instance.OnShowLevelCompleted
            (GameLogic.Instance.totalTimeInLevel, taskSub, taskMain);

        // ========== Track complete level...

        GameAnalytics.Instance.OnTrackEvent("LevelCompleted", 
            new Dictionary<string, object> 
            {
                { "ID", MenuController.Instance.currentLevelIndex },
                { "ZoneID", MenuController.Instance.currentZoneIndex },

                { "MainTasks", taskMain },
                { "SubTasks", taskSub },

                { "Specials", secretCount },

                { "TimeTotal", GameLogic.Instance.totalTimeInLevel },
            });
    }

    // ===== L E V E L   T U T O R I A L : 

    public void OnEnableTutorial(TutorialStepToLearn unlockStep)
    {
        // Unlocks only the first locked step with this stepToLearn, so duplicate entries need
        // separate calls.
        foreach (var step in listOfTutorialSteps)
        {
            if (!step.canBeActivated && step.stepToLearn == unlockStep)
            {
                step.canBeActivated = true;

                // Run highlighting in case when player stands close to object...
                if (step.highlightObject != null && GameLogic.Instance.OnGetMainPlayer.ClosestObject)
                {
                    // The highlight event will not fire again while the player stays put, so it is
                    // replayed here for an object already closest.
                    if (step.highlightObject == GameLogic.Instance.OnGetMainPlayer.ClosestObject)
                    {
                        OnObjectHighlight(GameLogic.Instance.OnGetMainPlayer.ClosestObject);
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// The first unlocked step that matches wins. Highlight and dehighlight match by object, while
    /// other actions match on stepAction alone, whatever the object. With no match, any shown hint
    /// is hidden.
    /// </summary>
    private void OnCheckTutorial(TutorialActionType tutorialActionType, GameObject obj)
    {
        bool isResult = false;

        foreach (var step in listOfTutorialSteps)
        {
            if (step.canBeActivated)
            {
                if (tutorialActionType == TutorialActionType.Highlight)
                {
                    if (step.highlightObject != null)
                    {
                        if (obj == step.highlightObject)
                        {
                            isResult = true;
                        }
                    }
                }
                else
                {
                    if (tutorialActionType == TutorialActionType.Dehighlight)
                    {
                        if (step.dehighlightObject != null)
                        {
                            if (obj == step.dehighlightObject)
                            {
                                isResult = true;
                            }
                        }
                    }
                    else
                    {
                        if (step.stepAction == tutorialActionType)
                        {
                            isResult = true;
                        }
                    }
                }

                if (isResult)
                {
                    Level_Tutorial.Instance.OnCheckTutorial(step, tutorialActionType);
                    break;
                }
            }
        }

        if (!isResult)
        {
            Level_Tutorial.Instance.OnCancelTutorial();
        }
    }
}
