using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's game logic: the input locks, the main player, the level timer and the robots' HUD
/// cards.
/// </summary>
public class GameLogic : MonoBehaviour
{
    /// <summary>
    /// Assets shared by the level's scripts.
    /// </summary>
    [System.Serializable]
    public class StuffDB
    {
        public Shader shaderSimpleFade;
    }

    public static GameLogic Instance { get; private set; }
    public static StuffDB stuffDB { get; private set; }

    private static bool isInputEnabled = true;

    /// <summary>
    /// The level's lock. Setting it sets the move input too, so a locked level also stops the
    /// player, and freeing it lets the player move again.
    /// </summary>
    public static bool IsInputEnabled
    {
        get { return isInputEnabled; }
        set
        {
            isInputEnabled = value;
            IsMoveInputEnabled = value;
        }
    }

    /// <summary>
    /// The player's movement alone; menus and the task list lock it.
    /// </summary>
    public static bool IsMoveInputEnabled { get; set; } = true;

    [SerializeField] private PlayerMovement mainPlayer;
    [SerializeField] private StuffDB sharedStuff = new StuffDB();
    [SerializeField] private List<RobotSlot> listOfRobotSlots = new List<RobotSlot>();

    [HideInInspector]
    public bool disableMovementSoundStop = false;
    [HideInInspector]
    public bool LevelLoaded = false;
    [HideInInspector]
    public float totalTimeInLevel = 0f;

    private bool levelTimerRunning = false;

    /// <summary>
    /// Without an assigned player, the first PlayerMovement in the scene is the main player.
    /// </summary>
    public PlayerMovement OnGetMainPlayer
    {
        get
        {
            if (mainPlayer == null)
            {
                mainPlayer = FindObjectOfType<PlayerMovement>();
            }
            return mainPlayer;
        }
    }

    private void Awake()
    {
        Instance = this;
        stuffDB = sharedStuff;
    }

    private void Update()
    {
        // Scaled time, so a paused game (timeScale 0) does not count.
        if (levelTimerRunning)
        {
            totalTimeInLevel += Time.deltaTime;
        }
    }

    /// <summary>
    /// Starts the timer from zero.
    /// </summary>
    public void OnStartLevelTimer()
    {
        totalTimeInLevel = 0f;
        levelTimerRunning = true;
    }

    /// <summary>
    /// Stops the timer; totalTimeInLevel keeps the level's time.
    /// </summary>
    public void OnEndLevelTimer()
    {
        levelTimerRunning = false;
    }

    /// <summary>
    /// Hands the first free HUD card to the robot.
    /// </summary>
    public void OnAssignRobotToCards(GameAI robot)
    {
        foreach (RobotSlot slot in listOfRobotSlots)
        {
            if (slot.assignedRobot == null)
            {
                slot.OnAssighRobot(robot);
                return;
            }
        }
    }

    public void OnRemoveRobotFromCards(GameAI robot)
    {
        foreach (RobotSlot slot in listOfRobotSlots)
        {
            if (slot.assignedRobot == robot)
            {
                slot.OnClearRobot();
                return;
            }
        }
    }
}
