/*
 * A level that re-enables input and caps the frame rate at 60 on Start.
 */
using UnityEngine;

public class Level_Misc : Level_Base
{
    [Header("Special Stuff")]
    [SerializeField]
    private Rigidbody WallTV;

    public override void Start()
    {
        base.Start();

        GameLogic.IsInputEnabled = true;

        Application.targetFrameRate = 60;
    }

    public override void Update()
    {
        base.Update();

        if (Input.GetKeyDown(KeyCode.F))
        {
            if (WallTV != null)
            {
                // Turning kinematic off hands the wall TV to physics, so it can fall.
                WallTV.isKinematic = false;
            }
        }
    }
}
