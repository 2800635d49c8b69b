using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Drives level 4's office window cycle, robot rescue, generator slot, exit door countdown, barrel
/// ride and parkour tasks, each reporting its own task to TaskController.
/// </summary>
public class Level_04 : Level_Base
{
    // ========== S I D E   W I N D O W

    [Header("Office")]
    [SerializeField] private GameObject OfficeSideWindow;
    [SerializeField] private Animator officeWindowAnim;

    private bool officeBlinkEnabled = false;
    private bool officeSecurityEnabled = true;
    /// <summary>
    /// Seconds the window stays hidden between cycles. The wait starts at 1, so the first blink
    /// fires on the very first frame.
    /// </summary>
    private float officeTimeToEnter = 3f;
    private float officeTimeToWait = 1f;

    // ========== R O B O T   S A V E

    [Header("Robot Save")]
    [SerializeField] private GameAI robotToSave;
    [Space(5)]
    [SerializeField] private BigGlassBreak robotIceToBreak;
    [SerializeField] private int robotToSavePartsToComplete = 2;

    private int robotToSaveCurrentProgress = 0;

    // ========== P O W E R   G E N E R A T O R

    [Header("Power Generator")]
    [SerializeField] private ItemConverter converterHub;
    [SerializeField] private Transform generatorTargetTransform;

    private GameObject generatorCurrentObj = null;
    private bool generatorGeneratePower = false;

    // ========== E X I T

    [SerializeField] private DoorLogic_Scale exitDoorHolder;
    [Space(5)]
    [SerializeField] private CameraWallSwitch exitCameraWallSwitch;

    private bool exitDoorProcessing = false;

    // ========== B I G   B A R R E L

    [Header("Maze Floor")]
    [SerializeField] private List<TextMeshPro> listOfTextCounters = new List<TextMeshPro>();

    private bool didCompleteBarrelRoll = false;
    private Transform barrelToFollow = null;

    // ========== B A R R E L   R O O M

    [Header("Barrel Room")]
    [SerializeField] private List<GameObject> barrelRoomGates = new List<GameObject>();

    [SerializeField] private Transform barrelTriggerWhoFollow;

    private bool barrelPowerActive = true;
    private int barrelJumps = 0;
    private float barrelDistance = 0f;
    private Vector3 barrelLastVec = Vector3.zero;
    private Vector3 barrelPositionVec = Vector3.zero;
    private Vector3 barrelRollVec = Vector3.zero;
    private Quaternion barrelRollQuaternion = Quaternion.identity;

    // ========== T H E   P A R K O U R

    private List<int> parkourTouchedList = new List<int>();
    private int parkourReqTouches = 3;
    private bool parkourCompleted = false;

    // ========== B A S E

    public override void Awake()
    {
        base.Awake();

        GameLogic.IsInputEnabled = true;

        if (MenuController.Instance)
        {
            MenuController.Instance.currentLevelIndex = 4;
            MenuController.Instance.currentZoneIndex = 0;
        }
    }

    public override void Start()
    {
        base.Start();

        OnInitRobots();
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // Pairs with the subscription in OnEnable, so ground hits stop reaching this level once it
        // is disabled.
        GameLogic.Instance.OnGetMainPlayer.OnPlayerHitGround -= OnCheckPlayerHitGround;
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // OnEnable runs before Start, so GameLogic.Instance and its main player must already exist
        // when this level is enabled.
        GameLogic.Instance.OnGetMainPlayer.OnPlayerHitGround += OnCheckPlayerHitGround;
    }

    public override void Update()
    {
        base.Update();

        OnUpdateGenerator();

        OnUpdateSideWindow();
    }

    /// <summary>
    /// Cycle: the window is shown for officeTimeToWait seconds, blinks once the wait drops to 1 s
    /// or less, then is hidden for officeTimeToEnter seconds and reset.
    /// </summary>
    private void OnUpdateSideWindow()
    {
        if (!officeSecurityEnabled)
        {
            return;
        }

        if (officeTimeToWait > 0f)
        {
            officeTimeToWait -= Time.deltaTime;

            if (officeTimeToWait <= 1f && !officeBlinkEnabled)
            {
                // Blink window...
                officeBlinkEnabled = true;

                officeWindowAnim.SetTrigger("BlinkWindow");
            }
            else if (officeTimeToWait <= 0f)
            {
                OfficeSideWindow.SetActive(false);
            }
        }
        else
        {
            if (officeTimeToEnter > 0f)
            {
                officeTimeToEnter -= Time.deltaTime;
            }
            else
            {
                // Reset !!!
                officeBlinkEnabled = false;

                officeTimeToEnter = 3f;
                // The window is shown for 2 to 4 s per cycle, and the last second of that is the
                // blink.
                officeTimeToWait = Random.Range(2f, 4f);

                OfficeSideWindow.SetActive(true);

                officeWindowAnim.SetTrigger("ResetWindow");

            }
        }
    }

