// Tests of the robot helper (J19): follow and look, walk, pick up and throw. The physics stand-in
// moves no body, so the robot moves by its agent's velocity after each frame.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

/// <summary>
/// Each test gets a new instance, so the constructor rebuilds the scene and the robot from scratch.
/// The robot starts at (8, 0.1, 0), turned 30° about y, so any facing a test checks later comes
/// from the robot's own turning.
/// </summary>
public class RobotTests
{
    readonly GameAI robot;
    readonly NavMeshAgent agent;
    /// <summary>
    /// Records every RobotState the robot reports, in order, so a test can assert the whole
    /// sequence of changes.
    /// </summary>
    readonly List<RobotState> states = new List<RobotState>();

    public RobotTests()
    {
        SceneKit.Fresh();
        Input.ReleaseAllKeys();
        // The level carries a throw-item task in slot 0; the throw tests read its completion
        // through Play.Slot(0).
        Play.Level(SceneKit.Make<HookLevel>(), Play.Task(0, TaskType.THROW_ITEM, 1));
        robot = SceneKit.Make<GameAI>("Robot");
        Transform t = robot.transform;
        t.position = new Vector3(8f, 0.1f, 0f);
        t.rotation = Quaternion.Euler(0f, 30f, 0f);
        var body = robot.gameObject.AddComponent<Rigidbody>();
        // With gravity off the body keeps its height while Walk moves the transform.
        body.useGravity = false;
        agent = robot.gameObject.AddComponent<NavMeshAgent>();
        // The agent must not turn the transform, so every facing the tests check comes from the
        // robot's own look logic.
        agent.updateRotation = false;
        MeshRenderer Screen(string n) { var r = Play.Child<MeshRenderer>(t, n); r.sharedMaterials = new[] { new Material((Shader)null), new Material((Shader)null) }; return r; }
        var audio = robot.gameObject.AddComponent<PlayerAudio>();
        foreach (string s in new[] { "audioMoveStart", "audioMoveIdle", "audioMoveStop", "audioRandom" }) audio.Set(s, robot.gameObject.AddComponent<AudioSource>());
        var swing = Play.Child<Transform>(t, "Swing", new Vector3(0f, 3f, 0f));
        var safe = Play.Child<Transform>(t, "Safe", new Vector3(0f, 0.5f, 1f));
        // Set assigns the robot's fields by name, so each string here must match a GameAI member
        // exactly.
        robot.Set("rBody", body).Set("navMeshAgent", agent).Set("faceMesh", Screen("Face")).Set("lcdMesh", Screen("Lcd"))
            .Set("baseAudio", audio).Set("swingTarget", swing).Set("swingToTarget", Play.Child<Transform>(t, "SwingTo", new Vector3(0f, 3f, 0f)))
            .Set("swingTargetRB", swing.gameObject.AddComponent<Rigidbody>()).Set("bodyOffset", Play.Child<Transform>(t, "Body"))
            .Set("objectHolderFront", Play.Child<Transform>(t, "Front", new Vector3(0f, 0.5f, 1.5f)))
            .Set("objectHolderBack", Play.Child<Transform>(t, "Back", new Vector3(0f, 0.5f, 0.5f)))
            .Set("objectHolderFocus", Play.Child<Transform>(t, "Focus", new Vector3(0f, 0.5f, 1f)))
            .Set("safeHolderBase", safe).Set("safeHolder_Box", safe.gameObject.AddComponent<BoxCollider>())
            .Set("safeHolder_Sphere", safe.gameObject.AddComponent<SphereCollider>()).Set("safeHolder_Mesh", safe.gameObject.AddComponent<MeshCollider>());
        robot.robotIsUnlocked = true;
        // The delegate is hooked before Activate so that no state change goes unrecorded.
        robot.robotStateChangeDelegate += states.Add;
        robot.Activate();
    }

    /// <summary>
    /// Runs one step per 1/60 s, so one second is about 60 frames; Walk(0.9f) then Walk(0.2f) runs
    /// about 54 and then 12 more frames, landing on either side of the one-second throw delay.
    /// </summary>
    void Walk(float seconds) { for (float t = 0f; t < seconds; t += 1f / 60f) { Engine.Step(); robot.transform.position += agent.velocity * Time.deltaTime; } }

    /// <summary>
    /// Distance with height ignored, so the robot at y 0.1 and the ball at y 0.3 are compared on
    /// one plane.
    /// </summary>
    static float Flat(Vector3 a, Vector3 b) { a.y = b.y = 0f; return Vector3.Distance(a, b); }

