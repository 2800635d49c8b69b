// Rules under settings (J04), progress (J10) and localisation (J11) that the issue 7 and 8 tests leave (issue 10).
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

/// <summary>
/// Each test starts from SceneKit.Fresh, and most then call Engine.Reset and put
/// Application.persistentDataPath back to the folder noted at the start. The second start therefore
/// reads the files the first one wrote, as a new launch would.
/// </summary>
public class MetaRulesTests
{
    /// <summary>
    /// The audio manager gets its own mixer and is activated before the settings controller. That
    /// way the volumes the settings load have a mixer to land in. The single Engine.Step lets both
    /// start up before the caller asserts anything.
    /// </summary>
    static SettingsController Settings()
    {
        var audio = SceneKit.Make<AudioManager>();
        audio.soundMixer = new AudioMixer();
        audio.Activate();
        var settings = SceneKit.Make<SettingsController>().Activate();
        Engine.Step();
        return settings;
    }

    /// <summary>
    /// Reads an exposed mixer parameter through the AudioManager singleton and returns whatever
    /// GetFloat wrote into value. The success flag of GetFloat is not looked at.
    /// </summary>
    static float Mixer(string name) { AudioManager.instance.soundMixer.GetFloat(name, out float value); return value; }

    [Fact]
    public void VolumesStepToSilenceStayThereAndComeBackAtTheNextStart()
    {
        SceneKit.Fresh();
        string saves = Application.persistentDataPath;
        SettingsController settings = Settings();
        var steps = new List<float>();
        // Starting from the default of 100, each call lowers music by one step and returns the new
        // volume. The six results 80, 60, 40, 20, 0, 0 show a step of 20 and a floor of 0 that
        // further presses do not pass.
        for (int i = 0; i < 6; i++) steps.Add(settings.OnChangeSoundVolume(SoundVolumeType.Music, -1));
        Assert.Equal(new List<float> { 80, 60, 40, 20, 0, 0 }, steps);
        // The shown points map volume to mixer decibels: volume 0 gives -80 here, 20 gives -20
        // after the restart, and MasterVol at its untouched 100 gives 0.
        Assert.Equal(-80f, Mixer("MusicVol"));
        // One step up from silence returns 20, and that is the value the restart below must find
        // saved.
        Assert.Equal(20f, settings.OnChangeSoundVolume(SoundVolumeType.Music, 1));

        Engine.Reset();
        Application.persistentDataPath = saves;
        settings = Settings();
        Assert.Equal(-20f, Mixer("MusicVol"));
        Assert.Equal(0f, Mixer("MasterVol"));
        Assert.Equal(20f, settings.OnGetSoundVolume(SoundVolumeType.Music));

        // A broken file leaves the defaults and is only reported.
        File.WriteAllText(saves + "/settings", "{ broken");
        Engine.Reset();
        Application.persistentDataPath = saves;
        Assert.Equal(100f, Settings().OnGetSoundVolume(SoundVolumeType.Music));
        // Exceptions is checked last, so a throw from either start, including the load of the
        // broken file, fails the test.
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>The outfit MenuController holds; the pumpkin head object.</summary>
    static GameObject Pumpkin()
    {
        var menu = SceneKit.Make<MenuController>().Activate();
        var pumpkin = new GameObject("Pumpkin");
        // The outfit is a child of the menu's transform. Both head objects are handed to it before
        // Activate, so they are in place when Engine.Step runs its start-up.
        SceneKit.Make<PlayerOutfit>("Outfit", menu.transform).Set("RobotHead", new GameObject("Robot")).Set("PumkinHead", pumpkin).Activate();
        Engine.Step();
        return pumpkin;
    }

    [Fact]
    public void ThePumpkinHeadShowsOnceAppliedAndAtTheNextStart()
    {
        SceneKit.Fresh();
        string saves = Application.persistentDataPath;
        SettingsController settings = Settings();
        GameObject pumpkin = Pumpkin();
        Assert.False(pumpkin.activeSelf);
        // Asking for the label of the "on" choice only returns the localised text. The head stays
        // hidden until the change is applied.
        Assert.Equal(LocalizationManager.OnGetValue("MAIN_ON"), settings.OnGetPumpkinStr(true));
        Assert.False(pumpkin.activeSelf);
        // OnChangeOther is what applies the pumpkin choice, both to the visible head and, as the
        // restart shows, to the saved settings.
        settings.OnChangeOther();
        Assert.True(pumpkin.activeSelf);

        Engine.Reset();
        Application.persistentDataPath = saves;
        Settings();
        // Settings() runs before Pumpkin() here, so the loaded choice is already set when the
        // outfit starts and shows the head with no further call.
        Assert.True(Pumpkin().activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ProgressKeepsTheBestCountItemsAndRobotsAcrossARestartAndResets()
    {
        SceneKit.Fresh();
        string saves = Application.persistentDataPath;
        // The throw flag is written to PlayerPrefs before GameProgress starts and is read back as
        // userKnowHowToThrow. The side-move flag is never set, so it reads 0.
        PlayerPrefs.SetInt("UserKnowThrow", 1);
        SceneKit.Make<MenuController>().Activate().currentLevelIndex = 1;
        var progress = SceneKit.Make<GameProgress>().Activate();
        Engine.Step();
        Assert.Equal(1, progress.userKnowHowToThrow);
        Assert.Equal(0, progress.userKnowHowToSideMove);

        // A worse replay keeps the best count; a level saved as not completed locks the next again.
        progress.OnSaveProgress(0, 0, true, 3);
        progress.OnSaveProgress(0, 0, true, 1);
        Assert.Equal(3, progress.listOfLevels[0].compltedTasks);
        // Saving level 0 as not completed makes level 1 unavailable again. The next call completes
        // it once more, so the restart below can check that level 1 reopens.
        progress.OnSaveProgress(0, 0, false);
        Assert.False(progress.isLevelAvailable(0, 1));
        progress.OnSaveProgress(0, 0, true);

        // A special item counts once; the robot saved is read by level.
        progress.OnItemSpecialCollected(0, 1, 7);
        // The second report of item 7 in zone 0, level 1 must not count again. After the restart
        // the secrets text of that level begins with "1/".
        progress.OnItemSpecialCollected(0, 1, 7);
        progress.OnSaveRobot(0, 1);
        Assert.True(progress.didSaveRobot(0, 1));
        Assert.False(progress.didSaveRobot(0, 0));
        // A level index past the end answers false rather than throwing, as the empty Exceptions
        // list at the end confirms.
        Assert.False(progress.didSaveRobot(0, 99));

        Engine.Reset();
        Application.persistentDataPath = saves;
        var again = SceneKit.Make<GameProgress>().Activate();
        Engine.Step();
        // The list length read back from disk is kept so that the reset below can be checked for
        // not appending a second copy of every level.
        int levels = again.listOfLevels.Count;
        Assert.True(again.isItemSpecialCollected(0, 1, 7));
        Assert.StartsWith("1/", again.OnGetLevelSecretsInfo(0, 1));
        Assert.True(again.didSaveRobot(0, 1));
        Assert.True(again.isLevelAvailable(0, 1));
        Assert.Equal(1, again.OnGetZoneCompletedLevels(0));
        // These totals come from the saved state: one completed level in zone 0, and the best
        // count of 3 kept from the two saves of level 0.
        Assert.Equal(3, again.OnGetZoneTasksCompleted(0));

        // Clearing empties every record; a reset reads the records again without doubling the list.
        again.OnClearProgress();
        again.OnResetProgress();
        Assert.Equal(levels, again.listOfLevels.Count);
        Assert.Equal(0, again.listOfLevels[0].compltedTasks);
        Assert.False(again.isLevelAvailable(0, 1));
        Assert.False(again.didSaveRobot(0, 1));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void LabelsTakeTheLanguagesFontPerStyleAndTheLanguageCycles()
    {
        SceneKit.Fresh();
        // ENG has a game entry with a material and an outline entry without one. RU has only a
        // game entry, which is what lets the test see the font change with the language.
        TMP_FontAsset game = new TMP_FontAsset(), outline = new TMP_FontAsset(), russian = new TMP_FontAsset();
        Material glow = new Material((Shader)null), own = new Material((Shader)null);
        var eng = new LocalizationManager.LanguageSettings { lang = "ENG" };
        eng.listOfData.Add(new LocalizationManager.LanguageFontSettings { fontStyle = LanguageFontStyle.game, font = game, material = glow });
        eng.listOfData.Add(new LocalizationManager.LanguageFontSettings { fontStyle = LanguageFontStyle.outline, font = outline });
        var ru = new LocalizationManager.LanguageSettings { lang = "RU" };
        ru.listOfData.Add(new LocalizationManager.LanguageFontSettings { fontStyle = LanguageFontStyle.game, font = russian });
        SceneKit.Make<LocalizationManager>().Set("fontSettings", new List<LocalizationManager.LanguageSettings> { eng, ru }).Activate();

        var node = SceneKit.Make<LocalizationNode>();
        TextMeshProUGUI label = node.gameObject.AddComponent<TextMeshProUGUI>();
        // On activation the node looks up TASKS in the current language and gets "Tasks". It takes
        // both font and material from the ENG game entry.
        node.Set("value", "TASKS").Set("style", LanguageFontStyle.game).Activate();
        Assert.Equal("Tasks", label.text);
        Assert.Same(game, label.font);
        Assert.Same(glow, label.fontMaterial);

        // A label already in the style's font keeps its own material.
        var counter = new GameObject("Counter").AddComponent<TextMeshProUGUI>();
        counter.font = outline;
        counter.fontMaterial = own;
        LocalizationManager.OnSetStringTranslated(counter, "3/7", LanguageFontStyle.outline);
        Assert.Equal("3/7", counter.text);
        Assert.Same(own, counter.fontMaterial);

        // The language steps through the list and wraps at both ends; an empty column shows [KEY].
        LocalizationManager.OnChangeLanguage(1);
        Assert.Equal("RU", LocalizationManager.CurrentLanguage());
        node.OnForceUpdate();
        Assert.Same(russian, label.font);
        Assert.Equal("[TASKS]", label.text);
        // From RU, +1 wraps back to ENG and -1 wraps from ENG to RU, so the index runs modulo the
        // list length in both directions.
        LocalizationManager.OnChangeLanguage(1);
        Assert.Equal("ENG", LocalizationManager.CurrentLanguage());
        LocalizationManager.OnChangeLanguage(-1);
        Assert.Equal("RU", LocalizationManager.CurrentLanguage());
        Assert.Empty(Engine.Exceptions);
    }
}
