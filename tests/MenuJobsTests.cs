// The program's menu jobs (issue 10): the start's managers (J01), level loading (J03), the wishlist overlay (J13),
// and the main-menu (J02) and pause-controls (J05) rules the menu tests leave.
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Tests of the menu controller's loading, the wishlist overlay, the main buttons and the pause
/// controls, run on MenuScene and PopupLevel.
/// </summary>
public class MenuJobsTests
{
    [Fact]
    public void TheMainMenuManagersWakeAndTheMenuPlaysItsMusic()
    {
        SceneKit.Fresh();
        MenuScene.Managers();
        // A 60-second clip is registered as the MainMenu track, so the test can check that it is
        // the one playing.
        var track = new AudioClip("menu", 60f);
        AudioManager.instance.musicList.Add(new AudioManager.GlobalMusic { clip = track, type = MusicType.MainMenu });
        // These two managers are made here so the test can check that the very same objects became
        // the singletons.
        var localization = SceneKit.Make<LocalizationManager>().Activate();
        var levels = SceneKit.Make<LevelDataManager>().Activate();
        var main = SceneKit.Make<MenuMain>();
        main.mainParticleC = new GameObject("Particles").AddComponent<ParticleSystem>();
        main.canvasMain = MenuScene.UI("Canvas").GetComponent<RectTransform>();
        // With a canvas 1080 high, the zone buttons are expected one full canvas height below
        // centre, at (0, -1080).
        main.canvasMain.sizeDelta = new Vector2(1920, 1080);
        main.ZoneButtonHolder = MenuScene.UI("ZoneButtons");
        main.CameraHolder = new GameObject("CameraHolder").transform;
        main.Activate();
        Engine.RunSeconds(0.5f);

        Assert.Same(localization, LocalizationManager.instance);
        Assert.Same(levels, LevelDataManager.instance);
        Assert.Same(main, MenuController.Instance._menuMain);
        Assert.NotNull(Globals.Instance);
        Assert.NotNull(InputController.Instance);
        Assert.NotNull(SettingsController.Instance);
        // Progress holds one entry for each level that the level data lists for zone 0.
        Assert.Equal(levels.OnGetZoneLevelCount(0), GameProgress.Instance.listOfLevels.Count);
        Assert.Equal(menuStep.MainMenu, MenuController.Instance.currentMenuStep);
        Assert.Equal("Add to your wishlist", MenuScene.alpha.Get<TextMeshProUGUI>("wishlistText").text);
        Assert.Equal(new Vector2(0, -1080), main.ZoneButtonHolder.GetComponent<RectTransform>().anchoredPosition);
        AudioSource music = AudioManager.instance.Get<AudioSource>("musicSource");
        Assert.Same(track, music.clip);
        Assert.True(music.isPlaying && music.loop);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ALevelLoadsBehindTheLoadingScreenAndRequestsDuringItAreDropped()
    {
        MenuScene.Start();
        MenuController menu = MenuController.Instance;
        // Only the first request, for zone 0 level 2, takes effect. The three that follow in the
        // same frame are dropped, so the load ends in level_Z0L2.
        menu.OnLoadLevel(0, 2);
        menu.OnLoadLevel(0, 3);
        menu.OnLoadMainMenu();
        menu.OnReLoadLevel();
        Engine.Step();
        Assert.True(menu.LoadingScreen.activeSelf);
        Assert.Equal(menuStep.GamePlay, menu.currentMenuStep);
        // The old scene stays active while the loading screen is up.
        Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);

        // Keys do nothing while the screen is shown.
        MenuScene.Tap(KeyCode.Escape);
        Assert.Equal(menuStep.GamePlay, menu.currentMenuStep);
        // One second is enough for the load to finish and the screen to close.
        Engine.RunSeconds(1f);
        Assert.Equal("level_Z0L2", SceneManager.GetActiveScene().name);
        Assert.Equal(2, menu.currentLevelIndex);
        Assert.False(menu.LoadingScreen.activeSelf);
        // MenuMain went with the old scene, while the kept managers and the overlay survive the
        // load.
        Assert.True(MenuScene.main == null);
        Assert.True(menu != null && GameProgress.Instance != null && AudioManager.instance != null && MenuScene.alpha != null);

        // Back to the menu, which opens on zone 0's levels.
        menu.OnLoadMainMenu();
        Engine.RunSeconds(1f);
        Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(menuStep.MainMenu, menu.currentMenuStep);
        // After returning to the menu, the zone shown is zone 0.
        Assert.Equal(0, Globals.Instance.showZoneIDLevels);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheWishlistArrowFollowsTheMenuStepsAndTheButtonOpensTheStorePage()
    {
        MenuScene.Start();
        AlphaCanvas alpha = MenuScene.alpha;
        var arrow = alpha.Get<CanvasGroup>("wishlistCanvas");
        Engine.RunSeconds(0.3f);
        // After 0.3 s the first-launch image is hidden.
        Assert.False(alpha.firstLaunchImage.gameObject.activeSelf);

        MenuController.Instance.currentMenuStep = menuStep.GamePlay;
        Engine.RunSeconds(0.3f);
        Assert.Equal(0f, arrow.alpha);
        // In GamePlay the arrow fades out and the rect moves to the hide vector (0, -100) that
        // MenuScene.Managers set.
        Assert.Equal(new Vector2(0, -100), alpha.Get<RectTransform>("wishlistRect").anchoredPosition);
        // The fades run while the game is paused.
        Time.timeScale = 0;
        MenuController.Instance.currentMenuStep = menuStep.GamePause;
        Engine.RunSeconds(0.3f);
        // With timeScale at 0, the arrow still reaches full alpha within 0.3 s.
        Assert.Equal(1f, arrow.alpha);
        Time.timeScale = 1;
        MenuController.Instance.currentMenuStep = menuStep.GameKeypad;
        Engine.RunSeconds(0.3f);
        MenuController.Instance.currentMenuStep = menuStep.GameCompleted;
        Engine.RunSeconds(0.3f);
        Assert.Equal(0f, arrow.alpha);
        // After GameKeypad and then GameCompleted, the arrow is hidden and the rect sits at the
        // visible vector (0, 10).
        Assert.Equal(new Vector2(0, 10), alpha.Get<RectTransform>("wishlistRect").anchoredPosition);

        alpha.OnOpenSteamPage();
        // Exactly one URL was opened.
        Assert.Single(Application.OpenedUrls);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void MainButtonsWrapAnswerThePointerExitAndClearTheData()
    {
        MenuScene.Start();
        MenuMain main = MenuScene.main;
        // Each main button gets a hover listener that selects it, which is what the pointer step
        // below relies on.
        foreach (SimpleButton button in main.mainButtonList)
        {
            button.onOver = new InputButton();
            button.onOver.AddListener(main.OnSelectMainButton);
        }
        // From button 0, Up wraps to the last button, index 2, and Down wraps back to 0.
        MenuScene.Tap(KeyCode.UpArrow);
        Assert.True(main.mainButtonList[2].colorFadeIn);
        MenuScene.Tap(KeyCode.DownArrow);
        Assert.True(main.mainButtonList[0].colorFadeIn);
        Assert.False(main.mainButtonList[2].colorFadeIn);

        // A locked zone is refused.
        main.OnShowZones();
        // Zone 1 is locked, so asking for its levels leaves the step at ZoneSelect.
        main.OnShowLevels(1);
        Engine.RunSeconds(0.5f);
        Assert.Equal(menuStep.ZoneSelect, MenuController.Instance.currentMenuStep);
        main.OnShowMainLogo();
        Engine.RunSeconds(0.5f);

        // Saving zone 0, level 0 writes the key LvlData_Z0L0, and clearing the data deletes it.
        GameProgress.Instance.OnSaveProgress(0, 0, true, 1);
        Assert.True(PlayerPrefs.HasKey("LvlData_Z0L0"));
        main.OnClearAllData();
        Assert.False(PlayerPrefs.HasKey("LvlData_Z0L0"));
        // The zone and level lists show fresh progress at once.
        MenuScene.Tap(KeyCode.Return);
        // Return opens the zones, and zone 0 shows 0 completed at once.
        Assert.Equal("0/" + LevelDataManager.instance.OnGetZoneLevelCount(0), main.ZoneController.possibleZones[0].levelsText.text);
        MenuScene.Tap(KeyCode.Return);
        // Return again opens the levels, where level 1 is locked again.
        Assert.True(main.ZoneLevelController.possibleLevels[1].lockedHolder.activeSelf);
        // Two Escapes lead back out to the main buttons.
        MenuScene.Tap(KeyCode.Escape);
        MenuScene.Tap(KeyCode.Escape);

        // The pointer over exit, then accept, quits.
        PopupLevel.Hover(main.mainButtonList[2]);
        Assert.True(main.mainButtonList[2].colorFadeIn);
        MenuScene.Tap(KeyCode.Return);
        Assert.True(Application.QuitRequested);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ThePauseControlsRebindAnActionToTheNextKey()
    {
        PopupLevel.Start();
        MenuController menu = PopupLevel.menu;
        // After Escape, Up and Right, the controls header reads Keyboard. Down then puts the
        // yellow highlight on control part 2.
        PopupLevel.Tap(KeyCode.Escape);
        PopupLevel.Tap(KeyCode.UpArrow);
        PopupLevel.Tap(KeyCode.RightArrow);
        Assert.Equal("Keyboard", menu.headerControllerType.text);
        PopupLevel.Tap(KeyCode.DownArrow);
        Assert.Equal(Color.yellow, menu.controlParts[2].selectImage.color);

        PopupLevel.Tap(KeyCode.Return);
        // Return on that row opens the assign panel and waits for a key.
        Assert.True(menu.assignPanel.activeSelf);
        // Escape, pressed now, is the new key: it does not resume.
        PopupLevel.Tap(KeyCode.Escape);
        Engine.RunSeconds(0.3f);
        Assert.False(menu.assignPanel.activeSelf);
        Assert.Equal(menuStep.GamePause, menu.currentMenuStep);
        // The action rebound this way is Jump.
        Assert.Equal("Escape", InputController.OnGetKeyboardKeyAssigned(KeyFunction.Jump));
        Assert.Empty(Engine.Exceptions);
    }
}