    [Fact]
    public void TheRobotWalksToPickUpThrowsThenFollowsAndLooksAtThePlayer()
    {
        // The ball lies 6 along x and 4 along z from the robot's start, about 7.2 units away
        // horizontally.
        Rigidbody ball = Play.Item<Rigidbody>("Ball", new Vector3(2f, 0.3f, -4f));
        bool? picked = null;
        // The callback stays null while the robot is still on its way, as the check after one
        // second shows.
        robot.OnTryToPickUpObject(ball.gameObject, ok => picked = ok);
        Walk(1f);
        Assert.Null(picked);
        Walk(3f);
        Assert.True(picked);
        Assert.True(Flat(robot.transform.position, new Vector3(2f, 0f, -4f)) < 1.8f, "walked to the ball");
        // A held item hangs on a FixedJoint whose connected body is the item.
        Assert.Same(ball, robot.GetComponent<FixedJoint>().connectedBody);

        // The joint still holds after 0.9 s and the ball moves upward after 1.1 s, so release
        // waits about one second.
        robot.OnPrepeareThrow(1f, 1.5f);
        Walk(0.9f);
        Assert.NotNull(robot.GetComponent<FixedJoint>());
        Walk(0.2f);
        Assert.Equal(18f, ball.velocity.y, 2);
        // A finished throw completes task slot 0 and is reported to the level's hook as "throw
        // Ball".
        Assert.True(Play.Slot(0).isCompleted && ((HookLevel)Level_Base.Instance).calls.Contains("throw Ball"));

        GameObject player = Play.player.gameObject;
        robot.OnFollowPlayer(player);
        Walk(3f);
        // The robot stops short of the player, between 3.5 and 4.1 units away.
        Assert.InRange(Flat(robot.transform.position, player.transform.position), 3.5f, 4.1f);
        Vector3 toPlayer = player.transform.position - robot.transform.position;
        toPlayer.y = 0f;
        Assert.True(Vector3.Angle(robot.transform.forward, toPlayer) < 2f, "turned to the player");
        // Calling follow a second time ends following, and the robot goes IDLE.
        robot.OnFollowPlayer(player);
        // One WORK each for the pick-up and the throw, then FOLLOW, then IDLE from the repeated
        // call.
        Assert.Equal(new[] { RobotState.WORK, RobotState.WORK, RobotState.FOLLOW, RobotState.IDLE }, states);
    }

    [Fact]
    public void AWalkTurnsOnlyToItsOwnLookTarget()
    {
        var mark = new GameObject("Mark");
        mark.transform.position = new Vector3(20f, 0f, 6f);
        bool? reached = null;
        // Clears the result first, so each walk must report success on its own within 2.5 s.
        void WalkTo(Vector3 spot, Vector3? point = null, GameObject look = null)
        {
            reached = null;
            robot.OnWalkToSpot(spot, ok => reached = ok, point, look);
            Walk(2.5f);
            Assert.True(reached);
        }
        // The mark lies straight east of the spot, so the robot ends facing +x.
        WalkTo(new Vector3(8f, 0f, 6f), null, mark);
        Assert.True(Vector3.Angle(robot.transform.forward, Vector3.right) < 1f);
        // The point lies straight south of the spot, so facing back shows the previous walk's look
        // object was dropped.
        WalkTo(new Vector3(8f, 0f, 3f), new Vector3(8f, 0f, -20f));
        Assert.True(Vector3.Angle(robot.transform.forward, Vector3.back) < 1f, "the point, not the last walk's object");
        // The robot walks east and south here, yet it keeps its last facing because the walk has
        // no look target.
        WalkTo(new Vector3(12f, 0f, 0f));
        Assert.True(Vector3.Angle(robot.transform.forward, Vector3.back) < 1f, "no turn without a look target");
    }

    [Fact]
    public void AHeldTargetDestroyedFailsThePickUpAndAJointBreakCallsOffTheThrow()
    {
        GameObject held = Play.Item<Transform>("Held", new Vector3(0f, 0.3f, 0.8f)).gameObject;
        Play.Fetch();
        bool? picked = null;
        robot.OnTryToPickUpObject(held, ok => picked = ok);
        Walk(3f);
        // While the player holds the target, the pick-up stays pending and does not fail.
        Assert.True(picked == null && Play.player.isHoldingObject(held));
        Object.Destroy(held);
        Walk(0.1f);
        // Destroying the held target settles the pending pick-up as false within 0.1 s.
        Assert.False(picked);

        Rigidbody ball = Play.Item<Rigidbody>("Ball", new Vector3(4f, 0.3f, -3f));
        robot.OnTryToPickUpObject(ball.gameObject, ok => picked = ok);
        Walk(4f);
        Assert.True(picked);
        robot.OnPrepeareThrow(1f, 1.5f);
        Walk(0.5f);
        // The break arrives halfway through the one-second wait before release.
        robot.gameObject.SendMessage("OnJointBreak", 7000f);
        Walk(1f);
        Assert.Empty(Engine.Exceptions);
        // After the break there is no joint and no upward velocity, and the task is still open:
        // the throw is called off.
        Assert.True(robot.GetComponent<FixedJoint>() == null && ball.velocity.y == 0f && !Play.Slot(0).isCompleted);
    }
}

