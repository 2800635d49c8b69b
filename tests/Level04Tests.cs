// Tests of level 4 (J38, issue 13): Level_04 with BigGlassBreak — the robot in the ice, the
// generator, the exit door countdown, the barrel ride, the parkour, the office window.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;
using static LevelScene;

/// <summary>
/// Drives Level_04 through the ice around the robot, the generator slot, the barrel ride, the
/// parkour, the office window and the exit door countdown. It also checks that an ItemConverter
/// makes its item only while the generator holds power. Scene builds a BigGlassBreak as the ice, a
/// DoorLogic_Scale exit door that scales to y 0 and one TextMeshPro counter. It places the
/// generator slot at (3, 0, 3). Each test calls Scene and then fires level events directly, reading
/// the task controller and transforms.
/// </summary>
public class Level04Tests
{
    Level_04 level;
    GameAI robot;
    GameObject window, ice, icePieces, exitHolder, wallSwitch;
    TextMeshPro counter;
    Transform target;

    public Level04Tests() => SceneKit.Fresh();

    void Scene()
    {
        Managers();
        // Input is turned off before Activate, so the first test can see the level turn it back
        // on.
        GameLogic.IsInputEnabled = false;
        robot = SceneKit.Make<GameAI>("Robot");
        icePieces = new GameObject("IcePieces");
        icePieces.SetActive(false);
        var glass = SceneKit.Make<BigGlassBreak>().Set("glassWhole", ice = new GameObject("Ice")).Set("glassPieces", icePieces).Activate();
        exitHolder = new GameObject("ExitDoor");
        var exit = SceneKit.Make<DoorLogic_Scale>().Set("listOfDoors", new List<DoorLogic_Scale.DoorScale>
            { new DoorLogic_Scale.DoorScale { holder = exitHolder, scaleVec = new Vector3(1f, 0f, 1f) } }).Activate();
        wallSwitch = new GameObject("ExitWalls");
        wallSwitch.SetActive(false);
        counter = new GameObject("Counter").AddComponent<TextMeshPro>();
        target = new GameObject("GeneratorSlot").transform;
        // The slot sits at (3, 0, 3). Batteries count when within 0.175: (3.1, 0, 3.1) is about
        // 0.141 away and counts, while (3.2, 0, 3) is 0.2 away and does not.
        target.position = new Vector3(3f, 0f, 3f);
        level = SceneKit.Make<Level_04>().Set("OfficeSideWindow", window = new GameObject("Window"))
            .Set("officeWindowAnim", new GameObject().AddComponent<Animator>())
            .Set("robotToSave", robot).Set("robotIceToBreak", glass).Set("generatorTargetTransform", target)
            .Set("exitDoorHolder", exit).Set("exitCameraWallSwitch", wallSwitch.AddComponent<CameraWallSwitch>())
            .Set("listOfTextCounters", new List<TextMeshPro> { counter })
            .Set("barrelTriggerWhoFollow", new GameObject("BarrelTrigger").transform);
        level.Activate();
    }

