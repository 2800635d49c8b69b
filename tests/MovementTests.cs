// Tests of the player's movement (J14): flip, landing, side move and turning, spins, wall hits and
// hard landings with their tasks. The physics stand-in moves no body, so flights and landings are
// placed by hand.
using UnityEngine;
using Xunit;

public class MovementTests
{
    public MovementTests()
    {
        SceneKit.Fresh();
        Input.ReleaseAllKeys();
    }

    static void Airborne() { Play.player.transform.position = new Vector3(0f, 3f, 0f); Engine.Run(3); }

    static void Land(float vy = -5f)
    {
        Play.body.velocity = new Vector3(0f, vy, 0f);
        Play.player.transform.position = new Vector3(0f, 0.1f, 0f);
    }

    static float Flip => Quaternion.Angle(Play.player.Get<GameObject>("bodyRotationOffset").transform.localRotation, Quaternion.identity);

    [Fact]
    public void ASecondJumpPressInTheAirFlipsAndTheLandingSquashes()
    {
        Play.Level();
        int landings = 0;
        Play.player.OnPlayerHitGround += c => landings++;
        SceneKit.Tap(KeyCode.Space);
        Airborne();
        SceneKit.Tap(KeyCode.Space);
        Engine.RunSeconds(0.35f);
        Assert.True(Flip > 60f, "mid-flip");
        Engine.RunSeconds(0.5f);
        Assert.True(Flip < 0.01f);

        Land();
        Transform spring = Play.player.Get<GameObject>("bodyJumpSpring").transform;
        float lowest = 0f;
        for (int i = 0; i < 6; i++) { Engine.Step(); lowest = Mathf.Min(lowest, spring.localPosition.y); }
        Assert.Equal(1, landings);
        Assert.True(lowest < -0.05f, "the landing squash: " + lowest);
        Engine.RunSeconds(0.3f);
        Assert.Equal(0f, spring.localPosition.y, 3);
    }

    [Fact]
    public void ALandingOrAFullHandClearsTheFlip()
    {
        Play.Level();
        Airborne();
        SceneKit.Tap(KeyCode.Space);
        Land();
        Engine.Run(3);
        Airborne();
        SceneKit.Tap(KeyCode.Space);
        Engine.RunSeconds(0.3f);
        Assert.True(Flip < 0.01f);

        Land();
        Engine.Run(3);
        Play.Item<Transform>("Ball", new Vector3(0f, 0.3f, 0.8f));
        SceneKit.Tap(KeyCode.Q);
        Airborne();
        SceneKit.Tap(KeyCode.Space);
        SceneKit.Tap(KeyCode.Space);
        Engine.RunSeconds(0.3f);
        Assert.True(Flip < 0.01f);
    }

    [Fact]
    public void MovingTurnsTheBodyButSideMoveStrafes()
    {
        Play.Level();
        Play.Hold(KeyCode.D, 60);
        Assert.Equal(90f, Play.player.transform.eulerAngles.y, 0);
        Input.ReleaseKey(KeyCode.D);
        Engine.Run(2);

        Play.player.transform.rotation = Quaternion.identity;
        Play.body.velocity = Vector3.zero;
        Input.PressKey(KeyCode.LeftShift);
        Play.Hold(KeyCode.A, 30);
        Assert.True(Play.body.velocity.x < -1f, "strafes left: " + Play.body.velocity);
        Assert.Equal(0f, Play.player.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void SpinsInOneFlightCompleteTheSpinTasksAndALandingStartsOver()
    {
        TaskInfo one = Play.Task(0, TaskType.SpinAround, 1, TaskObjectType.Spin_1);
        TaskInfo two = Play.Task(1, TaskType.SpinAround, 1, TaskObjectType.Spin_2);
        TaskInfo three = Play.Task(2, TaskType.SpinAround, 1, TaskObjectType.Spin_3);
        Play.Level(null, one, two, three);
        float yaw = 0f;
        void Turn(int steps, float by) { for (int i = 0; i < steps; i++) { yaw += by; Play.player.transform.rotation = Quaternion.Euler(0f, yaw, 0f); Engine.Step(); } }

        Airborne();
        Turn(13, 30f);
        Assert.True(Play.Slot(one).isCompleted);
        Assert.False(Play.Slot(two).isCompleted);
        Turn(12, 30f);
        Assert.True(Play.Slot(two).isCompleted);

        Land();
        Engine.Run(3);
        Airborne();
        Turn(12, 30f);
        Assert.False(Play.Slot(three).isCompleted, "a landing cleared the count");
    }

    [Fact]
    public void WallHitsReportTheirStrengthUnlessFromBelow()
    {
        TaskInfo hard = Play.Task(0, TaskType.HIT_WALL, 6);
        Play.Level(null, hard);
        var wall = new GameObject("Wall") { tag = "Wall_Outer" }.AddComponent<BoxCollider>();
        ParticleSystem Burst(string n) => Play.player.transform.Find(n).GetComponent<ParticleSystem>();
        void Hit(Vector3 v) => Play.player.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = wall, relativeVelocity = v });

        Hit(new Vector3(12f, 0f, 0f));
        Assert.True(Burst("Med").isPlaying);
        Assert.Equal(4f, Play.Slot(hard).currentAmount);
        Hit(new Vector3(20f, 6f, 0f));
        Assert.False(Burst("High").isPlaying, "a hit from below is ignored");
        Hit(new Vector3(3f, 0f, 0f));
        Assert.Equal(0f, Play.Slot(hard).currentAmount);
        Hit(new Vector3(0f, 0f, -18f));
        Assert.True(Burst("High").isPlaying);
        Assert.True(Play.Slot(hard).isCompleted);
    }

    [Fact]
    public void AHardLandingLeavesDustForASecond()
    {
        Play.Level();
        Airborne();
        Land(-15f);
        Engine.Run(3);
        GameObject dust = GameObject.Find("Dust(Clone)");
        Assert.NotNull(dust);
        Assert.Null(dust.transform.parent);
        Assert.True(dust.GetComponent<ParticleSystem>().isPlaying);
        Engine.RunSeconds(1.1f);
        Assert.True(dust == null);
    }
}