/// <summary>The action bubbles (J19): a scene trigger hands what enters to its ActionZone, which shows the first open action's icon over it.</summary>
public class ActionBubbleTests
{
    [Fact]
    public void AZoneShowsTheFirstOpenActionOverItsTargetInAFreeBubbleAndClearsItOnExit()
    {
        SceneKit.Fresh();
        var hud = SceneKit.Make<BubbleController>("Bubbles");
        var bubbles = new List<BubbleItem>();
        // Only two bubbles exist, so at most two objects can show a bubble at once.
        for (int i = 0; i < 2; i++)
        {
            var b = Play.Child<BubbleItem>(hud.transform, "Bubble" + i);
            bubbles.Add(b.Set("holderIcon", Play.Child<UnityEngine.UI.Image>(b.transform, "Icon"))
                .Set("holderBase", LevelScene.Rect("Base", b.transform)).Set("holderParticle", Play.Burst(b.transform, "Pop")));
        }
        hud.Set("listOfBubbles", bubbles).Activate();
        SceneKit.Make<BubbleController>("Copy").Activate();
        Engine.Step();
        // A second controller is destroyed within one step, and the first one stays the Instance.
        Assert.True(GameObject.Find("Copy") == null && BubbleController.Instance == hud);

        GameObject robot = new GameObject("Robot"), crate = new GameObject("Crate"), ball = new GameObject("Ball");
        robot.transform.position = new Vector3(3f, 0f, 2f);
        var zone = new GameObject("Zone").AddComponent<ActionZone>();
        Sprite open = new Sprite(), other = new Sprite();
        CAction Act(GameObject target, Sprite icon, bool on)
        {
            var a = zone.gameObject.AddComponent<CAction>();
            a.targetObject = target;
            a.actionIcon = icon;
            a.offsetY = 2f;
            a.OnEnableAction(on);
            return a;
        }
        // The done action is completed and off is disabled, so robotHelp is the robot's first open
        // action even though it is listed third.
        CAction done = Act(robot, other, true), off = Act(robot, other, false), robotHelp = Act(robot, open, true);
        done.OnCompleteAction();
        zone.Set("listOfActivators", new List<CAction> { done, off, robotHelp, Act(crate, other, true), Act(ball, other, true) });
        var trigger = zone.gameObject.AddComponent<CTrigger>();
        trigger.trigerOnAny = true;
        // The trigger reacts to any object and stays in place after firing, so the same zone can
        // be entered again.
        trigger.canDestroyOnTrigger = false;
        trigger.onCallbackObj = new GameObjectEvent();
        trigger.onCallbackObj.AddListener(zone.OnEnterZone);
        var exit = new GameObjectEvent();
        exit.AddListener(zone.OnExitZone);
        trigger.Set("onCallbackExitObj", exit);
        // Reuses the object's collider or adds a sphere, so the message carries a Collider
        // argument.
        void Send(string message, GameObject go) => zone.gameObject.SendMessage(message, go.GetComponent<Collider>() ?? go.AddComponent<SphereCollider>());

        Send("OnTriggerEnter", robot);
        Engine.RunSeconds(0.3f);
        Assert.True(bubbles[0].isFollowing(robot) && bubbles[0].Get<UnityEngine.UI.Image>("holderIcon").sprite == open);
        // The bubble sits at the target plus offsetY: (3, 0, 2) + (0, 2, 0) = (3, 2, 2).
        Assert.Equal(new Vector3(3f, 2f, 2f), bubbles[0].transform.position);
        Assert.Equal(Vector3.one, bubbles[0].Get<RectTransform>("holderBase").localScale);
        robot.transform.position = new Vector3(5f, 0f, 2f);
        Engine.Step();
        // The bubble tracks its target each step; after the move it is at (5, 2, 2).
        Assert.Equal(new Vector3(5f, 2f, 2f), bubbles[0].transform.position);

        // Both bubbles taken: a third object gets none until a followed object is gone.
        Send("OnTriggerEnter", crate);
        Send("OnTriggerEnter", ball);
        Assert.True(bubbles[1].isFollowing(crate) && !hud.HasActiveBubble(ball));
        Object.Destroy(crate);
        // One step after the crate is destroyed, its bubble is free again.
        Engine.Step();
        Send("OnTriggerEnter", ball);
        Assert.True(bubbles[1].isFollowing(ball));

        // On exit the bubble closes and its particles restart 0.15 s later; a done action shows no bubble.
        Send("OnTriggerExit", robot);
        ParticleSystem pop = bubbles[0].Get<ParticleSystem>("holderParticle");
        Engine.RunSeconds(0.1f);
        Assert.True(bubbles[0].isFree && !pop.isPlaying);
        Engine.RunSeconds(0.2f);
        // At 0.3 s after the exit the particles have restarted and the base has shrunk to nearly
        // zero.
        Assert.True(pop.isPlaying && bubbles[0].Get<RectTransform>("holderBase").localScale.x < 0.01f);
        robotHelp.OnCompleteAction();
        Send("OnTriggerEnter", robot);
        // With robotHelp completed, the robot has no open action left, so entering the zone shows
        // no bubble.
        Assert.False(hud.HasActiveBubble(robot));
    }
}
