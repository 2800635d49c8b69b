// Tests of the older player controller (J16): PlayerLogic's pick runs SafePickCheck, which pushes
// the held item out of what it overlaps; a hard knock on the held item drops it.
using UnityEngine;
using Xunit;

public class OldPlayerTests
{
    PlayerLogic logic;
    Transform t;

    public OldPlayerTests() => SceneKit.Fresh();

    /// <summary>
    /// Builds a PlayerLogic with the children, audio, particles and holders it uses, but does not
    /// activate it. Each test can then set more fields, such as pickedPlacementCheck, before
    /// Activate.
    /// </summary>
    void Old(Level_Base level, SafePickCheck check = null)
    {
        Play.Tasks();
        level.Activate();
        logic = SceneKit.Make<PlayerLogic>("OldPlayer");
        t = logic.transform;
        t.gameObject.AddComponent<Rigidbody>().useGravity = false;
        Play.Child<Transform>(Play.Child<Transform>(t, "BodyHolder"), "BodyRotate");
        // All four audio fields share one AudioSource.
        logic.AudioMoveStart = logic.AudioMoveIdle = logic.AudioMoveStop = logic.AudioRandom = t.gameObject.AddComponent<AudioSource>();
        logic.fastRunParticle = Play.Child<ParticleSystem>(t, "Smoke");
        logic.pickHandler = t.gameObject.AddComponent<PickUpLogic>();
        logic.objectBaseForHolder = Play.Child<Transform>(t, "Arm").gameObject;
        logic.objectHolder = Play.Child<Transform>(logic.objectBaseForHolder.transform, "Hold", new Vector3(0f, 0.5f, 1f));
        logic.throwTrajectoryLine = Play.Child<LineRenderer>(t, "Line");
        logic.throwTrajectoryMaterial = new Material((Shader)null);
    }

    /// <summary>
    /// The crate sits 1.5 ahead of the player, and the reach learns of it through OnTriggerEnter.
    /// Two frames pass before the Q tap picks it up.
    /// </summary>
    GameObject Crate()
    {
        var item = new GameObject("Crate") { tag = "Int_box" };
        item.transform.position = new Vector3(0f, 0.3f, 1.5f);
        item.AddComponent<Rigidbody>().useGravity = false;
        t.gameObject.SendMessage("OnTriggerEnter", item.AddComponent<BoxCollider>());
        Engine.Run(2);
        SceneKit.Tap(KeyCode.Q);
        return item;
    }

    [Fact]
    public void ThePlacementCheckPushesTheHeldItemOutOfWhatItOverlaps()
    {
        Old(SceneKit.Make<TestLevel>());
        var check = Play.Child<SafePickCheck>(logic.objectHolder, "SafeCheck");
        Collider checkBox = check.gameObject.AddComponent<BoxCollider>();
        checkBox.enabled = false;
        // The check is wired to the logic and to its own collider, which starts disabled, before
        // the logic is activated with the check in place.
        check.Set("hostLogic", logic).Set("localCollider", checkBox);
        logic.Set("pickedPlacementCheck", check).Activate();

        GameObject item = Crate();
        for (int i = 0; i < 60 && !checkBox.enabled; i++) Engine.Step();
        Assert.True(checkBox.enabled, "the check wakes once the item is in the hold point");
        // Two contacts overlap by 0.02 and 0.15. Afterwards the item sits at local z 0.15, the
        // deeper of the two, and the check's collider is off again within 0.3 s.
        checkBox.gameObject.SendMessage("OnCollisionStay", new Collision
        {
            collider = new GameObject("Shelf").AddComponent<BoxCollider>(),
            contacts = new[] { new ContactPoint { separation = -0.02f }, new ContactPoint { separation = -0.15f } }
        });
        Engine.RunSeconds(0.3f);
        Assert.False(checkBox.enabled);
        Assert.Equal(0.15f, item.transform.localPosition.z, 3);

        // A drop while a check still waits for its physics steps turns its collider off too.
        SceneKit.Tap(KeyCode.Q);
        Assert.False(logic.isHoldingObject(item));
        SceneKit.Tap(KeyCode.Q);
        Input.PressKey(KeyCode.Q);
        // The drop comes while the check's collider is still enabled, which is the case the line
        // below checks.
        for (int i = 0; i < 60 && !checkBox.enabled; i++) Engine.Step();
        Assert.True(checkBox.enabled && logic.isHoldingObject(item));
        Input.ReleaseKey(KeyCode.Q);
        Engine.Step();
        Assert.False(logic.isHoldingObject(item));
        Engine.RunSeconds(0.3f);
        Assert.False(checkBox.enabled);
    }

    [Fact]
    public void AKnockOnTheHeldItemAboveTwentyUpOrDownOrAHundredInAllDropsIt()
    {
        var level = SceneKit.Make<HookLevel>();
        Old(level);
        logic.Activate();
        Collider own = t.gameObject.AddComponent<CapsuleCollider>(), shelf = new GameObject("Shelf").AddComponent<BoxCollider>();
        GameObject item = Crate();
        Collider part = Play.Child<SphereCollider>(item.transform, "Handle");
        Engine.Run(20);
        // Sends a collision with the given impulse whose contact names which of the player's
        // colliders was struck.
        void Knock(Collider hit, Vector3 impulse) =>
            t.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = shelf, impulse = impulse, contacts = new[] { new ContactPoint { thisCollider = hit } } });

        // A hit on the player's own body, even 30 upward, leaves the held item alone.
        Knock(own, new Vector3(0f, 30f, 0f));
        // Up 15 is under 20, and the whole impulse is about 61.8, under 100, so the item stays
        // held.
        Knock(item.GetComponent<Collider>(), new Vector3(60f, 15f, 0f));
        Assert.True(logic.isHoldingObject(item));
        // A downward push of 25 drops it. The item loses its parent and the level records the drop
        // as a throw.
        Knock(item.GetComponent<Collider>(), new Vector3(0f, -25f, 0f));
        Assert.False(logic.isHoldingObject(item));
        Assert.Null(item.transform.parent);
        Assert.Contains("throw Crate", level.calls);

        SceneKit.Tap(KeyCode.Q);
        Engine.Run(20);
        Assert.True(logic.isHoldingObject(item));
        // The struck collider here belongs to a child of the item, and a 101 impulse still drops
        // it.
        Knock(part, new Vector3(101f, 0f, 0f));
        Assert.False(logic.isHoldingObject(item));
    }
}
