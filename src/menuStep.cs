/// <summary>
/// The screen the menu is on; MenuController.currentMenuStep holds the current one.
/// </summary>
public enum menuStep
{
    MainMenu,
    ZoneSelect,
    LevelSelect,
    GameSettings,
    GamePlay,
    GamePause,
    GameOver,
    GameCompleted,
    GameKeypad
}
