using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Level script; the one-shot flags make repeated trigger calls complete each task only once.
/// </summary>
public class Level_03 : Level_Base {

    [Header("Intro")]
    [SerializeField] GameObject CollisionWall;
    [SerializeField] GameObject EnteranceDoor;

    #region Drone

    private bool droneRoomEntered;
    private bool droneReleasedKinematic_A;
    [SerializeField] private List<Rigidbody> listDroneReleaseKinematic = new List<Rigidbody>();
    [SerializeField] private DoorLogic_Move droneRoomDoor;
    private bool droneDoorOpened;
    [SerializeField] private DoorLogic_Scale ExitDoor;
    private bool exitDoorOpened;

    #endregion // Drone

    #region NBA

    [SerializeField] private Rigidbody NBA_ExplodeDoor;
    [SerializeField] private Transform NBA_ExplodePosition;
    [SerializeField] private GameObject NBA_ExplodeParticle;
    [SerializeField] private Rigidbody NBA_SecretItem;
    [SerializeField] private AudioSource NBA_ExplodeSource;
    private bool nbaDoorExploded;

    private bool didReachNBAScore;
    [Space(5)]
    [SerializeField] private List<GameObject> listOfNBAWindows = new List<GameObject>();
    [SerializeField] private AudioSource NBA_WindowOpenFX;

    [Header("Saved Robot Help")]
    private bool waitForRobotWalk;
    [SerializeField] List<CinemaWalkSpot> listOfSaveRobotWalkSpots = new List<CinemaWalkSpot>();
    [SerializeField] GameAI savedRobot;
    #endregion // NBA

    #region Lobby

    [Header("Bottom Lobby")]
    [SerializeField] Image doorCircleFill;
    [SerializeField] AudioSource doorCircleFillSound;
    private List<Collider> currentPowerItems = new List<Collider>();
    private float powerLobyDoorWait = 3f;
    private bool powerItemActive;
    private bool powerLobyDoorCompleted;
    [SerializeField] UnityEvent callbackForLobbyDoor;

    [Header("Top Lobby")]
    [SerializeField] DoorLogic_Move topLobbyEnter;
    [SerializeField] CameraWallSwitch topLobyKeypadCamera;
    [SerializeField] DoorLogic_Move topLobbyDrone;
    [SerializeField] CameraWallSwitch topLobyDroneCamera;
    private bool didUnlockTopLobbyA;
    private bool didUnlockTopLobbyB;
    [SerializeField] Keypad topLobbyKeypad;
    [SerializeField] private List<TextMeshPro> listOfKeypadBoxes = new List<TextMeshPro>();

    #endregion // Lobby

    #region Pink Room

    private bool pinkBigRommEntered;
    private bool pinkSmallRommEntered;

    #endregion // Pink Room

    #region Exp Room

    [Header("Laser Doors")]
    [SerializeField] MeshRenderer expRoomDoorA;
    private bool expRoomDoorA_Active = true;
    [SerializeField] Collider expRoomDoorColliderA;
    [SerializeField] MeshRenderer expRoomDoorB;
    private bool expRoomDoorB_Active = true;
    [SerializeField] Collider expRoomDoorColliderB;

    private bool isExpRoomSecurityActive = true;

    [SerializeField] CameraWallSwitch expRoomCamera;

    [SerializeField] MeshRenderer helpBulbForZone;
    [SerializeField] Material helpBulbEnabled;
    [SerializeField] Material helpBulbDisabled;

    [Space(5)]
    [SerializeField] GameObject expRoomOperatorA;
    [SerializeField] GameObject expRoomOperatorB;

    private float operatorPowerA;
    private float operatorDirectionA = -1f;
    private bool operatorCooldownA;
    private float operatorPowerB;
    private float operatorDirectionB = 1f;
    private bool operatorCooldownB;

    #endregion // Exp Room

    #region Office

    private bool playerDidEnterOffice;
    private bool playerDidEnterNBA;

    #endregion // Office

    #region Scene

    /// <summary>
    /// Level setup before the scene start
    /// </summary>
    public override void Awake() {
        // base.Awake runs before the indices below are set, so the level 0 zone 0 check in
        // Level_Base reads whatever the menu held on entry.
        base.Awake();

        //Stop the player to move before
        GameLogic.IsInputEnabled = false;

        // MenuController may be absent; this scene records itself as level 3, zone 0.
        if (MenuController.Instance) {
            MenuController.Instance.currentLevelIndex = 3;
            MenuController.Instance.currentZoneIndex = 0;
        }
    }

