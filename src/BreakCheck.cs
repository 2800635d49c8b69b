/*
 * When Unity reports this object's joint broke, or OnBreak is called, destroys the referenced
 * joint and explosion feedback components if still present, then removes this component itself.
 */
using UnityEngine;

public class BreakCheck : MonoBehaviour
{
    [SerializeField] private Joint attachedJoint;
    [SerializeField] private ExplosionFeedback attachedExpFeedback;

    private void OnJointBreak(float breakForce)
    {
        OnClear();
    }

    public void OnBreak()
    {
        OnClear();
    }

    public void OnClear()
    {
        if (attachedJoint)
        {
            Destroy(attachedJoint);
            // Clearing the reference stops a second call in the same frame from destroying it
            // again, since Destroy is deferred.
            attachedJoint = null;
        }
        if (attachedExpFeedback)
        {
            Destroy(attachedExpFeedback);
            attachedExpFeedback = null;
        }

        Destroy(this);
    }
}
