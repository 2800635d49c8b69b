/// <summary>
/// Level five's setup: Awake turns player input off, then records level 5, zone 0 when a menu
/// controller exists.
/// </summary>
public class Level_05 : Level_Base
{
    public override void Awake()
    {
        base.Awake();

        GameLogic.IsInputEnabled = false;

        if (MenuController.Instance)
        {
            MenuController.Instance.currentLevelIndex = 5;
            MenuController.Instance.currentZoneIndex = 0;
        }
    }

    public override void Start()
    {
        base.Start();
    }
}
