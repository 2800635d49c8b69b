// Tests of the drone (J20): patrol, an intruder carried to the nearest release spot, the explosion. The physics stand-in moves no body, so each flight's
// end is placed by hand.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class DroneTests
{
    readonly Drone drone;
    readonly Rigidbody rb;
    readonly List<Transform> points = new List<Transform>(), spots = new List<Transform>();
    /// <summary>
    /// Counts calls of callbackOnExplode, to check that a second explosion adds none.
    /// </summary>
    int explosions;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh scene with its own
    /// drone, patrol points and release spots.
    /// </summary>
    public DroneTests()
    {
        SceneKit.Fresh();
        drone = SceneKit.Make<Drone>("Drone");
        Transform t = drone.transform;
        // The drone and all four patrol points share y = 3. Each test lets 2.1 s pass before the
        // drone is in PATROL.
        t.position = new Vector3(0f, 3f, 0f);
        rb = drone.gameObject.AddComponent<Rigidbody>();
        rb.useGravity = false;
        Transform Spot(string n, Vector3 at) { var s = new GameObject(n).transform; s.position = at; return s; }
        foreach (Vector3 p in new[] { new Vector3(10f, 3f, 0f), new Vector3(10f, 3f, 10f), new Vector3(0f, 3f, 10f), new Vector3(-10f, 3f, 0f) }) points.Add(Spot("Patrol", p));
        spots.Add(Spot("SpotFar", new Vector3(-20f, 0f, 0f)));
        spots.Add(Spot("SpotNear", new Vector3(5f, 0f, 5f)));
        var sound = Play.Child<AudioAI>(t, "Sound");
        // The drone's AudioAI gets one source for each move sound plus AudioRandom.
        foreach (string s in new[] { "AudioMoveStart", "AudioMoveIdle", "AudioMoveStop", "AudioRandom" }) sound.Set(s, sound.gameObject.AddComponent<AudioSource>());
        var onExplode = new UnityEvent();
        onExplode.AddListener(() => explosions++);
        drone.Set("RB", rb).Set("patrolPoints", points).Set("listOfReleaseSpots", spots)
            .Set("catchLight", Play.Child<Transform>(t, "Light").gameObject).Set("catchLightParticles", Play.Burst(t, "LightDust"))
            .Set("soundManager", sound).Set("soundIntruder", new AudioClip("alarm", 0.5f)).Set("soundCompleted", new AudioClip("done", 0.5f))
            .Set("callbackOnExplode", onExplode).Activate();
    }

    Drone.State State => drone.Get<Drone.State>("currentState");
    Transform Target => drone.Get<Transform>("targetToReach");

    /// <summary>The drone arrives over the point and stops, as its flight would end.</summary>
    void FlyTo(Vector3 p) { drone.transform.position = new Vector3(p.x, 3f, p.z); rb.velocity = Vector3.zero; Engine.Run(4); }

    [Fact]
    public void TheDroneCarriesAnIntruderToTheNearestReleaseSpot()
    {
        Engine.RunSeconds(2.1f);
        Assert.True(State == Drone.State.PATROL && Target == points[3]);

        // An Int_box tag is what the drone treats as a suspect. The drag of 0.3 is set so its
        // restore can be checked after release.
        Rigidbody box = new GameObject("Box") { tag = "Int_box" }.AddComponent<Rigidbody>();
        box.transform.position = new Vector3(2f, 0.5f, 0f);
        box.drag = 0.3f;
        drone.OnSafeZoneObjectEnter(box.gameObject);
        Assert.True(State == Drone.State.CHECK_SUSPECT && Target == box.transform);
        // Flying over (2, 0, 1.5) puts the drone near the box, which moves it from CHECK_SUSPECT
        // to TRANSFER_SUSPECT.
        FlyTo(new Vector3(2f, 0f, 1.5f));
        Assert.Equal(Drone.State.TRANSFER_SUSPECT, State);
        Engine.RunSeconds(3f);
        var hook = box.GetComponent<SpringJoint>();
        // While hooked, the box hangs on a SpringJoint to the drone's body, loses its tag and has
        // its rotation frozen.
        Assert.True(hook.connectedBody == rb && box.tag == "Untagged" && box.constraints == RigidbodyConstraints.FreezeRotation);
        Engine.RunSeconds(3.5f);
        Assert.Equal(200f, hook.spring);
        // From about (2, 3, 1.5), SpotNear at (5, 0, 5) is roughly 5.5 units away against about
        // 22.3 for SpotFar, so the drone heads to spots[1].
        Assert.Same(spots[1], Target);

        drone.OnSafeZoneObjectExit(box.gameObject);
        FlyTo(spots[1].position);
        // Reaching the spot undoes the hook: the joint goes and the tag, drag and constraints
        // return to what the box had.
        Assert.True(box.GetComponent<SpringJoint>() == null && box.tag == "Int_box" && box.drag == 0.3f && box.constraints == RigidbodyConstraints.None);
        Assert.Equal(Drone.State.PATROL, State);
        drone.OnExplode();
        drone.OnExplode();
        // A second OnExplode fires no second callback. The explosion sets the body's mass to 24.
        Assert.True(explosions == 1 && rb.mass == 24f);
        Assert.False(drone.Get<AudioAI>("soundManager").gameObject.activeSelf);
    }

    [Fact]
    public void ADroneStuckThreeSecondsOnItsWayBreaksTheItemsRightAroundIt()
    {
        // A GameLogic with a main player is set up before the vases are made.
        var player = SceneKit.Make<PlayerMovement>("Player");
        SceneKit.Make<GameLogic>().Set("mainPlayer", player).Activate();
        BreakableItem Vase(Vector3 at)
        {
            var vase = SceneKit.Make<BreakableItem>("Vase");
            vase.transform.position = at;
            var whole = Play.Child<BoxCollider>(vase.transform, "Whole");
            var parts = Play.Child<Transform>(vase.transform, "Parts").gameObject;
            parts.SetActive(false);
            // A vase is whole while "Whole" is active and "Parts" is hidden; breaking swaps the
            // two.
            return vase.Set("bodyCollider", whole).Set("holderBase", whole.gameObject).Set("holderParts", parts).Activate();
        }
        // Seen from the drone at (0, 3, 0), near is about 1.41 away, below is 2 and beside is 3.
        // Only near is expected to break.
        BreakableItem near = Vase(new Vector3(1f, 3f, -1f)), beside = Vase(new Vector3(0f, 3f, 3f)), below = Vase(new Vector3(0f, 1f, 0f));
        Engine.RunSeconds(2.1f);
        Assert.Equal(Drone.State.PATROL, State);
        // A drone that keeps moving, however little, is not stuck.
        for (int i = 0; i < 240; i++) { drone.transform.position += new Vector3(0f, 0f, (i % 2 - 0.5f) * 0.002f); Engine.Step(); }
        // Jiggling by ±0.001 each frame for 240 frames, with no net drift, does not count as
        // stuck, so nothing has broken yet.
        Assert.True(near.transform.Find("Whole").gameObject.activeSelf);
        Engine.RunSeconds(2.8f);
        Assert.True(near.transform.Find("Whole").gameObject.activeSelf);
        // Standing still for 2.8 s leaves the vase whole, but by 3.2 s it has broken.
        Engine.RunSeconds(0.4f);
        Assert.True(near.transform.Find("Parts").gameObject.activeSelf && !near.transform.Find("Whole").gameObject.activeSelf);
        Assert.True(beside.transform.Find("Whole").gameObject.activeSelf && below.transform.Find("Whole").gameObject.activeSelf);
    }

    [Fact]
    public void ASuspectDestroyedWhileTheDroneBrakesSendsItBackToPatrolAndItTakesTheNext()
    {
        Engine.RunSeconds(2.1f);
        GameObject Box(string n, float x) { var b = new GameObject(n) { tag = "Int_box" }; b.AddComponent<Rigidbody>(); b.transform.position = new Vector3(x, 0.5f, 0f); return b; }
        GameObject box = Box("Box", 1f), next = Box("Next", 6f);
        drone.OnSafeZoneObjectEnter(box);
        // A high velocity means the drone is still braking when it reaches the suspect, so three
        // frames later it is in MANAGE_SUSPECT.
        rb.velocity = new Vector3(100f, 0f, 0f);
        Engine.Run(3);
        Assert.Equal(Drone.State.MANAGE_SUSPECT, State);
        Object.Destroy(box);
        // The destroyed suspect sends the drone back to PATROL without a null error, and a new
        // suspect is taken at once.
        Engine.Run(3);
        Assert.Equal(Drone.State.PATROL, State);
        drone.OnSafeZoneObjectEnter(next);
        Assert.True(State == Drone.State.CHECK_SUSPECT && Target == next.transform);
    }
}
