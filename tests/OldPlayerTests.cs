// Tests of the older player controller (J16): PlayerLogic's placement check through SafePickCheck,
// its knocks and its wall hits.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class OldPlayerTests
{
    PlayerLogic logic;
    SafePickCheck check;
    Collider checkBox;
    GameObject item;

    public OldPlayerTests()
    {
        SceneKit.Fresh();
        Input.ReleaseAllKeys();
        GameLogic.IsInputEnabled = true;
        SceneKit.Make<InputController>().Activate();
        SceneKit.Make<TestLevel>().Activate();
        SceneKit.Make<GameCamera>().Activate();
        Play.Tasks(Play.Task(0, TaskType.HIT_WALL, 6));
        SceneKit.Make<GameLogic>().Activate();

        logic = SceneKit.Make<PlayerLogic>("OldPlayer");
        Transform t = logic.transform;
        t.gameObject.AddComponent<Rigidbody>().useGravity = false;
        Play.Child<Transform>(Play.Child<Transform>(t, "BodyHolder"), "BodyRotate");
        var clip = new AudioClip("clip", 0.1f);
        AudioSource Source() { var s = t.gameObject.AddComponent<AudioSource>(); s.clip = clip; return s; }
        logic.AudioMoveStart = Source();
        logic.AudioMoveIdle = Source();
        logic.AudioMoveStop = Source();
        logic.AudioRandom = Source();
        logic.fastRunParticle = Play.Child<ParticleSystem>(t, "Smoke");
        logic.pickHandler = t.gameObject.AddComponent<PickUpLogic>();
        logic.objectBaseForHolder = Play.Child<Transform>(t, "Arm").gameObject;
        logic.objectHolder = Play.Child<Transform>(logic.objectBaseForHolder.transform, "Hold", new Vector3(0f, 0.5f, 1f));
        logic.throwTrajectoryLine = Play.Child<LineRenderer>(t, "Line");
        logic.throwTrajectoryMaterial = new Material((Shader)null);
        logic.hitWallList = new List<ParticleSystem>();
        for (int i = 0; i < 6; i++) logic.hitWallList.Add(Play.Burst(t, "Spark" + i));

        check = Play.Child<SafePickCheck>(logic.objectHolder, "SafeCheck");
        checkBox = check.gameObject.AddComponent<BoxCollider>();
        checkBox.enabled = false;
        check.Set("hostLogic", logic).Set("localCollider", checkBox);
        logic.Set("pickedPlacementCheck", check);
        logic.Activate();

        item = new GameObject("Crate") { tag = "Int_box" };
        item.transform.position = new Vector3(0f, 0.3f, 1.5f);
        item.AddComponent<Rigidbody>().useGravity = false;
        t.gameObject.SendMessage("OnTriggerEnter", item.AddComponent<BoxCollider>());
        Engine.Run(2);
    }

    [Fact]
    public void ThePlacementCheckPushesTheHeldItemOutOfWhatItOverlaps()
    {
        SceneKit.Tap(KeyCode.Q);
        for (int i = 0; i < 60 && !checkBox.enabled; i++) Engine.Step();
        Assert.True(checkBox.enabled, "the check collider wakes once the item is in the hold point");
        var wall = new GameObject("Shelf").AddComponent<BoxCollider>();
        check.gameObject.SendMessage("OnCollisionStay", new Collision
        {
            collider = wall,
            contacts = new[] { new ContactPoint { separation = -0.02f }, new ContactPoint { separation = -0.15f } }
        });
        Engine.RunSeconds(0.3f);
        Assert.False(checkBox.enabled);
        Assert.Equal(0.15f, item.transform.localPosition.z, 3);
    }

    [Fact]
    public void AHardKnockOnTheHeldItemDropsItButASoftOneDoesNot()
    {
        SceneKit.Tap(KeyCode.Q);
        Collider crate = item.GetComponent<Collider>();
        var shelf = new GameObject("Shelf").AddComponent<BoxCollider>();
        void Knock(Vector3 impulse) => logic.gameObject.SendMessage("OnCollisionEnter", new Collision
        {
            collider = shelf, impulse = impulse, contacts = new[] { new ContactPoint { thisCollider = crate, otherCollider = shelf } }
        });
        Knock(new Vector3(60f, 15f, 0f));
        Assert.True(logic.isHoldingObject(item));
        Knock(new Vector3(0f, -25f, 0f));
        Assert.False(logic.isHoldingObject(item));
    }

    [Fact]
    public void AWallHitSparksByStrengthAndReportsIt()
    {
        var wall = new GameObject("Wall") { tag = "Wall" }.AddComponent<BoxCollider>();
        logic.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = wall, relativeVelocity = new Vector3(0f, 0f, 11f) });
        Assert.Equal(4, logic.hitWallList.FindAll(p => p.isPlaying).Count);
        Assert.Equal(4f, TaskController.Instance.availableTaskItems[0].currentAmount);
        logic.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = wall, relativeVelocity = new Vector3(0f, 0f, 20f) });
        Assert.True(TaskController.Instance.availableTaskItems[0].isCompleted);
    }
}
