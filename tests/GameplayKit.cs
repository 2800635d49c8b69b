// Helpers of the gameplay tests (issue 11): a level with its managers, the HUD task list holding
// given tasks, key prompts, and the player on a floor, built as a scene holds them.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A level script that records its hooks and hands them to the first level's tutorial, as Level_00 does.</summary>
public class HookLevel : Level_Base
{
    public readonly List<string> calls = new List<string>();
    static Level_00_Tutorial T => Level_00_Tutorial.Instance;
    public override void OnObjectHighlight(GameObject o) { calls.Add("highlight " + o.name); base.OnObjectHighlight(o); if (T) T.OnObjectHighlight(o); }
    public override void OnObjectDehighlight(GameObject o) { calls.Add("dehighlight " + o.name); base.OnObjectDehighlight(o); if (T) T.OnObjectDeHighlight(o); }
    public override void OnObjectPickedUp(GameObject o) { calls.Add("pick " + o.name); base.OnObjectPickedUp(o); if (T) T.OnObjectPickedUp(o); }
    public override void OnObjectActivated(GameObject o) { calls.Add("activate " + o.name); base.OnObjectActivated(o); if (T) T.OnObjectActivated(o); }
    public override void OnObjectThrowAway(GameObject o) { calls.Add("throw " + o.name); base.OnObjectThrowAway(o); if (T) T.OnObjectThrow(o); }
}

static class Play
{
    public static PlayerMovement player;
    public static Rigidbody body;

