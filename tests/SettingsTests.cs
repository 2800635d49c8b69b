// The main menu's settings screen (issue 8): volume steps, graphics choices applied and restored, a control rebound.
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class SettingsTests
{
    /// <summary>From the logo: down to the settings button, accept.</summary>
    static GameSettings Open()
    {
        MenuScene.Start();
        MenuScene.Tap(KeyCode.DownArrow);
        MenuScene.Tap(KeyCode.Return);
        Assert.Equal(menuStep.GameSettings, MenuController.Instance.currentMenuStep);
        Assert.Equal(SettingCategory.CategoryChoose, MenuScene.settings.currentCategory);
        return MenuScene.settings;
    }

    static TextMeshProUGUI Text(GameSettings settings, string list, int row) =>
        settings.Get<System.Collections.Generic.List<GameSettings.SoundZones>>(list).Find(z => z.mainIndex == row).textField;

    [Fact]
    public void AVolumeStepChangesTheMixerAndTheSavedFile()
    {
        GameSettings settings = Open();
        Assert.Equal("100%", Text(settings, "soundParts", 0).text);
        MenuScene.Tap(KeyCode.DownArrow);
        MenuScene.Tap(KeyCode.RightArrow);
        Assert.Equal(SettingCategory.Sound, settings.currentCategory);

        MenuScene.Tap(KeyCode.Return);
        Assert.Equal("80%", Text(settings, "soundParts", 0).text);
        Assert.True(AudioManager.instance.soundMixer.GetFloat("MasterVol", out float master));
        Assert.Equal(-3f, master);
        Assert.Contains("\"masterVolume\":-3", File.ReadAllText(Application.persistentDataPath + "/settings"));

        // Down to music, right to its raise cell: already at full, it stays there.
        MenuScene.Tap(KeyCode.DownArrow);
        MenuScene.Tap(KeyCode.RightArrow);
        MenuScene.Tap(KeyCode.Return);
        Assert.Equal("100%", Text(settings, "soundParts", 1).text);
        Assert.Equal(Color.yellow, settings.Get<System.Collections.Generic.List<GameSettings.SoundZones>>("soundParts").Find(z => z.mainIndex == 1 && z.subIndex == 2).selectImage.color);

        // Left twice leaves the panel, cancel leaves the screen.
        MenuScene.Tap(KeyCode.LeftArrow);
        MenuScene.Tap(KeyCode.LeftArrow);
        Assert.Equal(SettingCategory.CategoryChoose, settings.currentCategory);
        MenuScene.Tap(KeyCode.Space);
        Assert.Equal(menuStep.MainMenu, MenuController.Instance.currentMenuStep);
        Assert.False(settings.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AGraphicsChoiceAppliedIsSavedAndRestoredAtTheNextStart()
    {
        GameSettings settings = Open();
        settings.OnSelectCategory(2);
        Assert.Equal("2", Text(settings, "graphicParts", 2).text);
        Assert.Equal(LocalizationManager.OnGetValue("MAIN_HIGH"), Text(settings, "graphicParts", 4).text);

        // By pointer: hovering a cell activates the category, clicking the raise cell steps anti-aliasing.
        var pointer = new PointerEventData(null);
        SettingButton raise = settings.Get<System.Collections.Generic.List<GameSettings.SoundZones>>("graphicParts").Find(z => z.mainIndex == 2 && z.subIndex == 2).selectImage.GetComponent<SettingButton>();
        raise.OnPointerEnter(pointer);
        Assert.Equal(SettingCategory.Graphics, settings.currentCategory);
        raise.OnPointerClick(pointer);
        Assert.Equal("4", Text(settings, "graphicParts", 2).text);
        Assert.Equal(2, QualitySettings.antiAliasing);

        SettingButton apply = settings.Get<System.Collections.Generic.List<GameSettings.SoundZones>>("graphicParts").Find(z => z.mainIndex == 5).selectImage.GetComponent<SettingButton>();
        raise.OnPointerExit(pointer);
        apply.OnPointerEnter(pointer);
        apply.OnPointerClick(pointer);
        Assert.Equal(4, QualitySettings.antiAliasing);
        Assert.Equal(4, PlayerPrefs.GetInt("GameSettings_AA", 0));
        // The shadows, not changed, stay as they were on this first save.
        Assert.Equal(ShadowResolution.High, QualitySettings.shadowResolution);
        Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
        Assert.Empty(Engine.Exceptions);

        string saves = Application.persistentDataPath;
        Engine.Reset();
        Application.persistentDataPath = saves;
        Assert.Equal(2, QualitySettings.antiAliasing);
        MenuScene.Managers();
        Engine.Step();
        Assert.Equal(4, QualitySettings.antiAliasing);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AControlIsReboundFromTheSettingsScreen()
    {
        GameSettings settings = Open();
        MenuScene.Tap(KeyCode.RightArrow);
        Assert.Equal(SettingCategory.Controls, settings.currentCategory);
        MenuScene.Tap(KeyCode.DownArrow);
        MenuScene.Tap(KeyCode.Return);
        GameObject assign = settings.Get<GameObject>("assignPanel");
        Assert.True(assign.activeSelf);
        Assert.Equal(LocalizationManager.OnGetValue("JUMP"), settings.Get<TextMeshProUGUI>("assignButtonName").text);

        SceneKit.Tap(KeyCode.J);
        Assert.False(assign.activeSelf);
        Assert.Equal("J", InputController.OnGetKeyboardKeyAssigned(KeyFunction.Jump));
        Assert.Equal(SettingCategory.Controls, settings.currentCategory);

        // Row 9 puts the defaults back.
        settings.OnChangeControlValue(9, 1);
        Assert.Equal("Space", InputController.OnGetKeyboardKeyAssigned(KeyFunction.Jump));
        Assert.Empty(Engine.Exceptions);
    }
}