    /// <summary>
    /// Level setup after the scene started,
    /// global game variables are setup by now.
    /// </summary>
    public override void Start() {
        base.Start();

        StartCoroutine(OnMovePlayerToStart());

        //Set for the first version for lobby and pink room
        OnSetKeypadCode();
        // Both run once per scene load, so every load gets a new code and an empty power circle.
        OnSetLobbyPower();
    }

    /// <summary>
    /// Input was disabled in Awake and comes back only at the end of this coroutine. The collision
    /// wall is off so the player can pass the doorway.
    /// </summary>
    private IEnumerator OnMovePlayerToStart() {
        CollisionWall.SetActive(false);

        //Prevent sound start ending
        GameLogic.Instance.disableMovementSoundStop = true;

        //Open Door
        AudioManager.instance.OnPlaySound(SoundType.DoorOpenA, 0.5f);
        LeanTween.moveLocalY(EnteranceDoor, 12.6f, 0.3f).setEase(LeanTweenType.easeOutSine).setDelay(0.2f);

        yield return new WaitForSeconds(0.4f);

        //Send player inside
        float moveSpeed = 0.5f;
        // The player is pushed along -z only while z > 7; between 7 and 5 it coasts on its own
        // motion. The loop has no timeout, so input stays off until z reaches 5 or less.
        while (true) {
            if (GameLogic.Instance.OnGetMainPlayer.transform.position.z > 7f) {
                GameLogic.Instance.OnGetMainPlayer.OnForceCharMove(new Vector3(0, 0, -1), moveSpeed);
            }

            if (GameLogic.Instance.OnGetMainPlayer.transform.position.z <= 5f) {
                break;
            }

            yield return null;
        }

        // The door closes and the wall returns, so the player can't walk back out.
        LeanTween.moveLocalY(EnteranceDoor, 7.714f, 0.3f).setEase(LeanTweenType.easeOutSine);
        CollisionWall.SetActive(true);

        // This gives the 0.3 s close tween time to finish before control returns.
        yield return new WaitForSeconds(0.2f);

        GameLogic.IsInputEnabled = true;

        // Restores normal movement-sound handling once the forced walk is over.
        GameLogic.Instance.disableMovementSoundStop = false;
    }

    /// <summary>
    /// The level code which should be updated every frame.
    /// </summary>
    public override void Update() {
        base.Update();

        OnUpdateOperatorAngles();
        OnUpdateLobbyPowerDoor();
    }

    #endregion // Scene

