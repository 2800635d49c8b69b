// Test helpers for the gameplay jobs (issue 11): a level with its managers, a task list with the given
// tasks, and the player on a floor, built as a scene holds them.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A level script that records the hooks the player's reach and hands call, and hands them
/// on to the first level's tutorial when there is one, as Level_00 does.</summary>
public class HookLevel : Level_Base
{
    public readonly List<string> calls = new List<string>();
    static Level_00_Tutorial First => Level_00_Tutorial.Instance;
    public override void OnObjectHighlight(GameObject obj) { calls.Add("highlight " + obj.name); base.OnObjectHighlight(obj); if (First) First.OnObjectHighlight(obj); }
    public override void OnObjectDehighlight(GameObject obj) { calls.Add("dehighlight " + obj.name); base.OnObjectDehighlight(obj); if (First) First.OnObjectDeHighlight(obj); }
    public override void OnObjectPickedUp(GameObject obj) { calls.Add("pick " + obj.name); base.OnObjectPickedUp(obj); if (First) First.OnObjectPickedUp(obj); }
    public override void OnObjectActivated(GameObject obj) { calls.Add("activate " + obj.name); base.OnObjectActivated(obj); if (First) First.OnObjectActivated(obj); }
    public override void OnObjectThrowAway(GameObject obj) { calls.Add("throw " + obj.name); base.OnObjectThrowAway(obj); if (First) First.OnObjectThrow(obj); }
}

static class Play
{
    public static PlayerMovement player;
    public static Rigidbody body;

