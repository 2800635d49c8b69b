// Tests of picking, carrying, throwing and activating (J15): the item kinds with the level hooks,
// and the throw hint.
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class ItemTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts in a fresh scene with no key
    /// carried over as held.
    /// </summary>
    public ItemTests() { SceneKit.Fresh(); Input.ReleaseAllKeys(); }

    /// <summary>
    /// In front of a player standing at the origin, within the distance the tests use as reach.
    /// </summary>
    static readonly Vector3 Near = new Vector3(0f, 0.3f, 0.8f);

    [Fact]
    public void ActivateReachesEachItemKindInReachOrInHandAndTheLevelHears()
    {
        var level = SceneKit.Make<HookLevel>();
        Play.Level(level);
        // The level must exist first, so the new lever is announced to the player's reach.
        var lever = Play.Item<CombineBase>("Lever", Near);
        int levers = 0;
        lever.callbackOnActivate = new UnityEvent();
        lever.callbackOnActivate.AddListener(() => levers++);
        SceneKit.Tap(KeyCode.E);
        Assert.Equal(1, levers);
        // Destroy is deferred to the end of the frame; the step makes the next item the only one
        // left in reach.
        Object.Destroy(lever.gameObject);
        Engine.Step();

        var call = Play.Item<GameAI_Button>("CallRobot", Near);
        GameObject caller = null;
        call.onCallback = new InteractGameObjectEvent();
        call.onCallback.AddListener(go => caller = go);
        SceneKit.Tap(KeyCode.E);
        // GameAI_Button hands its listeners the GameObject that activated it, here the player.
        Assert.Same(Play.player.gameObject, caller);
        Object.Destroy(call.gameObject);
        Engine.Step();

        var button = Play.Item<GameButton>("Button", Near);
        int pressed = 0;
        button.onCallback = new UnityEvent();
        button.onCallback.AddListener(() => pressed++);
        SceneKit.Tap(KeyCode.E);
        Assert.Equal(1, pressed);
        Object.Destroy(button.gameObject);
        Engine.Step();

        // A laser gun as a scene holds it, picked up and fired from the hands.
        var gun = Play.Item<Transform>("LaserGun", Near);
        // The object stays inactive while the LaserGun is added and wired, so its start-up on
        // reactivation sees every field set.
        gun.gameObject.SetActive(false);
        LaserGun laser = gun.gameObject.AddComponent<LaserGun>();
        var line = Play.Child<LineRenderer>(gun, "Line");
        var beam = Play.Child<Transform>(gun, "Beam").gameObject;
        laser.Set("laserLine", line).Set("laserBeamHolder", beam).Set("fromTransPosition", gun).Set("contactParticle", Play.Burst(gun, "Sparks"))
            .Set("sourceAudio", gun.gameObject.AddComponent<AudioSource>()).Set("audioTurnOn", new AudioClip("on", 0.5f));
        gun.gameObject.SetActive(true);
        // The reach is told again about the gun after its reactivation.
        Play.player.gameObject.SendMessage("OnTriggerEnter", gun.GetComponent<Collider>());
        Play.Fetch();
        Assert.True(Play.player.isHoldingObject(gun.gameObject));
        SceneKit.Tap(KeyCode.E);
        Assert.True(line.enabled && beam.activeSelf, "the carried laser fires");
        Assert.Equal("on", laser.Get<AudioSource>("sourceAudio").clip.name);
        // The carried laser firing adds no hook. Taking the gun records a highlight, a
        // dehighlight, then the pick.
        Assert.Equal(new[] { "highlight Lever", "activate Lever", "highlight CallRobot", "activate CallRobot", "highlight Button", "activate Button", "highlight LaserGun", "dehighlight LaserGun", "pick LaserGun" },
            level.calls);
    }

    [Fact]
    public void TheThrowHintShowsOnTheThirdPickAndHidesOnceThrowingIsLearned()
    {
        Play.Level();
        Play.Item<Transform>("Ball", Near);
        TaskController tasks = TaskController.Instance;
        // Each pass picks the ball and taps Q briefly, not a charged throw. The hint is absent
        // before each of the three picks and appears only after the third.
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(TaskController.ExtraHintType.None, tasks.currentExtraHintVisible);
            Play.Fetch();
            SceneKit.Tap(KeyCode.Q);
        }
        Assert.Equal(TaskController.ExtraHintType.ThrowItem, tasks.currentExtraHintVisible);
        Play.Fetch();
        // A 70-frame charge then release is a real throw: it marks throwing as learned and hides
        // the hint.
        Play.Hold(KeyCode.Q, 70);
        Input.ReleaseKey(KeyCode.Q);
        Engine.Run(20);
        Assert.Equal(1, GameProgress.Instance.userKnowHowToThrow);
        Assert.Equal(TaskController.ExtraHintType.None, tasks.currentExtraHintVisible);
        // The side move hint, blocked while the throw hint stayed, now shows.
        Play.Item<Transform>("SimplePipe", new Vector3(0f, 0.2f, 0.3f));
        Engine.Step();
        Play.Fetch();
        Assert.Equal(TaskController.ExtraHintType.MoveSideWays, tasks.currentExtraHintVisible);
    }

    [Fact]
    public void TheChargedThrowPreviewsTheFlightAndStopsASphereRadiusShortOfAWall()
    {
        Play.Level();
        // Only layer 10 stops the preview, so the layer-8 floor does not cut it; the wall added
        // below is on layer 10.
        Play.player.throwTrajectoryLayer = 1 << 10;
        Play.player.throwTrajectoryFadeColor = Color.clear;
        LineRenderer line = Play.player.throwTrajectoryLine;
        var ball = Play.Item<Rigidbody>("Ball", Near);
        Play.Fetch();
        Play.Hold(KeyCode.Q, 15);
        Assert.Equal(0, line.positionCount);
        Play.Hold(KeyCode.Q, 25);
        // After 15 frames of charge there is no preview yet; 25 frames more give 51 points
        // starting at the ball.
        Assert.Equal(51, line.positionCount);
        Vector3 first = line.GetPosition(0), step = line.GetPosition(1) - first;
        Assert.Equal(ball.position, first);
        Input.ReleaseKey(KeyCode.Q);
        Engine.Step();
        // The preview's first step is the thrown body's velocity after one step of gravity.
        Vector3 flight = (ball.velocity + Physics.gravity * 0.02f) * 0.02f;
        Assert.True((step - flight).magnitude < 1e-4f, step + " vs " + flight);
        Engine.RunSeconds(0.7f);
        // 0.7 s after release, the line's tint has faded to the clear fade colour.
        Assert.Equal(Color.clear, Play.player.throwTrajectoryMaterial.GetColor("_TintColor"));

        var wall = new GameObject("Wall") { layer = 10 }.AddComponent<BoxCollider>();
        wall.size = new Vector3(6f, 6f, 0.2f);
        wall.transform.position = new Vector3(0f, 1f, 3f);
        ball.velocity = Vector3.zero;
        Play.Fetch();
        // A new pick clears the line and restores a white tint.
        Assert.True(line.positionCount == 0 && Play.player.throwTrajectoryMaterial.GetColor("_TintColor") == Color.white);
        Play.Hold(KeyCode.Q, 40);
        Vector3 last = line.GetPosition(line.positionCount - 1), dir = (last - line.GetPosition(line.positionCount - 2)).normalized;
        Assert.True(line.positionCount < 20);
        // The wall's front face is at z 2.9, and the sphere's default radius is 0.5. The last
        // point stops 0.5·dir.z short, e.g. at z 2.4 when flying straight along z.
        Assert.Equal(0.5f * dir.z, 2.9f - last.z, 3);
    }

    [Fact]
    public void AStickRingsItsOwnSourceFromASpeedOfTwoWithoutRestartingIt()
    {
        var stick = SceneKit.Make<Stick>();
        stick.gameObject.AddComponent<Rigidbody>();
        var source = stick.gameObject.AddComponent<AudioSource>();
        source.clip = new AudioClip("knock", 1f);
        // A pitch of 3 is outside the 0.9–1.1 band checked later, so a pass shows the stick set
        // it.
        source.pitch = 3f;
        stick.Activate();
        Engine.Step();
        Collider other = new GameObject("Ball").AddComponent<SphereCollider>();
        // The collision's speed is its relative velocity's length, here all along y.
        void Hit(float speed) => stick.SendMessage("OnCollisionEnter", new Collision { collider = other, relativeVelocity = new Vector3(0f, speed, 0f) });
        Hit(1.9f);
        Assert.False(source.isPlaying);
        Hit(2f);
        float pitch = source.pitch;
        Assert.True(source.isPlaying && pitch >= 0.9f && pitch <= 1.1f);
        Hit(8f);
        // A hit while the knock is playing leaves the pitch unchanged, so the sound was not
        // restarted.
        Assert.Equal(pitch, source.pitch);
    }
}
