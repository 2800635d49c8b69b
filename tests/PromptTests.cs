// Key prompts on a joystick (J05): the controller's visuals put an icon, or its text, on a world-space prompt.
using System.Collections.Generic;
using Rewired;
using TMPro;
using UnityEngine;
using Xunit;

public class PromptTests
{
    /// <summary>
    /// Makes a child object carrying one component; SetParent with false keeps its local position
    /// and scale as they are.
    /// </summary>
    static T Child<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    [Fact]
    public void AJoystickPromptShowsTheButtonsIconElseItsText()
    {
        SceneKit.Fresh();
        var jumpIcon = new Sprite();
        var buttons = new List<ControllerDataMap>();
        // Eight buttons are made, all with the circle background and red text "B0" to "B7"; only
        // button 4 gets an icon.
        for (int i = 0; i < 8; i++) buttons.Add(new ControllerDataMap { visualHolder = ButtonVisualBack.circle, fontValue = "B" + i, fontColor = Color.red });
        buttons[4].iconValuePositive = jumpIcon;
        var input = SceneKit.Make<InputController>();
        input.Set("listOfDefinedControllers", new List<ControllerData> { new ControllerData { controllerName = "Pad", listOfButtons = buttons } }).Activate();
        Engine.Step();
        // The joystick is connected only after the controller list is in place and a frame has
        // run.
        ReInput.ConnectJoystick("Pad");
        Engine.Step();

        // Builds a prompt for one action with a flat child and a world child. The world child
        // holds the text, icon, background and foreground renderers it shows.
        TutorialActionButton Prompt(KeyFunction key)
        {
            var prompt = SceneKit.Make<TutorialActionButton>("Prompt");
            var flat = Child<TutorialActionButton2D>(prompt.transform, "Flat");
            var world = Child<TutorialActionButton3D>(prompt.transform, "World");
            world.visual = ButtonVisualBack.circle;
            world.Set("text", Child<TextMeshPro>(world.transform, "Text")).Set("actionIcon", Child<SpriteRenderer>(world.transform, "Icon"))
                .Set("iconBackground", Child<SpriteRenderer>(world.transform, "Back")).Set("iconForeround", Child<SpriteRenderer>(world.transform, "Fore"));
            prompt.Set("listOfButtons", new List<TutorialActionButtonBase> { flat, world }).Set("actionAssigned", key).Activate();
            prompt.OnInitButton(0, false);
            return prompt;
        }

        // Jump resolves to button 4, so the world prompt shows that icon with empty text and no
        // background.
        var jump = Prompt(KeyFunction.Jump).GetComponentInChildren<TutorialActionButton3D>();
        Assert.Same(jumpIcon, jump.OnGetIcon());
        Assert.Equal("", jump.Get<TextMeshPro>("text").text);
        Assert.False(jump.Get<SpriteRenderer>("iconBackground").gameObject.activeSelf);

        // Activate resolves to button 2, which has no icon. The icon object is hidden, and the red
        // text "B2" shows on the circle background.
        var activate = Prompt(KeyFunction.Activate).GetComponentInChildren<TutorialActionButton3D>();
        Assert.Null(activate.OnGetIcon());
        Assert.False(activate.Get<SpriteRenderer>("actionIcon").gameObject.activeSelf);
        Assert.Equal("B2", activate.Get<TextMeshPro>("text").text);
        Assert.Equal(Color.red, activate.Get<TextMeshPro>("text").color);
        Assert.True(activate.Get<SpriteRenderer>("iconBackground").gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }
}