    public static T Child<T>(Transform parent, string name, Vector3 localPos = default) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        return go.AddComponent<T>();
    }

    /// <summary>A particle system that waits for Play, as effects on a hit do.</summary>
    public static ParticleSystem Burst(Transform parent, string name)
    {
        var p = Child<ParticleSystem>(parent, name);
        p.main.playOnAwake = false;
        return p;
    }

    /// <summary>A task as the level data holds it.</summary>
    public static TaskInfo Task(int id, TaskType type, int amount, TaskObjectType obj = TaskObjectType.None, bool sum = false, bool main = true)
    {
        var t = new TaskInfo();
        t.id = id; t.type = type; t.amountReq = amount; t.objType = obj; t.sumAmount = sum; t.isMain = main;
        t.desc = "TASK_" + id; t.sortingIndex = -1;
        return t;
    }

    /// <summary>The task list of the HUD with four slots and the notice prefab, holding the tasks.</summary>
    public static TaskController Tasks(params TaskInfo[] tasks)
    {
        if (Object.FindObjectOfType<LocalizationManager>() == null)
        {
            var english = new LocalizationManager.LanguageSettings { lang = "ENG" };
            foreach (LanguageFontStyle style in System.Enum.GetValues(typeof(LanguageFontStyle)))
                english.listOfData.Add(new LocalizationManager.LanguageFontSettings { fontStyle = style });
            SceneKit.Make<LocalizationManager>().Set("fontSettings", new List<LocalizationManager.LanguageSettings> { english }).Activate();
        }
        if (AudioManager.instance == null) SceneKit.Make<AudioManager>().Activate();
        var tc = SceneKit.Make<TaskController>();
        Transform hud = tc.transform;
        for (int i = 0; i < 4; i++)
        {
            var slot = new TaskController.TaskItem { taskID = i };
            slot.holder = Child<RectTransform>(hud, "Slot" + i).gameObject;
            slot.holder.SetActive(false);
            slot.icon = Child<Image>(slot.holder.transform, "Icon");
            slot.mainTaskIcon = Child<Image>(slot.holder.transform, "Main").gameObject;
            slot.sideTaskIcon = Child<Image>(slot.holder.transform, "Side").gameObject;
            slot.counterText = Child<TextMeshProUGUI>(slot.holder.transform, "Counter");
            slot.counter = slot.counterText.gameObject;
            slot.hintHolder = Child<GameTaskHint>(slot.holder.transform, "Hint");
            slot.hintHolder.textField = Child<TextMeshProUGUI>(slot.hintHolder.transform, "Text");
            tc.availableTaskItems.Add(slot);
        }
        tc.AllTaskBar = Child<RectTransform>(hud, "AllTasks");
        tc.QuickTaskBar = Child<RectTransform>(hud, "QuickBar");
        tc.TaskCounter = Child<TextMeshProUGUI>(hud, "TaskCounter");
        tc.allTasksCompleted = Child<TextMeshProUGUI>(hud, "AllDone").gameObject;
        tc.extraHolder = Child<RectTransform>(hud, "Extra");
        tc.extraHolder.sizeDelta = new Vector2(300f, 80f);
        tc.extraText = Child<TextMeshProUGUI>(tc.extraHolder, "Text");
        tc.Set("extraButton", Prompt(tc.extraHolder, "Button"));
        tc.Set("CompletedTaskHolder", Child<RectTransform>(hud, "Notices"));

        // The notice: base (bar, icon, main, side, flash) and text.
        var notice = new GameObject("Notice");
        notice.SetActive(false);
        notice.AddComponent<RectTransform>();
        notice.AddComponent<CanvasGroup>();
        Transform nb = Child<RectTransform>(notice.transform, "Base");
        Child<Image>(nb, "Bar"); Child<Image>(nb, "Icon"); Child<Image>(nb, "MainMark"); Child<Image>(nb, "SideMark"); Child<Image>(nb, "Flash");
        Child<TextMeshProUGUI>(notice.transform, "Text");
        tc.Set("CompletedTaskPref", notice);

        tc.Activate();
        Engine.Step();
        foreach (TaskInfo t in tasks) tc.OnAddTaskToList(t);
        return tc;
    }

    /// <summary>A key prompt with one flat face (text and icon) for the key of the action.</summary>
    public static TutorialActionButton Prompt(Transform parent, string name, KeyFunction key = KeyFunction.Null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        var prompt = go.AddComponent<TutorialActionButton>();
        var face = Child<TutorialActionButton2D>(go.transform, "Face");
        face.Set("text", Child<TextMeshProUGUI>(face.transform, "Text")).Set("actionIcon", Child<Image>(face.transform, "Icon"));
        prompt.Set("listOfButtons", new List<TutorialActionButtonBase> { face }).Set("actionAssigned", key);
        go.SetActive(true);
        return prompt;
    }

    public static string KeyText(TutorialActionButton prompt) => prompt.GetComponentInChildren<TutorialActionButton2D>(true).Get<TextMeshProUGUI>("text").text;

    public static TaskController.TaskItem Slot(TaskInfo t) => TaskController.Instance.availableTaskItems.Find(s => s.data == t);

    /// <summary>The managers a level holds, a floor on layer 8 and the player standing on it.</summary>
    public static PlayerMovement Level(Level_Base level = null, params TaskInfo[] tasks)
    {
        GameLogic.IsInputEnabled = true;
        SceneKit.Make<InputController>().Activate();
        if (level == null) SceneKit.Make<TestLevel>().Activate();
        SceneKit.Make<GameProgress>().Activate();
        Tasks(tasks);
        SceneKit.Make<GameCamera>().Activate();

        var floor = new GameObject("Floor") { layer = 8 };
        floor.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);

        player = SceneKit.Make<PlayerMovement>("Player");
        Transform t = player.transform;
        player.tag = "Player";
        t.position = new Vector3(0f, 0.1f, 0f);
        body = player.gameObject.AddComponent<Rigidbody>();
        body.useGravity = false;

        var audio = player.gameObject.AddComponent<PlayerAudio>();
        var clip = new AudioClip("clip", 0.1f);
        AudioSource Source() { var s = player.gameObject.AddComponent<AudioSource>(); s.clip = clip; return s; }
        audio.Set("audioMoveStart", Source()).Set("audioMoveIdle", Source()).Set("audioMoveStop", Source()).Set("audioRandom", Source());
        var sounds = new List<RobotSounds>();
        foreach (RobotAudioType type in System.Enum.GetValues(typeof(RobotAudioType))) sounds.Add(new RobotSounds { type = type, sound = clip });
        audio.Set("robotSounds", sounds);

        var particles = player.gameObject.AddComponent<PlayerParticles>();
        var dust = new GameObject("Dust");
        dust.AddComponent<ParticleSystem>().main.playOnAwake = false;
        particles.Set("baseAudio", audio).Set("hitGroundHardParticle", dust)
            .Set("fastRunParticle", Child<ParticleSystem>(t, "Smoke"))
            .Set("groundHitTransform", Child<Transform>(t, "Feet", new Vector3(0f, -0.1f, 0f)))
            .Set("listOfParticles_Low", new List<ParticleSystem> { Burst(t, "Low") })
            .Set("listOfParticles_Med", new List<ParticleSystem> { Burst(t, "Med") })
            .Set("listOfParticles_High", new List<ParticleSystem> { Burst(t, "High") });

        var safeBase = Child<Transform>(t, "SafeHolder", new Vector3(0f, 0.5f, 1f));
        player.Set("baseRB", body).Set("objectPickLogic", player.gameObject.AddComponent<PickUpLogic>())
            .Set("baseAudio", audio).Set("baseParticles", particles)
            .Set("objectHolderFront", Child<Transform>(t, "Front", new Vector3(0f, 0.5f, 1.5f)))
            .Set("objectHolderBack", Child<Transform>(t, "Back", new Vector3(0f, 0.5f, 0.5f)))
            .Set("objectHolderFocus", Child<Transform>(t, "Focus", new Vector3(0f, 0.5f, 1f)))
            .Set("bodyRotationOffset", Child<Transform>(t, "Offset").gameObject)
            .Set("bodyJumpSpring", Child<Transform>(t, "Spring").gameObject)
            .Set("boxGroundMask", (LayerMask)(1 << 8))
            .Set("safeHolderBase", safeBase)
            .Set("safeHolder_Box", Off(safeBase.gameObject.AddComponent<BoxCollider>()))
            .Set("safeHolder_Sphere", Off(safeBase.gameObject.AddComponent<SphereCollider>()))
            .Set("safeHolder_Mesh", Off(safeBase.gameObject.AddComponent<MeshCollider>()))
            .Set("swingToTarget", Child<Transform>(t, "SwingTo", new Vector3(0f, 3f, 0f)))
            .Set("swingTarget", Child<Transform>(t, "Swing", new Vector3(0f, 3f, 0f)));
        player.throwTrajectoryLine = Child<LineRenderer>(t, "Line");
        player.throwTrajectoryMaterial = new Material((Shader)null);
        player.throwTrajectoryLayer = 1 << 8;

        SceneKit.Make<GameLogic>().Set("mainPlayer", player).Activate();
        player.Activate();
        if (level != null) level.Activate();
        Engine.Run(3);
        return player;
    }

    static T Off<T>(T c) where T : Collider { c.enabled = false; return c; }

    /// <summary>An item (a sphere body) the player's reach is told of, as its trigger would.</summary>
    public static T Item<T>(string name, Vector3 pos, float mass = 2f, string tag = "Int_box") where T : Component
    {
        var item = new GameObject(name) { tag = tag };
        item.transform.position = pos;
        var rb = item.AddComponent<Rigidbody>();
        rb.mass = mass;
        rb.useGravity = false;
        var col = item.AddComponent<SphereCollider>();
        var place = Child<PlaceInRobot>(item.transform, "Place");
        place.itemColliderType = ColliderType.SPHERE;
        place.cSphere = col;
        place.itemMesh = place.gameObject.AddComponent<MeshFilter>();
        place.itemMesh.sharedMesh = new Mesh { vertices = new[] { new Vector3(0f, 0f, -0.25f), new Vector3(0f, 0f, 0.25f) } };
        T c = item.GetComponent<T>() ?? item.AddComponent<T>();
        if (player != null) player.gameObject.SendMessage("OnTriggerEnter", col);
        return c;
    }

    public static void Hold(KeyCode key, int frames) { Input.PressKey(key); Engine.Run(frames); }
}