    [Fact]
    public void TheRobotTheGeneratorTheBarrelTheParkourAndTheExitCompleteLevelFour()
    {
        Scene();
        Assert.True(GameLogic.IsInputEnabled);
        Assert.Equal(4, MenuController.Instance.currentLevelIndex);
        // One step makes the robot available.
        Engine.Step();
        Assert.True(robot.isRobotAvailable);

        // Two dismantle checks are needed. The first leaves the ice whole at an unlock progress of
        // 0.5; the second breaks it into pieces.
        level.OnCheckDismantle();
        Assert.True(ice.activeSelf);
        Assert.Equal(0.5f, robot.robotUnlockProgress);
        level.OnCheckDismantle();
        Assert.False(ice.activeSelf);
        Assert.True(icePieces.activeSelf);

        var battery = new GameObject("Battery");
        battery.transform.position = new Vector3(3.1f, 0f, 3.1f);
        level.OnGeneratorPlaceEnter(battery);
        Engine.Step();

        // The player lands on a barrel and rides it 12 units over three jumps.
        var barrel = new GameObject("big_barrel").AddComponent<CapsuleCollider>();
        // Landing on a collider named big_barrel starts a ride.
        level.OnCheckPlayerHitGround(new Collider[] { barrel });
        for (int i = 1; i <= 3; i++)
        {
            // Jumps at x 4, 8 and 12 give three jumps and 12 units of distance.
            barrel.transform.position = new Vector3(4f * i, 0f, 0f);
            level.OnBarrelRoll_Enter();
        }
        level.OnParkour_A();
        level.OnParkour_B();
        level.OnParkour_C();
        level.OnPlayerEnterOfficeTask();
        level.OnPlayerEnterConverter();
        level.OnEnterExit();
        Assert.True(wallSwitch.activeSelf);
        foreach (TaskObjectType obj in new[] { TaskObjectType.Activate_3, TaskObjectType.Action_1, TaskObjectType.Action_2,
            TaskObjectType.Action_3, TaskObjectType.RoomEnter_1, TaskObjectType.RoomEnter_2 })
        {
            Assert.True(Done(TaskType.TRIGGER_OBJ, obj), obj.ToString());
        }
        Assert.True(Done(TaskType.PLACE_OBJ_IN_PLACE, TaskObjectType.None));

        // The first call opens the door to a y scale of 0 within 0.5 s, and the counter shows 10.
        level.OnActivateExitDoor();
        Engine.RunSeconds(0.5f);
        Assert.Equal(0f, exitHolder.transform.localScale.y, 3);
        Assert.Equal("10", counter.text);
        level.OnActivateExitDoor();
        // After ten seconds the counter reads 0 and the door is back at scale 1; a second later
        // the counter is cleared.
        Engine.RunSeconds(10f);
        Assert.Equal("0", counter.text);
        Assert.Equal(1f, exitHolder.transform.localScale.y, 3);
        Engine.RunSeconds(1f);
        Assert.Equal("", counter.text);
        NoExceptions();
    }

    [Fact]
    public void BarrelRidesParkourAndGeneratorCountOnlyWhatTheirRulesAllowAndTheWindowCyclesUntilSecurityIsOff()
    {
        Scene();
        Engine.Step();
        var barrel = new GameObject("barrel").AddComponent<CapsuleCollider>();
        level.OnCheckPlayerHitGround(new Collider[] { barrel });
        barrel.transform.position = new Vector3(6f, 0f, 0f);
        // Two jumps on the first ride at x 6, then landing on Floor ends that ride.
        level.OnBarrelRoll_Enter();
        level.OnBarrelRoll_Enter();
        level.OnCheckPlayerHitGround(new Collider[] { new GameObject("Floor").AddComponent<BoxCollider>() });
        level.OnBarrelRoll_Enter();
        // Landing on the barrel again starts a new ride from x 6; its first three jumps cover no
        // distance.
        level.OnCheckPlayerHitGround(new Collider[] { barrel });
        level.OnBarrelRoll_Enter();
        level.OnBarrelRoll_Enter();
        Assert.False(Done(TaskType.TRIGGER_OBJ, TaskObjectType.Action_2), "two jumps of the new ride");
        level.OnBarrelRoll_Enter();
        Assert.False(Done(TaskType.TRIGGER_OBJ, TaskObjectType.Action_2), "three jumps but no distance from the new start");
        // Each jump adds the step since the last one: 3 units at a time reach 10 at the fourth.
        for (int i = 1; i <= 4; i++)
        {
            // Positions 9, 12, 15 and 18 give totals of 3, 6, 9 and 12 from x 6.
            barrel.transform.position = new Vector3(6f + 3f * i, 0f, 0f);
            level.OnBarrelRoll_Enter();
            Assert.Equal(i == 4, Done(TaskType.TRIGGER_OBJ, TaskObjectType.Action_2));
        }

        level.OnParkour_A();
        level.OnParkour_B();
        // A ground hit between parkour B and C leaves RoomEnter_2 open, even after C is reached
        // twice.
        level.OnParkourGroundHit();
        level.OnParkour_C();
        level.OnParkour_C();
        Assert.False(Done(TaskType.TRIGGER_OBJ, TaskObjectType.RoomEnter_2));

        // The generator counts an object within 0.175 of its slot only.
        var battery = new GameObject("Battery");
        battery.transform.position = new Vector3(3.2f, 0f, 3f);
        level.OnGeneratorPlaceEnter(battery);
        Engine.Step();
        Assert.False(Done(TaskType.PLACE_OBJ_IN_PLACE, TaskObjectType.None));

        // The window hides by 1.1 s and shows again by 4.2 s. Once security is off it is still
        // shown six seconds later.
        Engine.RunSeconds(1.1f);
        Assert.False(window.activeSelf);
        Engine.RunSeconds(3.1f);
        Assert.True(window.activeSelf);
        level.OnDisableOfficeSecurity();
        Engine.RunSeconds(6f);
        Assert.True(window.activeSelf);
        NoExceptions();
    }

