/*
 * A final contact that reports hit and release to the level logic instead of to a pipe.
 */
using UnityEngine;

public class PipeTarget : PipeContact
{
    [SerializeField]
    private Level_02 levelLogic = null;
    public override void OnManageHit(bool value)
    {
        if (isHit && value)
            return;

        isHit = value;
        levelLogic.OnManageLaserTarget(isHit);
    }
}
