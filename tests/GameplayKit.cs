// Helpers of the gameplay tests (issue 11): a level, its HUD task list, key prompts and the player
// on a floor, built as a scene holds them.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Records its hooks and hands them to the first level's tutorial, as Level_00 does.</summary>
public class HookLevel : Level_Base
{
    /// <summary>
    /// Each hook is recorded before the base call as "&lt;hook&gt; &lt;object name&gt;", so a test
    /// can compare the whole order, e.g. "highlight Lever" then "activate Lever".
    /// </summary>
    public readonly List<string> calls = new List<string>();
    /// <summary>
    /// The tutorial singleton is looked up on every hook, and the Unity truth test skips forwarding
    /// when there is none or it has been destroyed.
    /// </summary>
    static Level_00_Tutorial T => Level_00_Tutorial.Instance;
    /// <summary>
    /// Every override runs the same three steps: record, base hook, then the tutorial's matching
    /// hook. Dehighlight goes to OnObjectDeHighlight and throw goes to OnObjectThrow.
    /// </summary>
    public override void OnObjectHighlight(GameObject o) { calls.Add("highlight " + o.name); base.OnObjectHighlight(o); if (T) T.OnObjectHighlight(o); }
    public override void OnObjectDehighlight(GameObject o) { calls.Add("dehighlight " + o.name); base.OnObjectDehighlight(o); if (T) T.OnObjectDeHighlight(o); }
    public override void OnObjectPickedUp(GameObject o) { calls.Add("pick " + o.name); base.OnObjectPickedUp(o); if (T) T.OnObjectPickedUp(o); }
    public override void OnObjectActivated(GameObject o) { calls.Add("activate " + o.name); base.OnObjectActivated(o); if (T) T.OnObjectActivated(o); }
    public override void OnObjectThrowAway(GameObject o) { calls.Add("throw " + o.name); base.OnObjectThrowAway(o); if (T) T.OnObjectThrow(o); }
}

static class Play
{
    /// <summary>
    /// Shared between helpers: Tasks sets player, and Level sets body. Item reads player, so an
    /// item made before a level is not announced to any reach.
    /// </summary>
    public static PlayerMovement player;
    public static Rigidbody body;

