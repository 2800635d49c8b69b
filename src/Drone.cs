/*
 * Runs a hovering patrol drone as a state machine. Update counts down idle and patrol pauses,
 * FixedUpdate holds altitude and steers toward the current target, and the safe-zone callbacks
 * start a chase of the first tagged object inside. Once the drone is close, a coroutine lowers it,
 * attaches the object with a spring joint whose strength ramps up, and sends the drone to the
 * nearest release spot. There the joint is removed and the object's tag, drag and constraints are
 * restored. State, target and carried-object fields are shared across all these methods, and
 * OnExplode halts everything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Drone : MonoBehaviour
{
    [SerializeField]
    private Rigidbody RB;

    [SerializeField]
    private float targetY = 3f;
    [SerializeField]
    private float idleDrag = 0.75f;
    /// <summary>
    /// Horizontal distance at which the chase ends; OnCheckIntruder resets it to 2 and lowers it to
    /// 1.25 for the player.
    /// </summary>
    float distanceForPickup = 2f;
    /// <summary>
    /// Hover height used in place of targetY while isPickingIntruder is set.
    /// </summary>
    float pickupY;

    [Space(5)] [ReadOnly]
    [SerializeField]
    private Transform targetToReach;
    int currentPatrolPoint;
    public enum State { IDLE, PATROL, CHECK_SUSPECT, MANAGE_SUSPECT, TRANSFER_SUSPECT };

    [Space(5)]
    [SerializeField] private List<Transform> patrolPoints = new List<Transform>();
    [Space(5)]
    [SerializeField] private List<Transform> listOfReleaseSpots = new List<Transform>();

    Transform           currentPatrolSpot;
    
    State               currentState;
    float               stateCooldown;
    Vector3             lastPositionVec = Vector3.zero;

    bool isPickingIntruder;
    bool didManipulateIntruder;

    /// <summary>
    /// Chase speed factor; it is set to 0.25 for each chase and raised by Update toward 0.5.
    /// </summary>
    float droneSuspectSpeed = 0.3f;
    float droneSuspectSpeedExtra = 1f;

    [Space]
    [SerializeField] private GameObject             catchLight;
    [SerializeField] private ParticleSystem         catchLightParticles;
    [Header("Sound")]
    [SerializeField] AudioAI                        soundManager;
    [SerializeField] AudioClip                      soundIntruder;
    [SerializeField] AudioClip                      soundCompleted;

    List<GameObject> listOfSafeZoneObjects = new List<GameObject>();
    bool focusViewOnTarget;

    float timeStuckInPlace;

    string intruderTag = "";
    GameObject intruderObject;

    private void Awake()
    {
        currentState = State.IDLE;
        stateCooldown = Random.Range(1f, 2f);
        // OnPatrolZone increments before use, so the first patrol point is index 3, or 0 when the
        // list has three or fewer points.
        currentPatrolPoint = 2;
    }

    void Update()
    {
        if(isDestroyed) return;

        if (currentState == State.IDLE)
        {
            if (stateCooldown > 0f)
                stateCooldown -= Time.deltaTime;
            else
                OnPatrolZone();
        }
        else if (currentState == State.PATROL)
        {
            // During patrol, the pause only counts down after arrival has cleared the target.
            if (targetToReach == null){
                if(stateCooldown > 0f)
                    stateCooldown -= Time.deltaTime;
                else
                    OnPatrolZone();
            }
        }else if(currentState == State.CHECK_SUSPECT){
            if(droneSuspectSpeed < 0.5f){
                // Starting from 0.25 and rising 0.05 per second, the speed reaches the 0.5 cap
                // after 5 seconds of chasing.
                droneSuspectSpeed += 0.05f * Time.deltaTime;

                if(droneSuspectSpeed > 0.5f) droneSuspectSpeed = 0.5f;
            }
        }
    }

    void OnPatrolZone()
    {
        // Entering patrol hides the catch light and forgets any intruder; the 3 to 5 s cooldown is
        // the pause after this point is reached.
        OnManageLight(false);

        currentState = State.PATROL;
        RB.drag = idleDrag;

        intruderObject = null;

        currentPatrolPoint++;
        if (currentPatrolPoint >= patrolPoints.Count)
            currentPatrolPoint = 0;

        targetToReach = currentPatrolSpot = patrolPoints[currentPatrolPoint];
        stateCooldown = Random.Range(3f, 5f);
    }

    void FixedUpdate()
    {
        if(isDestroyed) return;
        
        // Only lift is added, in proportion to the height shortfall: at y 2.5 with targetY 3 the
        // upward acceleration is 0.5 × 100 = 50. Above the target, no vertical force is applied.
        float desiredHeight = isPickingIntruder ? pickupY - transform.position.y : targetY - transform.position.y;
        if (desiredHeight > 0f)
        {
            RB.AddForce(new Vector3(0, desiredHeight * 100f, 0), ForceMode.Acceleration);
        }

        if (targetToReach != null)
        {
            Slide(targetToReach);
        }
        else
        {
            // A chase whose target has gone returns to patrol; otherwise the movement sound is
            // told the drone has stopped.
            if(currentState == State.CHECK_SUSPECT || currentState == State.MANAGE_SUSPECT)
                OnPatrolZone();
            else
                soundManager.OnMoveChar(Vector3.zero);
        }
    }

    void Slide(Transform target)
    {
        Vector3 targetPos = target.position;
        targetPos.y = 0f;

        Vector3 selfPosition = transform.position;
        selfPosition.y = 0f;

        Vector3 pushForce = targetPos - selfPosition;
        pushForce.y = 0f;
        
        var magnitudePushForce = pushForce.magnitude;

        soundManager.OnMoveChar(pushForce, RB.velocity.magnitude);
        
        // Turning uses the flag set on the previous step; the forward-relative forces below depend
        // on this turn to head toward the target.
        if(focusViewOnTarget){
            targetPos.y = transform.position.y;

            Quaternion dirLook = Quaternion.LookRotation(targetPos  - transform.position);
            transform.rotation = Quaternion.Slerp(transform.rotation, dirLook, 10 * Time.deltaTime);
        }

        if(currentState == State.CHECK_SUSPECT){
            focusViewOnTarget = true;
            
            if (magnitudePushForce > distanceForPickup)
            {
                // Between pickup distance and 2.5, the push shrinks with distance by the factor (d
                // - pickup)/pickup. At 2.4 units this gives 0.2 for an object and (2.4 -
                // 1.25)/1.25 = 0.92 for the player; beyond 2.5 the drone pushes straight ahead.
                if(magnitudePushForce < 2.5f)
                {
                    droneSuspectSpeedExtra = (magnitudePushForce - distanceForPickup) * 100f / distanceForPickup / 100f;
                    RB.AddForce(pushForce * (droneSuspectSpeed * droneSuspectSpeedExtra), ForceMode.VelocityChange);
                }else{
                    droneSuspectSpeedExtra = 1f;
                    RB.AddRelativeForce(Vector3.forward * (droneSuspectSpeed * droneSuspectSpeedExtra), ForceMode.VelocityChange);
                }
            }else{
                // Within pickup distance the chase ends, and the next step handles the suspect.
                currentState = State.MANAGE_SUSPECT;

                focusViewOnTarget = false;
            }
        }else if(currentState == State.MANAGE_SUSPECT){

            // For the player, the drone backs off and starts removal at once.
            if(intruderObject.CompareTag("Player")){
                RB.AddRelativeForce(Vector3.back * 9f, ForceMode.Acceleration);
                // StartCoroutine runs up to the first yield immediately, which already sets
                // TRANSFER_SUSPECT and clears the target, so removal starts only once.
                StartCoroutine(coroutineRemoveIntruder = OnRemoveIntruder());
                return;
            }

            Vector3 horizontalVelocity = RB.velocity;
            horizontalVelocity.y = 0;

            // Other objects wait until horizontal velocity has been damped below 1.5.
            RB.AddForce(-horizontalVelocity * 20f, ForceMode.Acceleration);

            if(RB.velocity.magnitude < 1.5f){
                StartCoroutine(coroutineRemoveIntruder = OnRemoveIntruder());
                return;
            }
        }else{
            if (magnitudePushForce > 0.5f)
            {
                focusViewOnTarget = true;

                // Unity's Vector3 equality is approximate, so near-zero movement between physics
                // steps counts as stuck time.
                if (transform.position == lastPositionVec)
                {                   
                    timeStuckInPlace += Time.deltaTime;
                    // After 3 s of accumulated stuck time, every BreakableItem found in a flat box
                    // around the drone is force-broken and the timer restarts.
                    if (timeStuckInPlace >= 3f)
                    {
                        var intersections = Physics.OverlapBox(transform.position, new Vector3(1.5f, 0.25f, 1.5f));
                        BreakableItem breakable = null;
                        foreach (Collider intersect in intersections)
                        {
                            breakable = intersect.GetComponentInParent<BreakableItem>();

                            if (breakable != null)
                            {
                                breakable.OnForceBreak();
                            }
                        }

                        timeStuckInPlace = 0f;
                    }
                }
                else
                {
                    timeStuckInPlace = 0f;
                }

                lastPositionVec = transform.position;
                // Forward thrust is 3 × distance, capped at 6 from 2 units away.
                RB.AddRelativeForce(Vector3.forward * (3f * Mathf.Clamp(magnitudePushForce, 0f, 2f)), ForceMode.Acceleration);
            }else{
                focusViewOnTarget = false;
            }

            // Within 3 units the drone brakes backward while faster than 1. Once slower, it clears
            // the target, which lets Update begin the patrol pause or, when carrying, triggers the
            // release.
            if (magnitudePushForce < 3f)
            {
                if (RB.velocity.magnitude > 1f)
                {
                    RB.AddRelativeForce(Vector3.back * (7f * magnitudePushForce), ForceMode.Acceleration);
                }else{
                    targetToReach = null;

                    if(currentState == State.TRANSFER_SUSPECT)
                        OnReleaseIntruder();
                }
            }
        }
    }

    public void OnSafeZoneObjectEnter(GameObject other){
        // Duplicates and Untagged objects are ignored; carried objects are set to Untagged, so
        // they cannot be added again while held.
        if(listOfSafeZoneObjects.Contains(other)) return;

        if(other.CompareTag("Untagged")) return;

        listOfSafeZoneObjects.Add(other);
        OnCheckIntruder();
    }

    public void OnSafeZoneObjectExit(GameObject other){
        listOfSafeZoneObjects.Remove(other);

        // Only an object leaving during the chase cancels it.
        if(currentState == State.CHECK_SUSPECT && other == intruderObject){
            OnPatrolZone();
        }
    }

    void OnCheckIntruder()
    {
        // While the drone is busy with a suspect, new entries wait in the list; the release checks
        // the list again.
        if(currentState == State.CHECK_SUSPECT || currentState == State.TRANSFER_SUSPECT || currentState == State.MANAGE_SUSPECT)
            return;
            
        soundManager.OnPlayClip(soundIntruder);

        currentState = State.CHECK_SUSPECT;

        RB.drag = 2f;
        droneSuspectSpeed = 0.25f;

        distanceForPickup = 2f;

        if (listOfSafeZoneObjects.Count > 0)
        {
            intruderObject = listOfSafeZoneObjects[0];
            // A destroyed first entry compares equal to null. It is dropped and the state is reset
            // to IDLE so the recursive call passes the busy guard.
            if (intruderObject == null) { //search for another.
                listOfSafeZoneObjects.RemoveAt(0);

                currentState = State.IDLE;
                OnCheckIntruder();
            } else {
                targetToReach = intruderObject.transform;

                if(intruderObject.CompareTag("Player")){
                    distanceForPickup = 1.25f;
                }
            }
        }
        else
        {
            OnPatrolZone();
        }
    }

    IEnumerator coroutineRemoveIntruder;
    IEnumerator OnRemoveIntruder()
    {
        if(Debug.isDebugBuild) Debug.LogError("Remove Intruder!");
        
        OnManageLight(true);

        currentState = State.TRANSFER_SUSPECT;

        targetToReach = null;

        // Non-player objects are approached from above: the hover height drops 0.01 per frame to
        // 2.5 (50 frames from a height of 3), and then the drone waits 2 s.
        if(!intruderObject.CompareTag("Player")){
            isPickingIntruder = true;

            pickupY = transform.position.y;

            while (pickupY > 2.5f)
            {
                pickupY -= 0.01f;
                yield return null;
            }

            yield return new WaitForSeconds(2f);
        }

        if (intruderObject == null)
        {
            isPickingIntruder = false;
            OnPatrolZone();
        }
        else
        {
            float springPower = 10f;

            intruderTag = intruderObject.tag;
            // The original tag is saved so OnReleaseIntruder can restore it.
            if(intruderTag != "Player") intruderObject.tag = "Untagged";

            // The joint hangs the object's upper anchor 3 units below the drone, starting at
            // spring 10.
            intruderSJ = intruderObject.AddComponent<SpringJoint>();
            intruderSJ.autoConfigureConnectedAnchor = false;
            intruderSJ.anchor = new Vector3(0f, 0.5f, 0f);
            intruderSJ.connectedAnchor = new Vector3(0f, -3f, 0f);
            intruderSJ.spring = springPower;
            intruderSJ.connectedBody = RB;

            intruderRB =  intruderObject.GetComponent<Rigidbody>();
            // Drag and constraints are saved for OnReleaseIntruder and replaced while the object
            // is carried.
            intruderDrag = intruderRB.drag;
            intruderConstraints = intruderRB.constraints;

            intruderRB.drag = 1;
            intruderRB.constraints = RigidbodyConstraints.FreezeRotation;
            
            didManipulateIntruder = true;

            if(intruderObject.CompareTag("Player")){
                // The spring reaches 200 in 38 frames for the player and in 190 frames otherwise,
                // while the hover height climbs back toward targetY.
                while (springPower < 200f)
                {
                    springPower += 5f;
                    intruderSJ.spring = springPower;

                    yield return null;
                }
            }else{
                // A destroyed object ends the ramp; the drone then flies to the spot and releases nothing.
                while (springPower < 200f && intruderObject != null)
                {
                    springPower += 1f;

                    intruderSJ.spring = springPower;

                    if (pickupY < targetY)
                        pickupY += 0.01f;

                    yield return null;
                }
            }

            isPickingIntruder = false;
            var nearestDistance = 99999f;
            // The nearest spot by straight-line distance becomes the target; with no spots,
            // targetToReach stays null and the drone holds in TRANSFER_SUSPECT.
            foreach (var item in listOfReleaseSpots)
            {
                var spotDistance = Vector3.Distance(item.position, transform.position);
                if(nearestDistance > spotDistance){
                    nearestDistance = spotDistance;
                    targetToReach = item;
                }
            }
        }

        coroutineRemoveIntruder = null;
    }
    
    void OnReleaseIntruder()
    {
        soundManager.OnPlayClip(soundCompleted);

        // The carried object may have been destroyed on the way; then there is nothing to restore.
        if (intruderObject != null)
        {
            intruderObject.tag = intruderTag;
        
            intruderRB.drag = intruderDrag;
            intruderRB.constraints = intruderConstraints;
        }

        didManipulateIntruder = false;
        // The joint and cached Rigidbody are dropped in every case; the drone then moves on to a
        // waiting intruder or resumes patrol.
        Destroy(intruderSJ);
        intruderSJ = null;
        intruderRB = null;

        currentState = State.IDLE;

        OnManageLight(false);
        if (listOfSafeZoneObjects.Count > 0)
        {
            OnCheckIntruder();
        }
        else
        {
            OnPatrolZone();
        }
    }

    private void OnManageLight(bool visible){
        // Tweens and particles change only when visibility flips, and any running tweens on the
        // light are cancelled first.
        if(droneLightVisible != visible){
            LeanTween.cancel(catchLight); 
            
            droneLightVisible = visible;

            if(visible){
                LeanTween.scale(catchLight, new Vector3(1,1,1), 0.4f).setEase(LeanTweenType.easeOutBack);

                 if(catchLightParticles.isPlaying == false) catchLightParticles.Play();
            }else{
                LeanTween.scale(catchLight, new Vector3(0,0,0), 0.4f).setEase(LeanTweenType.easeInBack);

                if(catchLightParticles.isStopped == false) catchLightParticles.Stop();
            }
        }
    }

    bool droneLightVisible;

    /// <summary>
    /// Joint and Rigidbody of the carried object, set in OnRemoveIntruder and cleared in
    /// OnReleaseIntruder.
    /// </summary>
    SpringJoint intruderSJ;

    Rigidbody intruderRB;
    RigidbodyConstraints intruderConstraints;
    float intruderDrag;

    /// <summary>
    /// Once set, Update and FixedUpdate do nothing.
    /// </summary>
    bool isDestroyed;

    [SerializeField] UnityEngine.Events.UnityEvent callbackOnExplode;

    public void OnExplode(){
        if(isDestroyed) return;
        isDestroyed = true;

        // Removal is stopped and any held object released before the drone's Rigidbody is freed
        // and made heavier.
        if(coroutineRemoveIntruder != null) StopCoroutine(coroutineRemoveIntruder);

        if(intruderObject != null && didManipulateIntruder) OnReleaseIntruder();

        OnManageLight(false);

        RB.constraints = RigidbodyConstraints.None;
        RB.mass = 24;
        RB.drag = 0.5f;

        if(callbackOnExplode != null){
            // The event fires once and is then dropped.
            callbackOnExplode.Invoke();
            callbackOnExplode = null;
        }

        soundManager.gameObject.SetActive(false);
    }
}
