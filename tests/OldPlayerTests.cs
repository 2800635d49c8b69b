// Tests of the older player controller (J16): PlayerLogic's pick runs SafePickCheck, which pushes
// the held item out of what it overlaps.
using UnityEngine;
using Xunit;

public class OldPlayerTests
{
    [Fact]
    public void ThePlacementCheckPushesTheHeldItemOutOfWhatItOverlaps()
    {
        SceneKit.Fresh();
        Play.Tasks();
        SceneKit.Make<TestLevel>().Activate();
        var logic = SceneKit.Make<PlayerLogic>("OldPlayer");
        Transform t = logic.transform;
        t.gameObject.AddComponent<Rigidbody>().useGravity = false;
        Play.Child<Transform>(Play.Child<Transform>(t, "BodyHolder"), "BodyRotate");
        logic.AudioMoveStart = logic.AudioMoveIdle = logic.AudioMoveStop = logic.AudioRandom = t.gameObject.AddComponent<AudioSource>();
        logic.fastRunParticle = Play.Child<ParticleSystem>(t, "Smoke");
        logic.pickHandler = t.gameObject.AddComponent<PickUpLogic>();
        logic.objectBaseForHolder = Play.Child<Transform>(t, "Arm").gameObject;
        logic.objectHolder = Play.Child<Transform>(logic.objectBaseForHolder.transform, "Hold", new Vector3(0f, 0.5f, 1f));
        logic.throwTrajectoryLine = Play.Child<LineRenderer>(t, "Line");
        logic.throwTrajectoryMaterial = new Material((Shader)null);
        var check = Play.Child<SafePickCheck>(logic.objectHolder, "SafeCheck");
        Collider checkBox = check.gameObject.AddComponent<BoxCollider>();
        checkBox.enabled = false;
        check.Set("hostLogic", logic).Set("localCollider", checkBox);
        logic.Set("pickedPlacementCheck", check).Activate();

        var item = new GameObject("Crate") { tag = "Int_box" };
        item.transform.position = new Vector3(0f, 0.3f, 1.5f);
        item.AddComponent<Rigidbody>().useGravity = false;
        t.gameObject.SendMessage("OnTriggerEnter", item.AddComponent<BoxCollider>());
        Engine.Run(2);
        SceneKit.Tap(KeyCode.Q);
        for (int i = 0; i < 60 && !checkBox.enabled; i++) Engine.Step();
        Assert.True(checkBox.enabled, "the check wakes once the item is in the hold point");
        checkBox.gameObject.SendMessage("OnCollisionStay", new Collision
        {
            collider = new GameObject("Shelf").AddComponent<BoxCollider>(),
            contacts = new[] { new ContactPoint { separation = -0.02f }, new ContactPoint { separation = -0.15f } }
        });
        Engine.RunSeconds(0.3f);
        Assert.False(checkBox.enabled);
        Assert.Equal(0.15f, item.transform.localPosition.z, 3);
    }
}
