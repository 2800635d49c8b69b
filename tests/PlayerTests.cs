// Tests of the player (issue 6): PlayerMovement's walk, jump, pick, carry and throw,
// PlayerLogic's pick and drop, and the rules they rest on. The physics stand-in moves no body and
// sends no trigger messages, so the reach is told of an item with OnTriggerEnter.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Dispose removes the log handler, so a later test's log does not keep filling this instance's
/// list.
/// </summary>
public class PlayerTests : IDisposable
{
    /// <summary>
    /// Collects every line the engine logs, so a test can look for the "[THROW_ITEM]" mark.
    /// </summary>
    readonly List<string> log = new List<string>();
    PlayerMovement player;
    Rigidbody body;
    PickUpLogic reach;
    AudioSource moveIdle;

    public PlayerTests()
    {
        SceneKit.Fresh();
        Engine.LogWritten += log.Add;
        // GameLogic.IsInputEnabled is static and outlives a single test, so it is set again before
        // each one.
        GameLogic.IsInputEnabled = true;
        Input.ReleaseAllKeys();
    }

    public void Dispose() => Engine.LogWritten -= log.Add;

    /// <summary>
    /// The child is parented with worldPositionStays false, so localPos is measured from the
    /// parent.
    /// </summary>
    static T Child<T>(Transform parent, string name, Vector3 localPos) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        return go.AddComponent<T>();
    }

    /// <summary>A level with the managers the player calls, a floor on layer 8 and the player on it.</summary>
    void Level()
    {
        // The managers are made and activated before the player, which calls them once it starts.
        SceneKit.Make<InputController>().Activate();
        SceneKit.Make<TestLevel>().Activate();
        SceneKit.Make<GameProgress>().Activate();
        SceneKit.Make<TaskController>().Activate();
        SceneKit.Make<GameCamera>().Limits().Activate();

        // Layer 8 is the only layer in the player's boxGroundMask, so this floor counts as ground.
        var floor = new GameObject("Floor") { layer = 8 };
        floor.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);

        player = SceneKit.Make<PlayerMovement>("Player");
        Transform t = player.transform;
        t.position = new Vector3(0f, 0.1f, 0f);
        body = player.gameObject.AddComponent<Rigidbody>();
        // With gravity off the body only moves when a test sets its velocity.
        body.useGravity = false;
        reach = player.gameObject.AddComponent<PickUpLogic>();

        var audio = player.gameObject.AddComponent<PlayerAudio>();
        var clip = new AudioClip("clip", 0.1f);
        AudioSource Source() { var s = player.gameObject.AddComponent<AudioSource>(); s.clip = clip; return s; }
        moveIdle = Source();
        moveIdle.loop = true;
        audio.Set("audioMoveStart", Source()).Set("audioMoveIdle", moveIdle).Set("audioMoveStop", Source()).Set("audioRandom", Source());

        // The three safe-holder colliders start disabled on one object placed at the hold focus, 1
        // ahead and 0.5 up.
        var safeBase = Child<Transform>(t, "SafeHolder", new Vector3(0f, 0.5f, 1f));
        var line = Child<LineRenderer>(t, "Line", Vector3.zero);
        player.Set("baseRB", body).Set("objectPickLogic", reach).Set("baseAudio", audio)
            .Set("objectHolderFront", Child<Transform>(t, "Front", new Vector3(0f, 0.5f, 1.5f)))
            .Set("objectHolderBack", Child<Transform>(t, "Back", new Vector3(0f, 0.5f, 0.5f)))
            .Set("objectHolderFocus", Child<Transform>(t, "Focus", new Vector3(0f, 0.5f, 1f)))
            .Set("bodyRotationOffset", new GameObject("Offset"))
            .Set("bodyJumpSpring", new GameObject("Spring"))
            .Set("boxGroundMask", (LayerMask)(1 << 8))
            .Set("safeHolderBase", safeBase)
            .Set("safeHolder_Box", Disabled(safeBase.gameObject.AddComponent<BoxCollider>()))
            .Set("safeHolder_Sphere", Disabled(safeBase.gameObject.AddComponent<SphereCollider>()))
            .Set("safeHolder_Mesh", Disabled(safeBase.gameObject.AddComponent<MeshCollider>()))
            .Set("swingToTarget", Child<Transform>(t, "SwingTo", new Vector3(0f, 3f, 0f)))
            .Set("swingTarget", Child<Transform>(t, "Swing", new Vector3(0f, 3f, 0f)));
        player.throwTrajectoryLine = line;
        player.throwTrajectoryMaterial = new Material((Shader)null);

        // GameLogic is told the player before the player starts. Three frames then let every
        // start-up finish.
        SceneKit.Make<GameLogic>().Set("mainPlayer", player).Activate();
        player.Activate();
        Engine.Run(3);
    }

    static T Disabled<T>(T c) where T : Collider { c.enabled = false; return c; }

    /// <summary>A pickable item (tag Int_) in the player's reach, of the given mass.</summary>
    GameObject Item(string name, Vector3 pos, float mass)
    {
        var item = new GameObject(name) { tag = "Int_box" };
        item.transform.position = pos;
        item.AddComponent<Rigidbody>().mass = mass;
        item.GetComponent<Rigidbody>().useGravity = false;
        var col = item.AddComponent<SphereCollider>();
        // The PlaceInRobot child describes the item to the player: a sphere collider and a mesh
        // running from z -0.25 to 0.25.
        var place = Child<PlaceInRobot>(item.transform, "Place", Vector3.zero);
        place.itemColliderType = ColliderType.SPHERE;
        place.cSphere = col;
        place.itemMesh = place.gameObject.AddComponent<MeshFilter>();
        place.itemMesh.sharedMesh = new Mesh { vertices = new[] { new Vector3(0f, 0f, -0.25f), new Vector3(0f, 0f, 0.25f) } };
        // Each item is announced to the player's reach this way as soon as it is made.
        player.gameObject.SendMessage("OnTriggerEnter", col);
        return item;
    }

    /// <summary>
    /// Leaves the key held after the frames run, so the caller must release it.
    /// </summary>
    static void Hold(KeyCode key, int frames) { Input.PressKey(key); Engine.Run(frames); }

    [Fact]
    public void WalkWithTheMoveKeysPushesTheBody()
    {
        Level();
        // Twenty frames of D give a rightward speed over 1 with no sideways drift. Forward is
        // checked after 40 frames of W.
        Hold(KeyCode.D, 20);
        Assert.True(body.velocity.x > 1f, "D pushes right: " + body.velocity);
        Assert.True(Mathf.Abs(body.velocity.z) < 0.01f);
        Input.ReleaseKey(KeyCode.D);
        Hold(KeyCode.W, 40);
        Assert.True(body.velocity.z > 1f, "W pushes forward: " + body.velocity);
        Assert.True(moveIdle.isPlaying, "the movement loop plays while walking");
    }

    [Fact]
    public void JumpOncePerPress()
    {
        Level();
        Input.PressKey(KeyCode.Space);
        Engine.Run(3);
        Assert.True(body.velocity.y > 50f, "the jump impulse lifts the body: " + body.velocity);

        // Still on the floor with Space held: no second jump.
        body.velocity = Vector3.zero;
        player.transform.position = new Vector3(0f, 0.1f, 0f);
        Engine.Run(5);
        // The body was put back on the floor with no speed. Holding Space for five more frames
        // does not lift it again.
        Assert.True(body.velocity.y < 1f);

        Input.ReleaseKey(KeyCode.Space);
        Engine.Step();
        // The request waits for the next physics step, which a 60 fps frame does not always have.
        SceneKit.Tap(KeyCode.Space);
        Engine.Run(2);
        Assert.True(body.velocity.y > 50f, "a new press jumps again");
    }

    [Fact]
    public void PickDropPicksTheClosestItem()
    {
        Level();
        GameObject far = Item("Far", new Vector3(1.5f, 0.3f, 0f), 2f);
        GameObject near = Item("Near", new Vector3(0f, 0.3f, 0.8f), 2f);
        Engine.Step();
        // Near is 0.8 from the player and far is 1.5, so near is the closest.
        Assert.Same(near, player.ClosestObject);

        SceneKit.Tap(KeyCode.Q);
        Assert.True(player.isHoldingObject(near));
        Assert.False(player.isHoldingObject(far));
        // Once near is held it no longer counts, and far becomes the closest.
        Assert.Same(far, player.ClosestObject);

        // The item flies to the hold point and is then held by a joint.
        Engine.Run(60);
        FixedJoint joint = player.GetComponent<FixedJoint>();
        Assert.NotNull(joint);
        Assert.Same(near.GetComponent<Rigidbody>(), joint.connectedBody);
    }

    [Fact]
    public void HeldPickDropThrowsWithTheChargedForce()
    {
        Level();
        GameObject item = Item("Crate", new Vector3(0f, 0.3f, 0.8f), 2f);
        SceneKit.Tap(KeyCode.Q);
        Engine.Run(60);

        Hold(KeyCode.Q, 60);
        float held = player.Get<float>("timeHoldingThrow");
        // Sixty frames of holding Q give more than 0.9 s of charge.
        Assert.True(held > 0.9f);
        Input.ReleaseKey(KeyCode.Q);
        Engine.Step();

        // Mass 2 and over: forward 18 and up 24 per second held, on the restored mass of 2.
        float power = Mathf.Clamp(held, 0f, 2f);
        Vector3 v = item.GetComponent<Rigidbody>().velocity;
        Assert.Equal(24f * power / 2f, v.y, 2);
        Assert.Equal(18f * power / 2f, v.z, 2);
        Assert.False(player.isHoldingObject(item));
        // The throw removes the joint that held the item.
        Assert.Null(player.GetComponent<FixedJoint>());
        Assert.Contains(log, l => l.Contains("[THROW_ITEM]"));
    }

    [Fact]
    public void PlayerLogicPicksCarriesAndDrops()
    {
        SceneKit.Make<InputController>().Activate();
        SceneKit.Make<TestLevel>().Activate();
        // A task controller with its tab visible is made ahead of the hand-built PlayerLogic.
        SceneKit.Make<TaskController>().Set("taskTabVisible", true).Activate();
        SceneKit.Make<GameLogic>().Activate();
        var floor = new GameObject("Floor") { layer = 8 };
        floor.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);

        var logic = SceneKit.Make<PlayerLogic>("OldPlayer");
        Transform t = logic.transform;
        t.position = new Vector3(0f, 0.3f, 0f);
        t.gameObject.AddComponent<Rigidbody>().useGravity = false;
        Child<Transform>(Child<Transform>(t, "BodyHolder", Vector3.zero), "BodyRotate", Vector3.zero);
        var clip = new AudioClip("clip", 0.1f);
        AudioSource Source() { var s = t.gameObject.AddComponent<AudioSource>(); s.clip = clip; return s; }
        logic.AudioMoveStart = Source();
        logic.AudioMoveIdle = Source();
        logic.AudioMoveStop = Source();
        logic.AudioRandom = Source();
        logic.fastRunParticle = Child<ParticleSystem>(t, "Smoke", Vector3.zero);
        logic.pickHandler = t.gameObject.AddComponent<PickUpLogic>();
        logic.objectBaseForHolder = Child<Transform>(t, "Arm", Vector3.zero).gameObject;
        logic.objectHolder = Child<Transform>(logic.objectBaseForHolder.transform, "Hold", new Vector3(0f, 0.5f, 1f));
        logic.throwTrajectoryLine = Child<LineRenderer>(t, "Line", Vector3.zero);
        logic.throwTrajectoryMaterial = new Material((Shader)null);
        // Layer 8 matches the floor.
        logic.boxGroundMask = 1 << 8;
        logic.Activate();

        var zone = new GameObject("Zone").AddComponent<TargetSpotControler>();
        zone.zoneColor = zone.gameObject.AddComponent<MeshRenderer>();
        // The zone is handed to the logic before any pick. The later drop then starts its 3-second
        // countdown.
        logic.CheckTargetSpotOnDrop(zone);

        // Layer 9 is set here so the test can check the pick and drop leave it unchanged.
        var item = new GameObject("Crate") { tag = "Int_box", layer = 9 };
        item.transform.position = new Vector3(0.5f, 0.3f, 1.5f);
        Rigidbody itemBody = item.AddComponent<Rigidbody>();
        itemBody.mass = 2f;
        itemBody.useGravity = false;
        t.gameObject.SendMessage("OnTriggerEnter", item.AddComponent<BoxCollider>());
        Engine.Run(2);

        // Picked: kinematic in the hold point, eased there in 0.2 s.
        SceneKit.Tap(KeyCode.Q);
        Assert.True(logic.isHoldingObject(item));
        Assert.Same(logic.objectHolder, item.transform.parent);
        Assert.True(itemBody.isKinematic);
        Engine.Run(20);
        // Twenty frames are enough for the eased move into the hold point to finish.
        Assert.True(item.transform.localPosition.magnitude < 0.01f);

        // A short press drops it where it is and starts the zone's check.
        SceneKit.Tap(KeyCode.Q);
        Assert.False(logic.isHoldingObject(item));
        Assert.Null(item.transform.parent);
        Assert.False(itemBody.isKinematic);
        Assert.Equal(9, item.layer);
        Assert.Equal(3f, zone.Get<float>("currentTimeCountdown"), 1);
        Assert.True(itemBody.velocity.magnitude < 0.01f);

        // Picked again, a held press throws it: mass 2 gets 18 forward and 24 up per second held.
        SceneKit.Tap(KeyCode.Q);
        Hold(KeyCode.Q, 60);
        float power = Mathf.Clamp(logic.Get<float>("timeHoldingThrow"), 0f, 2f);
        Input.ReleaseKey(KeyCode.Q);
        Engine.Step();
        Assert.False(logic.isHoldingObject(item));
        Assert.Equal(24f * power / 2f, itemBody.velocity.y, 2);
        // Same throw rule as for PlayerMovement: the clamped hold time times 24 up and 18 forward,
        // divided by mass 2.
        Assert.Equal(18f * power / 2f, itemBody.velocity.z, 2);
        Assert.Contains(log, l => l.Contains("[THROW_ITEM]"));
    }

    [Fact]
    public void HoldingSideMoveMarksItLearned()
    {
        Level();
        // Sixty frames with LeftShift held are not enough. By 135 frames the side move counts as
        // learned and is saved in PlayerPrefs.
        Hold(KeyCode.LeftShift, 60);
        Assert.Equal(0, GameProgress.Instance.userKnowHowToSideMove);
        Engine.Run(75);
        Assert.Equal(1, GameProgress.Instance.userKnowHowToSideMove);
        Assert.Equal(1, PlayerPrefs.GetInt("UserKnowSideMove"));
    }
}

/// <summary>A level with no script of its own.</summary>
public class TestLevel : Level_Base { }
