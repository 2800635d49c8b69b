/*
 * Declares the game's shared enumerations and contains no logic. Members with explicit numbers
 * keep those integers when cast. Unnumbered members count up from the one before, so inserting or
 * reordering them shifts every later value.
 */
using UnityEngine;

public enum TaskObjectType
{
    None = 0,
    Desk = 1,
    ExitButton = 2,
    SpecialBall = 3,
    Glass = 4,
    Activate_1 = 5,
    Activate_2 = 6,
    Activate_3 = 7,
    Activate_4 = 8,
    RoomEnter_1 = 9,
    RoomEnter_2 = 10,
    RoomEnter_3 = 11,
    Spin_1 = 12,
    Spin_2 = 13,
    Spin_3 = 14,
    BoxExplode = 15,
    /// <summary>
    /// The Action members jump to 100, which leaves 16 to 99 free for more task objects without a
    /// clash.
    /// </summary>
    Action_1 = 100,
    Action_2 = 101,
    Action_3 = 102,
}
public enum ScreenID
{
    /// <summary>
    /// Null is -1, but default(ScreenID) is 0, which is GameSettings and not Null.
    /// </summary>
    Null = -1,

    GameSettings = 0,
    MainMenu = 1,
    GamePlay = 2
}
public enum SettingCategory
{
    Controls,
    Sound,
    Graphics,
    Other,
    CategoryChoose
}

public enum TutorialStepToLearn
{
    None = -1,
    ItemPick = 0,
    ItemDrop = 1,
    ItemActivate = 2,
    RobotFirstInteract = 10
}
internal enum TargetState
{
    /// <summary>
    /// Numbering starts at 1, so default(TargetState) is 0 and matches no member.
    /// </summary>
    Idle = 1,
    Warning = 2,
    Completed = 3
}

public enum TutorialFollowObjectState
{
    NotVisible = 0,
    ShowingUp = 1,
    Visible = 2,
    Hiding = 3
}

public enum TutorialActionType
{
    None = -1,
    Highlight = 0,
    Dehighlight = 1,
    Activate = 2,
    Pickup = 3,
    ThrowAway = 4
}

public enum DoorState
{
    CLOSED,
    CLOSING,
    OPEN,
    OPENING,
}
public enum TaskType
{
    NO_TASK,
    PLACE_OBJ_IN_PLACE,
    COLLECT_ITEM,
    THROW_COUNTER_OUTSIDE,
    TRIGGER_OBJ,
    PASS_ITEMS_TROUGH,
    PASS_AMOUNT_TROUGH,
    BREAK_ITEM,
    BIG_BANG_FROM_DROPS,
    FALL_DOWN,
    HIT_WALL,
    THROW_ITEM,
    BlowItemsAny,
    SpinAround
}

public enum ZoneType
{
    None,
    Leave,
    Welcome,
    Process
}

public enum RobotState
{
    NONE,
    IDLE,
    FOLLOW,
    WORK
}
public enum RobotAudioType
{
    HitWallHard,
    HitWallMed,
    HitWallSoft,
    ObjectPick,
    ObjectDrop,
    Jump,
    FallDownSoft,
    FallDownHard,
    FriendAccept,
    FriendDecline,
    /// <summary>
    /// None comes last with value 10, so default(RobotAudioType) is HitWallHard.
    /// </summary>
    None
}

public enum KeyFunction
{
    Null = -1, 
    MoveHorizontal = 0, 
    MoveVertical = 1,
    Activate = 2,
    /// <summary>
    /// Value 3 is skipped, so casting 3 to KeyFunction gives an unnamed value.
    /// </summary>
    PickDrop = 4,
    Jump = 5,
    SideMove = 6,
    Tasks = 7,
    StopBack = 8
}

public enum ButtonVisualBack
{
    none,
    circle,
    rectSmall,
    rectWide,
    rectUltraWide
}

public enum ColliderType
{
    NONE,
    BOX,
    SPHERE,
    MESH
}

public enum SoundVolumeType
{
    Master = 0,
    Music,
    Effects
}

public enum MusicType
{
    None,
    MainMenu,
    Zone1,
    IntroZone1Level0
}

public enum ActionType
{
    NONE,       
    SHOW_BUBBLE,

}

public enum ItemType
{
    /// <summary>
    /// Numbering starts at 1, so default(ItemType) is 0 and unnamed.
    /// </summary>
    Bomb = 1,
    Mattress = 2,
    Stick = 3,
    Remote = 4,
    Button = 5,
    RobotAI = 6
}

public enum SoundType
{
    HoverUI = 1,
    TabActivate = 2,
    /// <summary>
    /// TaskCompleted continues from TabActivate as 3, and the members after it run up to
    /// ComputerNothing at 8.
    /// </summary>
    TaskCompleted,
    DoorOpenA,
    MusicMainMenu,
    Basketball3Points,
    ComputerButton,
    ComputerNothing
}

public enum LanguageFontStyle
{
    none,
    game,
    outline,
    game_simple
}

public enum SpecSpriteType
{
    None = 0,
    SpecialItem = 1,
}
