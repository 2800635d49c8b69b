// Test helper for the level jobs (issue 13): the managers a level scene holds around a level script.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the managers and HUD that a level script expects around it, and keeps the engine's log so
/// that a test can check it for exceptions.
/// </summary>
static class LevelScene
{
    /// <summary>
    /// Every line the engine writes is collected here. Managers clears the list, so only lines
    /// written since the last scene was built count.
    /// </summary>
    static readonly List<string> log = new List<string>();

    /// <summary>
    /// A static constructor runs once per run, so the handler is hooked a single time rather than
    /// once for each test.
    /// </summary>
    static LevelScene() { Engine.LogWritten += log.Add; }

    /// <summary>No exception was logged since the scene was built.</summary>
    public static void NoExceptions() => Xunit.Assert.DoesNotContain(log, l => l.Contains("Exception"));

    /// <summary>
    /// Makes a named object under the parent with one component of type T and returns that
    /// component; passing false to SetParent keeps the local position rather than the world
    /// position.
    /// </summary>
    public static T Child<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    public static RectTransform Rect(string name, Transform parent = null)
    {
        // The object is created with a RectTransform from the start. With a null parent it stays
        // at the scene root.
        var t = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        if (parent != null) t.SetParent(parent, false);
        return t;
    }

    /// <summary>A source with a 5-second clip.</summary>
    public static AudioSource Sound(string name = "Sound")
    {
        var source = new GameObject(name).AddComponent<AudioSource>();
        source.clip = new AudioClip(name, 5f);
        return source;
    }

    /// <summary>
    /// The menu, progress, audio, task HUD (slots filled from the level data at Start), camera and
    /// game logic with an inactive player (its audio only: a forced walk sounds).
    /// </summary>
    public static PlayerMovement Managers()
    {
        // Clearing the log first makes NoExceptions ignore whatever earlier scenes wrote.
        log.Clear();
        // Input starts enabled and no key is held, so the level script decides the input state;
        // Level05Tests expects Level_05 to switch it off.
        GameLogic.IsInputEnabled = true;
        Input.ReleaseAllKeys();
        // The menu is placed at zone 0, level 5, with no sky entries.
        Level_BaseTests.Menu(0, 5);
        Level_BaseTests.Progress(out _, out _);
        var font = new TMP_FontAsset();
        var english = new LocalizationManager.LanguageSettings { lang = "ENG" };
        // English gets a font for every LanguageFontStyle value, so a lookup for any style finds
        // one.
        foreach (LanguageFontStyle style in Enum.GetValues(typeof(LanguageFontStyle)))
        {
            english.listOfData.Add(new LocalizationManager.LanguageFontSettings { fontStyle = style, font = font });
        }
        SceneKit.Make<LocalizationManager>().Set("fontSettings", new List<LocalizationManager.LanguageSettings> { english }).Activate();
        var audio = SceneKit.Make<AudioManager>();
        audio.Set("backupSource", audio.gameObject.AddComponent<AudioSource>())
            .Set("musicSource", audio.gameObject.AddComponent<AudioSource>()).Activate();

        var hud = new GameObject("HUD").transform;
        var tasks = SceneKit.Make<TaskController>("Tasks", hud);
        tasks.QuickTaskBar = Rect("Quick", hud);
        tasks.AllTaskBar = Rect("All", hud);
        tasks.TaskCounter = Child<TextMeshProUGUI>(hud, "Counter");
        tasks.allTasksCompleted = new GameObject("AllDone");
        // Ten task slots with taskID 0 to 9. Each slot has its own hint object with a text child.
        for (int i = 0; i < 10; i++)
        {
            var hint = Child<GameTaskHint>(hud, "Hint" + i);
            hint.textField = Child<TextMeshProUGUI>(hint.transform, "Text");
            tasks.availableTaskItems.Add(new TaskController.TaskItem
            {
                taskID = i, holder = new GameObject("Task" + i), icon = Child<Image>(hud, "Icon"),
                mainTaskIcon = new GameObject("Main"), sideTaskIcon = new GameObject("Side"),
                counter = new GameObject("Counter"), counterText = Child<TextMeshProUGUI>(hud, "Count"), hintHolder = hint,
            });
        }
        // The completion notice: a base (bar, icon, main, side, flash) and a text.
        var notice = Rect("Notice");
        notice.gameObject.AddComponent<CanvasGroup>();
        var noticeBase = Rect("Base", notice);
        foreach (string part in new[] { "Bar", "Icon", "Main", "Side", "Flash" })
        {
            Rect(part, noticeBase).gameObject.AddComponent<Image>();
        }
        Rect("Text", notice).gameObject.AddComponent<TextMeshProUGUI>();
        // The notice is kept inactive and handed over as the prefab the task controller copies.
        notice.gameObject.SetActive(false);
        tasks.Set("CompletedTaskHolder", hud).Set("CompletedTaskPref", notice.gameObject).Activate();

        var cam = SceneKit.Make<GameCamera>("Camera");
        cam.gameObject.AddComponent<Camera>();
        cam.Limits().Activate();

        // The player is made but never activated. Only its audio parts are wired.
        var player = SceneKit.Make<PlayerMovement>("Player");
        var voice = player.gameObject.AddComponent<PlayerAudio>();
        // Each of the four PlayerAudio fields gets its own AudioSource on the player object.
        foreach (string source in new[] { "audioMoveStart", "audioMoveIdle", "audioMoveStop", "audioRandom" })
        {
            voice.Set(source, player.gameObject.AddComponent<AudioSource>());
        }
        player.Set("baseAudio", voice);
        SceneKit.Make<GameLogic>().Set("mainPlayer", player).Activate();
        return player;
    }

    /// <summary>
    /// A shortcut to TaskController.isTaskCompleted with the second argument fixed at 1f.
    /// </summary>
    public static bool Done(TaskType type, TaskObjectType obj) => TaskController.Instance.isTaskCompleted(type, 1f, obj);

    /// <summary>
    /// Counts the slots, out of all ten, whose isCompleted flag is set.
    /// </summary>
    public static int DoneCount => TaskController.Instance.availableTaskItems.FindAll(t => t.isCompleted).Count;
}