    /// <summary>
    /// The parent is set with worldPositionStays false, so `at` is a local offset; the default puts
    /// the child at the parent's origin.
    /// </summary>
    public static T Child<T>(Transform parent, string name, Vector3 at = default) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = at;
        return go.AddComponent<T>();
    }

    public static ParticleSystem Burst(Transform parent, string name)
    {
        var p = Child<ParticleSystem>(parent, name);
        // playOnAwake is off, so the burst plays only when the code under test starts it.
        p.main.playOnAwake = false;
        return p;
    }

    /// <summary>
    /// Every task built here is a main task described as "TASK_&lt;id&gt;", e.g. Task(3, …) gets
    /// "TASK_3".
    /// </summary>
    public static TaskInfo Task(int id, TaskType type, int amount, TaskObjectType obj = TaskObjectType.None, bool sum = false)
        => new TaskInfo { id = id, type = type, amountReq = amount, objType = obj, sumAmount = sum, isMain = true, desc = "TASK_" + id };

    /// <summary>
    /// Indexes the HUD's slots directly; an index past the slots throws.
    /// </summary>
    public static TaskController.TaskItem Slot(int i) => TaskController.Instance.availableTaskItems[i];

    /// <summary>A level's managers (LevelScene's, at level 5, which has no tasks) with the extra hint, the tasks in the HUD.</summary>
    public static TaskController Tasks(params TaskInfo[] tasks)
    {
        // The player that Managers returns is kept in the shared field for Level and Item.
        player = LevelScene.Managers();
        TaskController tc = TaskController.Instance;
        tc.extraHolder = LevelScene.Rect("Extra", tc.transform);
        tc.extraText = Child<TextMeshProUGUI>(tc.extraHolder, "Text");
        tc.Set("extraButton", Prompt(tc.extraHolder, "Key"));
        Engine.Step();
        // Tasks go into the HUD only after one engine step, in the order given; with none, the HUD
        // stays empty.
        foreach (TaskInfo t in tasks) tc.OnAddTaskToList(t);
        return tc;
    }

    /// <summary>A key prompt with one flat face.</summary>
    public static TutorialActionButton Prompt(Transform parent, string name, KeyFunction key = KeyFunction.Null)
    {
        var prompt = Child<TutorialActionButton>(parent, name);
        var face = Child<TutorialActionButton2D>(prompt.transform, "Face");
        face.Set("text", Child<TextMeshProUGUI>(face.transform, "Text")).Set("actionIcon", Child<Image>(face.transform, "Icon"));
        return prompt.Set("listOfButtons", new List<TutorialActionButtonBase> { face }).Set("actionAssigned", key);
    }

    /// <summary>
    /// Finds the first TutorialActionButton2D under the prompt, inactive ones included, which for a
    /// Prompt is its single Face.
    /// </summary>
    public static string KeyText(TutorialActionButton p) => p.GetComponentInChildren<TutorialActionButton2D>(true).Get<TextMeshProUGUI>("text").text;

    /// <summary>A level with its managers, a floor on layer 8 and the player standing on it.</summary>
    public static PlayerMovement Level(Level_Base level = null, params TaskInfo[] tasks)
    {
        Tasks(tasks);
        (level ?? SceneKit.Make<TestLevel>()).Activate();
        // Layer 8 matches the boxGroundMask of 1 << 8 set below. The 1-unit-thick floor centred at
        // y −0.5 has its top at y 0, and the player starts 0.1 above it.
        var floor = new GameObject("Floor") { layer = 8 };
        floor.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
        player.tag = "Player";
        Transform t = player.transform;
        t.position = new Vector3(0f, 0.1f, 0f);
        body = player.gameObject.AddComponent<Rigidbody>();
        // With gravity off, the body does not fall on its own during the frames run below.
        body.useGravity = false;
        var audio = player.GetComponent<PlayerAudio>();
        var dust = new GameObject("Dust");
        dust.AddComponent<ParticleSystem>().main.playOnAwake = false;
        var particles = player.gameObject.AddComponent<PlayerParticles>();
        particles.Set("baseAudio", audio).Set("hitGroundHardParticle", dust).Set("fastRunParticle", Child<ParticleSystem>(t, "Smoke"))
            .Set("groundHitTransform", t).Set("listOfParticles_Low", new List<ParticleSystem> { Burst(t, "Low") })
            .Set("listOfParticles_Med", new List<ParticleSystem> { Burst(t, "Med") }).Set("listOfParticles_High", new List<ParticleSystem> { Burst(t, "High") });
        // One holder carries box, sphere and mesh colliders, 0.5 up and 1 ahead of the player.
        var safe = Child<Transform>(t, "SafeHolder", new Vector3(0f, 0.5f, 1f));
        // Fields are set by name. Front, focus and back holders sit 1.5, 1 and 0.5 ahead at 0.5
        // up, and both swing points sit 3 up.
        player.Set("baseRB", body).Set("objectPickLogic", player.gameObject.AddComponent<PickUpLogic>()).Set("baseAudio", audio).Set("baseParticles", particles)
            .Set("objectHolderFront", Child<Transform>(t, "Front", new Vector3(0f, 0.5f, 1.5f))).Set("objectHolderBack", Child<Transform>(t, "Back", new Vector3(0f, 0.5f, 0.5f)))
            .Set("objectHolderFocus", Child<Transform>(t, "Focus", new Vector3(0f, 0.5f, 1f)))
            .Set("bodyRotationOffset", Child<Transform>(t, "Offset").gameObject).Set("bodyJumpSpring", Child<Transform>(t, "Spring").gameObject)
            .Set("boxGroundMask", (LayerMask)(1 << 8)).Set("safeHolderBase", safe).Set("safeHolder_Box", safe.gameObject.AddComponent<BoxCollider>())
            .Set("safeHolder_Sphere", safe.gameObject.AddComponent<SphereCollider>()).Set("safeHolder_Mesh", safe.gameObject.AddComponent<MeshCollider>())
            .Set("swingToTarget", Child<Transform>(t, "SwingTo", new Vector3(0f, 3f, 0f))).Set("swingTarget", Child<Transform>(t, "Swing", new Vector3(0f, 3f, 0f)));
        player.throwTrajectoryLine = Child<LineRenderer>(t, "Line");
        player.throwTrajectoryMaterial = new Material((Shader)null);
        // Activation comes after every field is set, then three frames run before the player is
        // returned.
        player.Activate();
        Engine.Run(3);
        return player;
    }

    /// <summary>An item (a sphere body) the player's reach is told of, as its trigger would.</summary>
    public static T Item<T>(string name, Vector3 pos, string tag = "Int_box") where T : Component
    {
        // Items default to the "Int_box" tag unless a test passes another.
        var item = new GameObject(name) { tag = tag };
        item.transform.position = pos;
        var rb = item.AddComponent<Rigidbody>();
        rb.mass = 2f;
        rb.useGravity = false;
        var col = item.AddComponent<SphereCollider>();
        var place = Child<PlaceInRobot>(item.transform, "Place");
        place.cSphere = col;
        place.itemColliderType = ColliderType.SPHERE;
        place.itemMesh = place.gameObject.AddComponent<MeshFilter>();
        // Two vertices 0.5 apart along z give the placed item a known mesh length.
        place.itemMesh.sharedMesh = new Mesh { vertices = new[] { new Vector3(0f, 0f, -0.25f), new Vector3(0f, 0f, 0.25f) } };
        // An existing component is reused, so Item<Rigidbody> or Item<Transform> returns the one
        // already on the object instead of adding another.
        T c = item.GetComponent<T>() ?? item.AddComponent<T>();
        // The player's OnTriggerEnter gets the sphere in place of a physics trigger; this is
        // skipped while no player exists.
        if (player != null) player.gameObject.SendMessage("OnTriggerEnter", col);
        return c;
    }

    /// <summary>
    /// The key stays down after the frames run; the caller releases it.
    /// </summary>
    public static void Hold(KeyCode key, int frames) { Input.PressKey(key); Engine.Run(frames); }

    /// <summary>
    /// A single Q tap followed by 60 frames, giving the pick-up time to finish.
    /// </summary>
    public static void Fetch() { SceneKit.Tap(KeyCode.Q); Engine.Run(60); }
}
