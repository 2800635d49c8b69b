// The level's popups (issue 10): pause (J06), level failed (J08) and keypad (J09), by keys and by pointer.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>A level as the game holds it: the kept managers with MenuController's popups, one frame run in GamePlay.</summary>
static class PopupLevel
{
    /// <summary>
    /// Start fills this from MenuController.Instance after MenuScene.Managers has run. It is
    /// static, so a test reads it only after its own Start call, which gives it the controller
    /// built for that test.
    /// </summary>
    public static MenuController menu;

    /// <summary>A UI object kept under MenuController, as its popups are.</summary>
    static GameObject UI(string name) { var go = MenuScene.UI(name); go.transform.SetParent(menu.transform, false); return go; }
    /// <summary>
    /// The object takes the component's type name, so repeated calls such as
    /// UI&lt;TextMeshProUGUI&gt;() make several objects with one name. The code keeps the returned
    /// references and never looks them up by name.
    /// </summary>
    static T UI<T>() where T : Component => UI(typeof(T).Name).AddComponent<T>();

    /// <summary>A grid of buttons whose pointer events reach MenuController as the scene wires them.</summary>
    static void Buttons(List<SimpleButton> list, int rows, int cols, UnityAction<int, int> over, UnityAction<int, int> click)
    {
        // Buttons are added row by row, so a button's list index is r * cols + c: in the 4 by 3
        // keypad, row 1 column 1 is index 4 and row 3 column 1 is index 10.
        for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
            {
                var b = UI<SimpleButton>();
                b.mainIndex = r; b.subIndex = c; b.onOver = new InputButton(); b.onClick = new InputButton();
                b.onOver.AddListener(over);
                b.onClick.AddListener(click);
                list.Add(b);
            }
    }

    public static void Start()
    {
        SceneKit.Fresh();
        SceneManager.SetStartScene("level_Z0L0");
        MenuScene.Managers();
        menu = MenuController.Instance;
        // Each popup and panel starts inactive and is handed to the controller under its own name
        // through Set. The tests read them back as menu.PausePopup, menu.LevelFailed,
        // menu.panelSound and so on, to check activeSelf and localScale.
        foreach (string f in new[] { "PausePopup", "LevelFailed", "LevelKeypad", "panelSound", "panelControls", "assignPanel" }) { var popup = UI(f); popup.SetActive(false); menu.Set(f, popup); }
        menu.headerControllerType = UI<TextMeshProUGUI>();
        menu.assignButtonName = UI<TextMeshProUGUI>();
        menu.keypadTextHolder = UI<TextMeshProUGUI>();
        // Yellow is the selection colour, so the sound test can tell which cell is selected by
        // comparing the cell's selectImage colour with Color.yellow.
        menu.selectedButton = Color.yellow;
        // Five pause buttons sit in one column, and their listeners drop the sub-index. The tests
        // use index 2 as resume, where the selection starts, 1 and 0 as the controls and sound
        // entries above it, 3 as restart and 4 as the return to the main menu.
        Buttons(menu.pauseButtons, 5, 1, (m, s) => menu.OnSelectPauseButton(m), (m, s) => menu.OnActivatePauseButton(m));
        // Index 0 is restart and index 1 is exit, the button Down moves to first in the
        // level-failed test.
        Buttons(menu.gameOverButtons, 2, 1, (m, s) => menu.OnSelectGameOverButton(m), (m, s) => menu.OnActivateGameOverButton(m));
        Buttons(menu.gameCompletedButtons, 1, 1, (m, s) => menu.OnSelectGameCompletedButton(m), (m, s) => menu.OnActivateGameCompletedButton(m));
        // The keypad listeners take both indices. In list order the twelve buttons are 1-9,
        // backspace, 0 and an unused key, matching the keyData built in PopupTests.Keypad.
        Buttons(menu.gameKeypadButtons, 4, 3, menu.OnSelectKeypadButton, menu.OnActivateKeypadFromKey);
        // Sound cells sit in columns 1 and 2 of three rows, with no column 0, so soundParts runs
        // (0,1), (0,2), (1,1) and on. This makes soundParts[0] the master row's decrease cell and
        // soundParts[1] its increase cell.
        for (int r = 0; r < 3; r++)
            for (int c = 1; c < 3; c++)
            {
                var cell = UI<SettingButton>();
                cell.mainIndex = r; cell.subIndex = c; cell.overrideCategory = "sound";
                // The same Image is both the cell's selectImage and the zone's. Hover and Click on
                // soundParts[i].selectImage therefore reach the SettingButton on that object, and
                // the selection colour is read from that Image.
                menu.soundParts.Add(new GameSettings.SoundZones { mainIndex = r, subIndex = c, textField = UI<TextMeshProUGUI>(), selectImage = cell.selectImage = cell.gameObject.AddComponent<Image>() });
            }
        foreach (var (row, sub, func) in new[] { (0, 1, KeyFunction.Null), (0, 2, KeyFunction.Null), (1, 1, KeyFunction.Jump), (2, 1, KeyFunction.Null) })
        {
            var cell = UI<SettingButton>();
            menu.controlParts.Add(new GameSettings.ControlZones { mainIndex = row, subIndex = sub, func = func, selectImage = cell.selectImage = cell.gameObject.AddComponent<Image>() });
        }
        // An active camera lets the restart tests see a reload, since after one
        // GameCamera.Instance is expected to be null.
        SceneKit.Make<GameCamera>().Limits().Activate();
        GameLogic.IsInputEnabled = true;
        // Input is enabled and the step is already GamePlay when the single frame runs, so the
        // first Escape a test taps is expected to open the pause popup.
        menu.currentMenuStep = menuStep.GamePlay;
        Engine.Step();
    }

