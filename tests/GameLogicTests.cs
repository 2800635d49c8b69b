// Tests of the core classes (issue 5): a level's input lock holds PlayerMovement, the level timer
// reaches the completion panel (J07), a robot's HUD card, and the camera's limits, snap and shake.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameLogicTests : IDisposable
{
    /// <summary>
    /// Collects each logged line so that every test can assert that no line mentions an exception.
    /// </summary>
    readonly List<string> log = new List<string>();

    /// <summary>
    /// IsInputEnabled and the held keys are static, so each test resets them before it runs.
    /// </summary>
    public GameLogicTests()
    {
        SceneKit.Fresh();
        Engine.LogWritten += log.Add;
        GameLogic.IsInputEnabled = true;
        Input.ReleaseAllKeys();
    }

    /// <summary>
    /// Unsubscribes so that later tests do not write into this instance's log list.
    /// </summary>
    public void Dispose() => Engine.LogWritten -= log.Add;

    static T Child<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        // Passing false keeps the new child at its local origin under the parent.
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>A player on a floor, with what its Update and FixedUpdate use.</summary>
    static PlayerMovement Player(out Rigidbody body)
    {
        // The floor is on layer 8, matching the boxGroundMask of 1 << 8 = 256 set below.
        var floor = new GameObject("Floor") { layer = 8 };
        floor.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
        // The floor is 1 unit thick and centered at y = -0.5, so its top is at y = 0 and the
        // player starts 0.1 above it.
        floor.transform.position = new Vector3(0f, -0.5f, 0f);

        var player = SceneKit.Make<PlayerMovement>("Player");
        Transform t = player.transform;
        t.position = new Vector3(0f, 0.1f, 0f);
        body = player.gameObject.AddComponent<Rigidbody>();
        // Without gravity, any velocity the body has can only come from the player's own movement
        // code.
        body.useGravity = false;
        var audio = player.gameObject.AddComponent<PlayerAudio>();
        foreach (string source in new[] { "audioMoveStart", "audioMoveIdle", "audioMoveStop", "audioRandom" })
        {
            audio.Set(source, player.gameObject.AddComponent<AudioSource>());
        }
        // Set wires the private fields PlayerMovement reads in Update and FixedUpdate, which is
        // why none of these can be left empty.
        player.Set("baseRB", body).Set("baseAudio", audio)
            .Set("objectPickLogic", player.gameObject.AddComponent<PickUpLogic>())
            .Set("boxGroundMask", (LayerMask)(1 << 8))
            .Set("bodyRotationOffset", new GameObject("Offset")).Set("bodyJumpSpring", new GameObject("Spring"))
            .Set("swingToTarget", Child<Transform>(t, "SwingTo"))
            .Set("swingTarget", Child<Transform>(t, "Swing"));
        return player;
    }

    [Fact]
    public void ALevelsInputLockStopsThePlayerAndFreeingItRestoresIt()
    {
        SceneKit.Make<InputController>().Activate();
        // Level 5 locks the input in its Awake.
        SceneKit.Make<Level_05>().Activate();
        SceneKit.Make<GameProgress>().Activate();
        SceneKit.Make<TaskController>().Activate();
        PlayerMovement player = Player(out Rigidbody body);
        SceneKit.Make<GameLogic>().Set("mainPlayer", player).Activate();
        player.Activate();
        // Three frames let each component's Awake and Start run, including the lock set by
        // Level_05.
        Engine.Run(3);

        Assert.False(GameLogic.IsMoveInputEnabled, "a level's lock holds the player's movement too");
        var crate = new GameObject("Crate") { tag = "Int_box" };
        crate.transform.position = new Vector3(0f, 0.3f, 0.8f);
        crate.AddComponent<Rigidbody>().useGravity = false;
        // The crate is fed into the player's trigger so that it is within reach while the keys are
        // held.
        player.gameObject.SendMessage("OnTriggerEnter", crate.AddComponent<BoxCollider>());
        Input.PressKey(KeyCode.D);
        Input.PressKey(KeyCode.Space);
        Input.PressKey(KeyCode.Q);
        Engine.Run(20);
        // With D, Space and Q held for 20 frames under the lock, the body must stay still and the
        // crate must not be held.
        Assert.True(body.velocity.magnitude < 0.01f, "no walk or jump: " + body.velocity);
        Assert.False(player.isHoldingObject(crate));
        // Space and Q are let go and D stays held, so after the lock is lifted only the walk input
        // remains.
        Input.ReleaseKey(KeyCode.Space);
        Input.ReleaseKey(KeyCode.Q);
        Engine.Step();

        // What a level does when its intro ends.
        GameLogic.IsInputEnabled = true;
        Engine.Run(20);
        // Once input is enabled again, the still-held D key moves the body along +x within 20
        // frames.
        Assert.True(body.velocity.x > 1f, "freed: " + body.velocity);
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
    }

    [Fact]
    public void TheTimerRunsFromTheLevelsStartToItsEndAndReachesTheCompletedPanel()
    {
        MenuController menu = Level_BaseTests.Menu(0, 2);
        var canvas = new GameObject("Canvas").transform;
        RectTransform Rect(string name) => new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        TextMeshProUGUI Text(string name) => Child<TextMeshProUGUI>(canvas, name);
        var popup = new GameObject("Popup", typeof(RectTransform));
        popup.AddComponent<Image>();
        var meter = SceneKit.Make<LevelCompletedAnim>("Meter").Set("progressFill", Child<Image>(canvas, "Fill"))
            .Set("progressText", Text("Percent")).Activate();
        menu.PopupBackground = popup;
        menu.LevelCompleted = new GameObject("LevelCompleted");
        menu.LevelCompleted.SetActive(false);
        TextMeshProUGUI timeText = Text("Time");
        menu.Set("completedTopHeader", Rect("Top")).Set("completedMidHolder", Rect("Mid")).Set("completedBottomHolder", Rect("Bottom"))
            .Set("completedTotalTimeText", timeText).Set("completedSideTaskText", Text("Side"))
            .Set("completedOverallText", Text("Overall")).Set("completedSpecialText", Text("Special"))
            .Set("completedAnim", meter);
        SceneKit.Make<AudioManager>().Activate();
        // The discard arguments are outputs this test does not need.
        GameProgress progress = Level_BaseTests.Progress(out _, out _);
        var tasks = SceneKit.Make<TaskController>();
        tasks.QuickTaskBar = Rect("Quick");
        tasks.AllTaskBar = Rect("All");
        tasks.TaskCounter = Text("Counter");
        tasks.Activate();
        // The player stays inactive: the timer only asks that the level has one.
        SceneKit.Make<GameLogic>().Set("mainPlayer", SceneKit.Make<PlayerMovement>("Player")).Activate();
        Engine.Step();

        // The level starts here, and its timer runs from this point; two seconds pass before the
        // finish is reached.
        SceneKit.Make<Level_02_>().Activate();
        var finish = SceneKit.Make<Level_FinishZone>().Activate();
        Engine.RunSeconds(2f);
        // The runner carries the Player tag, which the finish zone reacts to.
        var runner = new GameObject("Runner") { tag = "Player" }.AddComponent<SphereCollider>();
        finish.SendMessage("OnTriggerEnter", runner);
        float time = GameLogic.Instance.totalTimeInLevel;
        Engine.RunSeconds(1f);

        Assert.InRange(time, 1.95f, 2.05f);
        // The time read at the finish is unchanged one second later, so the timer stops at the
        // finish zone.
        Assert.Equal(time, GameLogic.Instance.totalTimeInLevel);
        Assert.False(GameLogic.IsInputEnabled);
        Assert.Equal(menuStep.GameCompleted, menu.currentMenuStep);
        Assert.True(menu.LevelCompleted.activeSelf);
        TimeSpan span = TimeSpan.FromSeconds(time);
        // D2 sets a minimum of two digits, not a maximum. For example, 1.98 s gives 0 min, 1 s and
        // 980 ms, which prints as "00:01:980".
        Assert.Equal(string.Format("{0:D2}:{1:D2}:{2:D2}", span.Minutes, span.Seconds, span.Milliseconds), timeText.text);
        // Finishing marks level 2 as completed and unlocks level 3.
        Assert.True(progress.listOfLevels[2].isCompleted);
        Assert.False(progress.listOfLevels[3].isLocked, "the next level opens");
        // The last analytics event must be LevelCompleted, and its TimeTotal must hold the same
        // time as the timer.
        var completed = GameAnalytics.Instance.trackedEvents[^1];
        Assert.Equal("LevelCompleted", completed.Key);
        Assert.Equal(time, completed.Value["TimeTotal"]);
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
    }

    /// <summary>A HUD card, inactive until a robot is handed to it.</summary>
    static RobotSlot Slot(string name)
    {
        var slot = SceneKit.Make<RobotSlot>(name);
        var blocks = Child<Transform>(slot.transform, "Blocks");
        Child<Transform>(blocks, "Block");
        // The card is returned without being activated, so it stays inactive until a robot is
        // handed to it.
        return slot.Set("holderContent", new GameObject(name + "Content")).Set("holderBlocks", blocks)
            .Set("textStatus", Child<TextMeshProUGUI>(slot.transform, "Status"));
    }

    [Fact]
    public void ARobotGetsAFreeHudCardAndLosesIt()
    {
        SceneKit.Make<AudioManager>().Activate();
        RobotSlot first = Slot("Card1"), second = Slot("Card2");
        SceneKit.Make<GameLogic>().Set("mainPlayer", SceneKit.Make<PlayerMovement>("Player"))
            .Set("listOfRobotSlots", new List<RobotSlot> { first, second }).Activate();
        GameAI robotA = SceneKit.Make<GameAI>("RobotA"), robotB = SceneKit.Make<GameAI>("RobotB");

        GameLogic.Instance.OnAssignRobotToCards(robotA);
        GameLogic.Instance.OnAssignRobotToCards(robotB);
        Engine.Step();
        // Robots take the free cards in list order: A gets the first card and B the second.
        Assert.Same(robotA, first.assignedRobot);
        Assert.Same(robotB, second.assignedRobot);
        Assert.True(first.gameObject.activeSelf);
        // Assigning a robot also hooks a state-change delegate into it; removing the robot clears
        // it again.
        Assert.NotNull(robotA.robotStateChangeDelegate);

        GameLogic.Instance.OnRemoveRobotFromCards(robotA);
        Assert.True(first.assignedRobot == null);
        Assert.Null(robotA.robotStateChangeDelegate);
        // The card is deactivated once its 0.6 s slide-out has ended.
        Engine.RunSeconds(0.6f);
        Assert.False(first.gameObject.activeSelf, "the card slides out and goes");
        Assert.Same(robotB, second.assignedRobot);

        GameAI robotC = SceneKit.Make<GameAI>("RobotC");
        GameLogic.Instance.OnAssignRobotToCards(robotC);
        // The next robot reuses the card freed by A rather than waiting for another.
        Assert.Same(robotC, first.assignedRobot);
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
    }

    [Fact]
    public void TheCameraFollowsWithinItsLimitsSnapsOnForceAndReturnsAfterAShake()
    {
        var player = new GameObject("Player").AddComponent<BoxCollider>().gameObject;
        // The movement object is created under the player's transform; the camera follows the
        // movement object's position.
        PlayerMovement movement = SceneKit.Make<PlayerMovement>("Movement", player.transform);
        SceneKit.Make<GameLogic>().Set("mainPlayer", movement).Activate();
        var limits = new GameObject("Limits").transform;
        GameObject Limit(string name, Vector3 at) { var go = new GameObject(name); go.transform.SetParent(limits, false); go.transform.localPosition = at; return go; }
        var cam = SceneKit.Make<GameCamera>("Camera");
        cam.gameObject.AddComponent<Camera>();
        // With the x limits at [-5, 5] and the z limits at [-20, 0], the start at z = -10 is
        // already inside on z.
        cam.transform.position = new Vector3(0f, 10f, -10f);
        cam.camLimitX1 = Limit("X1", new Vector3(-5f, 0f, 0f));
        cam.camLimitX2 = Limit("X2", new Vector3(5f, 0f, 0f));
        cam.camLimitZ1 = Limit("Z1", new Vector3(0f, 0f, -20f));
        cam.camLimitZ2 = Limit("Z2", new Vector3(0f, 0f, 0f));
        cam.Activate();
        Engine.Step();

        // Smooth by default: it closes in on the limit and never passes it.
        movement.transform.position = new Vector3(20f, 0f, 0f);
        // Each frame closes in on the target at x = 20 but never passes the X2 bound of 5.
        for (int i = 0; i < 120; i++)
        {
            Engine.Step();
            Assert.True(cam.transform.position.x <= 5f + 1e-4f, "x " + cam.transform.position.x);
        }
        Assert.InRange(cam.transform.position.x, 4.9f, 5f);
        Assert.Equal(-10f, cam.transform.position.z, 3);

        // A wall switch moves the limits and forces the camera onto them at once.
        cam.camLimitX1.transform.localPosition = new Vector3(10f, 0f, 0f);
        cam.camLimitX2.transform.localPosition = new Vector3(15f, 0f, 0f);
        GameCamera.Instance.OnForceCameraX();
        // With the x limits moved to [10, 15], forcing x clamps the target's 20 to 15 at once
        // instead of easing there.
        Assert.Equal(15f, cam.transform.position.x, 3);
        cam.camLimitZ1.transform.localPosition = new Vector3(0f, 0f, -30f);
        cam.camLimitZ2.transform.localPosition = new Vector3(0f, 0f, -25f);
        GameCamera.Instance.OnForceCameraZ();
        // The z limits [-30, -25] leave -25 as the nearest allowed value, and forcing z jumps
        // straight to it.
        Assert.Equal(-25f, cam.transform.position.z, 3);

        // Without smoothing it keeps its place exactly; a shake moves it and it comes back.
        GameCamera.Instance.OnManageCameraSmoothX(false);
        GameCamera.Instance.OnManageCameraSmoothZ(false);
        Engine.Step();
        Vector3 rest = cam.transform.position;
        // The shake amount is 0.3 and it lasts 0.5 s. The loop checks that the camera moves but
        // never strays more than 0.3 from rest.
        GameCamera.Instance.OnShakeCamera(0.3f, 0.5f);
        bool moved = false;
        for (int i = 0; i < 20; i++)
        {
            Engine.Step();
            moved |= (cam.transform.position - rest).magnitude > 1e-4f;
            Assert.True((cam.transform.position - rest).magnitude <= 0.3f + 1e-4f);
        }
        Assert.True(moved, "the shake moves the camera");
        Engine.RunSeconds(0.5f);
        // With smoothing off, the camera returns to exactly its rest position once the shake ends.
        Assert.Equal(rest, cam.transform.position);

        // An offset shifts it; a scripted sequence holds it still.
        GameCamera.Instance.OnAddCameraOffset(-8f, 0f);
        Engine.Step();
        // The offset is applied to the target: 20 + (-8) = 12, which lies inside [10, 15].
        Assert.Equal(12f, cam.transform.position.x, 3);
        GameCamera.Instance.cinemaAction = true;
        movement.transform.position = new Vector3(0f, 0f, 0f);
        Engine.Run(10);
        // While cinemaAction is set, moving the player to the origin leaves the camera at x = 12
        // across ten frames.
        Assert.Equal(12f, cam.transform.position.x, 3);
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
    }
}
