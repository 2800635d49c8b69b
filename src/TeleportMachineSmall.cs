/*
 * Runs a small teleporter with sliding side doors and a 0.8 unit check box at objectCheckPoint.
 * The doors start open. OnClouseDoors closes them only if everything in the box is tagged
 * Int_metal, otherwise the TV shows an error; one second after closing, the TV starts the
 * transfer. OnTeleportObject sends every non-player body in the box to the chosen TeleportSpot.
 * OnOpenDoors clears both door flags after its one second move.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TeleportMachineSmall : MonoBehaviour
{
    [SerializeField] List<GameObject> sideDoors = new List<GameObject>();
    [SerializeField] List<TeleportSpot> listOfTarget = new List<TeleportSpot>();

    /// <summary>
    /// doorsClosing stays true until an OnOpenDoors move finishes, so the doors cannot be closed
    /// twice in a row.
    /// </summary>
    bool doorsClosing = false;
    bool doorsOpening = false;

    [SerializeField] float positionOpenY;
    [SerializeField] float positionClousedY;

    [SerializeField] Transform objectCheckPoint;
    [SerializeField] TVObjects connectedTV;


    [System.Serializable]
    public class TeleportSpot
    {
        public Transform target;
        public int id;
        public Vector3 pushForce = Vector3.zero;

        [Space(5)]
        public Collider teleportCollider;
        public TeleportExplode targetFeedback;

        [Space(5)]
        public UnityEngine.Events.UnityEvent callback;
    }


    private void Awake()
    {
        Vector3 targetPos = Vector3.zero;

        foreach (var door in sideDoors)
        {
            // Each door keeps its x and z and only takes the open height.
            targetPos = door.transform.localPosition;
            targetPos.y = positionOpenY;
            door.transform.localPosition = targetPos;
        }
    }

    public void OnClouseDoors()
    {
        // The call is ignored while the doors are moving or already closed.
        if(doorsClosing || doorsOpening)
        {
            return;
        }
        
        if(!canClouseDoors())
        {
            if(connectedTV != null)
            {
                connectedTV.OnShowError();
            }

            return;
        }

        doorsClosing = true;

        OnMoveDoors(positionClousedY);

        LeanTween.delayedCall(1f, () =>{
            if(connectedTV != null)
            {
                connectedTV.OnActivateTransfer();
            }
        });
    }

    private void OnMoveDoors(float tragetY)
    {
        foreach (var door in sideDoors)
        {
            // Cancelling lets a door reverse mid-move from where it currently is.
            LeanTween.cancel(door);

            LeanTween.moveLocalY(door, tragetY, 1f).setEase(LeanTweenType.easeInOutSine);
        }
    }

    bool canClouseDoors()
    {
        Collider[] detected = Physics.OverlapBox(objectCheckPoint.position, Vector3.one * 0.4f);
        foreach (var hit in detected)
        {
            // Any collider with another tag blocks closing. An empty box passes.
            if(hit.tag != "Int_metal")
            {
                return false;
            }
        }

        return true;
    }

    public void OnOpenDoors()
    {
        if(doorsOpening)
        {
            return;
        }

        doorsOpening = true;

        OnMoveDoors(positionOpenY);

        LeanTween.delayedCall(1f, () =>{
            doorsOpening = false;
            doorsClosing = false;
        });
    }

    public void OnTeleportObject(int targetID)
    {
        StartCoroutine(TeleportItem(targetID));
    }

    IEnumerator TeleportItem(int targetID)
    {
        // The first spot with a matching id is used. An unknown id ends the routine with nothing
        // changed.
        TeleportSpot targetSpot = null;
        foreach (var spot in listOfTarget)
        {
            if(spot.id == targetID)
            {
                targetSpot = spot;
                break;
            }
        }

        if(targetSpot == null)
        {
            yield break;
        }

        List<Rigidbody> foundTargets = new List<Rigidbody>();
        Collider[] detected = Physics.OverlapBox(objectCheckPoint.position, Vector3.one * 0.4f);
        foreach (var hit in detected)
        {
            // Each Rigidbody is collected once even if several of its colliders are in the box.
            // Colliders without a body, and bodies tagged Player, are skipped.
            if(hit.attachedRigidbody == null)
            {
                continue;
            }

            if(hit.attachedRigidbody.CompareTag("Player"))
            {
                continue;
            }

            if(foundTargets.Contains(hit.attachedRigidbody) == false)
            {
                foundTargets.Add(hit.attachedRigidbody);
            }
        }

        // With nothing to send, the destination collider and feedback are left alone.
        if(foundTargets.Count < 1)
        {
            yield break;
        }

        targetSpot.teleportCollider.enabled = false;

        foreach (var body in foundTargets)
        {
            body.isKinematic = true;
            body.position = targetSpot.target.position;
            body.isKinematic = false;
            // VelocityChange adds pushForce straight to velocity regardless of mass, e.g. (0, 5,
            // 0) gives every body 5 upward.
            body.AddForce(targetSpot.pushForce, ForceMode.VelocityChange);
        }

        if(targetSpot.targetFeedback != null)
        {
            targetSpot.targetFeedback.OnBlowTeleport();
        }

        if(targetSpot.callback != null)
        {
            targetSpot.callback.Invoke();
        }

        yield return new WaitForSeconds(1f);

        targetSpot.teleportCollider.enabled = true;
    }
}
