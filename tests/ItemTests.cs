// Tests of picking, carrying, throwing and activating (J15): the item kinds, the level hooks, the
// arc preview, the drops without a throw and the throw hint.
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class ItemTests
{
    public ItemTests()
    {
        SceneKit.Fresh();
        Input.ReleaseAllKeys();
    }

    static readonly Vector3 Near = new Vector3(0f, 0.3f, 0.8f);

    /// <summary>A laser gun as a scene holds it: line, beam, muzzle, contact sparks and sounds.</summary>
    static LaserGun Gun()
    {
        var gun = SceneKit.Make<LaserGun>("LaserGun");
        Transform t = gun.transform;
        var source = gun.gameObject.AddComponent<AudioSource>();
        gun.Set("laserLine", Play.Child<LineRenderer>(t, "Line")).Set("laserBeamHolder", Play.Child<Transform>(t, "Beam").gameObject)
            .Set("fromTransPosition", Play.Child<Transform>(t, "Muzzle", new Vector3(0f, 0f, 0.3f)))
            .Set("contactParticle", Play.Child<ParticleSystem>(t, "Sparks")).Set("sourceAudio", source)
            .Set("audioTurnOn", new AudioClip("on", 0.5f)).Set("audioIdle", new AudioClip("idle", 1f)).Set("audioTurnOff", new AudioClip("off", 0.5f));
        gun.Activate();
        return gun;
    }

    static void Fetch(KeyCode key = KeyCode.Q) { SceneKit.Tap(key); Engine.Run(60); }

    [Fact]
    public void ActivateReachesEachItemKindInReachOrInHand()
    {
        Play.Level();
        var lever = Play.Item<CombineBase>("Lever", Near);
        int levers = 0;
        lever.callbackOnActivate = new UnityEvent();
        lever.callbackOnActivate.AddListener(() => levers++);
        SceneKit.Tap(KeyCode.E);
        Assert.Equal(1, levers);
        Object.Destroy(lever.gameObject);
        Engine.Step();

        var call = Play.Item<GameAI_Button>("CallRobot", Near);
        GameObject caller = null;
        call.onCallback = new InteractGameObjectEvent();
        call.onCallback.AddListener(go => caller = go);
        SceneKit.Tap(KeyCode.E);
        Assert.Same(Play.player.gameObject, caller);
        Object.Destroy(call.gameObject);
        Engine.Step();

        LaserGun gun = Gun();
        gun.gameObject.AddComponent<Rigidbody>().useGravity = false;
        gun.transform.position = Near;
        var place = Play.Child<PlaceInRobot>(gun.transform, "Place");
        place.itemColliderType = ColliderType.SPHERE;
        place.cSphere = gun.gameObject.AddComponent<SphereCollider>();
        place.itemMesh = place.gameObject.AddComponent<MeshFilter>();
        place.itemMesh.sharedMesh = new Mesh { vertices = new[] { Vector3.zero } };
        Play.player.gameObject.SendMessage("OnTriggerEnter", place.cSphere);
        Fetch();
        Assert.True(Play.player.isHoldingObject(gun.gameObject));
        SceneKit.Tap(KeyCode.E);
        Assert.True(gun.Get<LineRenderer>("laserLine").enabled, "the carried laser fires");
        Assert.True(gun.Get<GameObject>("laserBeamHolder").activeSelf);
    }

    [Fact]
    public void TheLevelHearsHighlightPickAndThrow()
    {
        var level = SceneKit.Make<HookLevel>();
        Play.Level(level);
        Play.Item<Mattress>("Mattress", Near, 3f, "Untagged");
        Engine.Step();
        Fetch();
        Play.Hold(KeyCode.Q, 40);
        Input.ReleaseKey(KeyCode.Q);
        Engine.Run(2);
        Assert.Equal(new[] { "highlight Mattress", "dehighlight Mattress", "pick Mattress", "throw Mattress", "highlight Mattress" }, level.calls);
    }

    [Fact]
    public void HoldingActivateOnAHoldItemRepeatsButTheLevelHearsOnce()
    {
        var level = SceneKit.Make<HookLevel>();
        Play.Level(level);
        var pump = Play.Item<GameButton>("Pump", Near);
        pump.acceptHold = true;
        pump.EnableSound = true;
        pump.buttonAudio = pump.gameObject.AddComponent<AudioSource>();
        pump.buttonAudio.clip = new AudioClip("pump", 5f);
        int strokes = 0;
        pump.onCallbackHold = new UnityEvent();
        pump.onCallbackHold.AddListener(() => strokes++);
        Play.Hold(KeyCode.E, 10);
        Assert.True(strokes >= 9);
        Assert.Single(level.calls, c => c == "activate Pump");
        Input.ReleaseKey(KeyCode.E);
        Engine.Step();
        pump.buttonAudio.Stop();
        Play.Hold(KeyCode.E, 2);
        Assert.True(pump.buttonAudio.isPlaying, "a new hold plays its sound again");
        Assert.Equal(2, level.calls.FindAll(c => c == "activate Pump").Count);
    }

    [Fact]
    public void AStickComesLooseOnlyFromAHardHitOutsideItsRack()
    {
        var room = new GameObject("Room").transform;
        var rack = Play.Child<Transform>(room, "Rack");
        Stick Make(string n)
        {
            var s = Play.Child<Stick>(rack, n);
            s.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            s.impactAudio = s.gameObject.AddComponent<AudioSource>();
            s.impactAudio.clip = new AudioClip("tock", 0.2f);
            return s;
        }
        Stick a = Make("A"), b = Make("B");
        var ball = new GameObject("Ball").AddComponent<SphereCollider>();
        Engine.Step();
        void Hit(Collider by, float speed) => a.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = by, relativeVelocity = new Vector3(speed, 0f, 0f) });

        Hit(ball, 8f);
        Assert.Same(rack, a.transform.parent);
        Assert.True(a.impactAudio.isPlaying);
        Hit(b.gameObject.AddComponent<BoxCollider>(), 15f);
        Assert.Same(rack, a.transform.parent);
        Hit(ball, 12f);
        Assert.Same(room, a.transform.parent);
        Assert.False(a.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(ItemType.Stick, a.itemType);
    }

    [Fact]
    public void TheLaserRunsThirtySecondsAndASecondPressCutsItShort()
    {
        LaserGun gun = Gun();
        var line = gun.Get<LineRenderer>("laserLine");
        var source = gun.Get<AudioSource>("sourceAudio");
        gun.Interact();
        Assert.Equal("on", source.clip.name);
        Engine.RunSeconds(0.6f);
        Assert.Equal("idle", source.clip.name);
        Assert.True(source.loop && source.isPlaying);
        Engine.RunSeconds(29.5f);
        Assert.False(line.enabled);
        Assert.Equal("off", source.clip.name);

        gun.Interact();
        Engine.RunSeconds(1f);
        gun.Interact();
        Assert.True(line.enabled);
        Engine.RunSeconds(0.4f);
        Assert.False(line.enabled);
        Assert.False(gun.Get<GameObject>("laserBeamHolder").activeSelf);
    }

    [Fact]
    public void TheArcPreviewShowsPastAThirdOfASecondAndFadesOnRelease()
    {
        Play.Level();
        Play.player.throwTrajectoryFadeColor = Color.clear;
        var ball = Play.Item<Transform>("Ball", Near);
        Fetch();
        LineRenderer line = Play.player.throwTrajectoryLine;
        Play.Hold(KeyCode.Q, 12);
        Assert.Equal(0, line.positionCount);
        Engine.Run(12);
        Assert.True(line.positionCount > 2);
        Assert.Equal(ball.position, line.GetPosition(0));
        Input.ReleaseKey(KeyCode.Q);
        Engine.RunSeconds(0.7f);
        Assert.Equal(Color.clear, Play.player.throwTrajectoryMaterial.GetColor("_TintColor"));
    }

    [Fact]
    public void ABrokenJointOrAStillHangDropsTheItemWithoutAThrow()
    {
        Play.Level();
        var ball = Play.Item<Rigidbody>("Ball", Near);
        Fetch();
        Play.player.gameObject.SendMessage("OnJointBreak", 7000f);
        Assert.False(Play.player.isHoldingObject(ball.gameObject));
        Assert.Equal(Vector3.zero, ball.velocity);
        Engine.Run(2);
        Assert.True(Play.player.GetComponent<FixedJoint>() == null);

        Fetch();
        Play.player.transform.position = new Vector3(0f, 3f, 0f);
        Engine.RunSeconds(0.8f);
        Assert.True(Play.player.isHoldingObject(ball.gameObject));
        Engine.RunSeconds(0.4f);
        Assert.False(Play.player.isHoldingObject(ball.gameObject), "a still hang past 1 s lets go");
    }

    [Fact]
    public void TheThrowHintShowsOnTheThirdPickAndHidesOnceThrowingIsLearned()
    {
        Play.Level();
        Play.Item<Transform>("Ball", Near);
        TaskController tasks = TaskController.Instance;
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(TaskController.ExtraHintType.None, tasks.currentExtraHintVisible);
            Fetch();
            SceneKit.Tap(KeyCode.Q);
        }
        Assert.Equal(TaskController.ExtraHintType.ThrowItem, tasks.currentExtraHintVisible);
        Fetch();
        Play.Hold(KeyCode.Q, 70);
        Input.ReleaseKey(KeyCode.Q);
        Engine.Run(20);
        Assert.Equal(1, GameProgress.Instance.userKnowHowToThrow);
        Assert.Equal(TaskController.ExtraHintType.None, tasks.currentExtraHintVisible);

        Play.Item<Transform>("SimplePipe", new Vector3(0f, 0.2f, 0.3f));
        Engine.Step();
        Fetch();
        Assert.Equal(TaskController.ExtraHintType.MoveSideWays, tasks.currentExtraHintVisible);
    }
}