    public static T Child<T>(Transform parent, string name, Vector3 at = default) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = at;
        return go.AddComponent<T>();
    }

    /// <summary>A particle system that waits for Play, as hit effects do.</summary>
    public static ParticleSystem Burst(Transform parent, string name)
    {
        var p = Child<ParticleSystem>(parent, name);
        p.main.playOnAwake = false;
        return p;
    }

    public static TaskInfo Task(int id, TaskType type, int amount, TaskObjectType obj = TaskObjectType.None, bool sum = false)
        => new TaskInfo { id = id, type = type, amountReq = amount, objType = obj, sumAmount = sum, isMain = true, desc = "TASK_" + id };

    public static TaskController.TaskItem Slot(int i) => TaskController.Instance.availableTaskItems[i];

    /// <summary>The HUD task list (four slots, the notice prefab, the extra hint) holding the tasks.</summary>
    public static TaskController Tasks(params TaskInfo[] tasks)
    {
        if (Object.FindObjectOfType<LocalizationManager>() == null)
        {
            var english = new LocalizationManager.LanguageSettings { lang = "ENG" };
            foreach (LanguageFontStyle s in System.Enum.GetValues(typeof(LanguageFontStyle))) english.listOfData.Add(new LocalizationManager.LanguageFontSettings { fontStyle = s });
            SceneKit.Make<LocalizationManager>().Set("fontSettings", new List<LocalizationManager.LanguageSettings> { english }).Activate();
        }
        if (AudioManager.instance == null) SceneKit.Make<AudioManager>().Activate();
        var tc = SceneKit.Make<TaskController>();
        Transform hud = tc.transform;
        for (int i = 0; i < 4; i++)
        {
            Transform h = Child<RectTransform>(hud, "Slot" + i);
            h.gameObject.SetActive(false);
            var text = Child<TextMeshProUGUI>(h, "Counter");
            var hint = Child<GameTaskHint>(h, "Hint");
            hint.textField = Child<TextMeshProUGUI>(hint.transform, "Text");
            tc.availableTaskItems.Add(new TaskController.TaskItem
            {
                taskID = i, holder = h.gameObject, icon = Child<Image>(h, "Icon"), mainTaskIcon = Child<Image>(h, "Main").gameObject,
                sideTaskIcon = Child<Image>(h, "Side").gameObject, counterText = text, counter = text.gameObject, hintHolder = hint
            });
        }
        tc.AllTaskBar = Child<RectTransform>(hud, "AllTasks");
        tc.QuickTaskBar = Child<RectTransform>(hud, "QuickBar");
        tc.TaskCounter = Child<TextMeshProUGUI>(hud, "TaskCounter");
        tc.allTasksCompleted = Child<RectTransform>(hud, "AllDone").gameObject;
        tc.extraHolder = Child<RectTransform>(hud, "Extra");
        tc.extraText = Child<TextMeshProUGUI>(tc.extraHolder, "Text");
        // The notice: a base (bar, icon, main mark, side mark, flash) and a text.
        var notice = new GameObject("Notice");
        notice.SetActive(false);
        notice.AddComponent<RectTransform>();
        notice.AddComponent<CanvasGroup>();
        Transform nb = Child<RectTransform>(notice.transform, "Base");
        foreach (string n in new[] { "Bar", "Icon", "Main", "Side", "Flash" }) Child<Image>(nb, n);
        Child<TextMeshProUGUI>(notice.transform, "Text");
        tc.Set("extraButton", Prompt(tc.extraHolder, "Key")).Set("CompletedTaskHolder", Child<RectTransform>(hud, "Notices")).Set("CompletedTaskPref", notice).Activate();
        Engine.Step();
        foreach (TaskInfo t in tasks) tc.OnAddTaskToList(t);
        return tc;
    }

    /// <summary>A key prompt with one flat face (text and icon) for the key of the action.</summary>
    public static TutorialActionButton Prompt(Transform parent, string name, KeyFunction key = KeyFunction.Null)
    {
        var prompt = Child<TutorialActionButton>(parent, name);
        var face = Child<TutorialActionButton2D>(prompt.transform, "Face");
        face.Set("text", Child<TextMeshProUGUI>(face.transform, "Text")).Set("actionIcon", Child<Image>(face.transform, "Icon"));
        return prompt.Set("listOfButtons", new List<TutorialActionButtonBase> { face }).Set("actionAssigned", key);
    }

    public static string KeyText(TutorialActionButton p) => p.GetComponentInChildren<TutorialActionButton2D>(true).Get<TextMeshProUGUI>("text").text;

    /// <summary>The managers a level holds, a floor on layer 8 and the player standing on it.</summary>
    public static PlayerMovement Level(Level_Base level = null, params TaskInfo[] tasks)
    {
        GameLogic.IsInputEnabled = true;
        SceneKit.Make<InputController>().Activate();
        (level ?? SceneKit.Make<TestLevel>()).Activate();
        SceneKit.Make<GameProgress>().Activate();
        Tasks(tasks);
        SceneKit.Make<GameCamera>().Activate();
        var floor = new GameObject("Floor") { layer = 8 };
        floor.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);

        player = SceneKit.Make<PlayerMovement>("Player");
        player.tag = "Player";
        Transform t = player.transform;
        t.position = new Vector3(0f, 0.1f, 0f);
        body = player.gameObject.AddComponent<Rigidbody>();
        body.useGravity = false;
        var audio = player.gameObject.AddComponent<PlayerAudio>();
        foreach (string s in new[] { "audioMoveStart", "audioMoveIdle", "audioMoveStop", "audioRandom" }) audio.Set(s, player.gameObject.AddComponent<AudioSource>());
        var dust = new GameObject("Dust");
        dust.AddComponent<ParticleSystem>().main.playOnAwake = false;
        var particles = player.gameObject.AddComponent<PlayerParticles>();
        particles.Set("baseAudio", audio).Set("hitGroundHardParticle", dust).Set("fastRunParticle", Child<ParticleSystem>(t, "Smoke"))
            .Set("groundHitTransform", t).Set("listOfParticles_Low", new List<ParticleSystem> { Burst(t, "Low") })
            .Set("listOfParticles_Med", new List<ParticleSystem> { Burst(t, "Med") }).Set("listOfParticles_High", new List<ParticleSystem> { Burst(t, "High") });
        var safe = Child<Transform>(t, "SafeHolder", new Vector3(0f, 0.5f, 1f));
        player.Set("baseRB", body).Set("objectPickLogic", player.gameObject.AddComponent<PickUpLogic>()).Set("baseAudio", audio).Set("baseParticles", particles)
            .Set("objectHolderFront", Child<Transform>(t, "Front", new Vector3(0f, 0.5f, 1.5f))).Set("objectHolderBack", Child<Transform>(t, "Back", new Vector3(0f, 0.5f, 0.5f)))
            .Set("objectHolderFocus", Child<Transform>(t, "Focus", new Vector3(0f, 0.5f, 1f)))
            .Set("bodyRotationOffset", Child<Transform>(t, "Offset").gameObject).Set("bodyJumpSpring", Child<Transform>(t, "Spring").gameObject)
            .Set("boxGroundMask", (LayerMask)(1 << 8)).Set("safeHolderBase", safe).Set("safeHolder_Box", safe.gameObject.AddComponent<BoxCollider>())
            .Set("safeHolder_Sphere", safe.gameObject.AddComponent<SphereCollider>()).Set("safeHolder_Mesh", safe.gameObject.AddComponent<MeshCollider>())
            .Set("swingToTarget", Child<Transform>(t, "SwingTo", new Vector3(0f, 3f, 0f))).Set("swingTarget", Child<Transform>(t, "Swing", new Vector3(0f, 3f, 0f)));
        player.throwTrajectoryLine = Child<LineRenderer>(t, "Line");
        player.throwTrajectoryMaterial = new Material((Shader)null);
        SceneKit.Make<GameLogic>().Set("mainPlayer", player).Activate();
        player.Activate();
        Engine.Run(3);
        return player;
    }

    /// <summary>An item (a sphere body) the player's reach is told of, as its trigger would.</summary>
    public static T Item<T>(string name, Vector3 pos, string tag = "Int_box") where T : Component
    {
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
        place.itemMesh.sharedMesh = new Mesh { vertices = new[] { new Vector3(0f, 0f, -0.25f), new Vector3(0f, 0f, 0.25f) } };
        T c = item.GetComponent<T>() ?? item.AddComponent<T>();
        if (player != null) player.gameObject.SendMessage("OnTriggerEnter", col);
        return c;
    }

    public static void Hold(KeyCode key, int frames) { Input.PressKey(key); Engine.Run(frames); }

    /// <summary>Picks up the closest item and waits for it to fly into the hands.</summary>
    public static void Fetch() { SceneKit.Tap(KeyCode.Q); Engine.Run(60); }
}