    /// <summary>
    /// Items get a Rigidbody without gravity, so they stay where they are made, and a box collider.
    /// </summary>
    static Collider Item(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<Rigidbody>().useGravity = false;
        return go.AddComponent<BoxCollider>();
    }

    [Fact]
    public void TheConverterMakesItsItemOnlyWhileTheGeneratorHoldsPower()
    {
        Scene();
        var made = new GameObject("Made").transform;
        var prefab = Item("Robot").gameObject;
        prefab.SetActive(false);
        var center = new GameObject("Center").transform;
        // The check center is scaled to 2 on each axis.
        center.localScale = new Vector3(2f, 2f, 2f);
        var converter = SceneKit.Make<ItemConverter>().Set("centerOfCheck", center).Set("itemCreateParent", made)
            .Set("glassToManage", new GameObject("Glass")).Set("converterMask", (LayerMask)~0);
        // The recipe turns a head and a body into the prefab.
        converter.listOfPossibleItems.Add(new ItemCreateData { prefab = prefab, requiredItems = { "head", "body" }, taskItem = "MainItem" });
        converter.Activate();
        level.Set("converterHub", converter);
        Collider head = Item("head"), body = Item("body");
        Engine.Step();

        // Without power, both parts still exist half a second after activation.
        level.OnActivateConverter();
        Engine.RunSeconds(0.5f);
        Assert.True(head != null && body != null, "no power, no conversion");
        var battery = new GameObject("Battery");
        battery.transform.position = target.position;
        level.OnGeneratorPlaceEnter(battery);
        Engine.Step();
        // Leaving the trigger after the battery sat on the slot keeps the power, so the next
        // activation converts.
        level.OnGeneratorPlaceExit(battery);
        Engine.Step();
        level.OnActivateConverter();
        Engine.RunSeconds(2.1f);
        // Unity's overloaded == reports destroyed objects as null, so both parts were consumed.
        Assert.True(head == null && body == null);
        Assert.Equal(1, made.childCount);
        Assert.True(Done(TaskType.TRIGGER_OBJ, TaskObjectType.Activate_1));
        // Two of nine tasks are done, the generator placement and this conversion.
        Assert.Equal("2/9", TaskController.Instance.TaskCounter.text);

        // The battery moved off its slot while still inside the trigger takes the power away.
        level.OnGeneratorPlaceEnter(battery);
        battery.transform.position = target.position + Vector3.right;
        Engine.Step();
        // New head and body parts are made, but without power the made count stays at 1.
        Item("head");
        Item("body");
        level.OnActivateConverter();
        Engine.RunSeconds(2.1f);
        Assert.Equal(1, made.childCount);
        NoExceptions();
    }
}