    /// <summary>
    /// Each tap is followed by 0.3 seconds of frames. The tests count on that being long enough for
    /// a popup to finish opening to a scale of one or to finish closing.
    /// </summary>
    public static void Tap(KeyCode key) { SceneKit.Tap(key); Engine.RunSeconds(0.3f); }
    /// <summary>Pointer events as the event system sends them to the handlers on the object.</summary>
    public static void Click(Component button) { foreach (var h in button.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData(null)); }
    public static void Hover(Component button) { foreach (var h in button.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(new PointerEventData(null)); }
}

public class PopupTests
{
    [Fact]
    public void StopBackPausesTheLevelAndResumesIt()
    {
        PopupLevel.Start();
        MenuController menu = PopupLevel.menu;

        PopupLevel.Tap(KeyCode.Escape);
        Assert.Equal(menuStep.GamePause, menu.currentMenuStep);
        // The assertions expect the popup to reach full scale within the 0.3 seconds of Tap, even
        // though timeScale is now 0.
        Assert.Equal(0f, Time.timeScale);
        Assert.False(GameLogic.IsMoveInputEnabled);
        Assert.Equal(Vector3.one, menu.PausePopup.transform.localScale);

        PopupLevel.Tap(KeyCode.Escape);
        Assert.Equal(menuStep.GamePlay, menu.currentMenuStep);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(GameLogic.IsMoveInputEnabled);
        Assert.False(menu.PausePopup.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PausePanelsOpenAndChangeByKeysAndPointer()
    {
        PopupLevel.Start();
        MenuController menu = PopupLevel.menu;
        PopupLevel.Tap(KeyCode.Escape);

        // Moving over a pause button previews its panel: up from resume is controls, up again is sound.
        PopupLevel.Tap(KeyCode.UpArrow);
        Assert.True(menu.panelControls.activeSelf);
        PopupLevel.Tap(KeyCode.UpArrow);
        Assert.True(menu.panelSound.activeSelf);
        Assert.False(menu.panelControls.activeSelf);

        // Right enters the sound rows on the master row's decrease cell; accept lowers the volume one step.
        PopupLevel.Tap(KeyCode.RightArrow);
        Assert.Equal(Color.yellow, menu.soundParts[0].selectImage.color);
        // The label is expected to read the lowered value with "%" appended, built the same way
        // the assertion builds it.
        float master = SettingsController.Instance.OnGetSoundVolume(SoundVolumeType.Master);
        PopupLevel.Tap(KeyCode.Return);
        float lowered = SettingsController.Instance.OnGetSoundVolume(SoundVolumeType.Master);
        Assert.True(lowered < master);
        Assert.Equal(lowered + "%", menu.soundParts[0].textField.text);

        // The pointer on the increase cell raises it back.
        PopupLevel.Hover(menu.soundParts[1].selectImage);
        PopupLevel.Click(menu.soundParts[1].selectImage);
        Assert.Equal(master, SettingsController.Instance.OnGetSoundVolume(SoundVolumeType.Master));

        // Left from the decrease cell leaves the rows: down moves the pause buttons again.
        PopupLevel.Tap(KeyCode.LeftArrow);
        // The first Left moves from the increase cell back to the decrease cell, and the second
        // leaves the rows. Down then goes from sound at index 0 to controls at index 1.
        PopupLevel.Tap(KeyCode.LeftArrow);
        PopupLevel.Tap(KeyCode.DownArrow);
        Assert.True(menu.panelControls.activeSelf);

        // The pointer on resume closes the menu.
        PopupLevel.Hover(menu.pauseButtons[2]);
        Assert.False(menu.panelControls.activeSelf);
        PopupLevel.Click(menu.pauseButtons[2]);
        Engine.RunSeconds(0.3f);
        Assert.Equal(menuStep.GamePlay, menu.currentMenuStep);
        Assert.False(menu.PausePopup.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PauseRestartsTheLevelByKeysAndReturnsToTheMainMenuByPointer()
    {
        PopupLevel.Start();
        MenuController menu = PopupLevel.menu;
        PopupLevel.Tap(KeyCode.Escape);
        PopupLevel.Tap(KeyCode.DownArrow);
        PopupLevel.Tap(KeyCode.Return);
        Engine.RunSeconds(1f);
        // The camera made in Start is gone after the reload, which is how the test knows the level
        // was loaded again. timeScale is back to 1 after the pause.
        Assert.True(GameCamera.Instance == null);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(menuStep.GamePlay, menu.currentMenuStep);

        PopupLevel.Tap(KeyCode.Escape);
        PopupLevel.Click(menu.pauseButtons[4]);
        Engine.RunSeconds(1f);
        Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(menuStep.MainMenu, menu.currentMenuStep);
        Assert.False(menu.PausePopup.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ThePlayerInAGoalZoneFailsTheLevelAndTheKeysRestartIt()
    {
        PopupLevel.Start();
        MenuController menu = PopupLevel.menu;
        var zone = SceneKit.Make<TrigerTouch>();
        zone.AudioImpact = zone.gameObject.AddComponent<AudioSource>();
        zone.Activate();
        var box = new GameObject("Box").AddComponent<BoxCollider>();
        var player = new GameObject("Player") { tag = "Player" }.AddComponent<CapsuleCollider>();
        Engine.Step();

        // Only the player fails the level.
        zone.gameObject.SendMessage("OnTriggerEnter", box);
        Assert.False(menu.LevelFailed.activeSelf);
        zone.gameObject.SendMessage("OnTriggerEnter", player);
        Engine.RunSeconds(0.3f);
        Assert.Equal(menuStep.GameOver, menu.currentMenuStep);
        Assert.Equal(Vector3.one, menu.LevelFailed.transform.localScale);

        // Down and up move between exit and restart; accept on restart loads the level again.
        PopupLevel.Tap(KeyCode.DownArrow);
        Assert.True(menu.gameOverButtons[1].fadeIn);
        PopupLevel.Tap(KeyCode.UpArrow);
        Assert.True(menu.gameOverButtons[0].fadeIn);
        Assert.False(menu.gameOverButtons[1].fadeIn);
        PopupLevel.Tap(KeyCode.Return);
        Engine.RunSeconds(1f);
        Assert.True(GameCamera.Instance == null);
        Assert.Equal(menuStep.GamePlay, menu.currentMenuStep);
        Assert.False(menu.LevelFailed.activeSelf);

        // A second failure opens the popup again; the pointer on exit goes to the main menu.
        menu.OnShowLevelFailed();
        Engine.RunSeconds(0.3f);
        Assert.True(menu.LevelFailed.activeSelf);
        PopupLevel.Click(menu.gameOverButtons[1]);
        Engine.RunSeconds(1f);
        Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
        Assert.False(menu.LevelFailed.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    static Keypad Keypad(bool custom)
    {
        var pad = SceneKit.Make<Keypad>();
        pad.Set("maxSymbols", 4).Set("customCodeAssign", custom);
        pad.onCallback = new UnityEvent();
        // One clip serves as the press, wrong and correct sounds. The loop below adds eleven
        // entries: i below 9 gives "1" to "9", i = 9 gives the "-" of backspace and i = 10 gives
        // "0", so button index 11 gets no entry.
        pad.keyPress = pad.keyWrong = pad.keyCorrect = new AudioClip("key", 0.1f);
        // The grid's buttons in list order: 1-9, then backspace, 0 and an unused key.
        for (int i = 0; i < 11; i++) pad.keyData.Add(new Keypad.KeypadValue { index = i, str = i < 9 ? (i + 1).ToString() : i == 9 ? "-" : "0" });
        return pad.Activate();
    }

    [Fact]
    public void TheRightCodeByPointerOpensTheKeypadsCallbackAndCloses()
    {
        PopupLevel.Start();
        MenuController menu = PopupLevel.menu;
        Keypad pad = Keypad(true);
        var wall = new GameObject("Wall").AddComponent<TextMeshPro>();
        pad.Set("wallTextField", wall);
        pad.OnAssignCustomCode(new List<int> { 3, 0, 7, 1 });
        Assert.Equal("3071", wall.text);
        int calls = 0;
        pad.onCallback.AddListener(() => calls++);
        Engine.Step();

        pad.OnOpenKeypad();
        Engine.RunSeconds(0.3f);
        Assert.Equal(menuStep.GameKeypad, menu.currentMenuStep);
        Assert.False(GameLogic.IsInputEnabled);
        Assert.True(menu.gameKeypadButtons[4].fadeIn);

        // Indices 2, 10, 6 and 0 are the keys 3, 0, 7 and 1 in the grid order built by Keypad.
        foreach (int key in new[] { 2, 10, 6, 0 }) PopupLevel.Click(menu.gameKeypadButtons[key]);
        Assert.Equal("3 0 7 1", menu.keypadTextHolder.text);
        // The full code shows at once but the callback waits. After 0.5 seconds it has run once
        // and play has resumed, and the popup is gone only 0.3 seconds after that.
        Assert.Equal(0, calls);
        Engine.RunSeconds(0.5f);
        Assert.Equal(1, calls);
        Assert.Equal(menuStep.GamePlay, menu.currentMenuStep);
        Assert.True(GameLogic.IsInputEnabled);
        Engine.RunSeconds(0.3f);
        Assert.False(menu.LevelKeypad.activeSelf);

        // Once solved the keypad does not open again.
        pad.OnOpenKeypad();
        Assert.Equal(menuStep.GamePlay, menu.currentMenuStep);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void KeypadKeysTypeEraseClearAWrongCodeAndCancel()
    {
        PopupLevel.Start();
        MenuController menu = PopupLevel.menu;
        Keypad pad = Keypad(false);
        string code = pad.Get<string>("combination");
        Assert.Matches("^[0-9] [0-9] [0-9] [0-9]$", code);
        Engine.Step();
        pad.OnOpenKeypad();
        Engine.RunSeconds(0.3f);

        // Accept types the selected key (5); right wraps from the last column to the first (4).
        PopupLevel.Tap(KeyCode.Return);
        // Two Rights are needed: the first goes from 5 to 6 in the last column and the second
        // wraps round to 4. Places not yet typed show "-".
        PopupLevel.Tap(KeyCode.RightArrow);
        PopupLevel.Tap(KeyCode.RightArrow);
        PopupLevel.Tap(KeyCode.Return);
        Assert.Equal("5 4 - -", menu.keypadTextHolder.text);
        // Down twice reaches backspace, below 4.
        PopupLevel.Tap(KeyCode.DownArrow);
        // From 4 in row 1, the first Down goes to 7 and the second to backspace at index 9, so
        // Return erases the 4.
        PopupLevel.Tap(KeyCode.DownArrow);
        PopupLevel.Tap(KeyCode.Return);
        Assert.Equal("5 - - -", menu.keypadTextHolder.text);

        // A full wrong code blinks and clears.
        string wrong = code == "5 1 1 1" ? "5 2 2 2" : "5 1 1 1";
        // Substring(2) drops the typed "5 " and the spaces are removed. Then digit - '1' gives the
        // grid index: '1' becomes 0 and '2' becomes 1. This works only for 1-9, since 0 sits at
        // index 10.
        foreach (char digit in wrong.Substring(2).Replace(" ", "")) PopupLevel.Click(menu.gameKeypadButtons[digit - '1']);
        Assert.Equal(wrong, menu.keypadTextHolder.text);
        Engine.RunSeconds(0.5f);
        Assert.Equal("- - - -", menu.keypadTextHolder.text);
        Assert.Equal(menuStep.GameKeypad, menu.currentMenuStep);

        // Cancel closes it; it opens again while unsolved.
        PopupLevel.Tap(KeyCode.Space);
        Assert.Equal(menuStep.GamePlay, menu.currentMenuStep);
        Assert.True(GameLogic.IsInputEnabled);
        Assert.False(menu.LevelKeypad.activeSelf);
        pad.OnOpenKeypad();
        Assert.Equal(menuStep.GameKeypad, menu.currentMenuStep);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheCompletedPanelClosesToTheMainMenuByKeysAndByPointer()
    {
        PopupLevel.Start();
        MenuController menu = PopupLevel.menu;
        menu.OnShowLevelCompleted(10f, 0, 1);
        Engine.RunSeconds(1.5f);
        PopupLevel.Tap(KeyCode.Return);
        Engine.RunSeconds(1f);
        Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
        Assert.False(menu.LevelCompleted.activeSelf);

        menu.OnShowLevelCompleted(10f, 0, 1);
        Engine.RunSeconds(1.5f);
        // The second run uses the pointer. Hovering highlights the button, and clicking hides the
        // panel and shows the loading screen at once, before any frame runs.
        PopupLevel.Hover(menu.gameCompletedButtons[0]);
        Assert.True(menu.gameCompletedButtons[0].fadeIn);
        PopupLevel.Click(menu.gameCompletedButtons[0]);
        Assert.False(menu.LevelCompleted.activeSelf);
        Assert.True(menu.LoadingScreen.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }
}