    // ========== O F F I C E   S I D E   W I N D O W

    public void OnDisableOfficeSecurity()
    {
        // Nothing sets the flag back, so the cycle stops for good and the window keeps whatever
        // state "DisableAll" leaves it in.
        officeSecurityEnabled = false;

        officeWindowAnim.SetTrigger("DisableAll");
    }

    // ========== R O B O T   D I S M A N T L E

    public void OnCheckDismantle()
    {
        // With 2 parts to complete, progress goes 0.5 and then 1.0. With 0 parts the float
        // division gives infinity, so the first call unlocks.
        robotToSaveCurrentProgress++;

        robotToSave.robotUnlockProgress = ((float)robotToSaveCurrentProgress / (float)robotToSavePartsToComplete);

        // The OR keeps the robot unlocked once set, even if progress is later recalculated lower.
        robotToSave.robotIsUnlocked |= robotToSave.robotUnlockProgress >= 1f;

        if (robotToSave.robotIsUnlocked)
        {
            // Unlock robot !!!!

            robotIceToBreak.OnBreakGlass();

            TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Activate_3);
        }
    }

    // ========== R O B O T   S A V E   [ I N I T ]

    private void OnInitRobots()
    {
        // Add robot to save...
        GameLogic.Instance.OnAssignRobotToCards(robotToSave);
        robotToSave.isRobotAvailable = true;
    }


    // =====================================================================================
    // == P O W E R   G E N E R A T O R : 
    // =====================================================================================

    public void OnGeneratorPlaceEnter(GameObject obj)
    {
        // Only the most recent object is tracked, so an earlier object still inside the slot is
        // forgotten.
        generatorCurrentObj = obj;
    }

    public void OnGeneratorPlaceExit(GameObject obj)
    {
        // Another object leaving does not clear the one being tracked.
        if (generatorCurrentObj == obj)
        {
            generatorCurrentObj = null;
        }
    }

    private void OnUpdateGenerator()
    {
        // With no object tracked the power flag keeps its last value, so power stays on after a
        // placed object leaves the trigger.
        if (!generatorCurrentObj)
        {
            return;
        }

        // Within 0.175 units of the target counts as placed. The task is reported on each switch
        // from unpowered to powered, so it is sent again after the object is moved away and back.
        if (Vector3.Distance(generatorCurrentObj.transform.position, generatorTargetTransform.position) <= 0.175f)
        {
            if (!generatorGeneratePower)
            {
                generatorGeneratePower = true;

                TaskController.Instance.OnCompletedTask(TaskType.PLACE_OBJ_IN_PLACE, 1f, TaskObjectType.None);
            }
        }
        else
        {
            if (generatorGeneratePower)
            {
                generatorGeneratePower = false;
            }
        }
    }

    /// <summary>
    /// The converter only starts while the generator flag is set.
    /// </summary>
    public void OnActivateConverter()
    {
        if (Debug.isDebugBuild)
        {
            Debug.LogError("Has power:" + generatorGeneratePower.ToString());
        }
         
        if (generatorGeneratePower)
        {
            converterHub.OnStartConverter();
        }
    }

    public void OnActivateExitDoor()
    {
        // Stops a second countdown coroutine from starting while one is running.
        if (exitDoorProcessing)
        {
            return;
        }

        exitDoorProcessing = true;

        StartCoroutine(ProcessExitDoor());
    }

    private IEnumerator ProcessExitDoor()
    {
        yield return new WaitForEndOfFrame();

        exitDoorHolder.OnSetDoorState_Open();

        // Shows 10 down to 0 at one-second steps, so the door stays open about 10 s. Breaking at 0
        // closes the door without another one-second wait.
        for (int i = 10; i >= 0; i--)
        {
            foreach (var counter in listOfTextCounters)
            {
                counter.text = i.ToString();
            }

            if(i == 0)
            {
                break;
            }

            yield return new WaitForSeconds(1f);
        }

        exitDoorHolder.OnSetDoorState_Close();

        // "0" stays on the counters for 1 s after closing. The flag is cleared last, so the door
        // cannot be reactivated before the counters are blank.
        yield return new WaitForSeconds(1f);

        foreach (var counter in listOfTextCounters)
        {
            counter.text = string.Empty;
        }

        exitDoorProcessing = false;
    }

    // =====================================================================================
    // == B A R R E L   R O O M : 
    // =====================================================================================

    public void OnDisableBarrelRoomPower()
    {
        // Gates are only toggled when the power state actually changes.
        if (!barrelPowerActive)
        {
            return;
        }

        {
            barrelPowerActive = false;
            OnManageBarrelGates(barrelPowerActive);
        }
    }

    public void OnEnableBarrelPower()
    {
        if (barrelPowerActive)
        {
            return;
        }

        {
            barrelPowerActive = true;
            OnManageBarrelGates(barrelPowerActive);
        }
    }

    private void OnManageBarrelGates(bool active)
    {
        foreach (var gate in barrelRoomGates)
        {
            gate.SetActive(active);
        }
    }

    public void OnTriggerBarrelGround(GameObject hitObject)
    {
        // Landing on the barrel room ground turns the gates back on and throws away any ride
        // progress.
        OnEnableBarrelPower();

        // Cancel barrel area...
        OnCancelBarrelRoll();
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        // ================ B A R R E L
        if (barrelToFollow != null)
        {
            // The trigger rides 0.53 units above the barrel and copies only its yaw. X and z of
            // barrelRollVec are never set, so the trigger stays upright while the barrel rolls.
            barrelPositionVec = barrelToFollow.position;
            barrelPositionVec.y += 0.53f;

            barrelTriggerWhoFollow.position = barrelPositionVec;

            barrelRollVec.y = barrelToFollow.rotation.eulerAngles.y;

            barrelRollQuaternion = barrelTriggerWhoFollow.rotation;
            // Setting eulerAngles replaces the whole rotation, so the value copied from the
            // trigger is overwritten.
            barrelRollQuaternion.eulerAngles = barrelRollVec;

            barrelTriggerWhoFollow.rotation = barrelRollQuaternion;
        }
    }

    public void OnCheckPlayerHitGround(Collider[] colliders)
    {
        // After the ride is completed, ground hits no longer change the followed barrel.
        if (didCompleteBarrelRoll)
        {
            return;
        }

        if (colliders.Length == 0)
        {
            return;
        }

        // Only the first collider is checked. Its name must contain lower-case "barrel" to count.
        Collider newCol = colliders[0];

        bool updatedBarrel = false;

        if (newCol.name.Contains("barrel"))
        {
            // Landing again on the same barrel keeps the accumulated progress. A different barrel
            // or any other ground resets it.
            if (barrelToFollow != newCol.transform)
            {
                barrelToFollow = newCol.transform;

                // The start point is set here and moved on at each jump, so each jump adds the
                // step since the last one. Moving 4 units and then 4 more totals 8.
                barrelLastVec = barrelToFollow.position;

                updatedBarrel = true;
            }
        }
        else
        {
            barrelToFollow = null;
            updatedBarrel = true;
        }

        if(updatedBarrel)
        {
            barrelJumps = 0;
            barrelDistance = 0f;
        }
    }

    public void OnCancelBarrelRoll()
    {
        barrelJumps = 0;
        barrelDistance = 0f;
        barrelToFollow = null;
    }

    public void OnBarrelRoll_Enter()
    {
        if (barrelToFollow == null || didCompleteBarrelRoll)
        {
            return;
        }

        barrelDistance += Vector3.Distance(barrelLastVec, barrelToFollow.position);
        barrelLastVec = barrelToFollow.position;
        barrelJumps++;

        // Both conditions must hold, e.g. 12 units over 3 jumps completes, but 12 units over 2
        // jumps does not.
        if (barrelDistance >= 10f && barrelJumps >= 3)
        {
            didCompleteBarrelRoll = true;

            TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Action_2);
        }

        Debug.LogError("What jumped on barrel again [ Dist:"+ barrelDistance + " | Jumps:"+ barrelJumps + " ]");
    }

    // =====================================================================================
    // == L E V E L   T A S K S : 
    // =====================================================================================

    // ========== L E V E L   E X I T

    public void OnEnterExit()
    {
        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Action_1);

        // Hide walls visibility...
        exitCameraWallSwitch.OnManageSwitch(true);
    }

    public void OnPlayerEnterConverter()
    {
        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Action_3);
    }

    // ========== O F F I C E   V I E W I N G   R O O M

    public void OnPlayerEnterOfficeTask()
    {
        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.RoomEnter_1);
    }

    // ========== T H E   P A R K O U R

    public void OnParkour_A()
    {
        OnCheckParkour(1);
    }

    public void OnParkour_B()
    {
        OnCheckParkour(2);
    }

    public void OnParkour_C()
    {
        OnCheckParkour(3);
    }

    /// <summary>
    /// Ids 1 to 3 are each counted once. All 3 distinct touches are required before a ground hit
    /// clears them.
    /// </summary>
    private void OnCheckParkour(int id)
    {
        if(parkourCompleted)
        {
            return;
        }

        if(!parkourTouchedList.Contains(id))
        {
            parkourTouchedList.Add(id);
        }

        if (parkourTouchedList.Count >= parkourReqTouches)
        {
            OnCompleteParkourTask();
        }
    }

    private void OnCompleteParkourTask()
    {
        parkourCompleted = true;

        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.RoomEnter_2);
    }

    public void OnParkourGroundHit()
    {
        parkourTouchedList.Clear();
    }

}
