// Tests of level 2 (J36, issue 13): Level_02 (intro, laser door, main gate, robot lift with
// SaveLogo, big glass, tasks), Level_02_ rests on Level_Base alone (its test is issue 4's).
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static LevelScene;

/// <summary>
/// Drives Level_02 through the laser door, the gate, the robot lift and the exit, and separately
/// checks how big glass damage spreads. Scene sets every field by name and activates the level. One
/// GameAI robot's body, placed at (30, 0, 0), also serves as robotSaveSpot, so the lift finds the
/// robot in place without moving it. A SaveLogo with an inactive logo lets the tests watch the save
/// being shown. Results are read from transforms, active flags, GameProgress and the task
/// controller after Engine.RunSeconds.
/// </summary>
public class Level02Tests
{
    Level_02 level;
    GameAI robot;
    Rigidbody robotBody;
    GameObject door, floor, logo, glassLeft, ballThrow;

    public Level02Tests() => SceneKit.Fresh();

    /// <summary>
    /// Builds n items from their index, in order; it supplies the four PC lights and the twelve
    /// glass panes.
    /// </summary>
    static List<T> Many<T>(int n, Func<int, T> make) { var l = new List<T>(); for (int i = 0; i < n; i++) l.Add(make(i)); return l; }

    /// <summary>
    /// Each PC light gets its own shared material.
    /// </summary>
    static MeshRenderer PCLight()
    {
        var light = new GameObject("PCLight").AddComponent<MeshRenderer>();
        light.sharedMaterial = new Material((Shader)null);
        return light;
    }

    void Scene()
    {
        Managers();
        var target = new GameObject("LaserTarget").AddComponent<MeshRenderer>();
        target.sharedMaterials = new[] { new Material((Shader)null), new Material((Shader)null) };
        // The robot's script sleeps; its body stands on the lift's save spot.
        robot = SceneKit.Make<GameAI>("Robot");
        robotBody = new GameObject("RobotBody").AddComponent<Rigidbody>();
        robotBody.gameObject.AddComponent<BoxCollider>();
        // The body stands at (30, 0, 0); the same transform is passed as robotSaveSpot.
        robotBody.transform.position = new Vector3(30f, 0f, 0f);
        robot.Set("rBody", robotBody);
        logo = new GameObject("Logo");
        // The logo starts hidden, so the lift test can see the save show it.
        logo.SetActive(false);
        var saveLogo = SceneKit.Make<SaveLogo>().Set("logo", logo).Activate();
        door = new GameObject("LaserDoor");
        var laser = new GameObject("Laser").AddComponent<LineRenderer>();
        // The laser line has two points.
        laser.positionCount = 2;
        floor = new GameObject("LiftFloor");
        // The door's laser target runs between y 0 and 4, so at one unit a second the rise takes
        // four seconds.
        level = SceneKit.Make<Level_02>()
            .Set("laserLR", laser)
            .Set("laserTargetDoor", door.transform).Set("laserTargetTopY", 4f).Set("laserTargetBottomY", 0f)
            .Set("robotHelpDoorSign", new GameObject("Sign").AddComponent<Rigidbody>())
            .Set("robotDoorAnimForSign", new GameObject().AddComponent<Animator>())
            .Set("robotHelpSignHoldPoint", new GameObject("Hold").AddComponent<Rigidbody>())
            .Set("audioMetalDoorOpen", Sound()).Set("audioMetalDoorOpenComplete", Sound()).Set("audioMetalDoorClose", Sound())
            .Set("audioMetalDoorBump", Sound()).Set("audioClipsMetalDoorBump", new List<AudioClip> { new AudioClip("bump", 0.3f) })
            .Set("laserTargetRenderer", target)
            .Set("mainGateBottom", new GameObject("GateBottom")).Set("mainGateTop", new GameObject("GateTop"))
            .Set("gateControlRing", new Material((Shader)null))
            .Set("gateControlDoorLeft", new GameObject("GateDoorL")).Set("gateControlDoorRight", new GameObject("GateDoorR"))
            .Set("gateFix", Sound()).Set("gateMidOpenA", Sound())
            .Set("RTSwitchSprite", new GameObject("Switch").AddComponent<SpriteRenderer>())
            .Set("RTDoorGlassLeft", glassLeft = new GameObject("GlassL")).Set("RTDoorGlassRight", new GameObject("GlassR"))
            .Set("RTDoorHolder", new GameObject("RTDoors")).Set("robotToSave", robot)
            .Set("robotSaveSpot", robotBody.transform).Set("RTFloor", floor).Set("audioLiftMoveUp", Sound()).Set("RTSaveLogo", saveLogo)
            .Set("listOfPCLights", Many(4, i => PCLight()))
            .Set("listOfLightColors", new List<Color> { Color.cyan })
            .Set("ballThrowObject", ballThrow = new GameObject("Balls"))
            .Set("help_RobotAction", new GameObject("Help").AddComponent<CAction>());
        level.Activate();
    }

