// Tests of the player's movement (J14): flip and landing, spins and wall hits
// with their tasks. The physics stand-in moves no body, so flights and landings are placed by hand.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MovementTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets a fresh scene. Releasing every key
    /// keeps a key held at the end of one test from steering the next.
    /// </summary>
    public MovementTests() { SceneKit.Fresh(); Input.ReleaseAllKeys(); }

    /// <summary>
    /// Air lifts the player 3 units and runs three frames so the ground check sees it off the
    /// floor. Land gives it a downward speed of 5 at height 0.1 so the next frames register a
    /// landing.
    /// </summary>
    static void Air() { Play.player.transform.position = new Vector3(0f, 3f, 0f); Engine.Run(3); }
    static void Land() { Play.body.velocity = new Vector3(0f, -5f, 0f); Play.player.transform.position = new Vector3(0f, 0.1f, 0f); Engine.Run(3); }
    /// <summary>
    /// Angle between bodyRotationOffset and its rest rotation: 0 when upright, large while a flip
    /// is under way.
    /// </summary>
    static float Flip => Quaternion.Angle(Play.player.Get<GameObject>("bodyRotationOffset").transform.localRotation, Quaternion.identity);

    [Fact]
    public void ASecondJumpPressInTheAirFlipsOnceAndTheLandingSquashes()
    {
        Play.Level();
        int landings = 0;
        Play.player.OnPlayerHitGround += c => landings++;
        SceneKit.Tap(KeyCode.Space);
        Air();
        // The first Space jumped from the floor, so this press in the air is the second one. Past
        // 60 degrees at 0.35 s and back to rest by 0.85 s bounds the length of the flip.
        SceneKit.Tap(KeyCode.Space);
        Engine.RunSeconds(0.35f);
        Assert.True(Flip > 60f, "mid-flip");
        Engine.RunSeconds(0.5f);
        Assert.True(Flip < 0.01f);

        Transform spring = Play.player.Get<GameObject>("bodyJumpSpring").transform;
        Play.body.velocity = new Vector3(0f, -5f, 0f);
        Play.player.transform.position = new Vector3(0f, 0.1f, 0f);
        float lowest = 0f;
        // The spring's lowest local height over six frames after touchdown shows the squash. The
        // event count shows the landing was reported once.
        for (int i = 0; i < 6; i++) { Engine.Step(); lowest = Mathf.Min(lowest, spring.localPosition.y); }
        Assert.Equal(1, landings);
        Assert.True(lowest < -0.05f, "squash " + lowest);
        Engine.RunSeconds(0.3f);
        Assert.Equal(0f, spring.localPosition.y, 3);

        // The landing cleared the first press: one more press in the air does not flip.
        Air();
        SceneKit.Tap(KeyCode.Space);
        Engine.RunSeconds(0.3f);
        Assert.True(Flip < 0.01f);
    }

    [Fact]
    public void SpinsInOneFlightAndWallHitsCompleteTheirTasks()
    {
        // Slot 0 is a spin task of object type Spin_2, slot 1 one of Spin_3, and slot 2 a wall-hit
        // task with a target of 6.
        Play.Level(null, Play.Task(0, TaskType.SpinAround, 1, TaskObjectType.Spin_2), Play.Task(1, TaskType.SpinAround, 1, TaskObjectType.Spin_3),
            Play.Task(2, TaskType.HIT_WALL, 6));
        float yaw = 0f;
        // Each step turns the yaw 30 degrees. Thirteen steps make 390 degrees and twenty-five make
        // 750, so slot 0 completes somewhere between those two totals within one flight.
        void Turn(int steps) { for (int i = 0; i < steps; i++) { yaw += 30f; Play.player.transform.rotation = Quaternion.Euler(0f, yaw, 0f); Engine.Step(); } }
        Air();
        Turn(13);
        Assert.False(Play.Slot(0).isCompleted);
        Turn(12);
        Assert.True(Play.Slot(0).isCompleted);
        Land();
        Air();
        Turn(13);
        // After a landing, another 390 degrees does not complete slot 1, so the turn total starts
        // over on each landing.
        Assert.False(Play.Slot(1).isCompleted, "a landing cleared the count");

        // A wall hit reports 2, 4 or 6 by speed, 0 below 5; a hit from below reports nothing.
        var wall = new GameObject("Wall") { tag = "Wall_Outer" }.AddComponent<BoxCollider>();
        bool Burst(string n) => Play.player.transform.Find(n).GetComponent<ParticleSystem>().isPlaying;
        void Hit(float x, float y) => Play.player.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = wall, relativeVelocity = new Vector3(x, y, 0f) });
        Hit(12f, 0f);
        Assert.True(Burst("Med") && Play.Slot(2).currentAmount == 4f);
        // With y at 6 this hit comes from below and changes nothing. The speed-3 hit then sets the
        // amount back to 0, so the task holds the latest report, not a sum.
        Hit(20f, 6f);
        Hit(3f, 0f);
        Assert.True(!Burst("High") && Play.Slot(2).currentAmount == 0f);
        // A hit at -18 along x plays the High burst and completes the task at 6, so only the size
        // of the speed decides the report.
        Hit(-18f, 0f);
        Assert.True(Burst("High") && Play.Slot(2).isCompleted);
    }

    [Fact]
    public void RunSmokeRampsOnTheGroundAndAHardLandingLeavesDustPlaysItsOwnSoundAndReportsFallDown()
    {
        Play.Level(null, Play.Task(0, TaskType.FALL_DOWN, 1));
        PlayerAudio audio = Play.player.GetComponent<PlayerAudio>();
        AudioSource voice = audio.Get<AudioSource>("audioRandom"), idle = audio.Get<AudioSource>("audioMoveIdle");
        // Only the FallDownHard sound is given, so a playing voice can only mean the hard-landing
        // thud.
        audio.Set("robotSounds", new List<RobotSounds> { new RobotSounds { type = RobotAudioType.FallDownHard, sound = new AudioClip("thud", 3f) } });
        ParticleSystem.EmissionModule smoke = Play.player.transform.Find("Smoke").GetComponent<ParticleSystem>().emission;
        // Sets the horizontal speed before every frame but keeps the current vertical speed, so a
        // fall set by hand is not cancelled.
        void Run(int frames, float speed) { for (int i = 0; i < frames; i++) { Play.body.velocity = new Vector3(speed, Play.body.velocity.y, 0f); Engine.Step(); } }
        Run(9, 12f);
        // At a steady speed of 12 the emission rate is 45 after nine frames and 50 after twelve,
        // so it climbs over frames rather than jumping.
        Assert.Equal(45f, smoke.rateOverTime.constant);
        Run(3, 12f);
        Assert.Equal(50f, smoke.rateOverTime.constant);

        // In the air the smoke mutes and the move loop falls to a quarter; a soft landing plays no thud.
        Air();
        Run(30, 12f);
        Assert.True(smoke.rateOverTime.constant == 0f && idle.volume == 0.25f);
        Play.body.velocity = new Vector3(12f, -5f, 0f);
        Play.player.transform.position = new Vector3(0f, 0.1f, 0f);
        Run(1, 12f);
        // A landing at a fall speed of 5 brings the smoke straight back to 50. It plays no thud
        // and leaves the FALL_DOWN amount at 0.
        Assert.True(smoke.rateOverTime.constant == 50f && !voice.isPlaying);
        Assert.Equal(0f, Play.Slot(0).currentAmount);
        Run(30, 12f);
        Assert.Equal(0.5f, idle.volume);
        // At a speed of 5 on the ground the smoke rate drops to 0.
        Run(1, 5f);
        Assert.Equal(0f, smoke.rateOverTime.constant);

        Air();
        Play.body.velocity = new Vector3(0f, -15f, 0f);
        Play.player.transform.position = new Vector3(2f, 0.1f, 0f);
        Engine.Run(3);
        GameObject dust = GameObject.Find("Dust(Clone)");
        Assert.True(dust.transform.parent == null && dust.transform.position == Play.player.transform.position && dust.GetComponent<ParticleSystem>().isPlaying);
        Assert.True(voice.isPlaying, "the thud");
        // At a fall speed of 15 the landing reports -15 to FALL_DOWN and plays the thud. It also
        // spawns unparented dust at the player's position.
        Assert.Equal(-15f, Play.Slot(0).currentAmount);
        Engine.RunSeconds(1f);
        // Unity's overloaded equality makes a destroyed object compare equal to null, so this
        // shows the dust was removed within a second.
        Assert.True(dust == null);
    }
}
