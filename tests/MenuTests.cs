// The main menu (issue 8): logo to zone to level select to a level load, the completion panel, the wishlist button.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The main menu scene as the game holds it: the kept managers, MenuMain with its zone, level and settings screens.</summary>
static class MenuScene
{
    /// <summary>
    /// Set by Start.
    /// </summary>
    public static MenuMain main;
    public static GameSettings settings;
    /// <summary>
    /// Set by Managers. It survives level loads, as the loading test checks.
    /// </summary>
    public static AlphaCanvas alpha;

    /// <summary>UI objects are made under this parent (the kept managers hold theirs).</summary>
    static Transform parent;
    /// <summary>
    /// Makes an object with a RectTransform under the current parent field; when that field is
    /// null, the object stays at the root.
    /// </summary>
    public static GameObject UI(string name) { var go = new GameObject(name); go.AddComponent<RectTransform>(); go.transform.SetParent(parent, false); return go; }
    /// <summary>
    /// With no name given, the type's name is used.
    /// </summary>
    public static T UI<T>(string name = null) where T : Component => UI(name ?? typeof(T).Name).AddComponent<T>();
    static SimpleButton Button(int main, int sub = 0) { var b = UI<SimpleButton>(); b.mainIndex = main; b.subIndex = sub; return b; }
    /// <summary>
    /// Makes a SettingButton at the given indices and returns the Image it was given as
    /// selectImage; the assignment expression's value is that image.
    /// </summary>
    static Image Cell(int main, int sub) { var b = UI<SettingButton>(); b.mainIndex = main; b.subIndex = sub; return b.selectImage = b.gameObject.AddComponent<Image>(); }
    static GameSettings.SoundZones Cell(int main, int sub, TextMeshProUGUI text) =>
        new GameSettings.SoundZones { mainIndex = main, subIndex = sub, textField = text, selectImage = Cell(main, sub) };
    /// <summary>
    /// Each row r gets two cells, sub 1 and sub 2, that share one text. With applyRow set, one more
    /// cell (applyRow, 1) is added with no text. For example, Rows(5, 5) gives 10 cells plus (5,
    /// 1), 11 in all.
    /// </summary>
    static List<GameSettings.SoundZones> Rows(int rows, int applyRow = -1)
    {
        var list = new List<GameSettings.SoundZones>();
        for (int r = 0; r < rows; r++) { var text = UI<TextMeshProUGUI>(); list.Add(Cell(r, 1, text)); list.Add(Cell(r, 2, text)); }
        if (applyRow >= 0) list.Add(Cell(applyRow, 1, null));
        return list;
    }

    /// <summary>The managers a run keeps across scenes (made by the first scene).</summary>
    public static void Managers()
    {
        // The parent is null here, so the input, audio, settings, progress and Globals objects sit
        // at the root.
        parent = null;
        SceneKit.Make<InputController>().Activate();
        var audio = SceneKit.Make<AudioManager>();
        audio.soundMixer = new AudioMixer();
        audio.Set("musicSource", audio.gameObject.AddComponent<AudioSource>());
        audio.Activate();
        SceneKit.Make<SettingsController>().Activate();
        SceneKit.Make<GameProgress>().Activate();
        SceneKit.Make<Globals>().Activate();
        var menu = SceneKit.Make<MenuController>();
        // From here on, the menu's UI parts are made under the menu. The overlay's parts are made
        // under the overlay, and the field is reset to null at the end so later UI calls go to the
        // root again.
        parent = menu.transform;
        // Each name is the field that Set fills, and the object gets the same name.
        foreach (string f in new[] { "PopupBackground", "LoadingScreen", "LevelCompleted" }) menu.Set(f, UI<Image>(f).gameObject);
        menu.LoadingIcon = UI("LoadingIcon").transform;
        foreach (string f in new[] { "completedTopHeader", "completedMidHolder", "completedBottomHolder" }) menu.Set(f, UI(f).GetComponent<RectTransform>());
        foreach (string f in new[] { "completedTotalTimeText", "completedSideTaskText", "completedOverallText", "completedSpecialText" }) menu.Set(f, UI<TextMeshProUGUI>(f));
        // The completion animation gets its fill image and text, which the completion panel test
        // reads back.
        menu.Set("completedAnim", UI<LevelCompletedAnim>().Set("progressFill", UI<Image>()).Set("progressText", UI<TextMeshProUGUI>()));
        menu.Activate();
        alpha = SceneKit.Make<AlphaCanvas>();
        parent = alpha.transform;
        alpha.Set("firstLaunchImage", UI("Launch").GetComponent<RectTransform>());
        alpha.Set("wishlistCanvas", UI<CanvasGroup>()).Set("wishlistRect", UI("Wishlist").GetComponent<RectTransform>()).Set("wishlistText", UI<TextMeshProUGUI>());
        // The visible vector (0, 10) and the hide vector (0, -100) are the positions the wishlist
        // test expects.
        alpha.Set("wishlistVisibleVec", new Vector3(0, 10, 0)).Set("wishlistHideVec", new Vector3(0, -100, 0)).Activate();
        parent = null;
    }

