/*
 * Forwards hits to its pipe. A repeated hit is ignored, while a release always switches off the
 * pipe's beam.
 */
using UnityEngine;

public class PipeContact : MonoBehaviour
{
    [SerializeField]
    private Pipe mainPipe = null;
    [HideInInspector]
    public bool isHit = false;
    public virtual void OnManageHit(bool value)
    {
        if (isHit && value)
            return;
        isHit = value;

        if (value)
        {
            mainPipe.OnActivatePoint(this);
        }
        else
        {
            mainPipe.OnDeactivatePoint(this);
        }
    }
}
