/*
 * Draws a tape as a line from this object to lineRenderTarget on every physics step, and rebuilds
 * the tape when its joint breaks. On a break, the segment behind (connectionBack) is hung by its
 * spring from a new hidden, light cube left at this spot. This object then gets a fresh spring
 * joint to its own target, and the holder is notified. When checkItemPick is set, picking up the
 * body on the fixed joint destroys that joint.
 */
using UnityEngine;

public class Tape : MonoBehaviour
{
    [SerializeField] LineRenderer lineRenderer;
    [SerializeField] Tape connectionBack;
    [SerializeField] TapeHolder tapeHolder;
    [Space(5)]
    [SerializeField] bool checkItemPick;
    [SerializeField] FixedJoint joint;

    [Space(5)]
    public Transform lineRenderTarget;

    // Start is called before the first frame update
    void Start()
    {
        if (checkItemPick)
        {
            // The subscription is made only when checkItemPick is set, so other segments never
            // react to pickups.
            GameLogic.Instance.OnGetMainPlayer.OnItemPicked += OnUserPickItem;
        }
    }

    private void OnJointBreak(float breakForce)
    {
        // The cube is made first, so connectionBack is moved onto it before this object's new
        // spring joint links to lineRenderTarget, which is left unchanged here.
        OnCreateNewJointTarget();
        OnCreateNewJoint();

        if(tapeHolder != null)
        {
            tapeHolder.OnBreakTape();
        }
    }

    private void OnCreateNewJointTarget()
    {
        if(connectionBack == null)
        {
            return;
        }

        // The cube is 0.1 by 0.1 by 0.05 with its mesh hidden and a 0.1 mass Rigidbody. It keeps
        // the collider that CreatePrimitive gives it.
        var primitive = GameObject.CreatePrimitive(PrimitiveType.Cube);
        primitive.transform.localScale = new Vector3(0.1f, 0.1f, 0.05f);
        primitive.transform.SetParent(transform.parent);
        primitive.transform.position = transform.position;
        primitive.GetComponent<MeshRenderer>().enabled = false;

        Rigidbody rB = primitive.AddComponent<Rigidbody>();
        rB.mass = 0.1f;

        connectionBack.GetComponent<SpringJoint>().connectedBody = rB;
        connectionBack.lineRenderTarget = primitive.transform;
    }

    private void OnCreateNewJoint()
    {
        // With spring 100 and no damping, the ends can drift up to 0.5 apart before being pulled
        // back. Both anchors sit at y 0.5 and are set by hand, because auto-configure is off.
        SpringJoint springJoint = gameObject.AddComponent<SpringJoint>();
        springJoint.autoConfigureConnectedAnchor = false;
        springJoint.anchor = new Vector3(0, 0.5f, 0);
        springJoint.connectedAnchor = new Vector3(0, 0.5f, 0);
        springJoint.spring = 100;
        springJoint.damper = 0;
        springJoint.minDistance = 0;
        springJoint.maxDistance = 0.5f;
        springJoint.enableCollision = true;
        springJoint.enablePreprocessing = true;
        springJoint.connectedBody = lineRenderTarget.GetComponent<Rigidbody>();
    }



    private void FixedUpdate()
    {
        if(lineRenderer == null || lineRenderTarget == null)
        {
            return;
        }

        lineRenderer.SetPosition(0, transform.position);
        lineRenderer.SetPosition(1, lineRenderTarget.position);
    }


    private void OnUserPickItem(GameObject obj)
    {
        if(obj != null)
        {
            if(joint != null)
            {
                if(joint.connectedBody != null)
                {
                    // Only a pickup of the exact body on the fixed joint removes the joint.
                    if(obj == joint.connectedBody.gameObject)
                    {
                        Destroy(joint);
                    }
                }
            }
        }
    }
}