    /// <summary>The managers and the main menu scene, one frame run.</summary>
    public static void Start()
    {
        // Every call starts from a fresh scene, so tests that use Start need no Fresh of their
        // own.
        SceneKit.Fresh();
        Managers();
        main = SceneKit.Make<MenuMain>();
        main.cameraMain = new GameObject("Camera");
        main.canvasMain = UI("Canvas").GetComponent<RectTransform>();
        main.canvasMain.sizeDelta = new Vector2(1920, 1080);
        main.MainButtonHolder = UI("MainButtons");
        main.ZoneButtonHolder = UI("ZoneButtons");
        main.canvas = UI<Canvas>();
        main.mainParticleC = new GameObject("Particles").AddComponent<ParticleSystem>();
        // All three particle fields share one system.
        main.starFallA = main.starFallB = main.mainParticleC;
        main.LogoLineFadeMaterial = new Material((Shader)null);
        main.LogoSticksMaterial = new Material((Shader)null);
        main.SpotLightForLogo = new GameObject("Spot").AddComponent<Light>();
        main.CameraHolder = new GameObject("CameraHolder").transform;
        main.lineColors.Add(Color.red);
        // Three main buttons with indices 0 to 2, the range the wrap test moves in.
        for (int i = 0; i < 3; i++) main.mainButtonList.Add(Button(i));
        main.ZoneHolder = UI<CanvasGroup>("Zones").gameObject;
        main.LevelSelect = UI<CanvasGroup>("Levels").gameObject;
        main.audioPlayer = main.gameObject.AddComponent<AudioSource>();

        main.ZoneController = UI<ZoneSelectHolder>();
        main.ZoneController.canvas = main.ZoneController.gameObject.AddComponent<Canvas>();
        // Two zones. The tests expect zone 1 to be locked on fresh progress.
        for (int z = 0; z < 2; z++)
            main.ZoneController.possibleZones.Add(new ZoneSelectData { zoneButton = Button(z), lockedHolder = UI("Locked"), levelsText = UI<TextMeshProUGUI>(), tasksText = UI<TextMeshProUGUI>() });
        main.ZoneLevelController = UI<ZoneLevelSelect>();
        main.ZoneLevelController.canvas = main.ZoneLevelController.gameObject.AddComponent<Canvas>();
        // Eight level slots. The menu test reads possibleLevels[levelCount], so zone 0 must have
        // fewer than eight levels.
        for (int l = 0; l < 8; l++)
            main.ZoneLevelController.possibleLevels.Add(new ZoneLevelData { button = Button(l), lockedHolder = UI("Locked"), tasksText = UI<TextMeshProUGUI>(), percentText = UI<TextMeshProUGUI>() });
        var hints = new List<TextMeshProUGUI>();
        for (int i = 0; i < 8; i++) hints.Add(UI<TextMeshProUGUI>("Hint"));
        // The selected hint is coloured yellow, which the hint test compares against.
        main.ZoneLevelController.Set("hintsHolder", UI("Hints")).Set("taskHints", hints).Set("hintSelectedColor", Color.yellow);

        settings = SceneKit.Make<GameSettings>();
        main.GameSettingsCanvas = settings.gameObject;
        settings.selectedButton = Color.yellow;
        settings.disabledButton = Color.gray;
        var categories = new List<SimpleButton>();
        var panels = new List<GameObject>();
        // Four categories, each with its own panel.
        for (int i = 0; i < 4; i++) { categories.Add(Button(i)); panels.Add(UI("Panel" + i)); }
        var controls = new List<GameSettings.ControlZones>();
        // Row 0 has cells at sub 1 and sub 2 with no function, row 1 binds Jump, row 2 binds
        // MoveHorizontal, and row 9 is a single cell with no function.
        foreach (var (row, sub, func) in new[] { (0, 1, KeyFunction.Null), (0, 2, KeyFunction.Null), (1, 1, KeyFunction.Jump), (2, 1, KeyFunction.MoveHorizontal), (9, 1, KeyFunction.Null) })
            controls.Add(new GameSettings.ControlZones { mainIndex = row, subIndex = sub, func = func, selectImage = Cell(row, sub) });
        // The sound list has 3 rows (6 cells), the graphics list 5 rows plus an apply cell at (5,
        // 1) (11 cells) and the other list 2 rows (4 cells).
        settings.Set("categoryButtons", categories).Set("categoryPanels", panels).Set("controlParts", controls)
            .Set("soundParts", Rows(3)).Set("graphicParts", Rows(5, 5)).Set("otherParts", Rows(2))
            .Set("headerControllerType", UI<TextMeshProUGUI>()).Set("assignPanel", UI("Assign")).Set("assignButtonName", UI<TextMeshProUGUI>());
        main.Activate();
        // One step runs the menu's first frame before any test input.
        Engine.Step();
    }

