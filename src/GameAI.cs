/*
 * Drives a robot companion whose route comes from a NavMeshAgent but whose movement comes from its
 * Rigidbody. Awake stops the agent from moving the transform, and each physics step copies the
 * agent's velocity into the body and feeds the body's position back to the agent. Update re-aims
 * the agent at the followed object and runs the LCD and throw timers, while FixedUpdate handles
 * arrival checks, turning, item pick-up and the body swing. A pick-up walks to the object, waits
 * while the player holds it, then pulls it into a holder and fixes it with a joint; a timed throw
 * or a joint break releases it and restores its saved physics values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;

public class GameAI : MonoBehaviour
{
	public delegate void RobotStateChange(RobotState state);
	public delegate void RobotUnlockValueChange(float value);

	[Header("Data Parametrs")]
	[SerializeField] private float startMass = 1.0f;
	[SerializeField] private float startDrag = 1.0f;
	

	/// <summary>
	/// Seconds until the LCD texture frame changes; it starts at 2 and is then re-rolled to 1–3 s
	/// after each change.
	/// </summary>
	private float lcdDisplayTimer = 2;
	
	private Vector3 safeDistanceCheckVecA = new Vector3(0f, 0f, 0f);
	private Vector3 safeDistanceCheckVecB = new Vector3(0f, 0f, 0f);

	/// <summary>
	/// True while standing still. Movement clears it, so the first still physics step next to a
	/// follow target starts exactly one turn toward it.
	/// </summary>
	private bool didRotateToFollower = true;
	private Vector3 onMoveToDestinationLookAtVector = new Vector3(0f, 0f, 0f);
	private Vector3 onWalkToSpotVector = new Vector3(0f, 0f, 0f);
	
	[SerializeField]
	private Rigidbody rBody;
	[SerializeField]
	private NavMeshAgent navMeshAgent;
	[SerializeField]
	private MeshRenderer faceMesh;
	[SerializeField]
	private MeshRenderer lcdMesh;
	[Header("Zone")]
	[SerializeField]
	private TrustZone trustZone;

	///<summary>Is <c>Robot</c> available on scene</summary>
	[ReadOnly]
	public bool isRobotAvailable = false;

	[Header("Action State")]
	[SerializeField, ReadOnly]
	public RobotState currentState;
	/// <summary>
	/// Fired by the follow_obj setter and OnChangeState; the direct currentState writes in
	/// OnWalkToObject and OnStopWork do not fire it on their own.
	/// </summary>
	public RobotStateChange robotStateChangeDelegate;
	public RobotUnlockValueChange robotUnlockValueChangeDelegate;
	public Rigidbody AttachedRB { get => rBody; }

	/// <summary>
	/// Accumulates frame time so the follow destination is re-sent at most every 0.2 s.
	/// </summary>
	private float timeToSetDestination = 0f;
	private bool forceLookAtTarget = false;
	/// <summary>
	/// Set once the agent reports a path, so a walk-to-spot does not trust remainingDistance before
	/// any path exists.
	/// </summary>
	private bool didCalculatePath = false;
	/// <summary>
	/// Arms the arrival test; it is cleared on the first step that counts as arrival.
	/// </summary>
	private bool checkDestinationCheck = false;
	private float robotPickUpDistance = 1.5f;

	/// <summary>
	/// Shared turn state: rotationTime counts down from 1 to 0 at rotationSpeed per second, and the
	/// lerp uses 1 - rotationTime. At speed 3 and a 0.02 s physics step it drops by 0.06 per step,
	/// so a turn takes about 17 steps.
	/// </summary>
	private Quaternion robotTargetRotation;
	private Quaternion robotStartRotation;
	private float rotationTime = 0f;
	private float rotationSpeed = 0f;

	[HideInInspector]
	public bool robotIsUnlocked = false;
	private float _robotUnlockProgress;
	/// <summary>
	/// The delegate runs before the new value is stored, so a listener that reads the getter still
	/// sees the old value.
	/// </summary>
	public float robotUnlockProgress
	{
		set {
			robotUnlockValueChangeDelegate?.Invoke(value);
			_robotUnlockProgress = value;
		}

		get {
			return _robotUnlockProgress;
		}
	}

	private GameObject _follow_obj;
	private GameObject follow_obj
	{
		get { return _follow_obj; }
		// Assigning here recomputes the state. A busy robot stays WORK; otherwise a target means
		// FOLLOW and null means IDLE.
		set
		{
			if (value != null)
			{
				currentState = isRobotBussy ? RobotState.WORK : RobotState.FOLLOW;
				// Syncs the agent to the body, since updatePosition is off and the agent would
				// otherwise plan from a stale position.
				navMeshAgent.nextPosition = this.transform.position;
			}
			else 
				currentState = isRobotBussy ? RobotState.WORK : RobotState.IDLE;
			robotStateChangeDelegate?.Invoke(currentState);
			_follow_obj = value;
		}
	}

	/// <summary>
	/// One-shot callback for OnWalkToSpot; callbackOnDestination below is the one-shot for
	/// OnWalkToObject.
	/// </summary>
	private Action<bool> callbackOnDestinationReach;
	private bool movingToDestination = false;
	private GameObject onMoveToDestinationLookAtObject = null;
	private bool shouldLookAtDestination = false;

	private Action callbackOnDestination = null;

	private bool somethingInPath { get => objectsInPath.Count > 0; }
	private List<GameObject> objectsInPath = new List<GameObject>();
	private List<GameObject> objectsInPickUpZone = new List<GameObject>();

	private void Awake()
    {
		// With updatePosition off, the agent only simulates; OnUpdateMovement moves the Rigidbody
		// instead.
		navMeshAgent.updatePosition = false;
		faceMesh.materials[1].SetTextureOffset("_MainTex", new Vector2(0.36f, -0.34f));
		lcdMesh.materials[1].SetTextureOffset("_MainTex", new Vector2(0f, 0f));
		SwingInit();
	}

	private void OnChangeState(RobotState newState)
	{
		this.currentState = newState;
		robotStateChangeDelegate?.Invoke(this.currentState);
	}

	private void OnUpdateLCD()
	{
		if(lcdDisplayTimer > 0)
        {
			lcdDisplayTimer -= Time.deltaTime;
        }
        else
        {
			lcdDisplayTimer = UnityEngine.Random.Range(1f, 3f);
			// Random.Range with ints excludes 4, so the vertical offset is one of 0, -0.172,
			// -0.344 or -0.516.
			lcdMesh.materials[1].SetTextureOffset("_MainTex", new Vector2(0f, UnityEngine.Random.Range(0, 4) * -0.172f));
		}
	}

	private void Update()
	{
		if(follow_obj != null)
		{
			timeToSetDestination += Time.deltaTime;

			// At 60 frames per second this re-targets about every 12 frames, rather than
			// re-pathing every frame.
			if (timeToSetDestination >= 0.2f)
			{
				timeToSetDestination = 0f;
				navMeshAgent.destination = follow_obj.transform.position;
			}
		}

		OnUpdateLCD();
		OnUpdateThrow();
	}

	private void FixedUpdate()
	{
		OnUpdateMovement();
		OnSwingRobot();
		OnUpdatePickUp();
		this.baseAudio.OnMoveChar(navMeshAgent.velocity.normalized, true, rBody.velocity.magnitude, true);
	}

	/// <summary>
	/// While the agent moves, the body copies its velocity. Once the agent stops, exactly one mode
	/// runs, in priority order: following an object, walking to a spot, or a forced look.
	/// </summary>
	private void OnUpdateMovement()
	{
		if(navMeshAgent.velocity != Vector3.zero)
		{
			rBody.velocity = navMeshAgent.velocity;

			// Pulls the simulated agent back to wherever physics actually put the body.
			navMeshAgent.nextPosition = this.transform.position;

			if(didRotateToFollower)
            {
				didRotateToFollower = false;
				faceMesh.materials[1].SetTextureOffset("_MainTex", new Vector2(0.36f, 0f));
			}

			didRotateToFollower = false;
		}
        else
        {
            if(follow_obj != null)
			{
				if (!didRotateToFollower)
                {
					didRotateToFollower = true;
					var _target = follow_obj.transform.position;
					_target.y = 0;
					var _source = this.transform.position;
					_source.y = 0;
					Vector3 dirVector = _target - _source;
					robotTargetRotation = Quaternion.LookRotation(dirVector);
					robotStartRotation = this.transform.rotation;
					// A fresh turn toward the follow target; the else branch then steps it forward
					// on later still frames.
					rotationTime = 1f;
					rotationSpeed = 3f;
					faceMesh.materials[1].SetTextureOffset("_MainTex", new Vector2(0f, 0f));
				}
                else
                {
					if(rotationTime > 0f)
                    {
						rotationTime -= (Time.fixedDeltaTime * rotationSpeed);
						transform.rotation = Quaternion.Lerp(robotStartRotation, robotTargetRotation, (1f - rotationTime));
					}
				}

				// Arrival counts when the robot is within pick-up range of the target or the agent,
				// once its path is computed, is within stoppingDistance + 0.064. The callback is
				// cleared after its single call.
				if (checkDestinationCheck && 
					(Vector3.Distance(follow_obj.transform.position, transform.position) < robotPickUpDistance ||
					(navMeshAgent.hasPath && navMeshAgent.remainingDistance < (navMeshAgent.stoppingDistance + 0.064f))))
                {
					navMeshAgent.ResetPath();
					checkDestinationCheck = false;
					if(callbackOnDestination != null)
                    {
						callbackOnDestination();
						callbackOnDestination = null;
                    }
                }
			}   
			else if (movingToDestination)
            {
                if (!didCalculatePath)
                {
                    if (navMeshAgent.hasPath)
                    {
                        didCalculatePath = true;
                    }
                }

                // Arrival here uses stoppingDistance + 0.06, which is 0.16 for a walk-to-spot.
                if (checkDestinationCheck)
				{
					if (didCalculatePath && navMeshAgent.remainingDistance <= (navMeshAgent.stoppingDistance + 0.06f))
					{
						checkDestinationCheck = false;
						navMeshAgent.ResetPath();

						// With a look target, the callback is held back: this step only starts the
						// turn, and the else branch below reports arrival once rotationTime
						// reaches 0.
						if (shouldLookAtDestination)
						{
							// A live look object wins over the stored look vector.
							var _target = onMoveToDestinationLookAtObject != null ? onMoveToDestinationLookAtObject.transform.position : onMoveToDestinationLookAtVector;
							_target.y = 0;
							var _source = this.transform.position;
							_source.y = 0;
							Vector3 dirVector = _target - _source;
							robotTargetRotation = Quaternion.LookRotation(dirVector);
							robotStartRotation = this.transform.rotation;
							rotationTime = 1f;
							rotationSpeed = 3f;
							rotationTime = 1f;
						}
                        else
                        {
							OnHandleDestinationReach(true);
						}
					}
                }
                else
                {
					// Runs after arrival, because checkDestinationCheck is now false.
					if(shouldLookAtDestination)
                    {
						if (rotationTime > 0f)
						{
							rotationTime -= (Time.fixedDeltaTime * rotationSpeed);
							transform.rotation = Quaternion.Lerp(robotStartRotation, robotTargetRotation, (1f - rotationTime));
						}
                        else
                        {
							OnHandleDestinationReach(true);
						}
					}
				}
			}
			else if(forceLookAtTarget)
            {
				if (rotationTime > 0f)
				{
					rotationTime -= (Time.fixedDeltaTime * rotationSpeed);
					transform.rotation = Quaternion.Lerp(robotStartRotation, robotTargetRotation, (1f - rotationTime));
				}
                else
                {
					forceLookAtTarget = false;
                }
			}
		}

		// Polls every physics step while the player holds the target. A destroyed target ends the
		// wait as a failed pick-up; once the player lets go, the pick-up is tried again.
		if (waitForPlayerDropObject)
        {
			if(objectToPickUpAtDestination == null)
            {
				waitForPlayerDropObject = false;
				OnHandleObjectPickup(false);
				return;
            }

			var isHoldingObject = GameLogic.Instance.OnGetMainPlayer.isHoldingObject(this.objectToPickUpAtDestination);

			if(!isHoldingObject)
            {
				OnDestinationPickUp();
			}
				
        }
	}

	/// <summary>
	/// Starts a turn toward targetSpot on the ground plane. It plays only through the
	/// forceLookAtTarget branch of OnUpdateMovement, so it waits until the agent has stopped.
	/// </summary>
	public void OnForceLookAtTarget(Vector3 targetSpot)
	{
		var _target = targetSpot;
		_target.y = 0;
		var _source = this.transform.position;
		_source.y = 0;
		Vector3 dirVector = _target - _source;
		robotTargetRotation = Quaternion.LookRotation(dirVector);
		robotStartRotation = this.transform.rotation;
		rotationTime = 1f;
		rotationSpeed = 3f;
		rotationTime = 1f;
		forceLookAtTarget = true;
	}

	public void OnWalkToSpot(Vector3 destination, Action<bool> onDestReached, Vector3? lookAtPoint = null, GameObject lookAtObject = null)
	{
		// The 0.1 stopping distance makes the 0.06 arrival margin work out to a 0.16 reach.
		navMeshAgent.stoppingDistance = 0.1f;
		// A walk without a look target must not turn toward the previous walk's one.
		this.shouldLookAtDestination = false;
		this.onMoveToDestinationLookAtObject = null;

		if (lookAtPoint.HasValue || lookAtObject != null)
		{
			this.shouldLookAtDestination = true;

			if(lookAtObject != null)
            {
				this.onMoveToDestinationLookAtObject = lookAtObject;
			}
            else
            {
				this.onMoveToDestinationLookAtVector = lookAtPoint.Value;
			}
		}

		callbackOnDestinationReach = onDestReached;
		// Flattening to the agent's height keeps the target on the agent's own level.
		destination.y = navMeshAgent.transform.position.y;

		navMeshAgent.destination = destination;
		onWalkToSpotVector = navMeshAgent.destination;

		// Resets the path flag so arrival waits for this new path.
		this.didCalculatePath = false;
		this.movingToDestination = true;
		this.checkDestinationCheck = true;
	}

	/// <summary>
	/// Ends a walk-to-spot and calls its callback once. No shown path passes false.
	/// </summary>
	private void OnHandleDestinationReach(bool didReach)
	{
		movingToDestination = false;
		if(callbackOnDestinationReach != null)
        {
			callbackOnDestinationReach(didReach);
			callbackOnDestinationReach = null;
		}
	}

	/// <summary>
	/// Sets stoppingDistance to 1.75 and then a follow target. When called from
	/// OnTryToPickUpObject, tryPickUpObject is already set, so the follow_obj setter keeps the
	/// state WORK.
	/// </summary>
	private void OnWalkToObject(GameObject objectToReach, Action callbackEvent)
    {
		navMeshAgent.stoppingDistance = 1.75f;
		currentState = RobotState.WORK;
		follow_obj = objectToReach;
		// The path starts now: with none, remainingDistance reads 0 and the next physics step
		// would count the robot as arrived where it stands.
		navMeshAgent.destination = objectToReach.transform.position;
		callbackOnDestination = callbackEvent;
		checkDestinationCheck = true;
	}

	/// <summary>
	/// Toggles following: passing the current target again clears it and goes IDLE. Calls are
	/// ignored while the robot is busy or still locked.
	/// </summary>
	public void OnFollowPlayer(GameObject target)
	{
		if (isRobotBussy)
			return;

		if (robotIsUnlocked)
		{
			navMeshAgent.stoppingDistance = 4f;
			// The stoppingDistance of 4 keeps the robot some way back from the player.
			follow_obj = follow_obj != target ? target : null;
		}
	}
	
	public void OnStopWork()
    {
		// The setter on the next line re-derives the state, so a robot still busy with a pick-up
		// or walk reports WORK, not IDLE.
		currentState = RobotState.IDLE;
		follow_obj = null;
    }

	private void OnBreakFollow()
    {
		follow_obj = null;
	}



	public void OnTriggerInPath(Collider other)
	{
		if (Debug.isDebugBuild)
			Debug.Log("Something is in the way! [" + other.tag + "]");
		// Only objects tagged Player are tracked, and each is added once; exit removes any tracked
		// object.
		if (other.CompareTag("Player") && !objectsInPath.Contains(other.gameObject))
			objectsInPath.Add(other.gameObject);
	}

	public void OnTriggerOutOfPath(Collider other)
	{
		if (Debug.isDebugBuild)
			Debug.Log("Something got out of the way! [" + other.tag + "]");
		if (objectsInPath.Contains(other.gameObject))
			objectsInPath.Remove(other.gameObject);
	}

	[SerializeField]
	private InteractGameObjectEvent onCallbackPickupZone;

	public void OnPickUpZoneEnter(GameObject other)
	{
		if (Debug.isDebugBuild)
			Debug.Log("Something is in the way! [" + other.tag + "]");

		// Forwards the object to inspector listeners; the pick-up logic itself reacts only on
		// exit.
		onCallbackPickupZone?.Invoke(other);
	}

	public void OnPickUpZoneExit(GameObject other)
	{
		if (Debug.isDebugBuild)
			Debug.Log("Something went away! [" + other.tag + "]");

		// Leaving the zone while waiting for the player to drop the target drops the pick-up.
		// tryPickUpObject clears without calling callbackOnObjectPickUp, which stays until the
		// next OnTryToPickUpObject replaces it.
		if(other == objectToPickUpAtDestination && waitForPlayerDropObject)
        {
			tryPickUpObject = false;
			waitForPlayerDropObject = false;
			objectToPickUpAtDestination = null;
		}
	}

	/// <summary>
	/// Busy means a pick-up or a walk-to-spot is in progress; it keeps follow_obj changes in the
	/// WORK state and blocks OnFollowPlayer.
	/// </summary>
	private bool isRobotBussy { get => tryPickUpObject || movingToDestination; }

	private Action<bool> callbackOnObjectPickUp;
	private bool tryPickUpObject = false;
	private GameObject objectToPickUpAtDestination;
	private bool waitForPlayerDropObject = false;
	/// <summary>
	/// Ignored while another pick-up is pending. tryPickUpObject is set before the walk, so the
	/// state stays WORK.
	/// </summary>
	public void OnTryToPickUpObject(GameObject target, Action<bool> onPickedUp)
	{
		if (tryPickUpObject)
			return;

		tryPickUpObject = true;
		callbackOnObjectPickUp = onPickedUp;
		objectToPickUpAtDestination = target;
		OnWalkToObject(target, OnDestinationPickUp);
	}

	

	/// <summary>
	/// Runs first as the arrival callback and then again on each physics step from the wait loop,
	/// until the player lets go.
	/// </summary>
	private void OnDestinationPickUp()
    {
		// Stops re-targeting. The state stays WORK because tryPickUpObject is still set.
		follow_obj = null;
		waitForPlayerDropObject = false;

		if (objectToPickUpAtDestination != null)
		{
			var pickObject = objectToPickUpAtDestination;
			var isHoldingObject = GameLogic.Instance.OnGetMainPlayer.isHoldingObject(pickObject);

			if(isHoldingObject)
            {
				waitForPlayerDropObject = true;
				return;
			}

			objectInHands = objectToPickUpAtDestination;
			OnPickUpObject();
		}
	}

	private List<Collider> listOfHandColliders = new List<Collider>();

	///<summary>Parse the current sets of data for holder</summary>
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
		}

		foreach(Collider col in listOfHandColliders)
        {
            if (col != null && col.gameObject != null)
            {
                if(col.gameObject.layer != 15)
                    col.gameObject.layer = saveStats ? 14 : itemHands_Layer;
            }
        }

		itemInHandRB.gameObject.layer = saveStats ? 14 : itemHands_Layer;
		itemInHandRB.mass = saveStats ? 1f : itemHands_Mass;
		itemInHandRB.drag = saveStats ? 0f : itemHands_Drag;
		itemInHandRB.angularDrag = saveStats ? 0f : itemHands_AngleDrag;
	}

	private bool pickUpItem = false;
	private float itemPick_Start = 0f;
	private float itemPick_Dist = 0f;

	///<summary>Helps to calculate robot holder's position for target item</summary>
	///<returns>New focus holder position for target holder</returns>
	private Vector3 OnCalculatePosition(PlaceInRobot dummyPlace)
	{
		Vector3 placePostion = dummyPlace.transform.position - dummyPlace.transform.parent.position;
		Vector3 stickPos = dummyPlace.transform.localPosition;
		dummyPlace.transform.position = objectHolderBack.position;

		List<Vector3> itemMeshVertices = new List<Vector3>();

		if (dummyPlace.itemColliderType == ColliderType.SPHERE)
		{
			dummyPlace.itemMesh.mesh.GetVertices(itemMeshVertices);
		}
		else
		{
			dummyPlace.itemMesh.mesh.GetVertices(itemMeshVertices);
		}

		Vector3 vertexToCheck = Vector3.zero;
		var closestDistanceToProbe = 999f;

		for (int index = 0; index < itemMeshVertices.Count; index++)
		{
			itemMeshVertices[index] = dummyPlace.transform.TransformPoint(itemMeshVertices[index]);
			vertexToCheck = itemMeshVertices[index];
			Vector3 localPoint = objectHolderBack.InverseTransformPoint(vertexToCheck);

			if (localPoint.z < closestDistanceToProbe)
			{
				closestDistanceToProbe = localPoint.z;
			}
		}

		Vector3 holderBaseDir = objectHolderFront.position - objectHolderBack.position;
		Vector3 pointOffset = holderBaseDir.normalized * (Mathf.Abs(closestDistanceToProbe) + 0.05f);
		// Subtracting the dummy's offset from its parent places the item's root so the dummy lands
		// on the computed point.
		Vector3 newPlacePosition = (objectHolderBack.position + pointOffset) - placePostion;
		// Undoes the temporary move before returning.
		dummyPlace.transform.localPosition = stickPos;
		return newPlacePosition;
	}

	private int itemHands_Layer = 0;
	private float itemHands_Mass = 0f;
	private float itemHands_Drag = 0f;
	private float itemHands_AngleDrag = 0f;
	private bool itemPickCompleted = false;

	[Header("Safe holder helpers")]
	[SerializeField]
	private Transform safeHolderBase;
	[SerializeField, Space(5)]
	private BoxCollider safeHolder_Box;
	[SerializeField]
	private SphereCollider safeHolder_Sphere;
	[SerializeField]
	private MeshCollider safeHolder_Mesh;

	/// <summary>
	/// Copies the carried item's collider shape onto the matching safe holder collider and aligns
	/// it with the item. disable turns all three off and resets the scale.
	/// </summary>
	private void OnItem_SafeHolders(bool disable = false, PlaceInRobot objectData = null)
    {
		if(disable)
        {
			safeHolder_Box.enabled = false;
			safeHolder_Sphere.enabled = false;
			safeHolder_Mesh.enabled = false;
			safeHolderBase.localScale = Vector3.one;
			return;
		}

		// Any other collider type enables no collider, but the base is still scaled and placed.
		switch(objectData.itemColliderType)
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

		var focusLocalPosition = safeHolderBase.localPosition;
		var startLocalPosition = focusLocalPosition;
		startLocalPosition.x = 0;
		startLocalPosition.z = 0;
		// The base starts at x = z = 0 locally and tweens out to the focus point over 0.086 s.
		// Canceling first stops an earlier tween from fighting this one.
		safeHolderBase.localPosition = startLocalPosition;

		LeanTween.cancel(safeHolderBase.gameObject);
		LeanTween.moveLocal(safeHolderBase.gameObject, focusLocalPosition, 0.086f);
	}

	[Header("Item Pick")]
	[SerializeField, ReadOnly]
	private GameObject objectInHands;
	[SerializeField]
	private Transform objectHolderFront;
	[SerializeField]
	private Transform objectHolderBack;
	[SerializeField]
	private Transform objectHolderFocus;
	private Rigidbody itemInHandRB;


	private void OnPickUpObject()
	{
		itemInHandRB = objectInHands.GetComponent<Rigidbody>();
		// Must run before any physics values change, so the saved values are the item's originals.
		OnItem_Parse(saveStats: true);
		var _objectData = objectInHands.GetComponentInChildren<PlaceInRobot>(true);
		objectHolderFocus.position = OnCalculatePosition(_objectData);
		OnItem_SafeHolders(false, _objectData);
		itemInHandRB.useGravity = false;
		itemInHandRB.velocity = Vector3.zero;
		itemInHandRB.angularVelocity = Vector3.zero;
		itemPick_Start = Time.fixedTime;
		itemPick_Dist = Vector3.Distance(itemInHandRB.position, objectHolderFocus.position);
		itemPickCompleted = false;
		pickUpItem = true;
		baseAudio.OnPlayRobotSound(RobotAudioType.ObjectPick);
	}

	private void OnUpdatePickUp()
    {
		if(pickUpItem)
        {
			if (!itemPickCompleted)
			{
				// The item is pulled at 2 units per second of distance: for itemPick_Dist 1,
				// progress reaches 1 after 0.5 s. Because each step lerps from the current
				// position, it closes in faster than linear.
				float progress = ((Time.fixedTime - itemPick_Start) * 2) / itemPick_Dist;
				itemInHandRB.MovePosition(Vector3.Lerp(itemInHandRB.transform.position, objectHolderFocus.position, progress));
				if (progress >= 1)
				{
					itemPickCompleted = true;
				}

				itemInHandRB.MoveRotation(safeHolderBase.rotation);
			}

			// Can run in the same step that progress reaches 1.
			if (itemPickCompleted)
			{
				itemInHandRB.velocity = Vector3.zero;
				itemInHandRB.angularVelocity = Vector3.zero;
				itemInHandRB.MovePosition(objectHolderFocus.position);
				itemInHandRB.transform.position = objectHolderFocus.position;
				// The joint is the only link holding the item: breakForce is 6400 and breakTorque
				// is 5600. Going past either makes Unity call OnJointBreak.
				var _bodyJoint = gameObject.AddComponent<FixedJoint>();
				_bodyJoint.connectedBody = itemInHandRB;
				_bodyJoint.breakForce = 400f * 16f;
				_bodyJoint.breakTorque = 400f * 14f;
				itemInHandRB.freezeRotation = false;
				itemInHandRB.useGravity = true;
				itemInHandRB.isKinematic = false;
				OnItem_SafeHolders(true);
				pickUpItem = false;
				itemPickCompleted = false;
				OnHandleObjectPickup(true);
			}
		}
	}

	private void OnHandleObjectPickup(bool didPickup)
	{
		// Frees the robot for the next pick-up before the callback, so the callback can start
		// another.
		tryPickUpObject = false;

		if(callbackOnObjectPickUp != null)
        {
			callbackOnObjectPickUp(didPickup);
			callbackOnObjectPickUp = null;
		}
	}

	private float throw_cooldown = 0f;
	private float throw_power = 0f;
	/// <summary>
	/// Schedules a release after delay seconds of frame time. A new call replaces the pending delay
	/// and power, and a delay of 0 or less schedules nothing.
	/// </summary>
	public void OnPrepeareThrow(float delay, float power)
    {
		throw_cooldown = delay;
		throw_power = power;
    }

	private void OnUpdateThrow()
    {
		if(throw_cooldown > 0f)
        {
			throw_cooldown -= Time.deltaTime;
			if(throw_cooldown <= 0f)
            {
				throw_cooldown = 0f;
				OnItem_Release(throw_power);
			}
		}
    }

	/// <summary>
	/// Unity calls this when a joint on this object breaks; the item is dropped with no throw, and a
	/// throw still counting down is called off.
	/// </summary>
	private void OnJointBreak(float breakForce)
	{
		throw_cooldown = 0f;
		OnItem_Release(0f);
	}

	/// <summary>
	/// Removes the joint, restores the item's saved physics values, then throws only if throwPower
	/// is above 0.3. The power is clamped to 2. For power 1, an item of saved mass 1.5 or more gets
	/// forward × 18 with y set to 24, while a lighter one gets forward × 8 with y set to 10.
	/// </summary>
	private void OnItem_Release(float throwPower = 0)
    {
		var _jointComp = gameObject.GetComponent<FixedJoint>();
		
		if(_jointComp != null)
        {
			_jointComp.enableCollision = true;
			UnityEngine.Object.Destroy(_jointComp);
		}

		// The saved mass drives the light/heavy throw split.
		var _weight = itemHands_Mass;
		OnItem_Parse(saveStats: false);

		if (throwPower > 0.3f)
		{
			throwPower = Mathf.Clamp(throwPower, 0f, 2f);
			TaskController.Instance.OnCompletedTask(TaskType.THROW_ITEM, throwPower);

			Vector3 throwForceVector = this.objectHolderFocus.forward * (throwPower * 18f);

			// Items whose names contain these strings get their own force vectors.
			if (this.objectInHands.name.Contains("Office_Chair"))
			{
				throwForceVector = this.objectHolderFocus.forward * (throwPower * 2f);
				throwForceVector.y = throwPower * 6f;
			}
            else if(this.objectInHands.name.Contains("little_remote"))
            {
				throwForceVector = this.objectHolderFocus.forward * (throwPower * 16f);
				throwForceVector.y = throwPower * 24f;
			}
			else
            {

				if(_weight < 1.5f)
                {
					throwForceVector = this.objectHolderFocus.forward * (throwPower * 8f);
					throwForceVector.y = throwPower * 10f;
                }
                else
                {
					// Heavy items keep the ×18 horizontal push, with only the vertical part
					// replaced.
					throwForceVector.y = throwPower * 24f;
				}
			}
			

			// Clears the carried motion so the impulse alone sets the throw.
			this.itemInHandRB.velocity = Vector3.zero;
			this.itemInHandRB.angularVelocity = Vector3.zero;

			if(Debug.isDebugBuild)
				Trajectory.DebugTrajectory(this.itemInHandRB, throwForceVector, ForceMode.Impulse, Color.green, 1.0f, 5.0f);

			this.itemInHandRB.AddForce(throwForceVector, ForceMode.Impulse);
		}
		else
		{
			this.itemInHandRB.velocity = Vector3.zero;
			this.itemInHandRB.angularVelocity = Vector3.zero;

			// Waking a sleeping body lets the restored gravity act on it after a plain drop.
			if (this.itemInHandRB.IsSleeping())
				this.itemInHandRB.WakeUp();
		}

		Level_Base.Instance.OnObjectThrowAway(objectInHands);

		objectInHands = null;
        itemInHandRB = null;
		baseAudio.OnPlayRobotSound(RobotAudioType.ObjectDrop);
	}

	[Header("Audio")]
	[SerializeField]
	private PlayerAudio baseAudio;
	public PlayerAudio RobotAudio { get => this.baseAudio; }


	[Space(5), Header("Robot Swing")]
	[SerializeField] private bool swingRobotFeature;
	[SerializeField, ConditionalHide(nameof(swingRobotFeature), true)] private Transform swingToTarget;
	[SerializeField, ConditionalHide(nameof(swingRobotFeature), true)] private Transform swingTarget;
	[SerializeField, ConditionalHide(nameof(swingRobotFeature), true)] private Rigidbody swingTargetRB;
	[SerializeField, ConditionalHide(nameof(swingRobotFeature), true)] private Transform bodyOffset;
	[SerializeField, ConditionalHide(nameof(swingRobotFeature), true)] private float SpringForce = 280.0f;
	private Vector3 LocalDistance;

	/// <summary>
	/// Unparenting lets the swing target lag behind the robot physically instead of moving rigidly
	/// with it.
	/// </summary>
	private void SwingInit()
	{
		swingTarget.parent = null;
		swingToTarget.parent = null;
	}
	
	/// <summary>
	/// Anchors a point 3 units above the robot and tilts bodyOffset by the angle between the
	/// swing-target→robot line and the anchor's axes. A target directly above gives 90° to each
	/// axis and so no tilt; 80° to forward gives a 10° pitch. The spring force runs only when
	/// swingRobotFeature is on, but the tilt is applied every step.
	/// </summary>
	private void OnSwingRobot()
	{
		swingTarget.rotation = swingToTarget.rotation = Quaternion.Euler(0,  transform.rotation.eulerAngles.y, 0);
		
		Vector3 anchorPosition = transform.position;
		anchorPosition.y += 3f;
		
		swingToTarget.position = anchorPosition;

		Vector3 directionHelper = transform.position - swingTarget.position;

		float vertical = 90.0f - Vector3.Angle(directionHelper, swingToTarget.forward);
		float horizontal = 90.0f - Vector3.Angle(directionHelper, swingToTarget.right);
		bodyOffset.rotation = Quaternion.Euler(-vertical, rBody.rotation.eulerAngles.y, horizontal);

		if (swingRobotFeature) {
			LocalDistance = swingToTarget.InverseTransformPoint(swingTarget.position);
			// A spring force opposing the target's offset from the anchor, scaled by SpringForce.
			swingTargetRB.AddRelativeForce (-LocalDistance.x * SpringForce, -LocalDistance.y * SpringForce, -LocalDistance.z * SpringForce);
		}
	}

	public float StartMassValue { get => startMass; }
	public float StartDragValue { get => startDrag; }
}
