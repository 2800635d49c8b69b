/*
 * Runs one level's scripted puzzles: a laser beam that lights pipe contacts, a door raised while a
 * laser target has power, main gates that blast open and later close when fixed, a water pump, a
 * breakable glass grid, a floating vent, a robot lift, a spec box, flickering PC lights and a
 * robot helper that throws a box. Awake caches start positions before anything moves them. Start
 * launches the intro coroutine and sets up the subsystems, and Update ticks each subsystem every
 * frame. Public methods are entry points called from scene components, and many report finished
 * goals to TaskController. Several flows chain coroutines and LeanTween completion callbacks, so
 * flags such as waitForRTDoors and help_GateState block re-entry until a chain ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Homebrew;
using Rewired;
using TMPro;

public class Level_02 : Level_Base {

    [Header("Laser Feature")]
    [SerializeField] LayerMask laserMask = ~0;
    [SerializeField] Vector3 laserStartVec = Vector3.zero;
    /// <summary>
    /// Derived in Awake as laserStartVec moved 10 units along -z, which matches the 10-unit ray
    /// cast along Vector3.back. It is the drawn beam end when nothing is hit.
    /// </summary>
    Vector3 laserEndVec;
    [SerializeField] LineRenderer laserLR;

    RaycastHit laserStartHit;
    /// <summary>
    /// The PipeContact collider the beam currently touches, kept so its highlight can be switched
    /// off when the beam leaves it or moves to another contact.
    /// </summary>
    Collider currentHitCollider;

    [Header("Laser Door")]
    [SerializeField] Transform laserTargetDoor;
    [SerializeField] float laserTargetTopY;
    [SerializeField] float laserTargetBottomY;
    [SerializeField] float laserTargetSpeed = 1f;
    [SerializeField] Rigidbody robotHelpDoorSign;
    [SerializeField] Animator robotDoorAnimForSign;
    [SerializeField] Rigidbody robotHelpSignHoldPoint;
    [SerializeField] AudioSource audioMetalDoorOpen;
    [SerializeField] AudioSource audioMetalDoorOpenComplete;
    [SerializeField] AudioSource audioMetalDoorClose;
    [SerializeField] AudioSource audioMetalDoorBump;
    [SerializeField] List<AudioClip> audioClipsMetalDoorBump = new List<AudioClip>();
    /// <summary>
    /// Starts true so the door does not drive downward before the first power change.
    /// OnManageLaserTarget clears both reached flags to restart movement.
    /// </summary>
    bool doorBottomReached = true;
    /// <summary>
    /// The first sign bump comes after 5 seconds. Later bumps are spaced 3 to 8 seconds apart.
    /// </summary>
    float doorSignTimer = 5f;
    [Space (5f)]
    [SerializeField] MeshRenderer laserTargetRenderer;
    Material laserTargetMaterial;
    [SerializeField] Color laserTarget_OK;
    [SerializeField] Color laserTarget_FAIL;
    bool doorHasPower;
    bool doorTopReached;
    bool doorSignDroped;
    /// <summary>
    /// Working copy of the door position. Only its y is changed and written back, so x and z stay
    /// at the Awake snapshot.
    /// </summary>
    Vector3 laserDoorVec = Vector3.zero;

    [Header("Main Gates")]
    [SerializeField] GameObject mainGateBottom;
    [SerializeField] GameObject mainGateTop;
    /// <summary>
    /// The A heights are used when the gates open during the intro. The B heights are used once the
    /// gate is fixed.
    /// </summary>
    [SerializeField] float mainGateTopVecA;
    [SerializeField] float mainGateTopVecB;
    [SerializeField] float mainGateBottomVecA;
    [SerializeField] float mainGateBottomVecB;
    Vector3 mainGateTopVec;
    Vector3 mainGateBottomVec;
    bool mainGateActivated;
    bool mainGateFixed;
    [SerializeField] GameObject gateGroundParticleHolder;
    [SerializeField] List<Rigidbody> gateGroundPlateList = new List<Rigidbody>();
    [SerializeField] List<Rigidbody> extraGateBlowObjectList = new List<Rigidbody>();
    [Space (5f)]
    [SerializeField] Material gateControlRing;
    [SerializeField] Color gateColor_Error = Color.red;
    [SerializeField] Color gateColor_Pass = Color.green;
    Color gateColor_Current = Color.black;
    /// <summary>
    /// Fade progress from 0 to 1 for the current half of the ring pulse. gateColorWentBlack selects
    /// whether the ring fades toward black or back to the status colour.
    /// </summary>
    float gateColorValue;
    bool gateColorWentBlack = true;
    [Space (5f)]
    [SerializeField] GameObject gateControlDoorLeft;
    [SerializeField] GameObject gateControlDoorRight;
    [Space (5f)]
    [SerializeField] AudioSource gateExplodeGround;
    [SerializeField] AudioSource gateFix;
    [SerializeField] AudioSource gateMidOpenA;

    [SerializeField] List<TeleportExplode> listOfPumpParticles = new List<TeleportExplode>();
    [SerializeField] List<GameObject> listWaterPumpDoors = new List<GameObject>();
    [Header ("Water Pump")]
    [SerializeField] Rigidbody pumpSpecItemRB;
    bool waterPumpActivated;

    [Header ("Gate Explode Button")]
    bool isGateButtonExploded;
    [SerializeField] GameObject particleSmokeGate;

    bool didReachFinish;

    [Header ("Big Glass")]
    [SerializeField] GameObject particleBigGlass;
    [SerializeField] GameObject holderBigGlass;
    [SerializeField] GameObject holderBigGlassPhysics;
    [SerializeField] GameObject holderBigGlassSprites;
    [SerializeField] List<GlassBreakData> listOfGlassDamage = new List<GlassBreakData>();
    [SerializeField] AudioSource audioBigGlassBreak;
    [SerializeField] AudioSource audioBigGlassCrack;
    [SerializeField] List<AudioClip> audioBigGlassCrackList = new List<AudioClip>();
    /// <summary>
    /// The glass panes form a grid with maxGlassX panes per row, in list order. A pane counts as
    /// broken above 16 damage, and 11 broken panes shatter the whole sheet.
    /// </summary>
    int maxGlassX = 6;
    float maxGlassPartDamage = 16f;
    int breakPointForGlass = 11;
    bool glassBigBroken;

    /// <summary>
    /// Per-pane state: the collider object matched against hit reports, the sprite whose alpha
    /// shows the damage, and the accumulated damage.
    /// </summary>
    [System.Serializable]
    public class GlassBreakData {
        public GameObject obj;
        public SpriteRenderer render;
        public float damage;
    }

    [Header ("Extra Vent")]
    [SerializeField] Transform extraVentFloatTrans;
    [Space(5f)]
    [SerializeField] Vector3 posAmplitude = Vector3.one;
    [SerializeField] Vector3 posSpeed = Vector3.one;
    [Space(5f)]
    [SerializeField] Vector3 rotAmplitude = Vector3.one;
    [SerializeField] Vector3 rotSpeed = Vector3.one;
    Vector3 dummyVec = Vector3.zero;
    Vector3 origPos = Vector3.zero;
    Vector3 origRot = Vector3.zero;
    [SerializeField] Rigidbody extraVentRB;
    [SerializeField] ParticleSystem extraVentPS;
    [SerializeField] GameObject extraVentGlass;
    bool extraVentExploded;
    /// <summary>
    /// A random phase from 0 to 540 added inside every sine of the float motion, so the vent does
    /// not start at the same pose each run.
    /// </summary>
    float startAnimOffset; 
    [Space (5f)]
    [SerializeField] AudioSource audioSourceExplode;

    [Header("Robot Teleport")]
    [SerializeField] SpriteRenderer RTSwitchSprite;
    [SerializeField] GameObject RTDoorGlassLeft;
    [SerializeField] GameObject RTDoorGlassRight;
    [SerializeField] GameObject RTDoorHolder;
    [Space(5f)]
    [SerializeField] GameAI robotToSave;
    [SerializeField] Transform robotSaveSpot;
    [SerializeField] GameObject RTFloor;
    [SerializeField] AudioSource audioLiftMoveUp;
    [SerializeField] SaveLogo RTSaveLogo;
    bool waitForRTDoors;
    bool RTBroken;
    /// <summary>
    /// 0 means both door glasses are at full x scale, and 1 means they were tweened to 0.01. The
    /// value is flipped before each tween starts.
    /// </summary>
    int RTDoorState;
    /// <summary>
    /// Kept in sync by OnLiftObjectEnter and OnLiftObjectExit. A non-empty list blocks the doors
    /// from leaving state 0.
    /// </summary>
    List<GameObject> ListObjectsInsideLift = new List<GameObject>();

    [Header ("Spec Box")]
    [SerializeField] Animator specBoxAnim;
    [SerializeField] AudioSource audioSpecBoxOpen;
    [SerializeField] AudioClip audioSpecBoxHit;
    bool specBoxOpened;

    [Foldout ("PC Lights", true)]
    [SerializeField] List<MeshRenderer> listOfPCLights = new List<MeshRenderer>();
    [SerializeField] List<Color> listOfLightColors = new List<Color>();
    /// <summary>
    /// Shuffle bag of light indices. Each of the four lights is recoloured once before the bag is
    /// refilled.
    /// </summary>
    List<int> listOfPCLightIndexes = new List<int>(new int[] { 0, 1, 2, 3 });
    float timeToChangeLight;
    int randomIndex;
    int indexToUse;

    /// <summary>
    /// Objects reported as thrown between the doors. OnItemHitSparks checks this list to award the
    /// throw task.
    /// </summary>
    List<GameObject> listOfBallsThrowen = new List<GameObject>();
    [SerializeField] GameObject ballThrowObject;

    [Foldout("Safe Gates", true)]
    [SerializeField] Transform safeCheck_GateOpenCenter;

    [Foldout ("Robot Help", true)]
    [SerializeField] string help_ObjectName = "Item_Circle_Box_";
    [SerializeField] Vector3 help_ThrowFromSpot = Vector3.zero;
    [SerializeField] Vector3 help_ThrowLookAtSpot = Vector3.zero;
    [SerializeField] float help_ThrowForce = 1f;
    /// <summary>
    /// Progress of the helper throw: 0 idle, 1 pickup requested, 2 walking to the throw spot, 3
    /// throw prepared and awaiting the recheck.
    /// </summary>
    int help_GateState = 0;
    [SerializeField] CAction help_RobotAction;
    [SerializeField] ActionZone help_RobotActionZone;
    [SerializeField] Collider help_RobotZoneCollider;
    [SerializeField] Transform help_RobotBallTargetCollider;
    /// <summary>
    /// Countdown in seconds to OnSafeCheckRobotHelp. A value of 0 or below means no recheck is
    /// pending.
    /// </summary>
    float help_safeTimerRecheck = 0f;

    /// <summary>
    /// Puts the camera in cinematic mode and disables input until OnMovePlayerToStart restores both
    /// after 1.25 seconds. Positions are cached here so later tweens have a fixed base to work
    /// from.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        GameCamera.Instance.cinemaAction = true;
        GameLogic.IsInputEnabled = false;
        MenuController.Instance.currentLevelIndex = 2;
        MenuController.Instance.currentZoneIndex = 0;

        // For example, a start of (x, y, 5) gives an end of (x, y, -5).
        laserEndVec = laserStartVec;
        laserEndVec.z -= 10f;

        laserDoorVec = laserTargetDoor.position;

        mainGateTopVec = mainGateTop.transform.position;
        mainGateBottomVec = mainGateBottom.transform.position;
    }
    public override void Start()
    {
        base.Start ();            
        StartCoroutine(OnMovePlayerToStart());

        OnInitExtraVent();
        OnInitRobotDoors();
        OnInitRobots();
        OnInitLaserTarget();
    }
    /// <summary>
    /// Runs each subsystem tick every frame. In development builds, H toggles the laser target
    /// power and P runs the gate spot cleanup by hand.
    /// </summary>
    public override void Update()
    {
        base.Update();

        OnUpdateLaser();
        OnUpdateLaserTarget();
        OnUpdateRing();
        OnUpdatePCLights();
        OnUpdateVent();
        OnUpdateRobotHelp();

        if (Debug.isDebugBuild) {
            if (Input.GetKeyUp(KeyCode.H)) {
                OnManageLaserTarget(!doorHasPower);
            }
            if (Input.GetKeyUp(KeyCode.P)) { OnSafeCheckGateSpot(); }
        }
    }

    IEnumerator OnMovePlayerToStart() {
        yield return new WaitForSeconds(1.25f);
        GameLogic.IsInputEnabled = true;
        GameCamera.Instance.cinemaAction = false;
        GameLogic.Instance.disableMovementSoundStop = false;
    }

    /// <summary>
    /// Casts 10 units along -z and ignores triggers. On a hit, the beam end snaps to the hit point.
    /// A PipeContact tag turns that contact on, after turning off any different contact that was
    /// lit before. Any other hit or a miss turns off the lit contact and clears it. While the same
    /// contact stays hit, OnManageHit(true) is repeated every frame.
    /// </summary>
    void OnUpdateLaser() {
        if (Physics.Raycast(laserStartVec, Vector3.back, out laserStartHit, 10f, laserMask, QueryTriggerInteraction.Ignore)) {
            laserLR.SetPosition(1, laserStartHit.point);
            if (laserStartHit.collider.CompareTag("PipeContact")) {
                if (currentHitCollider != null && currentHitCollider != laserStartHit.collider) {
                    currentHitCollider.GetComponentInParent<PipeContact>().OnManageHit(false);
                }
                currentHitCollider = laserStartHit.collider;
                currentHitCollider.GetComponentInParent<PipeContact>().OnManageHit(true);
            } else if (currentHitCollider != null) {
                currentHitCollider.GetComponentInParent<PipeContact>().OnManageHit(false);
                currentHitCollider = null;
            }
        } else {
            if (currentHitCollider != null) {
                currentHitCollider.GetComponentInParent<PipeContact>().OnManageHit(false);
                currentHitCollider = null;
            }
            laserLR.SetPosition(1, laserEndVec);
        }
    }

    void OnInitLaserTarget() {
        // Uses the renderer's second material slot. Renderer.materials returns instanced copies,
        // so the colour change stays on this renderer.
        laserTargetMaterial = laserTargetRenderer.materials[1];
        OnSetLaserTargetColor(false);
    }
    void OnSetLaserTargetColor(bool power) {
        laserTargetMaterial.color = power? laserTarget_OK : laserTarget_FAIL;
    }

    /// <summary>
    /// Public power switch for the laser-lit door. Clearing both reached flags lets
    /// OnUpdateLaserTarget move the door again in the new direction. The first power-on releases
    /// the sign's hold point by making it non-kinematic, and that happens only once.
    /// </summary>
    public void OnManageLaserTarget(bool hasPower) {
        doorHasPower = hasPower;
        doorTopReached = false;
        doorBottomReached = false;
        if (!doorSignDroped && hasPower) {
            doorSignDroped = true;
            robotHelpSignHoldPoint.isKinematic = false;
        }
        if (hasPower) { if (!audioMetalDoorOpen.isPlaying) { audioMetalDoorOpen.Play(); } }
        else { audioMetalDoorOpen.Stop(); }
        OnSetLaserTargetColor(hasPower);
    }
    /// <summary>
    /// Until the sign drops, the door bumps on a random timer, knocking the sign with an impulse
    /// and a random bump clip. With power, the door rises at laserTargetSpeed. Without it, the door
    /// falls three times as fast, so a speed of 1 gives 3 units per second down. The exact float
    /// comparisons work because MoveTowards returns the target itself once it is within one step.
    /// </summary>
    void OnUpdateLaserTarget() {
        if (!doorSignDroped) {
            doorSignTimer -= Time.deltaTime;
            if (doorSignTimer <= 0f) {
                doorSignTimer = Random.Range(3f, 8f);
                robotDoorAnimForSign.SetTrigger("bump");
                robotHelpDoorSign.AddExplosionForce(30f, new Vector3(-23f, 1.4f, 8f), 4f, 0f, ForceMode.Impulse);
                audioMetalDoorBump.clip = audioClipsMetalDoorBump[Random.Range(0, audioClipsMetalDoorBump.Count)];
                audioMetalDoorBump.Play();
            }
        }
        if (doorHasPower) { 
            if (doorTopReached) { return; }
            laserDoorVec.y = Mathf.MoveTowards(laserDoorVec.y, laserTargetTopY, laserTargetSpeed * Time.deltaTime);
            laserTargetDoor.transform.position = laserDoorVec;
            if (laserTargetDoor.position.y == laserTargetTopY) {
                audioMetalDoorOpen.Stop();
                audioMetalDoorOpenComplete.Play();
                doorTopReached = true;
                // The task check makes the robot available and completes the task only on the
                // first top arrival, even if power toggles again later.
                if (!TaskController.Instance.isTaskCompleted(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Activate_4)) {
                    robotToSave.isRobotAvailable = true;
                    TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Activate_4);
                }
            }
        } else { 
            if (doorBottomReached) { return; }
            laserDoorVec.y = Mathf.MoveTowards(laserDoorVec.y, laserTargetBottomY, (laserTargetSpeed * 3f) * Time.deltaTime);
            laserTargetDoor.transform.position = laserDoorVec;
            if (laserTargetDoor.position.y == laserTargetBottomY) {
                audioMetalDoorClose.Play();
                doorBottomReached = true;
            }
        }
    }

    /// <summary>
    /// The value rises 0.5 per second, so each half pulse lasts 2 seconds. The ring fades from the
    /// status colour to black, then back, and repeats. The status colour turns from the error
    /// colour to the pass colour as soon as mainGateFixed is set.
    /// </summary>
    void OnUpdateRing() {
        gateColorValue += 0.5f * Time.deltaTime;
        if (gateColorWentBlack) {
            gateControlRing.color = Color.Lerp(mainGateFixed? gateColor_Pass : gateColor_Error, Color.black, gateColorValue);
        } else {
            gateControlRing.color = Color.Lerp(Color.black, mainGateFixed? gateColor_Pass : gateColor_Error, gateColorValue);
        }
        if (gateColorValue >= 1f) {
            gateColorWentBlack = !gateColorWentBlack;
            gateColorValue = 0f;
        }
    }
    public void OnActivateMainGateFromButton() { //From Level_02 - Button Collider component 'CActivateWithRob'
        // One-shot guard: later button activations do nothing.
        if (mainGateActivated) { return; } mainGateActivated = true;
        StartCoroutine(onStartGateIntro());
    }
    /// <summary>
    /// Cancels any running tweens on the control doors, snaps them to their closed positions at x
    /// ±0.8, and starts the gates toward their A heights. The bottom gate takes 1 second and the
    /// top gate 2. The 2-second wait lets the top gate finish before the ground explodes.
    /// </summary>
    IEnumerator onStartGateIntro() {
        LeanTween.cancel(gateControlDoorLeft);
        gateControlDoorLeft.transform.localPosition = new Vector3(-0.8f, -0.68f, 0f);
        LeanTween.cancel(gateControlDoorRight);
        gateControlDoorRight.transform.localPosition = new Vector3(0.8f, -0.68f, 0f);
        mainGateTopVec.y = mainGateTopVecA;
        mainGateBottomVec.y = mainGateBottomVecA;
        gateMidOpenA.Play();
        LeanTween.move(mainGateBottom, mainGateBottomVec, 1f).setEase(LeanTweenType.easeInSine);
        LeanTween.move(mainGateTop, mainGateTopVec, 2f).setEase(LeanTweenType.easeInSine);

        yield return new WaitForSeconds(2f);
        StartCoroutine(OnExplodeGateController());
    }
    /// <summary>
    /// Blows the gate floor apart from the centre (16, -4, 4) with a radius of 16. The four plates
    /// become physical and get fixed strengths, and the extra objects get random ones. After 0.05
    /// seconds, sideways impulses spread the plates further. The particle holder is switched off
    /// and on again so its effects replay. Three seconds later the spot cleanup runs. This needs at
    /// least four plates and three extra objects in the lists.
    /// </summary>
    IEnumerator OnExplodeGateController() {
        gateGroundParticleHolder.SetActive(false);
        gateExplodeGround.Play();
        GameCamera.Instance.OnShakeCamera(0.1f, 0.5f, 0f);
        foreach (Rigidbody rb in extraGateBlowObjectList) {
            rb.AddExplosionForce(Random.Range(36f, 46f), new Vector3(16f, -4f, 4f), 16f, 0f, ForceMode.Impulse);
        }
        gateGroundPlateList[0].isKinematic = false;
        gateGroundPlateList[0].AddExplosionForce(140f, new Vector3(16f, -4f, 4f), 16f, 0f, ForceMode.Impulse);
        gateGroundPlateList[1].isKinematic = false;
        gateGroundPlateList[1].AddExplosionForce(150f, new Vector3(16f, -4f, 4f), 16f, 0f, ForceMode.Impulse);
        gateGroundPlateList[2].isKinematic = false;
        gateGroundPlateList[2].AddExplosionForce(130f, new Vector3(16f, -4f, 4f), 16f, 0f, ForceMode.Impulse);
        gateGroundPlateList[3].isKinematic = false;
        gateGroundPlateList[3].AddExplosionForce(160f, new Vector3(16f, -4f, 4f), 16f, 0f, ForceMode.Impulse);

        yield return new WaitForSeconds(0.05f);

        gateGroundPlateList[0].AddForce(-40f, 0f, -30f, ForceMode.Impulse);
        gateGroundPlateList[1].AddForce(45f, 0f, -35f, ForceMode.Impulse);
        gateGroundPlateList[2].AddForce(-75f, 0f, -10f, ForceMode.Impulse);
        gateGroundPlateList[3].AddForce(80f, 0f, 20f, ForceMode.Impulse);

        extraGateBlowObjectList[0].AddForce(Random.Range(20f, 10f), 0f, Random.Range(-10f, -5f), ForceMode.Impulse);
        extraGateBlowObjectList[1].AddForce(-15f, 0f, -8f, ForceMode.Impulse);
        extraGateBlowObjectList[2].AddForce(-12f, 0f, 7f, ForceMode.Impulse);
        gateGroundParticleHolder.SetActive(true);

        yield return new WaitForSeconds(3f);

        OnSafeCheckGateSpot();
    }
    /// <summary>
    /// Each call tries the one-shot gate fix, awards the throw task if the item was recorded
    /// between the doors, clears that record, hides the ball, and completes the helper action. Only
    /// the gate fix is guarded against repeats.
    /// </summary>
    public void OnItemHitSparks(GameObject obj) { //From Level_02: ItemFixGate has <CBroadcast> that activates this on collider-trigger
        OnActivateMainGateFix();
        OnCheckTaskForBallThrowGates(obj);
        OnDestroyNBATask();
        help_RobotAction.OnCompleteAction();
    }
    /// <summary>
    /// Moves both gates to their B heights and slides the control doors to x ±0.25. Setting
    /// mainGateFixed also switches the ring pulse colour.
    /// </summary>
    void OnActivateMainGateFix() {
        if (mainGateFixed) { return; } mainGateFixed = true;
        // gate light turns green
        gateMidOpenA.Play();
        gateFix.Play();
        mainGateTopVec.y = mainGateTopVecB;
        mainGateBottomVec.y = mainGateBottomVecB;
        LeanTween.move(mainGateBottom, mainGateBottomVec, 2f).setEase(LeanTweenType.easeOutSine);
        LeanTween.move(mainGateTop, mainGateTopVec, 3f).setEase(LeanTweenType.easeOutSine);
        LeanTween.moveLocalX(gateControlDoorLeft, -0.25f, 0.5f).setEase(LeanTweenType.easeOutSine);
        LeanTween.moveLocalX(gateControlDoorRight, 0.25f, 0.5f).setEase(LeanTweenType.easeOutSine);
        TaskController.Instance.OnCompletedTask(TaskType.PLACE_OBJ_IN_PLACE, 1f, TaskObjectType.Activate_1);
    }

    public void OnActivateWaterPump() { //From Level_02 - Button Object 'PumpButton'
        if (waterPumpActivated) { return; } waterPumpActivated = true;
        StartCoroutine(onStartWaterPump());
    }
    /// <summary>
    /// LeanTween hands back the boxed door index given in setOnCompleteParam. Door 2 also launches
    /// the pump item. listOfPumpParticles must have an entry for every door index.
    /// </summary>
    void OnWaterGateOpen(object index) {
        if ((int)index == 2 && pumpSpecItemRB != null) {
            pumpSpecItemRB.AddForce(new Vector3(-1000f, 1000f, 0f), ForceMode.Acceleration);
            pumpSpecItemRB.AddTorque(new Vector3(0f, 1000f, 1000f), ForceMode.Acceleration);
        }
        listOfPumpParticles[(int)index].OnBlowTeleport();
        GameCamera.Instance.OnShakeCamera(0.1f, 0.1f, 0f);
    }
    IEnumerator onStartWaterPump() {
        // Each door shrinks to zero y scale over 1 second after a delay of i seconds. With three
        // doors, the doors finish at 1, 2 and 3 seconds, each firing OnWaterGateOpen with its own
        // index.
        for (int i = 0; i < listWaterPumpDoors.Count; i++) {
            LeanTween.scaleY(listWaterPumpDoors[i], 0f, 1f).setDelay(i).setEase(LeanTweenType.easeInCirc).setOnComplete(OnWaterGateOpen).setOnCompleteParam(i);
        }
        yield return new WaitForSeconds(2f);
    }

    public void OnExplodeGateButton() { //From Level_02 - Button Collider component 'CActivateWithRob'
        if (isGateButtonExploded) { return; } isGateButtonExploded = true;
        particleSmokeGate.SetActive(true);
    }

    public void OnPlayerReachedExit() { // From Level_Base <ControlPointManager> - final point component will activate this
        if (didReachFinish) { return; }
        didReachFinish = true;
        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Activate_1);
    }

    /// <summary>
    /// Impacts weaker than 9 in either direction are ignored. Otherwise a random crack plays,
    /// damage goes to the matching pane, and broken panes are recounted. For example, 11 panes
    /// above 16 damage shatter the whole sheet.
    /// </summary>
    public void OnHitGroundGlass(GameObject obj, float power) { // From Level_02 - [Parts_Level] <Glass_31> & <Glass_26> in prefab
        if (Mathf.Abs(power) < 9f) { return; }
        audioBigGlassCrack.clip = audioBigGlassCrackList[Random.Range(0, audioBigGlassCrackList.Count)];
        audioBigGlassCrack.Play();
        for (int x = 0; x < listOfGlassDamage.Count; x++) {
            if (listOfGlassDamage[x].obj == obj) { OnDoDamageToGlass(x, Mathf.Abs(power)); break; }
        }
        int damagedPanes = 0;
        foreach (GlassBreakData pane in listOfGlassDamage) {
            if (pane.damage > maxGlassPartDamage) { damagedPanes++; }
        }
        if (damagedPanes >= breakPointForGlass) { OnBreakGlassBig(); }
    }
    /// <summary>
    /// One-shot: hides every pane and the intact glass and sprites, then enables the physics pieces
    /// and particles.
    /// </summary>
    void OnBreakGlassBig() {
        if (glassBigBroken) { return; } glassBigBroken = true;
        foreach (GlassBreakData pane in listOfGlassDamage) { pane.obj.SetActive(false); }
        audioBigGlassBreak.Play();
        particleBigGlass.SetActive(true);
        holderBigGlass.SetActive(false);
        holderBigGlassPhysics.SetActive(true);
        holderBigGlassSprites.SetActive(false);
        TaskController.Instance.OnCompletedTask(TaskType.BREAK_ITEM, 1f, TaskObjectType.Glass);
    }
    /// <summary>
    /// Adds damage to one pane, and once that pane passes 16, spreads half the damage to its left,
    /// right, upper and lower neighbours. Damage below 2 stops the recursion, so the halving always
    /// ends it, even when neighbours pass damage back. For example, 20 spreads 10, then 5, then
    /// 2.5, then stops at 1.25. index / maxGlassX is integer division, so for index 7 the row
    /// covers 6 to 11, and index 6 never spreads into index 5 of the row above.
    /// </summary>
    void OnDoDamageToGlass(int index, float damage) {
        if (damage < 2f || index < 0 || index >= listOfGlassDamage.Count) { return; }
        listOfGlassDamage[index].damage += damage;
        if (listOfGlassDamage[index].damage > maxGlassPartDamage) {
            if (index - 1 >= Mathf.Ceil(index / maxGlassX) * maxGlassX) { OnDoDamageToGlass(index - 1, damage * 0.5f); }
            if (index + 1 < (Mathf.Ceil(index / maxGlassX) + 1) * maxGlassX) { OnDoDamageToGlass(index + 1, damage * 0.5f); }
            if (index - maxGlassX >= 0) { OnDoDamageToGlass(index - maxGlassX, damage * 0.5f); }
            if (index + maxGlassX < listOfGlassDamage.Count) { OnDoDamageToGlass(index + maxGlassX, damage * 0.5f); }
        }
        // Alpha follows damage * 255 / 16, clamped to 32 through 255. For example, 8 damage gives
        // 127.5, which the byte cast truncates to 127.
        listOfGlassDamage[index].render.color = new Color32(255, 255, 255, (byte)Mathf.Clamp((listOfGlassDamage[index].damage * 255) / maxGlassPartDamage, 32, 255));
    }

    void OnInitExtraVent() {
        if (extraVentFloatTrans != null) {
            origPos = extraVentFloatTrans.position;
            origRot = extraVentFloatTrans.eulerAngles;
            startAnimOffset = Random.Range(0f, 90f * 6f);
        }
    }
    /// <summary>
    /// While intact, each position and rotation axis swings around its start value on its own sine
    /// wave, using time in seconds as radians plus the shared phase offset.
    /// </summary>
    void OnUpdateVent() {
        if (extraVentFloatTrans == null) { return; }
        if (!extraVentExploded) {
            // Pos
            dummyVec.x = origPos.x + (posAmplitude.x * Mathf.Sin(posSpeed.x * Time.time + startAnimOffset));
            dummyVec.y = origPos.y + (posAmplitude.y * Mathf.Sin(posSpeed.y * Time.time + startAnimOffset));
            dummyVec.z = origPos.z + (posAmplitude.z * Mathf.Sin(posSpeed.z * Time.time + startAnimOffset));
            extraVentFloatTrans.position = dummyVec;
            // Rot
            dummyVec.x = origRot.x + (rotAmplitude.x * Mathf.Sin(rotSpeed.x * Time.time + startAnimOffset));
            dummyVec.y = origRot.y + (rotAmplitude.y * Mathf.Sin(rotSpeed.y * Time.time + startAnimOffset));
            dummyVec.z = origRot.z + (rotAmplitude.z * Mathf.Sin(rotSpeed.z * Time.time + startAnimOffset));
            extraVentFloatTrans.eulerAngles = dummyVec;
        }
    }

    /// <summary>
    /// Breaks the robot lift switch on every call, before the one-shot vent guard. The first call
    /// also frees the vent rigidbody, blinks the particles, and swings the vent glass open on its
    /// local x axis from 0 to 93 degrees with a bounce over 2 seconds.
    /// </summary>
    public void OnExplodeExtraVent() { // From Level_02 - [Area_M2-Things] <CGlassBreak> in prefab 
        OnBreakRTButton();
        if (extraVentExploded) { return; } extraVentExploded = true;
        if (extraVentRB != null) { extraVentRB.isKinematic = false; }
        Vector3 localAngleVent = extraVentGlass.transform.localEulerAngles;
        StartCoroutine(ExplodeVentParticles());
        LeanTween.value(extraVentGlass, (float value) => {
            localAngleVent.x = value;
            extraVentGlass.transform.localEulerAngles = localAngleVent;
        }, 0f, 93f, 2f).setEase(LeanTweenType.easeOutBounce);
        if (audioSourceExplode != null) { audioSourceExplode.Play(); }
    }
    /// <summary>
    /// Switches the particle object on and off in a short sequence, so the burst replays several
    /// times.
    /// </summary>
    IEnumerator ExplodeVentParticles() {
        extraVentPS.gameObject.SetActive(false); yield return new WaitForSeconds(0.1f);
        extraVentPS.gameObject.SetActive(true); yield return new WaitForSeconds(0.25f);
        extraVentPS.gameObject.SetActive(false); yield return new WaitForSeconds(0.15f);
        extraVentPS.gameObject.SetActive(true); yield return new WaitForSeconds(0.15f);
        extraVentPS.gameObject.SetActive(false); yield return new WaitForSeconds(0.1f);
        extraVentPS.gameObject.SetActive(true); yield return new WaitForSeconds(0.1f);
        extraVentPS.gameObject.SetActive(false);
    }

    void OnInitRobotDoors() {
        RTSwitchSprite.color = gateColor_Pass;
        waitForRTDoors = false;
        RTDoorState = 0;
    }
    void OnBreakRTButton() {
        if (RTBroken) { return; }
        RTBroken = true;
        RTSwitchSprite.color = gateColor_Error; // fail color red
    }
    /// <summary>
    /// Ignored while the switch is broken or a door or lift tween is running. From state 0 it
    /// refuses if anything is inside the lift. Otherwise the door state is flipped and both glasses
    /// are tweened over 1 second from the left glass's current x scale to 0.01 or 1.
    /// </summary>
    public void OnOperateRTDoors() { // From Level_02 'Elevator Switch Control A' - <CAction>
        if (RTBroken) { return; }
        if (waitForRTDoors) { return; }
        float scaleValue = 0f;
        float destScaleValue = 0f;
        if (RTDoorState == 0) {
            if (ListObjectsInsideLift.Count > 0) { return; }
            RTDoorState = 1;
            destScaleValue = 0.01f;
        } else {
            RTDoorState = 0;
            destScaleValue = 1f;
        }
        waitForRTDoors = true;
        scaleValue = RTDoorGlassLeft.transform.localScale.x;
        // Starts at Vector3.one, so the tween also resets both glasses' y and z scale to 1.
        Vector3 dummyScale = Vector3.one;
        LeanTween.value(RTDoorHolder, (float value) => {
            dummyScale.x = value;
            RTDoorGlassLeft.transform.localScale = dummyScale;
            RTDoorGlassRight.transform.localScale = dummyScale;
        }, scaleValue, destScaleValue, 1f).setEase(LeanTweenType.easeInOutSine).setOnComplete(OnRobotDoorsCompleted);
    }
    /// <summary>
    /// Only after a return to full scale, it checks a 3 by 3 by 3 box at the save spot for the
    /// robot's own rigidbody. If the robot is there, the lift locks, raises the floor 5.5 units
    /// over 2 seconds, and records the saved robot.
    /// </summary>
    void OnRobotDoorsCompleted() {
        waitForRTDoors = false;
        if (RTDoorState == 0) {
            Collider[] hits = Physics.OverlapBox(robotSaveSpot.position, new Vector3(1.5f, 1.5f, 1.5f));
            bool hasRobot = false;
            foreach (Collider hitCollider in hits) {
                if (hitCollider.attachedRigidbody != null && hitCollider.attachedRigidbody == robotToSave.AttachedRB) {
                    hasRobot = true; break;
                }
            }
            if (hasRobot) {
                waitForRTDoors = true;
                audioLiftMoveUp.Play();
                TaskController.Instance.OnCompletedTask(TaskType.PLACE_OBJ_IN_PLACE, 1f, TaskObjectType.Activate_3);
                LeanTween.moveY(RTFloor, RTFloor.transform.position.y + 5.5f, 2f).setEase(LeanTweenType.easeInQuad).setOnComplete(OnFallbackLiftItems);
                GameProgress.Instance.OnSaveRobot(0, 2);
            }
        }
    }
    /// <summary>
    /// At the top of the lift, the robot is hidden and removed from the cards, and the floor
    /// descends the same 5.5 units to its start.
    /// </summary>
    void OnFallbackLiftItems() {
        robotToSave.gameObject.SetActive(false);
        GameLogic.Instance.OnRemoveRobotFromCards(robotToSave);
        LeanTween.moveY(RTFloor, RTFloor.transform.position.y - 5.5f, 2f).setEase(LeanTweenType.easeInQuad).setOnComplete(OnFallbackLiftCompleted);
        if (RTSaveLogo != null) { RTSaveLogo.OnRobotSaved(); }
    }
    /// <summary>
    /// Unlocks the switch only after the floor is back down.
    /// </summary>
    void OnFallbackLiftCompleted() {
        waitForRTDoors = false;
    }
    public void OnRobotDoorCableFixed() { // From Level_02 'Elevator Switch Control A' - <CActivateObjectBase>
        if (!RTBroken) { return; } RTBroken = false;
        RTSwitchSprite.color = gateColor_Pass; // pass color green
    }
    /// <summary>
    /// An object entering stops any door tween and unlocks the switch. The doors are left at their
    /// mid scale, and this tween's completion check does not run.
    /// </summary>
    public void OnLiftObjectEnter(GameObject obj) {
        if (!ListObjectsInsideLift.Contains(obj)) { ListObjectsInsideLift.Add(obj); }
        if (waitForRTDoors) { waitForRTDoors = false; LeanTween.cancel(RTDoorHolder); }
    }
    public void OnLiftObjectExit(GameObject obj) {
        if (ListObjectsInsideLift.Contains(obj)) { ListObjectsInsideLift.Remove(obj); }
    }

    public void OnOpenSpecBox() { //From Level_02 - Dead Body Area - [Area_M2-Things] <CActivateWithRob>
        if (specBoxOpened) { return; } specBoxOpened = true;
        specBoxAnim.SetTrigger("OpenBox");
        audioSpecBoxOpen.Play();
        audioSpecBoxOpen.PlayOneShot(audioSpecBoxHit);
        TaskController.Instance.OnCompletedTask(TaskType.BREAK_ITEM, 1f, TaskObjectType.Desk);
    }

    /// <summary>
    /// Every 0.5 to 2 seconds, draws a random index from the bag, removes it, and recolours that
    /// light. For example, with a bag of {0,1,2,3}, drawing position 1 recolours light 1 and leaves
    /// {0,2,3}. After four draws the bag is refilled, so listOfPCLights needs at least four
    /// entries.
    /// </summary>
    void OnUpdatePCLights() {
        timeToChangeLight -= Time.deltaTime;
        if (timeToChangeLight <= 0f) {
            timeToChangeLight = Random.Range(0.5f, 2f);
            randomIndex = Random.Range(0, listOfPCLightIndexes.Count);
            indexToUse = listOfPCLightIndexes[randomIndex];
            listOfPCLightIndexes.RemoveAt(randomIndex);
            listOfPCLights[indexToUse].material.color = listOfLightColors[Random.Range(0, listOfLightColors.Count)];
            if (listOfPCLightIndexes.Count <= 0) {
                listOfPCLightIndexes = new List<int>(new int[] { 0, 1, 2, 3 });
            }
        }
    }

    public void OnParkourCompleted() { // From Level_02: [Parts_Level] <CW_02_L_2> .cs <CActivateObjectBase>
        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Activate_3);
    }
    public void OnExplodedPowerMachine() { // From Level_02: 'Power Machine' .cs <CBroadcast>
        TaskController.Instance.OnCompletedTask(TaskType.BREAK_ITEM, 1f, TaskObjectType.Activate_1);
    }
    public void OnTeleportSideWall() { // From Level_02: 'Power Zone' .cs <CActivateObjectBase>
        TaskController.Instance.OnCompletedTask(TaskType.PLACE_OBJ_IN_PLACE, 1f, TaskObjectType.SpecialBall);
    }

    public void OnBallThrowBetweanDoors(GameObject obj) { // From Level_02: 'BallToThrowTrigger' .cs <CBroadcast>
        // Duplicates are ignored, so each object is listed once.
        if (listOfBallsThrowen.Contains(obj)) { return; } // Add balls we want to check later
        listOfBallsThrowen.Add(obj);
    }
    void OnCheckTaskForBallThrowGates(GameObject obj) {
        if (listOfBallsThrowen.Contains(obj)) { // Complete task if ball was added to listOfBallsThrowen
            TaskController.Instance.OnCompletedTask(TaskType.PLACE_OBJ_IN_PLACE, 1f, TaskObjectType.Activate_2);
        }
    }
    /// <summary>
    /// Runs on each spark hit, so later hits find an empty list and award nothing.
    /// </summary>
    void OnDestroyNBATask() { // Destroy balls when main gate is fixed
        listOfBallsThrowen.Clear();
        ballThrowObject.SetActive(false);
    }

    void OnInitRobots() {
        GameLogic.Instance.OnAssignRobotToCards(robotToSave);
    }

    /// <summary>
    /// Sweeps a box with half extents of 0.5 up 2 units from the gate centre and destroys every hit
    /// rigidbody whose tag lacks "Int_metal". It then enables the helper action. A robot already
    /// inside the zone bounds is entered into the zone directly.
    /// </summary>
    void OnSafeCheckGateSpot() {
        RaycastHit[] hits = Physics.BoxCastAll(safeCheck_GateOpenCenter.position, Vector3.one * 0.5f, Vector3.up, Quaternion.identity, 2f);
        foreach (RaycastHit hit in hits) {
            if (hit.rigidbody != null && !hit.rigidbody.tag.Contains("Int_metal")) {
                // Just make sure we arent deleting physObjects, if not a metal intact switch/button
                Destroy(hit.rigidbody.gameObject); 
            }
        }
        // After blowing up gate check for robot help
        help_RobotAction.OnEnableAction(true);
        if (help_RobotZoneCollider.bounds.Contains(robotToSave.transform.position)) {
            help_RobotActionZone.OnEnterZone(robotToSave.gameObject);
        }
    }

    /// <summary>
    /// Ignored once the robot holds an object (state 2 or 3), when the action is off or done, or
    /// when the robot has no active bubble. Only objects whose name contains help_ObjectName start
    /// a pickup, and the result comes back through OnHelp_RobotPickedObject.
    /// </summary>
    public void OnCheckGateOpenHelp(GameObject obj) { // (trigger) From 'HelpSpot (LV_2-3-2)'
        if (help_GateState > 1) { return; }
        if (!help_RobotAction.isActionEnabled || help_RobotAction.isActionCompleted) { return; }
        if (!BubbleController.Instance.HasActiveBubble(robotToSave.gameObject)) { return; }
        if (obj.name.Contains(help_ObjectName)) {
            help_GateState = 1;
            robotToSave.OnTryToPickUpObject(obj, OnHelp_RobotPickedObject);
        }
    }
    /// <summary>
    /// On success, hides the bubble and walks the robot to the throw spot facing the look-at point.
    /// On failure, the helper resets.
    /// </summary>
    void OnHelp_RobotPickedObject(bool picked) {
        if (picked) {
            help_GateState = 2;
            BubbleController.Instance.OnManageBubble(robotToSave.gameObject, false);
            robotToSave.OnWalkToSpot(help_ThrowFromSpot, OnHelp_RobotReachedThrowSpot, help_ThrowLookAtSpot);
        } else { 
            onResetHelpGate();
        }
    }
    /// <summary>
    /// At the spot, prepares the throw, disables the action, stops the robot's work, and schedules
    /// a check 4 seconds later.
    /// </summary>
    void OnHelp_RobotReachedThrowSpot(bool reached) {
        if (reached) {
            help_GateState = 3;
            robotToSave.OnPrepeareThrow(1f, help_ThrowForce);
            help_RobotAction.OnEnableAction(false);
            robotToSave.OnStopWork();
            help_safeTimerRecheck = 4f;
        } else {
            onResetHelpGate();
        }
    }
    void OnUpdateRobotHelp() {
        if (help_safeTimerRecheck > 0f) {
            help_safeTimerRecheck -= Time.deltaTime;
            if (help_safeTimerRecheck <= 0f) { OnSafeCheckRobotHelp(); }
        }
    }
    void OnSafeCheckRobotHelp() {
        // A zero-length cast with half extents of 1.75 at the target, used as an overlap test for
        // any rigidbody named like the circle box. If none is found, the helper resets so it can
        // try again.
        RaycastHit[] hits = Physics.BoxCastAll(help_RobotBallTargetCollider.position, new Vector3(1.75f, 1.75f, 1.75f), Vector3.up, Quaternion.identity, 0f);
        bool hasBox = false;
        foreach (RaycastHit hit in hits) {
            if (hit.rigidbody != null && hit.rigidbody.name.Contains("Item_Circle_Box")) { hasBox = true; break; }
        }
        if (!hasBox) {
            onResetHelpGate();
        }
    }
    /// <summary>
    /// Returns the helper to idle and re-enables the action. The robot position is tested at the
    /// zone's own height, so a height difference alone cannot leave it outside the bounds.
    /// </summary>
    void onResetHelpGate() {
        robotToSave.OnStopWork();
        help_GateState = 0;
        help_RobotAction.OnEnableAction(true);
        Vector3 checkPoint = robotToSave.transform.position;
        checkPoint.y = help_RobotZoneCollider.transform.position.y;
        if (help_RobotZoneCollider.bounds.Contains(checkPoint)) {
            help_RobotActionZone.OnEnterZone(robotToSave.gameObject);
        }
    }

    /// <summary>
    /// Shifts the camera while the player is inside the control room. OnPlayerExitedControlRoom
    /// sets the offset back to zero.
    /// </summary>
    public void OnPlayerEnteredControlRoom() { //From Level_02: 'Gate Collider Area Activate' in Level_02 - [CA] <AddOffset> 
        GameCamera.Instance.OnAddCameraOffset(-7f, -5f);
    }
    public void OnPlayerExitedControlRoom() { //From Level_02: 'Gate Collider Area Activate' in Level_02 - [CA] <AddOffset> 
        GameCamera.Instance.OnAddCameraOffset(0f, 0f);
    }

}