    /// <summary>
    /// Each tap is followed by 0.3 s of run time so that fades and moves finish before the next
    /// assertion.
    /// </summary>
    public static void Tap(KeyCode key) { SceneKit.Tap(key); Engine.RunSeconds(0.3f); }
}

/// <summary>
/// Walks the main menu by key taps through zones, levels, hints, back steps and the completion
/// panel.
/// </summary>
public class MenuTests
{
    [Fact]
    public void FromLogoToZoneToLevelSelectLoadsAnOpenLevelAndRefusesALockedOne()
    {
        MenuScene.Start();
        ZoneLevelSelect levels = MenuScene.main.ZoneLevelController;
        Assert.Equal(menuStep.MainMenu, MenuController.Instance.currentMenuStep);

        // Return on the logo opens the zones. Zone 0 is open and highlighted, zone 1 is locked,
        // and zone 0 shows none of its levels completed.
        MenuScene.Tap(KeyCode.Return);
        Assert.Equal(menuStep.ZoneSelect, MenuController.Instance.currentMenuStep);
        ZoneSelectData zone0 = MenuScene.main.ZoneController.possibleZones[0], zone1 = MenuScene.main.ZoneController.possibleZones[1];
        Assert.Equal("0/" + LevelDataManager.instance.OnGetZoneLevelCount(0), zone0.levelsText.text);
        Assert.False(zone0.lockedHolder.activeSelf);
        Assert.True(zone1.lockedHolder.activeSelf);
        Assert.True(zone0.zoneButton.colorFadeIn);

        // A second Return opens zone 0's levels on a canvas with sorting order 1.
        MenuScene.Tap(KeyCode.Return);
        Assert.Equal(menuStep.LevelSelect, MenuController.Instance.currentMenuStep);
        Assert.Equal(1, levels.canvas.sortingOrder);
        Assert.False(levels.possibleLevels[0].lockedHolder.activeSelf);
        Assert.True(levels.possibleLevels[1].lockedHolder.activeSelf);
        // Level 0 has three tasks, none of them done yet, and 0 percent.
        Assert.Equal("0/3", levels.possibleLevels[0].tasksText.text);
        Assert.Equal("0%", levels.possibleLevels[0].percentText.text);
        int levelCount = LevelDataManager.instance.OnGetZoneLevelCount(0);
        // The slot just past the zone's last level is hidden, and so are the slots after it.
        Assert.False(levels.possibleLevels[levelCount].button.gameObject.activeSelf);

        // The task hints: right opens them, right again moves to the next task, left back to the first and left closes them.
        var hints = levels.Get<List<TextMeshProUGUI>>("taskHints");
        // The first hint shows the localised description of task 0 of zone 0, level 0. The fourth
        // hint is off.
        Assert.Equal(LocalizationManager.OnGetValue(LevelDataManager.instance.OnGetLevelTask(0, 0, 0).desc), hints[0].text);
        Assert.False(hints[3].gameObject.activeSelf);
        MenuScene.Tap(KeyCode.RightArrow);
        Assert.True(levels.isHelperTasksVisible);
        Assert.Equal(0, levels.currentTaskID);
        MenuScene.Tap(KeyCode.RightArrow);
        // The second Right moves currentTaskID from 0 to 1 and turns hint 1 yellow.
        Assert.Equal(1, levels.currentTaskID);
        Assert.Equal(Color.yellow, hints[1].color);
        MenuScene.Tap(KeyCode.LeftArrow);
        MenuScene.Tap(KeyCode.LeftArrow);
        Assert.False(levels.isHelperTasksVisible);

        // Level 1 is locked until level 0 is completed: accepting it does nothing.
        MenuScene.Tap(KeyCode.DownArrow);
        Assert.Equal(1, levels.currentLevelID);
        MenuScene.Tap(KeyCode.Return);
        // A full second passes and the scene is still the menu, so no load began.
        Engine.RunSeconds(1f);
        Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(menuStep.LevelSelect, MenuController.Instance.currentMenuStep);

        // Up goes back to level 0, which is open, and Return loads level_Z0L0.
        MenuScene.Tap(KeyCode.UpArrow);
        MenuScene.Tap(KeyCode.Return);
        Engine.RunSeconds(1f);
        Assert.Equal("level_Z0L0", SceneManager.GetActiveScene().name);
        Assert.Equal(menuStep.GamePlay, MenuController.Instance.currentMenuStep);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void BackFromLevelsAndZonesReturnsToTheLogo()
    {
        MenuScene.Start();
        // Opens zone 0's levels directly, without stepping through the logo and the zones.
        MenuScene.main.OnShowLevels(0);
        Engine.RunSeconds(0.3f);
        MenuScene.main.ZoneLevelController.OnShowAllLevelHints();
        // Space closes the hints and backs out to the zones in one step, and a second Space
        // returns to the logo.
        MenuScene.Tap(KeyCode.Space);
        Assert.Equal(menuStep.ZoneSelect, MenuController.Instance.currentMenuStep);
        Assert.False(MenuScene.main.ZoneLevelController.isHelperTasksVisible);
        MenuScene.Tap(KeyCode.Space);
        Assert.Equal(menuStep.MainMenu, MenuController.Instance.currentMenuStep);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void CompletionPanelShowsTheLevelsTimeTasksAndPercent()
    {
        MenuScene.Start();
        MenuController menu = MenuController.Instance;
        menu.currentZoneIndex = 0;
        menu.currentLevelIndex = 0;
        // The time of 75.25 seconds is shown as 01:15:250, that is 1 minute, 15 seconds and 250
        // milliseconds.
        menu.OnShowLevelCompleted(75.25f, 0, 2);
        // Two seconds let the progress animation count up to its final value.
        Engine.RunSeconds(2f);

        Assert.Equal(menuStep.GameCompleted, menu.currentMenuStep);
        Assert.Equal("01:15:250", menu.Get<TextMeshProUGUI>("completedTotalTimeText").text);
        Assert.Equal("66%", menu.Get<TextMeshProUGUI>("completedOverallText").text);
        Assert.Equal("0/1", menu.Get<TextMeshProUGUI>("completedSideTaskText").text);
        LevelCompletedAnim anim = menu.Get<LevelCompletedAnim>("completedAnim");
        // The animation stops at 66, and the fill is that number over 100, 0.66.
        Assert.Equal(66, anim.currentProgress);
        Assert.Equal("66%", anim.Get<TextMeshProUGUI>("progressText").text);
        Assert.Equal(0.66f, anim.Get<Image>("progressFill").fillAmount, 3);

        // Leaving the panel resets the animation's text to 0% and its fill to 0.
        menu.OnExitLevelCompleted();
        Assert.Equal("0%", anim.Get<TextMeshProUGUI>("progressText").text);
        Assert.Equal(0f, anim.Get<Image>("progressFill").fillAmount);
        Assert.Empty(Engine.Exceptions);
    }
}