    #region Drone
    /// <summary>
    /// when player rides the drone.
    /// </summary>
    public void OnDroneRide() {
        //update task
        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Action_3);
    }

    /// <summary>
    /// when player enter the drone room.
    /// </summary>
    public void OnDroneRoomEnter() {
        if (droneRoomEntered) { return; }

        droneRoomEntered = true;

        //update task
        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.RoomEnter_1);
    }

    /// <summary>
    /// Call back for begin physics to broken all the windows.
    /// </summary>
    public void OnDroneBreakA() {
        // Runs once; the bodies stay non-kinematic afterwards.
        if (droneReleasedKinematic_A) { return; }
        droneReleasedKinematic_A = true;

        foreach (Rigidbody rigid in listDroneReleaseKinematic) {
            rigid.isKinematic = false;
        }

        //update task
        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Action_2);
    }

    /// <summary>
    /// Open the back door of drone room.
    /// </summary>
    public void OnOpenDroneRoomDoor() {
        if (droneDoorOpened) return;
        droneDoorOpened = true;

        droneRoomDoor.OnSetDoorState_Open();
    }

    /// <summary>
    /// When player hit the drone to explod it.
    /// </summary>
    public void OnDroneExploded() {
        //update task
        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Action_1);
    }

    /// <summary>
    /// Open final exit door for ending the level stage.
    /// </summary>
    public void OnOpenExitDoors() {
        // With no ExitDoor the method returns without setting the flag.
        if (ExitDoor == null || exitDoorOpened) return;
        exitDoorOpened = true;

        ExitDoor.OnSetDoorState(DoorState.OPEN);

        //Update task
        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Activate_1);
    }

    #endregion // Drone

    #region NBA

    /// <summary>
    /// Explode the NBA secret door.
    /// </summary>
    public void OnExplodeNBASecretDoor() {
        //Prevent
        if (NBA_ExplodeDoor == null || nbaDoorExploded) { return; }
        nbaDoorExploded = true;

        // Forces have no effect on a kinematic body, so physics is enabled before the explosion.
        NBA_ExplodeDoor.isKinematic = false;
        NBA_ExplodeDoor.useGravity = true;
        NBA_ExplodeDoor.AddExplosionForce(100f, NBA_ExplodePosition.position, 30f, 0f, ForceMode.Impulse);

        NBA_ExplodeParticle.SetActive(true);
        NBA_ExplodeSource.Play();

        if(NBA_SecretItem != null) {
            NBA_SecretItem.isKinematic = false;
            NBA_SecretItem.useGravity = true;

            // The blast origin sits 1 unit ahead of the item on +z, so it is pushed toward -z.
            Vector3 blastOrigin = NBA_SecretItem.transform.position;
            blastOrigin.z = blastOrigin.z + 1f;

            NBA_SecretItem.AddExplosionForce(25f, blastOrigin, 10f, 0f, ForceMode.Impulse);
        }

        GameCamera.Instance.OnShakeCamera(0.1f, 0.3f, 0f);

        //Task
        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Activate_3);
    }

    /// <summary>
    /// When player reaches to reach the score.
    /// </summary>
    public void OnNBAScoreReach() {
        if (didReachNBAScore) return;
        didReachNBAScore = true;

        StartCoroutine(NBAWindowOpen());
    }

    /// <summary>
    /// Requires at least 7 entries in listOfNBAWindows; the gaps stagger the closing tweens.
    /// </summary>
    private IEnumerator NBAWindowOpen() {
        yield return new WaitForSeconds(0.3f);

        NBA_WindowOpenFX.Play();

        LeanTween.scaleY(listOfNBAWindows[0], 0f, 0.4f).setEase(LeanTweenType.easeInOutSine);

        yield return new WaitForSeconds(0.2f);

        LeanTween.scaleY(listOfNBAWindows[1], 0f, 0.4f).setEase(LeanTweenType.easeInOutSine);

        yield return new WaitForSeconds(0.01f);

        LeanTween.scaleY(listOfNBAWindows[2], 0f, 0.4f).setEase(LeanTweenType.easeInOutSine);

        yield return new WaitForSeconds(0.2f);

        LeanTween.scaleY(listOfNBAWindows[3], 0f, 0.4f).setEase(LeanTweenType.easeInOutSine);

        yield return new WaitForSeconds(0.02f);

        LeanTween.scaleY(listOfNBAWindows[4], 0f, 0.4f).setEase(LeanTweenType.easeInOutSine);

        yield return new WaitForSeconds(0.2f);

        LeanTween.scaleY(listOfNBAWindows[5], 0f, 0.4f).setEase(LeanTweenType.easeInOutSine);

        yield return new WaitForSeconds(0.01f);

        LeanTween.scaleY(listOfNBAWindows[6], 0f, 0.4f).setEase(LeanTweenType.easeInOutSine);

        yield return new WaitForSeconds(0.2f);

        // The robot spots run strictly in list order. Each waits, fires its start callback, waits,
        // walks, waits for arrival, waits again, then fires its target callback.
        if (GameProgress.Instance.didSaveRobot(0, 2)) {
            //Help
            CinemaWalkSpot cinemaSpot = null;
            for(int i=0; i< listOfSaveRobotWalkSpots.Count; i++) {
                cinemaSpot = listOfSaveRobotWalkSpots[i];

                if(cinemaSpot.cooldownBeforeStartCall > 0) {
                    yield return new WaitForSeconds(cinemaSpot.cooldownBeforeStartCall);
                }

                if(cinemaSpot.walkStartCallback != null) {
                    cinemaSpot.walkStartCallback.Invoke();
                }

                if (cinemaSpot.cooldownBeforeWalkStart > 0) {
                    yield return new WaitForSeconds(cinemaSpot.cooldownBeforeWalkStart);
                }

                // The flag is set before OnWalkToSpot so a completion callback fired inside that
                // call still clears it. Otherwise the WaitWhile below would hang on that spot.
                waitForRobotWalk = true;
                savedRobot.OnWalkToSpot(cinemaSpot.walkTarget.position, OnSaveRobotCompletedWalk, null, cinemaSpot.walkTargetLookAt != null ? cinemaSpot.walkTargetLookAt.gameObject : null);

                yield return new WaitWhile(() => {
                    return waitForRobotWalk;
                });

                if(cinemaSpot.cooldownBeforeEndCall > 0) {
                    yield return new WaitForSeconds(cinemaSpot.cooldownBeforeEndCall);
                }

                if(cinemaSpot.walkTargetCallback != null) {
                    cinemaSpot.walkTargetCallback.Invoke();
                }
            }
            //---- end of for-loop

        }
    }


    /// <summary>
    /// When saved robot looks at the char controller.
    /// </summary>
    public void OnSaveRobotLookAtPlayer() {
        savedRobot.OnForceLookAtTarget(GameLogic.Instance.OnGetMainPlayer.transform.position);
    }

    /// <summary>
    /// When save robot reach the target.
    /// </summary>
    /// <param name="value"></param>
    private void OnSaveRobotCompletedWalk(bool value) {
        waitForRobotWalk = false;
    }

    #endregion // NBA

    #region Lobby

    /// <summary>
    /// When a power item enters the circle zone trigger.
    /// </summary>
    /// <param name="obj"> power item </param>
    /// <param name="cTrigger"></param>
    public void OnPowerItemEnter(Collider obj, CTriggerSimple cTrigger) {
        // Each collider is tracked once, even on repeated enter events. Exit rechecks only for
        // tracked colliders.
        if (currentPowerItems.Contains(obj)) { return; }

        currentPowerItems.Add(obj);

        OnCheckPowerForLobbyDoor();
    }

    /// <summary>
    /// When a power item exits the circle zone trigger.
    /// </summary>
    /// <param name="obj"> power item </param>
    /// <param name="cTrigger"></param>
    public void OnPowerItemExit(Collider obj, CTriggerSimple cTrigger) {
        if (currentPowerItems.Contains(obj)) {
            currentPowerItems.Remove(obj);
            OnCheckPowerForLobbyDoor();
        }
    }

    /// <summary>
    /// Check for power item for opening
    /// the lobby door.
    /// </summary>
    private void OnCheckPowerForLobbyDoor() {
        // Power counts if any tracked collider's name contains "power_box"; other items in the
        // circle are ignored.
        bool isPowerItemSet = false;

        foreach (Collider obj in currentPowerItems) {
            if (obj.name.Contains("power_box")) {
                isPowerItemSet = true;
                break;
            }
        }

        if (isPowerItemSet && !powerItemActive) {
            powerItemActive = true;
            // The fill runs over the same 3 s that OnUpdateLobbyPowerDoor counts down, so the
            // circle is roughly full when the callback fires.
            LeanTween.value(doorCircleFill.gameObject, (float value)=> {
                doorCircleFill.fillAmount = value;
            }, 0f, 1f, powerLobyDoorWait);

            doorCircleFillSound.Play();

        } else if (!isPowerItemSet && powerItemActive) {
            // Reset to the full 3 s, so removing the item restarts the countdown rather than
            // resuming it.
            powerLobyDoorWait = 3f;
            powerItemActive = false;

            LeanTween.cancel(doorCircleFill.gameObject);
            doorCircleFill.fillAmount = 0f;

            doorCircleFillSound.Stop();
        }
    }

    /// <summary>
    /// Update lobby power timer, when
    /// timer reach to 0 it will open the lobby
    /// door.
    /// </summary>
    private void OnUpdateLobbyPowerDoor() {
        // Once completed, the countdown stops and the callback fires only once. Removing the item
        // afterwards still clears the fill.
        if (powerLobyDoorCompleted) { return; }

        if (powerItemActive) {
            powerLobyDoorWait -= Time.deltaTime;

            if(powerLobyDoorWait <= 0) {
                powerLobyDoorCompleted = true;

                if(callbackForLobbyDoor != null) {
                    callbackForLobbyDoor.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Setup for the power circle when enters the lobby.
    /// </summary>
    private void OnSetLobbyPower() {
        doorCircleFill.fillAmount = 0;
    }

    /// <summary>
    /// Open the gate for the top lobby area
    /// when the keypad has been unlocked.
    /// </summary>
    public void OnTopLobbyKeypadUnlock() {
        if (didUnlockTopLobbyA) { return; }

        didUnlockTopLobbyA = true;

        //task
        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.Activate_2);

        topLobyKeypadCamera.OnManageSwitch(true);
        topLobbyEnter.OnSetDoorState_Open();
    }

    /// <summary>
    /// Open the top lobby door when an item is connected
    /// to the drone panel.
    /// </summary>
    public void OnTopLobbyDoorOpen() {
        if (didUnlockTopLobbyB) { return; }

        didUnlockTopLobbyB = true;

        topLobyDroneCamera.OnManageSwitch(true);

        topLobbyDrone.OnSetDoorState_Open();
    }

    /// <summary>
    /// Set code to the keypad at the start of the lobby.
    /// This will refresh to new code
    /// at every end of the level.
    /// </summary>
    public void OnSetKeypadCode() {
        // Only the first 4 boxes form the code; any further boxes show decoy digits. Range(0,10)
        // gives 0–9. Example: boxes 3,7,0,9,5 give code [3,7,0,9]. With fewer than 4 boxes the
        // code is shorter.
        List<int> code = new List<int>(4);
        int digit = 0;

        //Set code list for keypad
        for(int i=0; i< listOfKeypadBoxes.Count; i++) {
            digit = UnityEngine.Random.Range(0,10);

            //if the list is less than 4
            //it will give the code key
            if(i < 4) {
                code.Add(digit);
            }

            //Show random # for keypad button boxes
            listOfKeypadBoxes[i].text = digit.ToString();
        }

        //Set keypad code
        topLobbyKeypad.OnAssignCustomCode(code);
    }

    #endregion // Lobby

    #region Pink Room

    /// <summary>
    /// When player enters the big pink room.
    /// </summary>
    public void OnPinkBigRoomEnter() {
        if (pinkBigRommEntered) { return; }
        pinkBigRommEntered = true;

        //task
        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.RoomEnter_3);
    }

    /// <summary>
    /// When player enters the small pink room.
    /// </summary>
    public void OnPinkSmallRoomEnter() {
        if (pinkSmallRommEntered) { return; }
        pinkSmallRommEntered = true;

        //task
        TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1f, TaskObjectType.RoomEnter_2);
    }

    #endregion // Pink Room

    #region Exp Room

    /// <summary>
    /// When both operator A and B are pulled
    /// up then the laser door will turn off.
    /// </summary>
    public void OnDisableSmallRoomPower() {
        // This is one-way: once off, door B is skipped by OnExpRoomSecurityManage, so security
        // changes can't bring it back.
        if (!expRoomDoorB_Active) { return; }

        expRoomDoorB_Active = false;

        OnManageSmallRoomDoor(false);
    }

    /// <summary>
    /// Manage the laser door to close/open.
    /// </summary>
    /// <param name="active"></param>
    private void OnManageSmallRoomDoor(bool active) {
        // Fading from the current alpha lets a reversed change continue smoothly. The cancel stops
        // an earlier fade from overwriting this one. The collider switches at once, not at the end
        // of the fade.
        float currentDoorAlpha = expRoomDoorB.material.GetFloat("_Alpha");

        LeanTween.cancel(expRoomDoorB.gameObject);
        expRoomDoorColliderB.enabled = active;


        // 0.36 is the visible alpha when the door is active; 0 hides it.
        LeanTween.value(expRoomDoorB.gameObject, (float alpha) => {
            expRoomDoorB.material.SetFloat("_Alpha", alpha);
        }, currentDoorAlpha, active? 0.36f : 0f , 0.3f).setEase(LeanTweenType.easeOutSine);
    }


    /// <summary>
    /// Manage the main exp room door to open/close based on security change.
    /// </summary>
    /// <param name="securityActive"></param>
    public void OnExpRoomSecurityManage(bool securityActive) {
        // A repeated state is ignored, so the camera and bulb are only switched on a real change.
        if (isExpRoomSecurityActive == securityActive) { return; }

        isExpRoomSecurityActive = securityActive;

        //Exp Main room
        if (expRoomDoorA_Active) {
            float currentDoorAlpha = expRoomDoorA.material.GetFloat("_Alpha");

            LeanTween.cancel(expRoomDoorA.gameObject);
            expRoomDoorColliderA.enabled = securityActive;

            LeanTween.value(expRoomDoorA.gameObject, (float value) => {
                expRoomDoorA.material.SetFloat("_Alpha", value);
            }, currentDoorAlpha, securityActive ? 0.36f : 0f, 0.3f).setEase(LeanTweenType.easeOutSine);

            //If have camera
            if (expRoomCamera) {
                expRoomCamera.OnManageSwitch(!securityActive);
            }
        }

        //Exp Corridor door
        if (expRoomDoorB_Active) {
            OnManageSmallRoomDoor(securityActive);
        }


        //help bulb
        if (helpBulbForZone != null) {
            helpBulbForZone.material = securityActive ? helpBulbEnabled : helpBulbDisabled;
        }
    }

    /// <summary>
    /// When player operates the operator A.
    /// </summary>
    public void OnExpRoomOperateA() {
        //Prevent
        if (operatorCooldownA) { return; }

        //increase movment speed
        operatorPowerA = Mathf.Clamp(operatorPowerA + 0.05f, 0f, 0.5f);
    }

    /// <summary>
    /// When player operates the operator B.
    /// </summary>
    public void OnExpRoomOperateB() {
        //Prevent
        if (operatorCooldownB) { return; }

        //increase movment speed
        operatorPowerB = Mathf.Clamp(operatorPowerB + 0.05f, 0f, 0.5f);
    }

    /// <summary>
    /// Update the exp room operator angles.
    /// </summary>
    private void OnUpdateOperatorAngles() {

        //Operator A
        if (operatorPowerA > 0) {
            // Power decays per frame, not per second: 0.015 for A here and 0.010 for B. Each press
            // adds 0.05, capped at 0.5. Example: one press from rest turns A by about 0.035 + 0.02
            // + 0.005 ≈ 0.06 degrees over 3 frames.
            operatorPowerA = Mathf.Clamp(operatorPowerA - 0.015f, 0f, 0.5f);

            Vector3 currentAngles = expRoomOperatorA.transform.localEulerAngles;
            currentAngles.y = currentAngles.y + (operatorPowerA * operatorDirectionA);

            // localEulerAngles.y comes back in [0,360). A first turns down (direction -1) and ends
            // its stroke once y is between 10 and 180. It then turns up and ends when y wraps past
            // 360 or is below 10. The remaining power still turns it past the end; the cooldown
            // only blocks new presses.
            if (operatorDirectionA <= -1) {
                if (currentAngles.y <= 180f && currentAngles.y >= 10f) {
                    operatorCooldownA = true;
                }
            } else {
                if (currentAngles.y >= 360f || currentAngles.y < 10f) {
                    operatorCooldownA = true;
                }
            }

            expRoomOperatorA.transform.localEulerAngles = currentAngles;
        } else {
            //Coldown time
            if (operatorCooldownA) {
                operatorCooldownA = false;

                if(operatorDirectionA <= -1) {
                    operatorDirectionA = 1f;
                } else {
                    operatorDirectionA = -1f;
                }
            }
        }


        //Operator B
        if (operatorPowerB > 0) {
            operatorPowerB = Mathf.Clamp(operatorPowerB - 0.010f, 0f, 0.5f);

            Vector3 currentAngles = expRoomOperatorB.transform.localEulerAngles;
            currentAngles.y = currentAngles.y + (operatorPowerB * operatorDirectionB);

            // B starts at direction +1 and ends its stroke in [180,200). Turning back, it ends
            // once y wraps below 0 to 300 or more.
            if (operatorDirectionB <= -1) {
                if (currentAngles.y >= 300) {
                    operatorCooldownB = true;
                }
            } else {
                if (currentAngles.y >= 180f && currentAngles.y < 200) {
                    operatorCooldownB = true;
                }
            }

            expRoomOperatorB.transform.localEulerAngles = currentAngles;
        } else {
            //Coldown time
            if (operatorCooldownB) {
                operatorCooldownB = false;

                if (operatorDirectionB <= -1) {
                    operatorDirectionB = 1f;
                } else {
                    operatorDirectionB = -1f;
                }
            }
        }
    }

    #endregion // Exp Room

    #region Office

    public void OnPlayerEnteredControlRoom() {

        if (!playerDidEnterOffice) {
            playerDidEnterOffice = true;
        }

        // Exiting always resets the offset to (0,0), whichever room was left.
        GameCamera.Instance.OnAddCameraOffset(-11, -14);
    }

    public void OnPlayerExitedControlRoom() {
        GameCamera.Instance.OnAddCameraOffset(0, 0);
    }

    public void OnPlayerEnteredNBARoom() {
        if (!playerDidEnterNBA) {
            playerDidEnterNBA = true;
        }

        GameCamera.Instance.OnAddCameraOffset(8, 2);
    }

    public void OnPlayerExitedNBARoom() {
        GameCamera.Instance.OnAddCameraOffset(0, 0);
    }

    #endregion

}