    [Fact]
    public void TheLaserDoorTheGateTheRobotLiftAndTheExitCompleteLevelTwo()
    {
        Scene();
        // Activate starts a camera cinema action with input off; both are back to normal by 1.3 s.
        Assert.False(GameLogic.IsInputEnabled);
        Assert.True(GameCamera.Instance.cinemaAction);
        Assert.Equal(2, MenuController.Instance.currentLevelIndex);
        Engine.RunSeconds(1.3f);
        Assert.True(GameLogic.IsInputEnabled);
        Assert.False(GameCamera.Instance.cinemaAction);

        // The laser reaches the door's target: the door rises at 1 a second and the robot is free.
        level.OnManageLaserTarget(true);
        // 4.1 s covers the rise from 0 to 4. The robot becomes available and Activate_4 is done.
        Engine.RunSeconds(4.1f);
        Assert.Equal(4f, door.transform.position.y);
        Assert.True(robot.isRobotAvailable);
        Assert.True(Done(TaskType.TRIGGER_OBJ, TaskObjectType.Activate_4));

        // A ball thrown between the doors, then the gate fixed by the spark item.
        var ball = new GameObject("Ball");
        level.OnBallThrowBetweanDoors(ball);
        level.OnItemHitSparks(ball);
        // 3.1 s later both place tasks, Activate_1 and Activate_2, are done and the ball throw
        // holder is hidden.
        Engine.RunSeconds(3.1f);
        Assert.True(Done(TaskType.PLACE_OBJ_IN_PLACE, TaskObjectType.Activate_1));
        Assert.True(Done(TaskType.PLACE_OBJ_IN_PLACE, TaskObjectType.Activate_2));
        Assert.False(ballThrow.activeSelf);

        // The lift: doors shut, doors open again with the robot on the spot, and it rides up.
        level.OnOperateRTDoors();
        Engine.RunSeconds(1.1f);
        Assert.Equal(0.01f, glassLeft.transform.localScale.x, 3);
        // The second call opens them with the robot on the spot. That completes Activate_3 and
        // records the robot as saved under (0, 2).
        level.OnOperateRTDoors();
        Engine.RunSeconds(1.1f);
        Assert.True(Done(TaskType.PLACE_OBJ_IN_PLACE, TaskObjectType.Activate_3));
        Assert.True(GameProgress.Instance.didSaveRobot(0, 2));
        // After two more seconds the robot is hidden and the logo shown. By a further 2.1 s the
        // lift floor is at y 0 and the logo at full scale.
        Engine.RunSeconds(2f);
        Assert.False(robot.gameObject.activeSelf);
        Assert.True(logo.activeSelf);
        Engine.RunSeconds(2.1f);
        Assert.Equal(0f, floor.transform.position.y, 3);
        Assert.Equal(Vector3.one, logo.transform.localScale);

        // Reaching the exit completes the trigger task Activate_1 at once, with no time advanced.
        level.OnPlayerReachedExit();
        Assert.True(Done(TaskType.TRIGGER_OBJ, TaskObjectType.Activate_1));
        NoExceptions();
    }

    [Fact]
    public void GlassDamageSpreadsWithinItsRowAndElevenCrackedPanesBreakTheBigGlass()
    {
        Scene();
        // Twelve panes, read by the level as two rows of six: 0 to 5 on top and 6 to 11 below.
        var panes = Many(12, i => new Level_02.GlassBreakData { obj = new GameObject("Glass_" + i), render = new GameObject().AddComponent<SpriteRenderer>() });
        GameObject whole = new GameObject("Whole"), pieces = new GameObject("Pieces");
        pieces.SetActive(false);
        level.Set("listOfGlassDamage", panes).Set("audioBigGlassCrack", Sound()).Set("audioBigGlassBreak", Sound())
            .Set("audioBigGlassCrackList", new List<AudioClip> { new AudioClip("crack", 0.2f) })
            .Set("particleBigGlass", new GameObject("Particles")).Set("holderBigGlass", whole)
            .Set("holderBigGlassPhysics", pieces).Set("holderBigGlassSprites", new GameObject("Sprites"));
        Engine.Step();

        // A negative hit adds no damage.
        level.OnHitGroundGlass(panes[5].obj, -8.9f);
        Assert.Equal(0f, panes[5].damage);
        // Pane 5 ends the first row of six: its spread goes left and down, never into pane 6.
        level.OnHitGroundGlass(panes[5].obj, 20f);
        // A hit of 20 on pane 5 passes half of it, 10, to pane 4 on its left and to pane 11 below.
        Assert.Equal(20f, panes[5].damage);
        Assert.Equal(10f, panes[4].damage);
        Assert.Equal(10f, panes[11].damage);
        Assert.Equal(0f, panes[6].damage);
        // Pane 4 at damage 10 shows an alpha of 159.
        Assert.Equal(new Color32(255, 255, 255, 159), (Color32)panes[4].render.color);

        // Panes 0 to 9 are set to 17 directly, without calling the hit method.
        for (int i = 0; i < 10; i++) panes[i].damage = 17f;
        level.OnHitGroundGlass(panes[10].obj, 9f);
        Assert.True(whole.activeSelf, "ten cracked panes hold");
        // The hit on pane 11 makes the eleventh cracked pane. The whole glass hides, the physics
        // pieces show, the panes hide and the glass break task completes.
        level.OnHitGroundGlass(panes[11].obj, 9f);
        Assert.False(whole.activeSelf);
        Assert.True(pieces.activeSelf);
        Assert.False(panes[0].obj.activeSelf);
        Assert.True(Done(TaskType.BREAK_ITEM, TaskObjectType.Glass));
    }
}
