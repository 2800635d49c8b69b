/*
 * Makes a pipe relay a beam. When one of its two contacts is hit, it casts a five-unit ray from
 * the other contact each frame and draws it with a line renderer. Any contact tagged PipeContact
 * that the ray strikes receives the hit, so beams chain from pipe to pipe. The pipe also leaves
 * kinematic mode after its first hard impact.
 */
using UnityEngine;

public class Pipe : MonoBehaviour
{
    [Space(5f), SerializeField]
    private LineRenderer laserLR = null;

    [Space(5f), SerializeField]
    private Transform contactA = null;
    [SerializeField]
    private Transform contactB = null;

    private Transform shootFromTrans;
    private bool shootRay = false;
    [SerializeField]
    private LayerMask pipeMask = ~0;
    private RaycastHit laserHit;
    private Collider currentHitCollider;
    private Rigidbody rBody;
    private bool kinematicDisabled = false;
    private void Awake()
    {
        laserLR.enabled = false;
        laserLR.useWorldSpace = true;

        //Init Points
        laserLR.SetPosition(0, Vector3.zero);
        laserLR.SetPosition(1, Vector3.zero);

        rBody = GetComponent<Rigidbody>();
    }

    public void OnActivatePoint(PipeContact pContact)
    {
        // The beam leaves from the opposite end: hitting A shoots from B, and any other contact
        // shoots from A.
        shootFromTrans = pContact.transform == contactA ? contactB : contactA;
        shootRay = true;
        laserLR.enabled = true;
    }
    public void OnDeactivatePoint(PipeContact pContact)
    {
        shootRay = false;
        laserLR.enabled = false;

        if (currentHitCollider != null)
        {
            // Releases the contact this beam was hitting, so switching off passes down a chain of
            // pipes. The field is cleared first, so a loop of pipes that leads back here stops.
            PipeContact hitContact = currentHitCollider.GetComponentInParent<PipeContact>();
            currentHitCollider = null;
            hitContact.OnManageHit(false);
        }
    }

    private void Update()
    {

        if (shootRay)
        {
            laserLR.SetPosition(0, shootFromTrans.position);
            // Trigger colliders are ignored, so only solid colliders in the mask stop the beam.
            if (Physics.Raycast(shootFromTrans.position, shootFromTrans.forward, out laserHit, 5f, pipeMask, QueryTriggerInteraction.Ignore))
            {
                laserLR.SetPosition(1, laserHit.point);

                if (laserHit.collider.CompareTag("PipeContact"))
                {
                    // Switching straight to another contact releases the old one first.
                    if (currentHitCollider != null && currentHitCollider != laserHit.collider)
                    {
                        currentHitCollider.GetComponentInParent<PipeContact>().OnManageHit(false);
                    }

                    currentHitCollider = laserHit.collider;
                    // Called every frame while the beam hits; the contact's own guard makes the
                    // repeats do nothing.
                    currentHitCollider.GetComponentInParent<PipeContact>().OnManageHit(true);
                }
                else
                {
                    if (currentHitCollider != null)
                    {
                        currentHitCollider.GetComponentInParent<PipeContact>().OnManageHit(false);
                        currentHitCollider = null;
                    }
                }
            }
            else
            {
                if (currentHitCollider != null)
                {
                    currentHitCollider.GetComponentInParent<PipeContact>().OnManageHit(false);
                    currentHitCollider = null;
                }

                // With no hit, the line is drawn to its full five-unit length.
                laserLR.SetPosition(1, shootFromTrans.position + (shootFromTrans.forward * 5f));
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (kinematicDisabled)
            return;

        // Only the first impact faster than 2 units per second counts; the flag keeps later
        // collisions from reaching here.
        if (collision.relativeVelocity.magnitude > 2f)
        {
            kinematicDisabled = true;
            if (rBody != null)
            {
                rBody.isKinematic = false;
            }
        }
    }
}
