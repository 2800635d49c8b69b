/*
 * Adds nothing to the base level's lifecycle; each override only forwards to the base class.
 */
using Rewired;
using UnityEngine;

public class Level_02_ : Level_Base
{
    public override void Awake()
    {
        base.Awake();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void Start()
    {
        base.Start();
    }
}
