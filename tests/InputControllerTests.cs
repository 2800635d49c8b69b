// InputController over the Rewired stand-in: keys and joysticks read as KeyFunctions, rebinding, reset, device fallback.
using Rewired;
using UnityEngine;
using Xunit;

public class InputControllerTests
{
    /// <summary>
    /// One step after activation lets the controller start. Run after Engine.Reset, this stands in
    /// for a program restart.
    /// </summary>
    static void StartInput()
    {
        SceneKit.Make<InputController>().Activate();
        Engine.Step();
    }

    /// <summary>
    /// Player 0's keyboard map in the "Default" category and layout, the map that rebinding edits.
    /// </summary>
    static ControllerMap KeyboardMap => ReInput.players.GetPlayer(0).controllers.maps.GetMap(ControllerType.Keyboard, 0, "Default", "Default");

    /// <summary>Starts rebinding the first binding of an action, lets the delay pass, then taps the key.</summary>
    static bool Rebind(KeyFunction func, KeyCode key)
    {
        bool done = false;
        // Targets the action's first keyboard binding by element-map id; the callback flips `done`
        // when the rebind finishes.
        InputController.OnChangeInput((int)func, KeyboardMap.ElementMapsWithAction((int)func)[0].id, AxisRange.Full, () => done = true);
        // The 0.3 s pass before the tap lets the rebinding wait out its start delay.
        Engine.RunSeconds(0.3f);
        SceneKit.Tap(key);
        // True only if the callback ran by the time the tap was handled.
        return done;
    }

    [Fact]
    public void KeysReadAsTheirKeyFunctions()
    {
        SceneKit.Fresh();
        StartInput();

        Input.PressKey(KeyCode.Space);
        Engine.Step();
        // Down holds only in the press frame. The next frame reads as hold, and release reads as
        // up. Space also counts as navigation cancel.
        Assert.True(InputController.isButtonDown(KeyFunction.Jump));
        Assert.True(InputController.isNavigationCancelPressed);
        Assert.False(InputController.isButtonDown(KeyFunction.Activate));
        Engine.Step();
        Assert.False(InputController.isButtonDown(KeyFunction.Jump));
        Assert.True(InputController.isButtonHold(KeyFunction.Jump));
        Input.ReleaseKey(KeyCode.Space);
        Engine.Step();
        Assert.True(InputController.isButtonUp(KeyFunction.Jump));

        Input.PressKey(KeyCode.LeftArrow);
        Input.PressKey(KeyCode.W);
        Engine.Step();
        Assert.True(InputController.isNavigationLeftPressed && InputController.isNavigationUpPressed);
        // Left arrow and W together give x −1 and z 1, even though A, not the arrow, is the key
        // reported for negative horizontal.
        Assert.Equal(new Vector3(-1, 0, 1), InputController.OnGetMovementVec);
        Assert.Equal("A", InputController.OnGetKeyboardKeyAssigned(KeyFunction.MoveHorizontal, AxisRange.Negative));
        Assert.Equal("W", InputController.OnGetKeyboardKeyAssigned(KeyFunction.MoveVertical, AxisRange.Positive));
        // The assigned id is the KeyCode's integer value.
        Assert.Equal((int)KeyCode.Escape, InputController.OnGetInputAssignedID(KeyFunction.StopBack));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RebindingReplacesTheKeyResolvesConflictsSavesAndResets()
    {
        SceneKit.Fresh();
        StartInput();

        Assert.True(Rebind(KeyFunction.Jump, KeyCode.J));
        Assert.Equal("J", InputController.OnGetKeyboardKeyAssigned(KeyFunction.Jump));
        Input.PressKey(KeyCode.Space);
        Engine.Step();
        // After rebinding to J, Space no longer drives Jump.
        Assert.False(InputController.isButtonHold(KeyFunction.Jump));
        Input.ReleaseKey(KeyCode.Space);
        Input.PressKey(KeyCode.J);
        Engine.Step();
        Assert.True(InputController.isButtonDown(KeyFunction.Jump));
        Input.ReleaseKey(KeyCode.J);
        Engine.Step();

        // E belongs to Activate: the conflict is replaced, Activate keeps only Return.
        Assert.True(Rebind(KeyFunction.Jump, KeyCode.E));
        Input.PressKey(KeyCode.E);
        Engine.Step();
        Assert.True(InputController.isButtonDown(KeyFunction.Jump));
        Assert.False(InputController.isButtonDown(KeyFunction.Activate));
        // The conflict removed E from Activate, leaving Return as its reported key.
        Assert.Equal("Return", InputController.OnGetKeyboardKeyAssigned(KeyFunction.Activate));
        Input.ReleaseKey(KeyCode.E);

        // A restart of the program reads the saved maps back.
        Engine.Reset();
        StartInput();
        Assert.Equal("E", InputController.OnGetKeyboardKeyAssigned(KeyFunction.Jump));

        InputController.OnResetInput();
        // Reset restores both defaults: Space for Jump and E for Activate.
        Assert.Equal("Space", InputController.OnGetKeyboardKeyAssigned(KeyFunction.Jump));
        Assert.Equal("E", InputController.OnGetKeyboardKeyAssigned(KeyFunction.Activate));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void JoystickIsSelectedCycledAndFallsBackToTheKeyboard()
    {
        SceneKit.Fresh();
        StartInput();

        Joystick pad = ReInput.ConnectJoystick("Pad A");
        ReInput.ConnectJoystick("Pad B");
        // The first connected pad is selected, and key names switch to its buttons.
        Assert.Equal("Pad A", InputController.OnGetControllerName());
        Assert.Equal("Button 4", InputController.OnGetKeyboardKeyAssigned(KeyFunction.Jump));
        pad.SetAxis(0, 1f);
        pad.SetButton(4, true);
        Engine.Step();
        Assert.True(InputController.isNavigationRightPressed && InputController.isButtonDown(KeyFunction.Jump));
        // Axis 0 at 1 reads as right, with a movement value of 1.
        Assert.Equal(1f, InputController.OnGetMovementValue(true));

        // Cycling forward goes A → B → "KEYBOARD", and backward retraces it; the menu name
        // "KEYBOARD" differs from the device name "Keyboard".
        Assert.Equal("Pad B", InputController.OnChangeMapController(true));
        Assert.Equal("KEYBOARD", InputController.OnChangeMapController(true));
        Assert.Equal("Pad B", InputController.OnChangeMapController(false));
        Assert.Equal("Pad A", InputController.OnChangeMapController(false));

        ReInput.DisconnectJoystick(pad);
        Assert.Equal("Keyboard", InputController.OnGetControllerName());
        Engine.Step();
        // With the pad gone, movement reads 0 after a step.
        Assert.Equal(0f, InputController.OnGetMovementValue(true));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TwoIdenticalJoysticksAreCycledInTurn()
    {
        SceneKit.Fresh();
        StartInput();
        // Both pads share a name, so the cycle must tell them apart by position, not by name.
        ReInput.ConnectJoystick("Pad");
        ReInput.ConnectJoystick("Pad");

        // From the first pad: the second, then the keyboard.
        Assert.Equal("Pad", InputController.OnChangeMapController(true));
        Assert.Equal("KEYBOARD", InputController.OnChangeMapController(true));
        Assert.Empty(Engine.Exceptions);
    }
}
