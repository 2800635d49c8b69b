/*
 * Drives a physics-based player character. Update reads input each frame and sets the movement
 * vector, the facing direction, the rotation speed mode, a queued jump and the pick, drop, throw
 * and activate actions. FixedUpdate turns that state into impulses and rotations, checks for
 * ground with an overlap box and performs the queued jump. Picking an item happens in two phases:
 * OnItem_Pick saves the item's rigidbody settings and starts pulling it toward a computed hold
 * point, then FixedUpdate attaches it with a FixedJoint. OnItem_Release restores those settings,
 * removes the joint and, if the pick/drop button was held long enough, applies a throw impulse
 * whose formula the trajectory preview also uses. Airborne yaw is summed to report full spins, and
 * a spring-driven target tilts the body on every physics step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class PlayerMovement : MonoBehaviour
{
    /// <summary>
    /// Raised by OnItem_Pick before the rigidbody check, so listeners are told even when the pick
    /// is then cancelled by the fallback.
    /// </summary>
    public event ItemPicked OnItemPicked;
    public delegate void ItemPicked(GameObject obj);

    /// <summary>
    /// Raised at the start of OnItem_Release, which also serves forced drops, joint breaks and long
    /// hangs in the air.
    /// </summary>
    public event ItemDroped OnItemDroped;
    public delegate void ItemDroped(GameObject obj);

    /// <summary>
    /// Invoked every Update frame while an attached item is held, with the raw seconds held; the
    /// value is not clamped here.
    /// </summary>
    public event ItemThrowPower OnItemThrowPower;
    public delegate void ItemThrowPower(float time);

    /// <summary>
    /// Raised once per landing, with the colliders the ground box found in that physics step.
    /// </summary>
    public event PlayerHitGround OnPlayerHitGround;
    public delegate void PlayerHitGround(Collider[] colliders);

    [Header("Movment")]
    [SerializeField] private Rigidbody baseRB;
    [Header("Feature For Better Collisions")]
    [SerializeField] private List<Collider> listOfTriggers = new List<Collider>();
    /// <summary>
    /// Multiplier on the fast rotation speed: set to 3 once an item is attached by the joint and
    /// back to 1 on release.
    /// </summary>
    [SerializeField, ReadOnly] private float extraRotatePower = 1f;

    /// <summary>
    /// Recomputed every Update from the default and extra forces, scaled to 30% while airborne;
    /// e.g. 0.36 * 1 * 0.3 = 0.108 in the air.
    /// </summary>
    private float currentMovementForce;
    /// <summary>
    /// Movement input consumed by FixedUpdate. It keeps its last value when none of Update's input
    /// branches assign it, and OnForceCharMove can overwrite it.
    /// </summary>
    private Vector3 movementVec = Vector3.zero;
    /// <summary>
    /// Facing direction for rotation. It is cleared at the start of every Update and again while
    /// side-move is held, so the body keeps its heading.
    /// </summary>
    private Vector3 dir = Vector3.zero;

    [Header("Item Pick")]
    [SerializeField] private PickUpLogic objectPickLogic;
    [Space(5f)]
    [SerializeField, ReadOnly] private GameObject objectInHands;
    [SerializeField] private Transform objectHolderFront;
    [SerializeField] private Transform objectHolderBack;
    /// <summary>
    /// The held item is pulled to this point. OnCalculatePosition moves it on each pick, and its
    /// forward axis gives the throw direction.
    /// </summary>
    [SerializeField] private Transform objectHolderFocus;
    [Space(5f)]
    private Rigidbody itemInHandRB;
    /// <summary>
    /// Stays false from a pick until the pick/drop button is released, so the press that picked an
    /// item can't also start charging a throw.
    /// </summary>
    private bool didReleasePickUp = true;
    /// <summary>
    /// Pick start time and start distance together give the progress of the pull in FixedUpdate.
    /// </summary>
    private float itemPick_Start;
    private float itemPick_Dist;

    /// <summary>
    /// Item values saved by OnItem_Parse(true) and restored by OnItem_Parse(false); the saved mass
    /// also decides the light or heavy throw formula.
    /// </summary>
    private float itemHands_Mass;
    private float itemHands_Drag;
    private float itemHands_AngleDrag;
    /// <summary>
    /// Seconds the pick/drop button has been held with an item; reset to 0 on each pick.
    /// </summary>
    private float timeHoldingThrow;
    private int itemHands_Layer;
    /// <summary>
    /// Set by FixedUpdate when the pull reaches the holder; in the same step it triggers the joint
    /// attach and is then cleared.
    /// </summary>
    private bool itemPickCompleted;
    /// <summary>
    /// True during the pull phase, from OnItem_Pick until the joint is attached; it blocks throwing
    /// and new picks.
    /// </summary>
    private bool pickUpItem;

    [Header("Features")]
    [SerializeField] private GameObject bodyRotationOffset;
    [SerializeField] private GameObject bodyJumpSpring;

    private bool charJump;
    /// <summary>
    /// Requires releasing the jump button before another jump is accepted.
    /// </summary>
    private bool canJumpAgain = true;
    private bool onGround;
    private bool canHitAgainGround;

    [Header("Audio")]
    [SerializeField] private PlayerAudio baseAudio;

    [Header("Extras")]
    [SerializeField] private LayerMask boxGroundMask;

    /// <summary>
    /// OverlapBox takes half extents, so the ground box is 0.7 x 0.4 x 0.7 and is centred 0.15
    /// below the transform.
    /// </summary>
    private Vector3 boxCheckVec = new Vector3(0.35f, 0.2f, 0.35f);
    private Vector3 groundCheckVec = new Vector3(0f, -0.15f, 0f);

    /// <summary>
    /// Jump presses counted since the last flip or landing, used to detect a double press.
    /// </summary>
    private int jumpActivatedTimes;
    private float jumpAcceptSecondPress;
    private bool jumpFlipActive;

    /// <summary>
    /// Upward impulse applied once per accepted jump.
    /// </summary>
    private float jumpForce = 90f;
    private float defaultMovementForce = 0.36f;
    private float extraMovementForce = 1f;

    private float timeHoldingShift;
    /// <summary>
    /// Seconds of movement counted after slow rotation mode began; at 0.1 the fast rotation speed
    /// takes over.
    /// </summary>
    private float rotateKeyDown;
    private bool slowRotateActive;
    private bool canRotatePlayer;
    private float playerHangInAir;

    /// <summary>
    /// Side-move hold time is only tracked while the side-move hint has not yet been learned.
    /// </summary>
    private bool checkShiftHold = true;
    /// <summary>
    /// Scaled sphere radius of the held item, or 0 when it has no SphereCollider; passed to the
    /// trajectory query.
    /// </summary>
    private float trajectorySphereRadius;
    /// <summary>
    /// Every collider under the held item, filled on pick so the same set can be moved between
    /// layers and restored.
    /// </summary>
    private List<Collider> listOfHandColliders = new List<Collider>();

    [Header("Safe holder helpers")]
    [SerializeField] private Transform safeHolderBase;
    [Space(5f)]
    [SerializeField] private BoxCollider safeHolder_Box;
    [SerializeField] private SphereCollider safeHolder_Sphere;
    [SerializeField] private MeshCollider safeHolder_Mesh;

    /// <summary>
    /// Picks counted toward showing the throw hint while throwing has not been learned.
    /// </summary>
    private int itemPickUpTimes;

    [Space(5f)]
    [Header("Throw Trajectory")]
    public LineRenderer throwTrajectoryLine;
    public LayerMask throwTrajectoryLayer;
    public Material throwTrajectoryMaterial;
    public Color throwTrajectoryColor = Color.white;
    public Color throwTrajectoryFadeColor = Color.white;

    [Space(5f)]
    [Header("Robot Swing")]
    [SerializeField] private bool swingRobotFeature;
    [SerializeField, ConditionalHide("swingRobotFeature", true)] private Transform swingToTarget;
    [SerializeField, ConditionalHide("swingRobotFeature", true)] private Transform swingTarget;
    [SerializeField, ConditionalHide("swingRobotFeature", true)] private Rigidbody swingTargetRB;
    /// <summary>
    /// Spring stiffness: the force on the swing target per unit of its local offset from the
    /// anchor.
    /// </summary>
    [SerializeField, ConditionalHide("swingRobotFeature", true)] private float SpringForce = 280f;

    /// <summary>
    /// -1 means there is no previous airborne yaw sample.
    /// </summary>
    private float lastRotateAngle = -1f;
    private Vector3 LocalDistance;

    [Header("Particles")]
    [SerializeField] private PlayerParticles baseParticles;

    /// <summary>
    /// Airborne spin tracking: 1 or -1 is the current turn direction (0 when none is set yet), plus
    /// the full turns completed and the degrees gathered toward the next one.
    /// </summary>
    private int lastRotationDir;
    private int totalRotationCount;
    private float currentRotationAmount;


    public bool isOnGround { get { return onGround; } }

    private void Start()
    {

        // The swing targets are unparented first so they move in world space from then on.
        SwingInit();
        OnResetAirFlip(true);
        // GameProgress.Instance must exist before Start, because the side-move flag is read here.
        checkShiftHold = GameProgress.Instance.userKnowHowToSideMove < 1;
    }

    /// <summary>
    /// A partial reset clears the press count and timing only. Landing uses it, so a flip tween
    /// that is still running keeps its flag until the tween completes.
    /// </summary>
    private void OnResetAirFlip(bool fullReset = false)
    {

        jumpActivatedTimes = 0;
        jumpAcceptSecondPress = 0f;

        if (fullReset)
        {
            jumpFlipActive = false;
        }

    }

    /// <summary>
    /// Runs on every jump press, even in the air or when the jump itself is refused. A press within
    /// one second of the previous press flips the body. Example: press at 5.0 (count 1), press at
    /// 5.6 gives 0.6 &lt; 1 with count 2, so it flips. If the second press came at 6.8 instead, 1.8
    /// fails, but the stored time moves to 6.8, so a third press at 7.2 flips.
    /// </summary>
    private void OnManageAirFlip()
    {

        if (bodyRotationOffset == null)
            return;

        if (jumpFlipActive)
            return;

        if (objectInHands != null)
            return;

        jumpActivatedTimes++;

        if ((Time.time - jumpAcceptSecondPress < 1f) && (jumpActivatedTimes >= 2))
        {
            jumpFlipActive = true;

            // One full turn around the local X axis over 0.75 s. On completion the flag is cleared
            // and the angles are zeroed to remove any leftover from the tween.
            LeanTween.rotateAroundLocal(bodyRotationOffset, Vector3.right, 360f, 0.75f).setEase(LeanTweenType.easeOutSine).setOnComplete(() =>
            {

                jumpFlipActive = false;
                bodyRotationOffset.transform.localEulerAngles = Vector3.zero;

            });

            // Clears the count so the next flip needs a fresh pair of presses.
            OnResetAirFlip();

        }

        // Stored after the check, so the next press is compared with this one.
        jumpAcceptSecondPress = Time.time;

    }

    private void Update()
    {

        if (!onGround)
        {
            // While airborne, movement force drops to 30% of the grounded value.
            currentMovementForce = (defaultMovementForce * extraMovementForce) * 0.3f;
        }
        else
        {
            currentMovementForce = defaultMovementForce * extraMovementForce;
        }

        // Spin tracking is sampled every frame, before any input is read.
        OnCheckRotationStyle();

        if (baseParticles != null)
            baseParticles.UpdateRunParticles(onGround, baseRB.velocity.magnitude);

        // dir stays zero unless move input is enabled; with zero dir, FixedUpdate skips rotation.
        dir.x = 0f;
        dir.z = 0f;

        if (GameLogic.IsMoveInputEnabled)
        {

            movementVec.x = dir.x = InputController.OnGetMovementValue(true);
            movementVec.z = dir.z = InputController.OnGetMovementValue(false);

        }
        else if (TaskController.IsTasksVisible)
        {

            movementVec.x = dir.x;
            movementVec.z = dir.z;

        }
        else if (!GameLogic.IsInputEnabled)
        {

            movementVec = Vector3.zero;

        }

        // The two branches form a band: no input and speed below 0.8 turns slow rotation on, while
        // input or speed above 1 turns it off after 0.1 s. Between 0.8 and 1 with no input, the
        // mode is left as it was.
        if (Mathf.Abs(dir.x) > Mathf.Epsilon || Mathf.Abs(dir.z) > Mathf.Epsilon || baseRB.velocity.magnitude > 1f)
        {

            if (slowRotateActive)
            {

                rotateKeyDown += Time.deltaTime;

                if (rotateKeyDown >= 0.1f)
                {

                    rotateKeyDown = 0.1f;
                    slowRotateActive = false;

                }

            }

        }
        else
        {
            if (baseRB.velocity.magnitude < 0.8f)
            {
                rotateKeyDown = 0f;
                slowRotateActive = true;
            }

        }


        if (GameLogic.IsMoveInputEnabled)
        {

            // Each press clears the request, and sets it again only if grounded and the button was
            // released since the last jump; FixedUpdate consumes it.
            if (InputController.isButtonDown(KeyFunction.Jump))
            {

                charJump = false;

                if (onGround && canJumpAgain)
                {

                    charJump = true;
                    canJumpAgain = false;

                    baseAudio.OnPlayRobotSound(RobotAudioType.Jump);

                }

                // The flip check runs on every press, so a double tap in the air can start a flip.
                OnManageAirFlip();

            }
            else if (InputController.isButtonUp(KeyFunction.Jump))
            {
                charJump = false;
                canJumpAgain = true;
            }

        }

        baseAudio.OnMoveChar(dir, true, baseRB.velocity.magnitude, onGround);

        // Side-move, throw charging, picking and activation are all skipped while move input is
        // disabled.
        if (!GameLogic.IsMoveInputEnabled)
            return;

        // Zeroing dir while movementVec keeps the input lets the character move without turning.
        if (InputController.isButtonHold(KeyFunction.SideMove))
        {

            dir.x = 0f;
            dir.z = 0f;

            if (checkShiftHold)
            {

                timeHoldingShift += Time.deltaTime;

                // Once side-move is held for more than 2 s, it is marked learned, saved to
                // PlayerPrefs and its hint hidden. The == 0 check makes this happen only once.
                if (timeHoldingShift > 2f && GameProgress.Instance.userKnowHowToSideMove == 0)
                {

                    GameProgress.Instance.userKnowHowToSideMove = 1;
                    PlayerPrefs.SetInt("UserKnowSideMove", 1);
                    TaskController.Instance.OnHideExtraHint(TaskController.ExtraHintType.MoveSideWays);

                }

            }

        }
        else
        {
            timeHoldingShift = 0f;
        }

        if (objectInHands != null)
        {

            // After a pick, nothing else is processed until the pick/drop button goes up. The |=
            // keeps the flag true once it is set.
            if (!didReleasePickUp)
            {

                didReleasePickUp |= InputController.isButtonUp(KeyFunction.PickDrop);
                return;

            }


            // Throwing and activation wait until the pull phase has finished.
            if (!pickUpItem)
            {

                OnItemThrowPower?.Invoke(timeHoldingThrow);

                if (InputController.isButtonDown(KeyFunction.Activate))
                {

                    if (objectInHands.GetComponent<ItemBase>())
                        objectInHands.GetComponent<ItemBase>().Interact();

                }

                // Release is checked before hold, so on the frame the button goes up the item is
                // thrown with the time gathered so far.
                if (InputController.isButtonUp(KeyFunction.PickDrop))
                {

                    OnItem_Release(timeHoldingThrow);

                }
                else if (InputController.isButtonHold(KeyFunction.PickDrop))
                {
                    timeHoldingThrow += Time.deltaTime;
                    OnUpdateTrajectory();
                }

            }

        }
        else
        {

            if (!pickUpItem)
            {

                if (InputController.isButtonDown(KeyFunction.PickDrop))
                {
                    // The closest object comes from the pick logic; the pick only proceeds if one
                    // exists and the button was released since the last pick.
                    objectInHands = objectPickLogic.GetClousestObject();

                    if (objectInHands != null)
                    {

                        if (didReleasePickUp)
                        {

                            didReleasePickUp = false;

                            OnItem_Pick();

                            timeHoldingThrow = 0f;
                            OnResetLineTrajectory();

                        }
                        
                    }

                }

            }

            // The object's mode chooses between activating while the button is held and activating
            // once per press. The release notice below is sent in either mode.
            if (objectPickLogic.ObjectAcceptsHold)
            {

                if (InputController.isButtonHold(KeyFunction.Activate))
                {

                    objectPickLogic.OnHoldActiveClousestObject();

                }

            }
            else
            {

                if (InputController.isButtonDown(KeyFunction.Activate))
                {

                    objectPickLogic.OnActivateClousestObject();

                }

            }


            if (InputController.isButtonUp(KeyFunction.Activate))
            {

                objectPickLogic.OnReleaseClousestObject();

            }

        }

    }

    private void FixedUpdate()
    {

        if (pickUpItem)
        {

            if (!itemPickCompleted)
            {

                // Progress is elapsed time * 2 / start distance; e.g. a distance of 1.5 after 0.45
                // s gives 0.6. Lerp starts from the item's current position each step, so it
                // closes in faster than linear and reaches the holder when progress hits 1.
                float percent = (Time.fixedTime - itemPick_Start) * 2f / itemPick_Dist;

                itemInHandRB.MovePosition(Vector3.Lerp(itemInHandRB.transform.position, objectHolderFocus.position, percent));

                if (percent >= 1f)
                {
                    itemPickCompleted = true;
                }

                // The rotation is snapped to the safe holder on every pull step.
                itemInHandRB.MoveRotation(safeHolderBase.rotation);

            }

            // Checked right after the pull, so the attach happens in the same step that progress
            // reaches 1.
            if (itemPickCompleted)
            {

                itemInHandRB.velocity = Vector3.zero;
                itemInHandRB.angularVelocity = Vector3.zero;

                itemInHandRB.MovePosition(objectHolderFocus.position);
                // The transform is also set directly, so the joint anchors at the exact holder
                // position.
                itemInHandRB.transform.position = objectHolderFocus.position;

                // The joint sits on the player's own GameObject, where OnItem_Release finds it
                // with GetComponent. It breaks above 6400 force or 5600 torque, and breaking calls
                // OnJointBreak.
                FixedJoint joint = gameObject.AddComponent<FixedJoint>();
                joint.connectedBody = itemInHandRB;
                joint.breakForce = 2500f + 3900f;
                joint.breakTorque = 2000f + 3600f;

                itemInHandRB.freezeRotation = false;
                itemInHandRB.useGravity = true;
                itemInHandRB.isKinematic = false;

                extraRotatePower = 3f;

                OnItem_SafeHolders(true);

                pickUpItem = false;
                itemPickCompleted = false;

            }

        }

        // Example: grounded without an item, 0.36 * 6 = 2.16, so full input just reaches the 2.16
        // cap, and a diagonal (1,0,1) of length 1.414 is clamped back to 2.16. Airborne this is
        // 0.648; holding an item on the ground it is 1.728.
        Vector3 force = Vector3.ClampMagnitude(movementVec * (currentMovementForce * 6f), 2.16f);

        baseRB.AddForce(force, ForceMode.Impulse);

        canRotatePlayer = true;

        // While airborne with an item and moving slower than 1, rotation is blocked and hang time
        // grows. Past 1 s the item is dropped; the time is only reset on the next pick.
        if (!onGround && objectInHands != null)
        {

            if (baseRB.velocity.magnitude < 1f)
            {

                playerHangInAir += Time.fixedDeltaTime;

                canRotatePlayer = false;

                if (playerHangInAir > 1f)
                {

                    OnItem_Release(0);

                    if (baseRB.IsSleeping())
                        baseRB.WakeUp();

                }

            }

        }

        if (dir != Vector3.zero && canRotatePlayer)
        {

            // Slerp fraction per step: 2 * dt in slow mode, or 6.5 * dt * extraRotatePower
            // otherwise; e.g. at dt 0.02, 0.04 against 0.13, or 0.39 with an attached item.
            baseRB.MoveRotation(Quaternion.Slerp(baseRB.rotation, Quaternion.LookRotation(dir), slowRotateActive ? Time.fixedDeltaTime * 2f : Time.fixedDeltaTime * 6.5f * extraRotatePower));

        }

        // Triggers are ignored, and only layers in boxGroundMask count as ground.
        Collider[] colliders = Physics.OverlapBox(transform.position + groundCheckVec, boxCheckVec, transform.rotation, boxGroundMask, QueryTriggerInteraction.Ignore);

        if (colliders.Length != 0)
        {

            // Landing effects run only on the step that goes from airborne to grounded.
            if (!onGround)
            {

                onGround = true;

                // Falling faster than 13.5 down counts as a hard landing; any slower landing plays
                // the soft fall sound.
                if (baseRB.velocity.y <= -13.5f && canHitAgainGround)
                {

                    OnHitGroundHard(baseRB.velocity.y);

                }
                else
                {

                    canHitAgainGround = true;
                    baseAudio.OnPlayRobotSound(RobotAudioType.FallDownSoft);

                }

                // The body spring dips 0.075 in 0.05 s, then eases back over 0.15 s.
                LeanTween.moveLocalY(bodyJumpSpring, -0.075f, 0.05f).setOnComplete(() =>
                {

                    LeanTween.moveLocalY(bodyJumpSpring, 0f, 0.15f).setEase(LeanTweenType.easeOutSine);

                });

                OnPlayerHitGround?.Invoke(colliders);
                // A partial reset lets a new double press start another flip after landing.
                OnResetAirFlip();

            }

        }
        else
        {

            onGround = false;
            canHitAgainGround = true;

        }

        // The jump uses this step's ground result; if no ground was found, the request is dropped,
        // not kept.
        if (charJump)
        {

            charJump = false;

            if (onGround)
            {

                baseRB.AddForce(new Vector3(0f, jumpForce, 0f), ForceMode.Impulse);

            }

        }

        OnSwingRobot();

    }

    /// <summary>
    /// With true, the item's layer, mass and drags are saved and replaced by carry values: layer
    /// 14, mass 1 and no drag. With false, the saved values are put back, so a true call must come
    /// first. Child colliders on layer 15 keep their layer both ways.
    /// </summary>
    private void OnItem_Parse(bool saveStats = false)
    {

        if (saveStats)
        {

            itemHands_Layer = itemInHandRB.gameObject.layer;

            itemHands_Mass = itemInHandRB.mass;
            itemHands_Drag = itemInHandRB.drag;
            itemHands_AngleDrag = itemInHandRB.angularDrag;

            listOfHandColliders.Clear();
            itemInHandRB.GetComponentsInChildren(listOfHandColliders);

            SphereCollider sphereCollider = itemInHandRB.GetComponent<SphereCollider>();
            // Only the x scale is used to scale the radius.
            trajectorySphereRadius = sphereCollider != null ? sphereCollider.radius * itemInHandRB.transform.localScale.x : 0f;

        }

        foreach (var setCollider in listOfHandColliders)
        {

            if (setCollider != null && setCollider.gameObject != null && setCollider.gameObject.layer != 15)
            {

                setCollider.gameObject.layer = saveStats ? 14 : itemHands_Layer;

            }

        }

        itemInHandRB.gameObject.layer = saveStats ? 14 : itemHands_Layer;

        itemInHandRB.mass = saveStats ? 1f : itemHands_Mass;
        itemInHandRB.drag = saveStats ? 0f : itemHands_Drag;
        itemInHandRB.angularDrag = saveStats ? 0f : itemHands_AngleDrag;

    }

    private void OnItem_SafeHolders(bool disable = false, PlaceInRobot objectData = null)
    {

        if (disable)
        {

            safeHolder_Box.enabled = false;
            safeHolder_Sphere.enabled = false;
            safeHolder_Mesh.enabled = false;

            safeHolderBase.localScale = Vector3.one;
            return;

        }

        switch (objectData.itemColliderType)
        {

            case ColliderType.BOX:
                safeHolder_Box.size = objectData.cBox.size;
                safeHolder_Box.enabled = true;
                break;

            case ColliderType.MESH:
                safeHolder_Mesh.sharedMesh = objectData.cMesh.sharedMesh;
                safeHolder_Mesh.convex = objectData.cMesh.convex;
                safeHolder_Mesh.enabled = true;
                break;

            case ColliderType.SPHERE:
                safeHolder_Sphere.radius = objectData.cSphere.radius;
                safeHolder_Sphere.enabled = true;
                break;

        }

        safeHolderBase.localScale = objectData.transform.lossyScale;
        safeHolderBase.rotation = objectData.transform.parent.rotation;
        safeHolderBase.position = objectHolderFocus.position;

        // The holder first jumps to local x and z of zero and then slides to its real local
        // position over 0.086 s. Earlier tweens are cancelled so they don't fight this one.
        Vector3 holderLocalPos = safeHolderBase.localPosition;
        Vector3 startLocalPos = holderLocalPos;

        startLocalPos.x = 0f;
        startLocalPos.z = 0f;

        safeHolderBase.localPosition = startLocalPos;

        LeanTween.cancel(safeHolderBase.gameObject);
        LeanTween.moveLocal(safeHolderBase.gameObject, holderLocalPos, 0.086f);

    }

    /// <summary>
    /// Finds where the dummy's parent must sit so the shape sits just ahead of the back holder. The
    /// dummy is moved to the back point and its mesh vertices go to world space; the smallest local
    /// z in the back holder's frame shows how far the shape reaches behind it. The dummy's local
    /// position is restored before returning.
    /// </summary>
    private Vector3 OnCalculatePosition(PlaceInRobot dummyPlace)
    {

        Vector3 moveOBJ = Vector3.zero;

        // This parent-to-dummy offset is taken before the dummy is moved, so it reflects the
        // object's real layout.
        Vector3 vDist = dummyPlace.transform.position - dummyPlace.transform.parent.position;
        Vector3 localPos = dummyPlace.transform.localPosition;

        dummyPlace.transform.position = objectHolderBack.position;

        List<Vector3> listOfPoints = new List<Vector3>();

        switch (dummyPlace.itemColliderType)
        {

            case ColliderType.SPHERE:

                dummyPlace.itemMesh.mesh.GetVertices(listOfPoints);

                break;

            default:

                dummyPlace.itemMesh.mesh.GetVertices(listOfPoints);

                break;

        }

        Vector3 p0 = Vector3.zero;
        float minLocalZ = 999f;

        for (int i = 0; i < listOfPoints.Count; i++)
        {

            listOfPoints[i] = dummyPlace.transform.TransformPoint(listOfPoints[i]);

            p0 = listOfPoints[i];

            Vector3 localPoint = objectHolderBack.InverseTransformPoint(p0);

            if (localPoint.z < minLocalZ)
            {

                minLocalZ = localPoint.z;

            }

        }

        Vector3 throwVector = objectHolderFront.position - objectHolderBack.position;
        // Example: a minimum local z of -0.4 puts the point 0.45 from the back holder, along the
        // back-to-front direction.
        Vector3 movePoint = objectHolderBack.position + (throwVector.normalized * (Mathf.Abs(minLocalZ) + 0.05f));

        // Subtracting the parent offset makes this the position where the dummy lands on that
        // point.
        moveOBJ = movePoint - vDist;

        dummyPlace.transform.localPosition = localPos;

        return moveOBJ;

    }

    private void OnItem_Pick()
    {

        OnItemPicked?.Invoke(objectInHands);

        itemInHandRB = objectInHands.GetComponent<Rigidbody>();

        if (itemInHandRB == null)
        {

            OnItemCancelFallback();
            return;

        }

        OnItem_Parse(true);

        PlaceInRobot hand_holderTag = objectInHands.GetComponentInChildren<PlaceInRobot>(includeInactive: true);

        objectHolderFocus.position = OnCalculatePosition(hand_holderTag);
        OnItem_SafeHolders(disable: false, hand_holderTag);

        // Carrying slows movement to 80%, and the hang timer starts from zero.
        extraMovementForce = 0.8f;
        playerHangInAir = 0;

        // Gravity is off and motion is cleared so that only the pull moves the item until the
        // joint takes over.
        itemInHandRB.useGravity = false;
        itemInHandRB.velocity = Vector3.zero;
        itemInHandRB.angularVelocity = Vector3.zero;

        itemPick_Start = Time.fixedTime;
        itemPick_Dist = Vector3.Distance(itemInHandRB.position, objectHolderFocus.position);
        itemPickCompleted = false;
        pickUpItem = true;

        baseAudio.OnPlayRobotSound(RobotAudioType.ObjectPick);

        if (GameProgress.Instance.userKnowHowToThrow == 0)
        {

            itemPickUpTimes++;

            // The counter runs 1, 2, 3: on reaching 3 the hint is shown and the counter goes back
            // to 1, so the hint returns after every two more picks.
            if (itemPickUpTimes >= 3)
            {

                itemPickUpTimes = 1;
                TaskController.Instance.OnShowExtraHint();

            }

        }

        if (GameProgress.Instance.userKnowHowToSideMove == 0)
        {

            // The side-move hint is shown only for items whose name contains SimplePipe.
            if (objectInHands.name.Contains("SimplePipe"))
            {

                TaskController.Instance.OnShowExtraHint_MoveSideWays();

            }

        }

    }

    private void OnItem_Release(float throwPower = 0f)
    {

        OnFadeTrajectory();
        OnItemDroped?.Invoke(objectInHands);

        // enableCollision is set before Destroy, and the joint itself is removed only at the end
        // of the frame.
        FixedJoint itemHands_FixedJoint = gameObject.GetComponent<FixedJoint>();

        if (itemHands_FixedJoint != null)
        {

            itemHands_FixedJoint.enableCollision = true;
            Destroy(itemHands_FixedJoint);

        }

        // The item's saved mass, not the carry mass of 1, picks the throw formula.
        float saveMass = itemHands_Mass;

        extraRotatePower = 1f;
        extraMovementForce = 1f;

        // The multipliers and the joint are reset before this check, so they are reset on the
        // fallback path as well.
        if (itemInHandRB == null)
        {

            OnItemCancelFallback();
            return;

        }

        OnItem_Parse(false);

        // 0.3 s or less is a plain drop. Example: held 1.2 s, a heavy item gets forward * 21.6
        // with y set to 28.8; a light one gets forward * 9.6 with y 12; a chair gets forward * 2.4
        // with y 7.2. Holds longer than 2 s are treated as 2.
        if (throwPower > 0.3f)
        {
            throwPower = Mathf.Clamp(throwPower, 0f, 2f);
            TaskController.Instance.OnCompletedTask(TaskType.THROW_ITEM, throwPower);

            Vector3 throwDir = objectHolderFocus.forward * (throwPower * 18);

            if (objectInHands.name.Contains("Office_Chair"))
            {

                throwDir = objectHolderFocus.forward * (throwPower * 2f);
                throwDir.y = throwPower * 6;

            }
            else if (objectInHands.name.Contains("little_remote"))
            {

                throwDir = objectHolderFocus.forward * (throwPower * 16f);
                throwDir.y = throwPower * 24;

            }
            else
            {

                if (saveMass < 1.5f)
                {

                    throwDir = objectHolderFocus.forward * (throwPower * 8f);
                    throwDir.y = throwPower * 10;

                }
                else
                {

                    // Assigning y replaces the vertical part of the forward push.
                    throwDir.y = throwPower * 24;

                }

            }

            // Motion is cleared so the impulse alone sets the throw.
            itemInHandRB.velocity = Vector3.zero;
            itemInHandRB.angularVelocity = Vector3.zero;

            if (Debug.isDebugBuild)
            {

                Trajectory.DebugTrajectory(itemInHandRB, throwDir, ForceMode.Impulse, Color.green, 1f, 5f);

            }

            itemInHandRB.AddForce(throwDir, ForceMode.Impulse);

            if (GameProgress.Instance.userKnowHowToThrow == 0)
            {

                // Throwing counts as learned only at power 1 or more, which means holding for at
                // least a second.
                if (throwPower >= 1f)
                {

                    GameProgress.Instance.userKnowHowToThrow = 1;
                    PlayerPrefs.SetInt("UserKnowThrow", 1);
                    TaskController.Instance.OnHideExtraHint(TaskController.ExtraHintType.ThrowItem);

                }

            }

        }
        else
        {

            itemInHandRB.velocity = Vector3.zero;
            itemInHandRB.angularVelocity = Vector3.zero;

            if (itemInHandRB.IsSleeping())
                itemInHandRB.WakeUp();

        }

        // Listeners are told first, then collision ignores that involved the item are undone, and
        // only then are the references cleared.
        objectPickLogic.OnDropObject();
        Level_Base.Instance.OnObjectThrowAway(objectInHands);

        OnReleaseIgnoreToItemInHands(itemInHandRB.GetComponent<Collider>());

        objectInHands = null;
        itemInHandRB = null;

        baseAudio.OnPlayRobotSound(RobotAudioType.ObjectDrop);

    }

    /// <summary>
    /// Unity calls this on the GameObject that owns the broken joint; the item is simply dropped
    /// with no throw.
    /// </summary>
    private void OnJointBreak(float breakForce)
    {

        OnItem_Release(0f);

    }

    /// <summary>
    /// Clears the held references and tells the pick logic, without touching the item's physics
    /// settings.
    /// </summary>
    private void OnItemCancelFallback()
    {

        Debug.LogError("Something Went South with item Pick - Fallback Activating!!!");

        objectPickLogic.OnDropObject();

        itemInHandRB = null;
        objectInHands = null;

    }

    /// <summary>
    /// Clears the line points, cancels any fade that is still running and restores the full tint.
    /// </summary>
    private void OnResetLineTrajectory()
    {

        throwTrajectoryLine.positionCount = 0;

        LeanTween.cancel(throwTrajectoryLine.gameObject);

        throwTrajectoryMaterial.SetColor("_TintColor", throwTrajectoryColor);

    }

    private void OnFadeTrajectory()
    {

        // Fades the tint over 0.6 s. The tween is tied to the line's GameObject, so
        // OnResetLineTrajectory can cancel it.
        LeanTween.value(throwTrajectoryLine.gameObject, (Color value) =>
        {

            throwTrajectoryMaterial.SetColor("_TintColor", value);

        }, throwTrajectoryColor, throwTrajectoryFadeColor, 0.6f);

    }

    /// <summary>
    /// Repeats the release formula, with the saved mass deciding light or heavy. Nothing is drawn
    /// until the hold passes 0.3 s, and the line keeps its last points until reset.
    /// </summary>
    private void OnUpdateTrajectory()
    {

        float mass = itemHands_Mass;
        float drag = itemHands_Drag;
        float throwPower = timeHoldingThrow;

        if (throwPower > 0.3f)
        {
            throwPower = Mathf.Clamp(throwPower, 0f, 2f);

            Vector3 trajectoryForce = objectHolderFocus.forward * (throwPower * 18f);

            if (objectInHands.name.Contains("Office_Chair"))
            {

                trajectoryForce = objectHolderFocus.forward * (throwPower * 2f);
                trajectoryForce.y = throwPower * 6;

            }
            else if (objectInHands.name.Contains("little_remote"))
            {

                trajectoryForce = objectHolderFocus.forward * (throwPower * 16f);
                trajectoryForce.y = throwPower * 24f;

            }
            else
            {

                if (mass < 1.5f)
                {

                    trajectoryForce = objectHolderFocus.forward * (throwPower * 8f);
                    trajectoryForce.y = throwPower * 10;

                }
                else
                {

                    trajectoryForce.y = throwPower * 24f;

                }

            }

            // The same impulse, the saved drag and mass and the item's current position go to
            // Trajectory.GetTrajectory; the returned points fill the line.
            var listPoints = Trajectory.GetTrajectory(Vector3.zero, drag, mass,
            objectInHands.transform.position, trajectoryForce, ForceMode.Impulse, out var _, throwTrajectoryLayer, 1f, false, trajectorySphereRadius);

            if (throwTrajectoryLine != null)
            {

                throwTrajectoryLine.positionCount = listPoints.Length;
                throwTrajectoryLine.SetPositions(listPoints);

            }

        }

    }

    private void SwingInit()
    {

        swingTarget.parent = null;
        swingToTarget.parent = null;

    }

    /// <summary>
    /// Runs on every physics step. The anchor is placed 3 above the player with the player's yaw.
    /// The body's pitch and roll come from where the target sits around it, and the yaw is kept.
    /// Example: a target straight above gives a direction straight down, both angles are 90 and the
    /// tilt is zero.
    /// </summary>
    private void OnSwingRobot()
    {

        swingToTarget.rotation = swingTarget.rotation = Quaternion.Euler(0f, transform.rotation.eulerAngles.y, 0f);

        Vector3 pos = transform.position;
        pos.y += 3.00f;

        swingToTarget.position = pos;

        Vector3 direction = transform.position - swingTarget.position;
        float forwardTilt = (90f - Vector3.Angle(direction, swingToTarget.forward));
        float sideTilt = (90f - Vector3.Angle(direction, swingToTarget.right));

        baseRB.MoveRotation(Quaternion.Euler(-forwardTilt, baseRB.rotation.eulerAngles.y, sideTilt));

        // Only the spring force depends on the feature flag; the tilt above is applied either way.
        if (swingRobotFeature)
        {

            // The offset is taken in the anchor's space; both rotations were just aligned, so a
            // relative force against it pulls the target back, e.g. an x offset of 0.1 gives -28
            // along local x.
            LocalDistance = swingToTarget.InverseTransformPoint(swingTarget.position);

            swingTargetRB.AddRelativeForce(
            (-LocalDistance.x * SpringForce),
            (-LocalDistance.y * SpringForce),
            (-LocalDistance.z * SpringForce)
            );

        }

    }

    private void OnCollisionEnter(Collision collision)
    {

        if (baseParticles != null)
            baseParticles.OnCollision(collision);

    }

    /// <summary>
    /// The value passed to the task is the vertical landing velocity, which is negative.
    /// </summary>
    private void OnHitGroundHard(float value)
    {

        canHitAgainGround = false;

        GameCamera.Instance.OnShakeCamera(0.1f, 0.2f);
        TaskController.Instance.OnCompletedTask(TaskType.FALL_DOWN, value);

        if (baseParticles != null)
            baseParticles.OnHitGroundHard();

    }

    /// <summary>
    /// Sums airborne yaw to count full spins; on the ground everything resets. On the first
    /// airborne frame, the -1 sentinel makes any yaw count as turning positive. Turning the other
    /// way switches direction and discards the partial amount, and switching to positive also
    /// clears the spin count.
    /// </summary>
    private void OnCheckRotationStyle()
    {

        if (isOnGround)
        {

            totalRotationCount = 0;
            currentRotationAmount = 0;

            lastRotationDir = 0;
            lastRotateAngle = -1f;

            return;
        }

        if (lastRotationDir == 0)
        {

            if (transform.localEulerAngles.y > lastRotateAngle)
            {

                lastRotationDir = 1;

            }
            else if (transform.localEulerAngles.y < (lastRotateAngle - 180f))
            {

                lastRotationDir = 1;

            }
            else
            {

                lastRotationDir = -1;

            }

        }
        else
        {

            float turnAmount = 0f;

            if (lastRotationDir == 1)
            {

                if (transform.localEulerAngles.y >= lastRotateAngle)
                {

                    turnAmount = transform.localEulerAngles.y - lastRotateAngle;

                }
                else if (transform.localEulerAngles.y <= (lastRotateAngle - 180f))
                {

                    // Wraps across 0/360: going positive from 350 to 10 gives 10 + 360 - 350 = 20
                    // degrees.
                    turnAmount = transform.localEulerAngles.y + 360f - lastRotateAngle;

                }
                else
                {

                    lastRotationDir = -1;
                    currentRotationAmount = 0;

                }

            }
            else
            {

                if (transform.localEulerAngles.y <= lastRotateAngle)
                {

                    turnAmount = lastRotateAngle - transform.localEulerAngles.y;

                }
                else if (transform.localEulerAngles.y >= (lastRotateAngle + 180f))
                {

                    // Mirror of the wrap case: going negative from 10 to 350 also gives 20
                    // degrees.
                    turnAmount = lastRotateAngle + 360f - transform.localEulerAngles.y;

                }
                else
                {

                    lastRotationDir = 1;
                    currentRotationAmount = 0;
                    totalRotationCount = 0;

                }

            }

            currentRotationAmount += turnAmount;

            // Each 360 degrees adds a spin and carries the rest over. Spins 1 to 3 each report
            // their own task; later spins report nothing.
            if (currentRotationAmount >= 360f)
            {

                totalRotationCount++;
                currentRotationAmount -= 360;

                switch (totalRotationCount)
                {

                    case 1:
                    {

                        TaskController.Instance.OnCompletedTask(TaskType.SpinAround, 1f, TaskObjectType.Spin_1);
                        break;

                    }

                    case 2:
                    {

                        TaskController.Instance.OnCompletedTask(TaskType.SpinAround, 1f, TaskObjectType.Spin_2);
                        break;

                    }

                    case 3:
                    {

                        TaskController.Instance.OnCompletedTask(TaskType.SpinAround, 1f, TaskObjectType.Spin_3);
                        break;

                    }

                }

                if (Debug.isDebugBuild)
                {

                    Debug.Log("Rotation Count:" + totalRotationCount);

                }

            }

        }

        // The yaw is saved every airborne frame so the next frame can measure the turn.
        lastRotateAngle = transform.localEulerAngles.y;

    }

    /// <summary>
    /// Drops without a throw, and only if the given object is the one held.
    /// </summary>
    public void ShouldForceDropObject(GameObject objectToDrop)
    {

        if (objectInHands != null)
        {

            if (objectInHands == objectToDrop)
            {

                OnItem_Release(0f);

            }

        }

    }

    /// <summary>
    /// Sets movement directly for FixedUpdate. The next Update recomputes the force, and may
    /// replace the vector when its input branches run.
    /// </summary>
    public void OnForceCharMove(Vector3 forceVec, float speed = 1f)
    {

        movementVec = forceVec;

        currentMovementForce = defaultMovementForce * extraMovementForce;

        baseAudio.OnMoveChar(forceVec, false, speed, false);

    }

    public GameObject ClosestObject { get { return objectPickLogic.closestObject; } }

    /// <summary>
    /// Pairs a trigger with a held collider whose collision with it is being ignored.
    /// </summary>
    public class objectIgnore
    {

        public Collider triggerToIgnore;
        public Collider colliderInHand;

        public objectIgnore(Collider triggerToIgnore, Collider colliderInHand)
        {

            this.triggerToIgnore = triggerToIgnore;
            this.colliderInHand = colliderInHand;

        }

    }

    public bool isCharJumping { get { return charJump; } }

    /// <summary>
    /// Ignores added by OnSetIgnoreToItemInHands; OnItem_Release undoes them.
    /// </summary>
    private List<objectIgnore> listOfIgnores = new List<objectIgnore>();

    public bool isHoldingObject(GameObject obj)
    {

        if (objectInHands != null)
        {

            if (objectInHands == obj)
            {

                return true;

            }

        }

        return false;

    }

    /// <summary>
    /// Restores collision for every pair with this held collider. Stepping i back after RemoveAt
    /// keeps the next entry from being skipped.
    /// </summary>
    public void OnReleaseIgnoreToItemInHands(Collider handItemDrop)
    {

        if (handItemDrop == null)
            return;

        for (int i = 0; i < listOfIgnores.Count; i++)
        {

            objectIgnore ignoreItem = listOfIgnores[i];

            if (ignoreItem.colliderInHand == handItemDrop)
            {

                Physics.IgnoreCollision(ignoreItem.triggerToIgnore, ignoreItem.colliderInHand, ignore: false);

                listOfIgnores.RemoveAt(i);
                i--;

            }

        }

    }

    /// <summary>
    /// Does nothing when nothing is held or the held object has no collider, and skips pairs
    /// already recorded.
    /// </summary>
    public void OnSetIgnoreToItemInHands(Collider triggerToIgnore)
    {

        if (objectInHands != null)
        {

            Collider colliderInHand = objectInHands.GetComponent<Collider>();

            foreach (var item in listOfIgnores)
            {

                if (item.colliderInHand == colliderInHand && item.triggerToIgnore == triggerToIgnore)
                {

                    return;

                }

            }

            if (colliderInHand != null)
            {

                listOfIgnores.Add(new objectIgnore(triggerToIgnore, colliderInHand));

                Physics.IgnoreCollision(triggerToIgnore, colliderInHand);

            }

        }

    }

    /// <summary>
    /// Makes the given collider ignore every listed trigger; nothing here records or undoes it.
    /// </summary>
    public void OnSetIgnoreToTriggers(Collider ignoreCollider)
    {

        foreach (var item in listOfTriggers)
        {

            Physics.IgnoreCollision(ignoreCollider, item);

        }

    }

}
