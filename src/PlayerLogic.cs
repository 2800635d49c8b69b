/*
 * Drives a physics-based player robot. Update reads input, sets the movement and jump requests,
 * and runs the movement audio, item pick-up, hold and throw, and the arm swing animation.
 * FixedUpdate finds the ground with an overlap box and applies those requests as impulses, so
 * onGround, charJump and movementVec are the state the two loops pass between them. objectInHands
 * and pickedObjectRBList are filled by OnPickObject, read by the throw preview, and emptied by
 * OnReleaseObject, which strong collisions on the held item can also trigger. Airborne yaw is
 * tracked to report full spins, and wall hits and hard landings report tasks and play effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerLogic : MonoBehaviour
{
    /// <summary>
    /// Both colliders are paired with each collider of a held item in OnIgnorePickCollisions; a
    /// null entry is skipped.
    /// </summary>
    [Header("Feature For Better Collisions")]
    public Collider C_Highlight_1;
    public Collider C_Highlight_2;

    /// <summary>
    /// Multiplies defaultMovementForce. With 1 and 0.36, the ground force is 0.36 and the air force
    /// is 0.36 * 0.3 = 0.108.
    /// </summary>
    private float extraMovementForce = 1f;
    private float defaultMovementForce = 0.36f;
    /// <summary>
    /// Applied once per jump as an upward impulse in OnUpdateMovement.
    /// </summary>
    private float jumpForce = 90f;
    private Rigidbody rBody;
    /// <summary>
    /// Recomputed each Update from the ground state, or set by OnForceCharMove; it is scaled by 6
    /// in OnUpdateMovement.
    /// </summary>
    private float currentMovementForce = 0;
    [HideInInspector]
    public bool onGround = true;
    /// <summary>
    /// Used as a per-second Slerp factor, so at 60 fps each frame closes about 0.108 of the
    /// remaining turn.
    /// </summary>
    private float rotationSpeed = 6.5f;
    /// <summary>
    /// Both transforms are found by child path in Start and must exist, since Update uses them
    /// every frame.
    /// </summary>
    private Transform bodyHolder;
    private Transform bodyRotate;
    private Vector3 dir = Vector3.zero;
    [SerializeField]
    private Transform _bodyHeadHolder;
    public Transform bodyHeadHolder
    {
        get { return _bodyHeadHolder; }
    }
    /// <summary>
    /// Entries are matched against the held item's name by the text before the first '_', in
    /// canIgnoreCollisionOnPick.
    /// </summary>
    public List<string> possiblItemCollisionsOnPick = new List<string>();
    /// <summary>
    /// Non-null exactly while an item is held; most of the pick, throw, swing and collision logic
    /// branches on it.
    /// </summary>
    private GameObject objectInHands;
    /// <summary>
    /// Seconds PickDrop has been held after the pick-up press was released. It is reset to 0 on
    /// each pick and used as throw power.
    /// </summary>
    private float timeHoldingThrow = 0f;

    //PICK UP LOGIC
    [Space(5)]
    public PickUpLogic pickHandler;
    public SafePullCheck pullCheck;
    public Transform objectHolder;
    public GameObject objectBaseForHolder;

    /// <summary>
    /// The held item's own layer, saved on pick so release can restore it after the temporary layer
    /// 14.
    /// </summary>
    private int collectedLayer;
    /// <summary>
    /// Largest mass among the held item's rigidbodies. It selects the light-item throw branch below
    /// 1.5.
    /// </summary>
    private float collectedMass;
    /// <summary>
    /// False right after a pick, until the PickDrop press that picked the item is released. This
    /// keeps the same press from also charging and firing a throw.
    /// </summary>
    private bool didReleasePickUp;
    private Vector3 lastAirPosition = Vector3.zero;

    private int lastRotationDir = 0; //-1 = left, 1 = right
    /// <summary>
    /// Full airborne turns counted in OnCheckRotationStyle; reset on the ground.
    /// </summary>
    private int totalRotationCount = 0;
    /// <summary>
    /// Degrees turned in the current direction since the last counted full turn.
    /// </summary>
    private float currentRotationAmount = 0f;
    /// <summary>
    /// Last sampled body yaw. -1 marks "no sample yet"; since the yaw is in [0, 360), the first
    /// airborne comparison always sets direction 1.
    /// </summary>
    private float lastRotateAngle = -1f;

    /// <summary>
    /// OverlapBox takes half extents, so the box is 0.8 x 0.4 x 0.8. Centred 0.315 below the pivot,
    /// it spans from 0.115 to 0.515 below it.
    /// </summary>
    private Vector3 boxCheckVec = new Vector3(0.4f, 0.2f, 0.4f);
    private Vector3 groundCheckVec = new Vector3(0f, -0.315f, 0f);
    public LayerMask boxGroundMask;

    [Space(5)]
    [Header("* * * * * * * * * * * * * * * * * *")]
    public LineRenderer throwTrajectoryLine;    // drag a LineRenderer here
    public LayerMask throwTrajectoryLayer;  // include in this mask the layer of your target, the layer of the launching object and layers you know your projectile can collide with, and that is it!
    public Material throwTrajectoryMaterial;
    public Color throwTrajectoryColor = Color.white;
    public Color throwTrajectoryFadeColor = Color.white;

    [Space(3)]
    [Header("HitWallParticles")]
    public List<ParticleSystem> hitWallList = new List<ParticleSystem>();

    //VFX
    [Space(5)]
    public Transform itemFlyToTrans;
    [Space(5)]
    [Header("* * * * * * * * * * * * * * * * * *")]
	public GameObject hitGroundHardParticle;
    /// <summary>
    /// Cleared by a hard landing so it reports once. It is re-armed when airborne or on a soft
    /// landing.
    /// </summary>
    private bool canHitAgainGround = true;
    public ParticleSystem fastRunParticle;
    /// <summary>
    /// Cached in Start; setting rateOverTime on this module changes the live particle system.
    /// </summary>
    private ParticleSystem.EmissionModule fastRunParticleEmission;
    /// <summary>
    /// Ramps by 5 per rendered frame up to 50 while fast on the ground, and drops to 0 otherwise.
    /// </summary>
    private float fastRunSmokeValue = 0f;

    /// <summary>
    /// Scratch list refilled on every GetAudioClipByType call.
    /// </summary>
    private List<AudioClip> PossibleAudios = new List<AudioClip>();
    /// <summary>
    /// True from the first frame of movement input until input stops; it gates the start, idle and
    /// stop clips in OnMoveChar.
    /// </summary>
    private bool didPlayStartSound = false;
    /// <summary>
    /// Requires a Jump release between jumps, so holding the button does not repeat jumps.
    /// </summary>
    private bool canJumpAgain = true;

    [Space(5)]
    [Header("* * * * * * * * * * * * * * * * * *")]
    //AUDIO
    [Header("AUDIO")]
    public AudioSource AudioMoveStart;
    public AudioSource AudioMoveIdle;
    public AudioSource AudioMoveStop;
    private float impactForce = 0f;
    public AudioSource AudioRandom;
    public List<RobotSounds> robotSounds = new List<RobotSounds>();
    /// <summary>
    /// Set once the first user movement input starts the level timer; forced movement does not
    /// count.
    /// </summary>
    private bool didStartLevelTimer = false;

    [Space(4)]
    public Transform bodyCenter;

    [SerializeField]
    private SafePickCheck pickedPlacementCheck;

    [Space(5)]
    [Header("Robot Swing")]
    public bool swingRobotFeature = false;
    /// <summary>
    /// These fields are read only when swingRobotFeature is true, and then they must all be
    /// assigned.
    /// </summary>
    [ConditionalHide("swingRobotFeature", true)]
    public Transform swingExtraBodyRotate;
    [ConditionalHide("swingRobotFeature", true)]
    public Transform swingMovingBody;
    [ConditionalHide("swingRobotFeature", true)]
    public Transform swingTarget;
    [ConditionalHide("swingRobotFeature", true)]
    public Transform swingBody;
    [ConditionalHide("swingRobotFeature", true)]
    public float swingDrag;
    [ConditionalHide("swingRobotFeature", true)]
    public float swingSpring;
    [ConditionalHide("swingRobotFeature", true)]
    public Rigidbody swingGravityCenter;
    /// <summary>
    /// Offset from swingBody to swingTarget in swingTarget's local axes; scaled by swingSpring into
    /// force.
    /// </summary>
    private Vector3 swingLocalDistance;
    /// <summary>
    /// Velocity of swingGravityCenter in swingBody's local axes; scaled by swingDrag into a damping
    /// force.
    /// </summary>
    private Vector3 swingLocalVelocity;

    public LayerMask objHitLayer;

    private int swingState = 0; //0 = nothing, 1 = windBack, 2 = accumulatePower, 3 = swingHit, 4 = endHit
    /// <summary>
    /// Seconds spent in wind hold, capped at 2; it speeds up the hit in state 3.
    /// </summary>
    private float swingPower = 0f;
    private float swingStartTime = 0f;
    private float swingHitTime = 0f;
    private float swingReturnTime = 0f;
    private float startArmAngle = 0f;
    private float releaseArmAngle = 0f;

    /// <summary>
    /// Scratch euler angles for editing only the arm's x rotation.
    /// </summary>
    private Vector3 localDummyAngle = Vector3.zero;
    private bool canSwingHand = true;
    /// <summary>
    /// Windback target for the arm's local x angle.
    /// </summary>
    private float goalArmAngle = -50f;

    /// <summary>
    /// Raised every frame while a picked item's throw phase is active, with the current hold time,
    /// even when the button is not held.
    /// </summary>
    public event PlayerThrowPower OnPlayerThrowPower;
    public delegate void PlayerThrowPower(float time);

    /// <summary>
    /// Gathers every clip tagged with the type and returns one at random. Random.Range with ints
    /// excludes the upper bound, so any index is valid. Returns null when no clip matches.
    /// </summary>
    private AudioClip GetAudioClipByType(RobotAudioType type)
    {
        PossibleAudios.Clear();
        for (int i = 0; i < robotSounds.Count; i++)
        {
            if (robotSounds[i].type == type)
            {
                PossibleAudios.Add(robotSounds[i].sound);
            }
        }
        if (PossibleAudios.Count != 0)
        {
            return PossibleAudios[UnityEngine.Random.Range(0, PossibleAudios.Count)];
        }
        return null;
    }

    /// <summary>
    /// Runs once before the first Update. The rigidbody, both body transforms and fastRunParticle
    /// must exist, or later frames fail on them.
    /// </summary>
    void Start()
    {
        rBody = transform.GetComponent<Rigidbody>();
        bodyHolder = transform.Find("BodyHolder");
        bodyRotate = transform.Find("BodyHolder/BodyRotate");

        fastRunParticleEmission = fastRunParticle.emission;

        didStartLevelTimer = false;
    }

    /// <summary>
    /// Input runs first, so the swing state it may change is animated in the same frame; the swing
    /// robot's LookAt runs last.
    /// </summary>
    void Update()
    {
		
        OnUpdateInput();
        OnUpdateSwing();
        OnUpdateSwingRobot();
    }

    /// <summary>
    /// Reads input and sets movementVec, charJump and the ground-dependent force for FixedUpdate.
    /// It also drives movement audio, dust, pick and throw handling and body facing.
    /// </summary>
    private void OnUpdateInput()
    {
        // Keeps the extra swing body's local yaw equal to the visual body's world yaw.
        if(swingRobotFeature)
            swingExtraBodyRotate.localEulerAngles = new Vector3(0, bodyRotate.eulerAngles.y, 0);

        // With input disabled, the idle loop stops (unless the game disables that) and everything
        // below is skipped. A vector from OnForceCharMove therefore keeps acting.
        if (!GameLogic.IsInputEnabled)
        {
            if(!GameLogic.Instance.disableMovementSoundStop && AudioMoveIdle.isPlaying)
            {
                AudioMoveIdle.Stop();
                AudioMoveStop.Play();
                didPlayStartSound = false;
            }         
            return;
        }

        // While the task view is shown, the idle loop always stops and no input is processed.
        if (TaskController.IsTasksVisible)
        {
            if (AudioMoveIdle.isPlaying)
            {
                AudioMoveIdle.Stop();
                AudioMoveStop.Play();
                didPlayStartSound = false;
            }
            return;
        }

        // Airborne: no dust, 30% movement force, spin tracking, and the idle volume fades by one
        // unit per second down to 0.25.
        if (!onGround)
        {
            fastRunParticleEmission.rateOverTime = 0;
            currentMovementForce = defaultMovementForce * extraMovementForce * 0.3f;
            OnCheckRotationStyle();
            if (AudioMoveIdle.volume > 0.25f)
            {
                AudioMoveIdle.volume = Mathf.Clamp(AudioMoveIdle.volume -= Time.deltaTime, 0.25f, 0.5f);
            }
        }
        else
        {
            // Landing resets the spin tracking, so spins only count within a single airborne
            // stretch.
            totalRotationCount = 0;
            currentRotationAmount = 0f;
            lastRotationDir = 0;
            lastRotateAngle = -1f;

            currentMovementForce = defaultMovementForce * extraMovementForce;

            // Above 11 units/s the dust rate rises by 5 per frame to 50, reached after 10 frames;
            // slower speed clears it at once.
            if (rBody.velocity.magnitude > 11f)
            {
                if(fastRunSmokeValue < 50)
                {
                    fastRunSmokeValue += 5;
                }
                fastRunParticleEmission.rateOverTime = fastRunSmokeValue;
            }
            else
            {
                fastRunSmokeValue = 0;
                fastRunParticleEmission.rateOverTime = 0;
            }

            // On the ground the idle volume rises by one unit per second back to 0.5.
            if (AudioMoveIdle.volume < 0.5f)
            {
                AudioMoveIdle.volume = Mathf.Clamp(AudioMoveIdle.volume += Time.deltaTime, 0.25f, 0.5f);
            }
        }

        dir.x = 0;
        dir.z = 0;
        // dir drives facing; movementVec is the copy consumed in FixedUpdate.
        movementVec = dir = InputController.OnGetMovementVec;

        // A press sets charJump only when grounded and re-armed. FixedUpdate consumes it and
        // checks onGround again.
        if (InputController.isButtonDown(KeyFunction.Jump))
        {
            if (Debug.isDebugBuild) Debug.Log("<b>Space Down</b> [" + onGround.ToString() + " | " + canJumpAgain.ToString() + "]");
            charJump = false;
            if (onGround && canJumpAgain)
            {
                charJump = true;
                canJumpAgain = false;
                OnPlayRobotSound(RobotAudioType.Jump);
            }
        }
        else if (InputController.isButtonUp(KeyFunction.Jump))
        {
            charJump = false;
            canJumpAgain = true;
        }

        // Handles only movement audio and the level timer; the physical push happens in
        // FixedUpdate.
        OnMoveChar(dir);

        // Holding SideMove clears only dir, so the robot still moves by movementVec but keeps its
        // facing.
        if (InputController.isButtonHold(KeyFunction.SideMove))
        {
            dir = Vector3.zero;
        }
        //================================
        //Picking up object / HOLDER LOGIC
        //================================
        {
            // Holding phase. First wait for the pick-up press to be released, then Activate and
            // PickDrop control interaction, swing and throw.
            if (objectInHands != null)
            {
                if (!didReleasePickUp)
                {
                    if (InputController.isButtonUp(KeyFunction.PickDrop))
                    {
                        didReleasePickUp = true;
                    }
                }
                else
                {
                    // Activate interacts with the held item only while no arm swing is running.
                    if (InputController.isButtonDown(KeyFunction.Activate))
                    {
                        if (canSwingHand)
                        {
                            OnTryToManipulate();
                        }
                    }
                    else if (InputController.isButtonUp(KeyFunction.Activate) && !canSwingHand && swingState != 3)
                    {
                        swingState = 3;
                    }

                    if (OnPlayerThrowPower != null)
                    {
                        OnPlayerThrowPower(timeHoldingThrow);
                    }

                    // Releasing PickDrop throws with the accumulated hold time, and the preview
                    // line fades. Holding keeps charging and redraws the arc.
                    if (InputController.isButtonUp(KeyFunction.PickDrop))
                    {
                        OnReleaseObject(timeHoldingThrow);
                        OnFadeTrajectory();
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
                // Not holding: a PickDrop press takes the closest object. The pick logic and a
                // fresh throw state run only if one is found.
                if (InputController.isButtonDown(KeyFunction.PickDrop))
                {
                    objectInHands = pickHandler.GetClousestObject();
                    if (objectInHands != null)
                    {
                        didReleasePickUp = false;
                        OnPickObject();
                        timeHoldingThrow = 0f;
                        OnResetLineTrajectory();
                    }
                }

                // Items that accept hold get a call every frame Activate is held; others get one
                // call per press. Release is forwarded in both cases.
                if (pickHandler.ObjectAcceptsHold)
                {
                    if (InputController.isButtonHold(KeyFunction.Activate))
                    {
                        pickHandler.OnHoldActiveClousestObject();
                    }
                }
                else if (InputController.isButtonDown(KeyFunction.Activate))
                {
                    pickHandler.OnActivateClousestObject();
                }

                if (InputController.isButtonUp(KeyFunction.Activate))
                {
                    pickHandler.OnReleaseClousestObject();
                }
            }

        }

        //Handle body alignment
        bodyHolder.localRotation = Quaternion.Inverse(transform.localRotation);
        // With no direction the body keeps its last facing; LookRotation needs a non-zero vector.
        if (dir != Vector3.zero)
        {
            bodyRotate.rotation = Quaternion.Slerp(bodyRotate.rotation, Quaternion.LookRotation(dir), Time.deltaTime * rotationSpeed);
        }
    }

    /// <summary>
    /// Empties the arc line, stops any running fade tween, and restores the full tint for a new
    /// item.
    /// </summary>
    private void OnResetLineTrajectory()
    {
        throwTrajectoryLine.positionCount = 0;
        LeanTween.cancel(throwTrajectoryLine.gameObject);
        throwTrajectoryMaterial.SetColor("_TintColor", throwTrajectoryColor);
    }

    /// <summary>
    /// Tweens the material tint to the fade colour over 0.6 s. The line's points are kept until the
    /// next reset.
    /// </summary>
    private void OnFadeTrajectory()
    {
        LeanTween.value(throwTrajectoryLine.gameObject, (value) => { throwTrajectoryMaterial.SetColor("_TintColor", value); }, throwTrajectoryColor, throwTrajectoryFadeColor, 0.6f);
    }

    /// <summary>
    /// Draws the predicted throw arc from the held item's position, using the largest mass and drag
    /// among its bodies. It draws nothing for the first 0.3 s of hold.
    /// </summary>
    private void OnUpdateTrajectory()
    {
        float maxRBMass = 0f;
        float maxDrag = 0f;
        foreach (multipleRB rb in pickedObjectRBList)
        {
            if (rb.rbMass > maxRBMass) maxRBMass = rb.rbMass;
            if (rb.rbDrag > maxDrag) maxDrag = rb.rbDrag;
        }

        // Hold time is clamped to 2, so the force stops growing after 2 s. For example, at 1 s a
        // heavy item gets forward * 18 with y set to 24.
        float tmpTimeHold = timeHoldingThrow;
        if (tmpTimeHold > 0.3f)
        {
            tmpTimeHold = Mathf.Clamp(tmpTimeHold, 0f, 2f);
            Vector3 force = bodyRotate.gameObject.transform.forward * (tmpTimeHold * 18);
            // Name checks come first, so a chair or remote uses its own forces whatever its mass.
            // A light item at 2 s gets forward * 16 with y set to 20.
            if(objectInHands.name.Contains("PickableChair"))
            {
                force = bodyRotate.gameObject.transform.forward * (tmpTimeHold * 2f);
                force.y = tmpTimeHold * 6;
            }
            else if (objectInHands.name.Contains("little_remote"))
            {
                force = bodyRotate.gameObject.transform.forward * (tmpTimeHold * 16f);
                force.y = tmpTimeHold * 24f;
            }
            else if(maxRBMass < 1.5f)
            {
                force = bodyRotate.gameObject.transform.forward * (tmpTimeHold * 8f);
                force.y = tmpTimeHold * 10;
            }
            else
            {
                // The heavy case keeps the forward * 18 push and replaces only its vertical part.
                force.y = tmpTimeHold * 24f;
            }

            Vector3[] hitPoints;
            Vector3[] pointsArray = Trajectory.GetTrajectory(Vector3.zero, maxDrag, maxRBMass, objectInHands.transform.position, force, ForceMode.Impulse, out hitPoints, throwTrajectoryLayer);
            if (throwTrajectoryLine != null)
            {
                throwTrajectoryLine.positionCount = pointsArray.Length;
                throwTrajectoryLine.SetPositions(pointsArray);
            }
        }
    }

    /// <summary>
    /// Starts the start clip on the first frame of input. Later frames start the idle loop once
    /// neither clip is playing, or retune its pitch by speed (at 10 units/s, pitch 1.7). When input
    /// stops, the idle loop is swapped for the stop clip.
    /// </summary>
    void OnMoveChar(Vector3 directInput, bool userInput = true)
    {
        if (!Mathf.Approximately(directInput.x, 0f) || !Mathf.Approximately(directInput.z, 0f))
        {
            if (didPlayStartSound)
            {
                if (!AudioMoveStart.isPlaying && !AudioMoveIdle.isPlaying)
                {
                    AudioMoveIdle.Play();
                }
                else if (AudioMoveIdle.isPlaying)
                {
                    AudioMoveIdle.pitch = 1 + rBody.velocity.magnitude * 0.07f;
                }

            }
            else
            {
                didPlayStartSound = true;
                AudioMoveStart.Play();
            }

            // The level timer starts on the first frame with movement input from the player only;
            // a forced move passes userInput false.
            if(!didStartLevelTimer & userInput)
            {
                didStartLevelTimer = true;
                GameLogic.Instance.OnStartLevelTimer();
            }
        }
        else
        {
            if(didPlayStartSound)
            {
                if (AudioMoveIdle.isPlaying)
                {
                    AudioMoveIdle.Stop();
                    AudioMoveStop.Play();
                }
                didPlayStartSound = false;
            }      
        }
    }
    private bool charJump = false;

    /// <summary>
    /// Moves the robot from outside with ground force and the move sounds, without starting the
    /// level timer. The next processed input frame overwrites movementVec.
    /// </summary>
    public void OnForceCharMove(Vector3 vec)
    {
        movementVec = vec;
        currentMovementForce = defaultMovementForce * extraMovementForce;
        OnMoveChar(vec, false);
    }

    /// <summary>
    /// True only between a granted jump press and the next physics step that consumes it.
    /// </summary>
    public bool isCharJumping
    {
        get
        {
            return charJump;
        }
    }

    /// <summary>
    /// One movement impulse per physics step: movementVec * force * 6, capped at 2.16. Full input
    /// on the ground gives 1 * 0.36 * 6 = 2.16, exactly the cap; in the air it gives 0.648.
    /// </summary>
    private void OnUpdateMovement()
    {
        if (TaskController.IsTasksVisible)
        {
            return;
        }

        Vector3 moveVec = Vector3.ClampMagnitude(movementVec * currentMovementForce * 6, 2.16f);
        rBody.AddForce(moveVec, ForceMode.Impulse);

        if (charJump)
        {
            if (Debug.isDebugBuild) Debug.Log("<b>charJump</b> [" + charJump.ToString() + " | " + onGround.ToString() + "]");

            // The request is cleared even if the robot left the ground before this step, so a late
            // jump is dropped, not queued.
            charJump = false;
            if (onGround)
            {
                rBody.AddForce(new Vector3(0, jumpForce, 0), ForceMode.Impulse);
            }
        }
    }

    /// <summary>
    /// The ground test runs before movement, so a jump in this step sees the current contact state.
    /// </summary>
    void FixedUpdate()
    {
        Collider[] hitColliders = Physics.OverlapBox(transform.position + groundCheckVec, boxCheckVec, Quaternion.identity, boxGroundMask, QueryTriggerInteraction.Ignore);

        if (hitColliders.Length > 0)
        {
            // Only the air-to-ground transition is handled. A fall at -13.5 or faster gives a hard
            // landing once; any other landing plays the soft sound and re-arms the hard one.
            if (!onGround)
            {
                onGround = true;
                if (rBody.velocity.y <= -13.5f && canHitAgainGround)
                {
                    OnHitGroundHard(rBody.velocity.y);
                }
                else
                {
                    canHitAgainGround = true;
                    OnPlayRobotSound(RobotAudioType.FallDownSoft);
                }
            }
        }
        else
        {
            onGround = false;
            canHitAgainGround = true;
        }

        //ON MOVE CHAR
        OnUpdateMovement();

        //SWING OBJECTS EG.REMOTE ROBOT FEATURE
        OnSwingRobot();
    }

    /// <summary>
    /// Points the moving swing body at swingBody, using world z as the up hint.
    /// </summary>
    void OnUpdateSwingRobot()
    {
        if(swingRobotFeature)
            swingMovingBody.transform.LookAt(swingBody.position, new Vector3(0, 0f, 1f));
    }

    /// <summary>
    /// Spring-damper on swingGravityCenter: a pull toward swingTarget proportional to the offset,
    /// minus a drag proportional to velocity. Both are applied along that rigidbody's own axes. For
    /// example, an x offset of 0.1 with spring 50 gives a force of 5.
    /// </summary>
    void OnSwingRobot()
    {
        if(swingRobotFeature)
        {
            swingLocalDistance = swingTarget.InverseTransformDirection(swingTarget.position - swingBody.position);

            swingGravityCenter.AddRelativeForce(swingLocalDistance.x * swingSpring, swingLocalDistance.y * swingSpring, swingLocalDistance.z * swingSpring);

            swingLocalVelocity = swingBody.InverseTransformDirection(swingGravityCenter.velocity);

            swingGravityCenter.AddRelativeForce(-swingLocalVelocity.x * swingDrag, -swingLocalVelocity.y * swingDrag, -swingLocalVelocity.z * swingDrag);
        }
    }

    /// <summary>
    /// Receives the negative landing speed, which is passed on unchanged as the fall task's value.
    /// </summary>
    private void OnHitGroundHard(float value)
    {
        canHitAgainGround = false;

        GameCamera.Instance.OnShakeCamera(0.1f, 0.2f, 0f);
        TaskController.Instance.OnCompletedTask(TaskType.FALL_DOWN, value);
        
        // A fresh particle object is placed under the player's parent at the landing point and
        // destroyed after 1 s.
        GameObject hitPart = Instantiate(hitGroundHardParticle, transform.parent);
        hitPart.transform.position = transform.position;
        hitPart.GetComponent<ParticleSystem>().Play();
        Destroy(hitPart, 1.0f);


        OnPlayRobotSound(RobotAudioType.FallDownHard);
    }

    /// <summary>
    /// Cleared on each collision; nothing in this class adds to it.
    /// </summary>
    private List<Vector3> contatsCollision = new List<Vector3>();

    /// <summary>
    /// Handles two cases: wall bumps by a tag containing "Wall", and strong impacts on the held
    /// item, which make the robot drop it.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        int hitPowerCount = 0;
        contatsCollision.Clear();
        if (collision.gameObject.tag.Contains("Wall"))
        {
            impactForce = collision.relativeVelocity.magnitude;

            // Only mostly horizontal hits count. For example, an impact of 12 plays the medium
            // sound and the first 4 hit particles; below 5, the task is still reported with 0 and
            // no particles play.
            if(collision.relativeVelocity.y < 5f)
            {
                //Add effect for wall bump
                if (impactForce >= 17f)
                {
                    OnPlayRobotSound(RobotAudioType.HitWallHard);
                    hitPowerCount = 6;
                }
                else if (impactForce >= 10f)
                {
                    OnPlayRobotSound(RobotAudioType.HitWallMed);
                    hitPowerCount = 4;
                }
                else if (impactForce >= 5f)
                {
                    OnPlayRobotSound(RobotAudioType.HitWallSoft);
                    hitPowerCount = 2;
                }

                TaskController.Instance.OnCompletedTask(TaskType.HIT_WALL, hitPowerCount);

                for (int i = 0; i < hitWallList.Count; i++)
                {
                    if(i < hitPowerCount)
                    {
                        hitWallList[i].Play();
                    }
                }
            }
        }

        if (objectInHands == null) return;

        bool doesReleasePickUpObject = false;

        // Only contacts on the held item's own colliders or its children count. A vertical impulse
        // beyond ±20 or a total above 100 drops the item without a throw.
        for (int i = 0; i < collision.contacts.Length; i++)
        {
            Collider thisCollider = collision.contacts[i].thisCollider;

            if ((thisCollider.gameObject) == objectInHands || thisCollider.transform.IsChildOf(objectInHands.transform))
            {
                if(collision.impulse.y < -20f || collision.impulse.y > 20f)
                {
                    doesReleasePickUpObject = true;
                    break;
                }
                else if(collision.impulse.magnitude > 100f)
                {
                    doesReleasePickUpObject = true;
                    break;
                }
            }
        }

        if(doesReleasePickUpObject)
        {
            OnReleaseObject();
        }
    }

    /// <summary>
    /// True when both names share the text before the first '_', e.g. "Box_01" and "Box_big"; a
    /// name without '_' is compared whole. Split always yields at least one element.
    /// </summary>
    private bool canIgnoreCollisionOnPick(string objA, string objB)
    {
        string[] nameA = objA.Split('_');
        string[] nameB = objB.Split('_');
        if (nameA[0] == nameB[0])
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// One entry per rigidbody of the held item; filled in OnPickObject and cleared on release.
    /// </summary>
    private List<multipleRB> pickedObjectRBList = new List<multipleRB>();

    private Vector3 movementVec = Vector3.zero;
    private Vector3 debugHitRayVec = Vector3.zero;

    /// <summary>
    /// Runs when the pick tween ends. With a placement checker, the check is started; without one,
    /// the result is treated as no push.
    /// </summary>
    private void OnPickedUpItem()
    {
        if (pickedPlacementCheck != null)
        {
            pickedPlacementCheck.OnCheckItemPlacement();
        }
        else
        {
            OnSafeCheckCompleted(0f);
        }
    }

    /// <summary>
    /// Pushes the held item along the holder's local z by the given distance over 0.1 s, e.g. 0.2
    /// moves it from z 0 to 0.2. A zero or negative distance does nothing.
    /// </summary>
    public void OnSafeCheckCompleted(float distanceToPush)
    {
        if (distanceToPush > 0f)
        {
            Vector3 tmpPos = objectInHands.transform.localPosition;
            tmpPos.z += distanceToPush;
            LeanTween.moveLocal(objectInHands, tmpPos, 0.1f).setEase(LeanTweenType.easeOutSine);
        }
    }

    [SerializeField]
    private List<string> listOfNoCareTagsForPick = new List<string>();

    /// <summary>
    /// Returns false if either tag is listed, so those collider pairs keep colliding while the item
    /// is held.
    /// </summary>
    private bool canIngnoreCollisionOnPickByTag(string tagA, string tagB)
    {

        if (listOfNoCareTagsForPick.Contains(tagA) || listOfNoCareTagsForPick.Contains(tagB))
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Lets the item go beside the player in the hierarchy, its bodies dynamic again. Over 0.3 s
    /// of hold throws it as the arc preview shows, else it drops. The delivery zones registered
    /// through CheckTargetSpotOnDrop start their check.
    /// </summary>
    void OnReleaseObject(float throwPower = 0f)
    {
        if (objectInHands == null)
        {
            return;
        }

        // Stops any pick or push tween, so it cannot move the item after it is unparented.
        LeanTween.cancel(objectInHands);
        if (pickedPlacementCheck != null)
        {
            pickedPlacementCheck.OnCancelAll();
        }

        // Runs while objectInHands is still set, because the ignore test reads its name and
        // colliders.
        OnIgnorePickCollisions(false);
        objectInHands.layer = collectedLayer;
        objectInHands.transform.SetParent(transform.parent);

        // Entries whose object is gone are skipped. Each body gets back its saved detection mode
        // and starts from rest before any throw impulse.
        foreach (multipleRB picked in pickedObjectRBList)
        {
            if (picked.attachedObj == null) continue;
            Rigidbody body = picked.attachedObj.GetComponent<Rigidbody>();
            body.isKinematic = false;
            body.collisionDetectionMode = picked.cMode;
            body.velocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }

        // Only the first rigidbody found under the item receives the throw impulse.
        Rigidbody itemBody = objectInHands.GetComponentInChildren<Rigidbody>();
        if (throwPower > 0.3f && itemBody != null)
        {
            throwPower = Mathf.Clamp(throwPower, 0f, 2f);
            TaskController.Instance.OnCompletedTask(TaskType.THROW_ITEM, throwPower);

            // The same forces as OnUpdateTrajectory, with collectedMass as its maxRBMass.
            Vector3 force = bodyRotate.forward * (throwPower * 18f);
            if (objectInHands.name.Contains("PickableChair"))
            {
                force = bodyRotate.forward * (throwPower * 2f);
                force.y = throwPower * 6f;
            }
            else if (objectInHands.name.Contains("little_remote"))
            {
                force = bodyRotate.forward * (throwPower * 16f);
                force.y = throwPower * 24f;
            }
            else if (collectedMass < 1.5f)
            {
                force = bodyRotate.forward * (throwPower * 8f);
                force.y = throwPower * 10f;
            }
            else
            {
                force.y = throwPower * 24f;
            }
            itemBody.AddForce(force, ForceMode.Impulse);
        }

        pickHandler.OnDropObject();
        Level_Base.Instance.OnObjectThrowAway(objectInHands);
        foreach (TargetSpotControler target in checkTargetsOnDrop)
        {
            target.OnStartCheck();
        }

        // Cleared last, after the handler, level and delivery zones have been given the item.
        objectInHands = null;
        pickedObjectRBList.Clear();
        OnPlayRobotSound(RobotAudioType.ObjectDrop);
    }

    /// <summary>
    /// Items named like an entry of possiblItemCollisionsOnPick (same text before '_') stop
    /// colliding with the player's highlight colliders while held; no-care tags keep colliding.
    /// </summary>
    private void OnIgnorePickCollisions(bool ignore)
    {
        // Items whose name prefix matches no listed entry are left untouched.
        if (!possiblItemCollisionsOnPick.Exists(itemName => canIgnoreCollisionOnPick(objectInHands.name, itemName)))
        {
            return;
        }

        foreach (Collider itemCollider in objectInHands.GetComponentsInChildren<Collider>())
        {
            // Each item collider is paired with both highlight colliders; the flag both sets and
            // clears the ignore.
            foreach (Collider playerCollider in new Collider[] { C_Highlight_1, C_Highlight_2 })
            {
                if (playerCollider != null && canIngnoreCollisionOnPickByTag(itemCollider.tag, playerCollider.tag))
                {
                    Physics.IgnoreCollision(itemCollider, playerCollider, ignore);
                }
            }
        }
    }

    /// <summary>
    /// Plays a random clip of the type as a one-shot, so overlapping sounds do not cut each other
    /// off.
    /// </summary>
    void OnPlayRobotSound(RobotAudioType type)
    {
        AudioRandom.PlayOneShot(GetAudioClipByType(type));
    }

    /// <summary>
    /// Parents the item to the hold point and eases it there in 0.2 s, then runs the placement
    /// check. Its bodies turn kinematic while held, their stats kept in pickedObjectRBList for the
    /// arc and the release, and it takes layer 14 like PlayerMovement's held items. An item with no
    /// body is not picked. A delivery zone holding it cancels its pending check.
    /// </summary>
    void OnPickObject()
    {
        // All rigidbodies under the item, so a multi-body item is frozen and restored as a whole.
        Rigidbody[] bodies = objectInHands.GetComponentsInChildren<Rigidbody>();
        if (bodies.Length == 0)
        {
            pickHandler.OnDropObject();
            objectInHands = null;
            return;
        }

        pickedObjectRBList.Clear();
        collectedMass = 0f;
        foreach (Rigidbody body in bodies)
        {
            multipleRB picked = new multipleRB();
            picked.attachedObj = body.gameObject;
            picked.rbMass = body.mass;
            picked.rbDrag = body.drag;
            picked.rbAngle = body.angularDrag;
            picked.cMode = body.collisionDetectionMode;
            pickedObjectRBList.Add(picked);

            // Keeps the heaviest body. For example, bodies of 0.5 and 2 give 2, so both the arc
            // and the throw use a non-light branch.
            collectedMass = Mathf.Max(collectedMass, body.mass);
            // Kinematic bodies accept this continuous mode; the original mode is saved in the
            // entry for release.
            body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            body.isKinematic = true;
        }

        // Saved before the override so release can restore it.
        collectedLayer = objectInHands.layer;
        objectInHands.layer = 14;
        OnIgnorePickCollisions(true);

        objectInHands.transform.SetParent(objectHolder);
        LeanTween.moveLocal(objectInHands, Vector3.zero, 0.2f).setEase(LeanTweenType.easeOutSine).setOnComplete(OnPickedUpItem);

        // Every registered delivery zone is told about the pick, whatever item it is.
        foreach (TargetSpotControler target in checkTargetsOnDrop)
        {
            target.DidPickUpTarget(objectInHands);
        }
        OnPlayRobotSound(RobotAudioType.ObjectPick);
    }


    /// <summary>
    /// Identity check on the currently held object; false when nothing is held.
    /// </summary>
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

    private List<TargetSpotControler> checkTargetsOnDrop = new List<TargetSpotControler>();
    /// <summary>
    /// Registers a delivery zone once; duplicates are ignored, and this class never removes
    /// entries.
    /// </summary>
    public void CheckTargetSpotOnDrop(TargetSpotControler target)
    {
        if (checkTargetsOnDrop.IndexOf(target) == -1)
        {
            checkTargetsOnDrop.Add(target);
        }
    }

    //SwingAnimation
    private void OnTryToManipulate()
    {
        if (objectInHands != null && objectInHands.GetComponent<ItemBase>())
        {
            objectInHands.GetComponent<ItemBase>().Interact();
        }
    }

    /// <summary>
    /// Lets other code drop the item without a throw, only if it is the one held.
    /// </summary>
    public void ShouldForceDropObject(GameObject objectToDrop)
    {
        if (objectInHands != null)
        {
            if (objectInHands == objectToDrop)
            {
                OnReleaseObject();
            }
        }
    }

    /// <summary>
    /// Starts windback only for the held object and only when no swing is running. It records the
    /// arm's current x angle as the start.
    /// </summary>
    public void OnSwingObject(GameObject objectToSwing)
    {
        if (objectInHands != null && objectInHands == objectToSwing && canSwingHand)
        {
            canSwingHand = false;

            swingState = 1;
            swingReturnTime = 0f;
            swingStartTime = 0f;
            swingHitTime = 0f;
            swingPower = 0f;
            releaseArmAngle = 0f;
            startArmAngle = objectBaseForHolder.transform.localRotation.eulerAngles.x;
        }
    }

    /// <summary>
    /// Arm swing state machine on objectBaseForHolder's local x angle. Windback lasts 0.25 s to
    /// -50, and wind hold builds power up to 2 s. The hit lasts 1 / (5 + power) s (1/7 s at full
    /// power) and swings to 400, 40 degrees past a full turn. The return lasts 1/7 s to 360, then
    /// the swing ends and a new one may start.
    /// </summary>
    private void OnUpdateSwing()
    {
        if (swingState == 1)//Windback
        {
            swingStartTime += Time.deltaTime * 4;

            localDummyAngle = objectBaseForHolder.transform.localEulerAngles;
            localDummyAngle.x = Mathf.Lerp(startArmAngle, goalArmAngle, swingStartTime);
            objectBaseForHolder.transform.localEulerAngles = localDummyAngle;
            if (swingStartTime >= 1f)
            {
                //goto next state
                swingState = 2;
            }
        }
        else if (swingState == 2) //wind hold
        {
            swingPower += Time.deltaTime;
            if (swingPower >= 2f)
            {
                swingPower = 2f;
            }
        }
        else if (swingState == 3) //swingHit
        {     
            // 0 marks "not captured yet"; OnSwingObject resets it so each swing captures its
            // release angle once.
            if(releaseArmAngle == 0f)
            {
                releaseArmAngle = objectBaseForHolder.transform.localEulerAngles.x;
            }
            swingHitTime += Time.deltaTime * (5f + swingPower);

            localDummyAngle = objectBaseForHolder.transform.localEulerAngles;
            localDummyAngle.x = Mathf.Lerp(releaseArmAngle, 400, swingHitTime);
            objectBaseForHolder.transform.localEulerAngles = localDummyAngle;

            if (swingHitTime >= 1f)
            {
                swingState = 4;
                releaseArmAngle = localDummyAngle.x;
                Debug.Log("releaseArmAngle:" + releaseArmAngle);
            }
        }
        else if (swingState == 4) //swingendHit
        {
            swingReturnTime += Time.deltaTime * 7;
            localDummyAngle = objectBaseForHolder.transform.localEulerAngles;
            localDummyAngle.x = Mathf.Lerp(releaseArmAngle, 360, swingReturnTime);
            objectBaseForHolder.transform.localEulerAngles = localDummyAngle;
            if (swingReturnTime >= 1f)
            {
                swingState = 0;
                canSwingHand = true;
            }
            
        }
    }

    /// <summary>
    /// Adds up yaw change while airborne in one direction, handling the wrap at 360. Going up, 350
    /// to 10 adds 10 + 360 - 350 = 20; going down, 10 to 350 adds the same 20. Reversing clears the
    /// running amount; only a switch to increasing yaw also clears the turn count.
    /// </summary>
    private void OnCheckRotationStyle()
    {
        if (lastRotationDir == 0)
        {
            if (bodyRotate.localEulerAngles.y > lastRotateAngle)
            {
                lastRotationDir = 1;
            }
            else if (bodyRotate.localEulerAngles.y < lastRotateAngle - 180f)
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
            float tmpAmount = 0f;
            if (lastRotationDir == 1)
            {
                if (bodyRotate.localEulerAngles.y >= lastRotateAngle)
                {
                    tmpAmount = bodyRotate.localEulerAngles.y - lastRotateAngle;
                }
                else if (bodyRotate.localEulerAngles.y <= lastRotateAngle - 180f)
                {
                    tmpAmount = bodyRotate.localEulerAngles.y + 360f - lastRotateAngle;
                }
                else
                {
                    lastRotationDir = -1;
                    currentRotationAmount = 0f;
                }

            }
            else
            {
                if (bodyRotate.localEulerAngles.y <= lastRotateAngle)
                {
                    tmpAmount = lastRotateAngle - bodyRotate.localEulerAngles.y;
                }
                else if (bodyRotate.localEulerAngles.y >= lastRotateAngle + 180f)
                {
                    tmpAmount = (lastRotateAngle + 360f) - bodyRotate.localEulerAngles.y;
                }
                else
                {
                    lastRotationDir = 1;
                    currentRotationAmount = 0f;
                    totalRotationCount = 0;
                }
            }

            // Each 360 degrees adds a turn and keeps the remainder. Turns 1 to 3 report Spin_1 to
            // Spin_3; further turns report nothing.
            currentRotationAmount += tmpAmount;
            if (currentRotationAmount >= 360f)
            {
                totalRotationCount++;
                currentRotationAmount -= 360f;
                if (totalRotationCount == 1)
                {
                    TaskController.Instance.OnCompletedTask(TaskType.SpinAround, 1f, TaskObjectType.Spin_1);
                }
                else if (totalRotationCount == 2)
                {
                    TaskController.Instance.OnCompletedTask(TaskType.SpinAround, 1f, TaskObjectType.Spin_2);
                }
                else if (totalRotationCount == 3)
                {
                    TaskController.Instance.OnCompletedTask(TaskType.SpinAround, 1f, TaskObjectType.Spin_3);
                }
            }
        }
        lastRotateAngle = bodyRotate.localEulerAngles.y;

    }
}



/// <summary>
/// Per-rigidbody record taken when an item is picked, used for the throw arc and to restore the
/// body on release.
/// </summary>
public class multipleRB
{
    /// <summary>
    /// The body's GameObject; a destroyed one is skipped on release.
    /// </summary>
    public GameObject attachedObj;
    public float rbMass; //used for some limitations of forces
    public float rbDrag;
    public float rbAngle;
    /// <summary>
    /// Collision detection mode before pick; it is restored on release.
    /// </summary>
    public CollisionDetectionMode cMode;
    public GameObject attachedJoint;
    public GameObject jointAttachedRB;
    public GameObject detachObj;
    public int indexOfDetach = -1;
}
