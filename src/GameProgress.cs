/*
 * Keeps each level's progress for every zone in memory and in PlayerPrefs, as one JSON string per
 * level under keys such as "LvlData_Z1L3" for zone 1, level 3. Start first loads one record for
 * each level that LevelDataManager reports. It then works out the lock states by walking the whole
 * list in order. Each save method writes the changed record back and flushes PlayerPrefs. The
 * getters combine the records with LevelDataManager's hint, task and secret counts to give counts
 * and "x/y" or percent strings. A single instance survives scene loads through the static
 * Instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameProgress : MonoBehaviour
{
    public static GameProgress Instance { get; private set; }

    /// <summary>
    /// One level's saved state. JsonUtility serializes all of its public fields. isLocked is stored
    /// too, but OnCheckProgress recomputes it after every load, so the saved value never decides
    /// anything.
    /// </summary>
    public class LevelProgress
    {
        public int ID;
        public int ZoneID;

        public bool isCompleted;
        /// <summary>
        /// New records start locked and stay so until OnCheckProgress runs.
        /// </summary>
        public bool isLocked = true;

        public int compltedTasks;

        public bool isRobotSaved;

        /// <summary>
        /// Ids of the special items found in this level. OnItemSpecialCollected only adds an id
        /// that is not already present.
        /// </summary>
        public List<int> specialItemsFound = new List<int>();

        public LevelProgress(int _zoneID, int _levelID)
        {
            ID = _levelID;
            ZoneID = _zoneID;
        }
    }

    [HideInInspector]
    public List<LevelProgress> listOfLevels = new List<LevelProgress>();
    [HideInInspector]
    public int userKnowHowToThrow;
    public int userKnowHowToSideMove;

    public RobotHome robotHomeRef;
    [SerializeField]
    private GameObject gameInfo;
    public GameObject OnGetGameInfo { get { return gameInfo; } }

    /// <summary>
    /// The first instance registers itself and persists. A later copy removes only this component,
    /// leaving its GameObject in place.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(this);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        OnInitData();
        OnCheckProgress();
    }

    /// <summary>
    /// Appends to listOfLevels without clearing it, so any reload must clear the list first.
    /// Records are added zone by zone and level by level, and OnCheckProgress relies on that order.
    /// </summary>
    void OnInitData()
    {
        string oneRecord = "";
        int zones = LevelDataManager.instance.OnGetZoneCount();
        int levels = 0;
        LevelProgress levelProgress;

        for (int i = 0; i < zones; i++)
        {
            levels = LevelDataManager.instance.OnGetZoneLevelCount(i);

            for (int r = 0; r < levels; r++)
            {
                //Record level data
                levelProgress = new LevelProgress(i, r);

                //Try get saved record
                oneRecord = PlayerPrefs.GetString("LvlData_Z" + i + "L" + r);

                //Use saved record if there is one
                if (oneRecord.Length > 0)
                {
                    // A stored record replaces the fresh one whole, so its ZoneID and ID come from
                    // the JSON.
                    levelProgress = JsonUtility.FromJson<LevelProgress>(oneRecord);
                }

                listOfLevels.Add(levelProgress);
            }
        }

        // Both tutorial flags read 0 when nothing has been stored yet.
        userKnowHowToThrow = PlayerPrefs.GetInt("UserKnowThrow", 0);
        userKnowHowToSideMove = PlayerPrefs.GetInt("UserKnowSideMove", 0);
    }

    public void OnResetProgress()
    {
        // Clearing must come first. Otherwise OnInitData would append a second set of records, and
        // OnGetLevel would keep returning the older ones.
        listOfLevels.Clear();
        OnInitData();
        OnCheckProgress();
    }

    /// <summary>
    /// The task count only ever rises: with 3 stored, a call passing 2 keeps 3. isCompleted, by
    /// contrast, takes whatever didComplete is.
    /// </summary>
    public void OnSaveProgress(int zoneID, int levelID, bool didComplete, int tasksCompleted = 0)
    {
        LevelProgress prog = OnGetLevel(zoneID, levelID);

        if (prog.compltedTasks < tasksCompleted)
        {
            prog.compltedTasks = tasksCompleted;
        }

        prog.isCompleted = didComplete;

        PlayerPrefs.SetString("LvlData_Z" + zoneID + "L" + levelID, JsonUtility.ToJson(prog));
        PlayerPrefs.Save();

        // Lock states are worked out again, because a completion can unlock the next entry.
        OnCheckProgress();
    }

    /// <summary>
    /// Writes the current record as it is, without working out the locks again.
    /// </summary>
    public void OnSaveSimple(int zoneID, int levelID)
    {
        LevelProgress prog = OnGetLevel(zoneID, levelID);
        PlayerPrefs.SetString("LvlData_Z" + zoneID + "L" + levelID, JsonUtility.ToJson(prog));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Chains locks through the flat list. The first entry is always unlocked, and each later entry
    /// is unlocked only when the entry before it is completed. The chain crosses zone boundaries,
    /// so zone 1 level 0 follows the last level of zone 0.
    /// </summary>
    void OnCheckProgress()
    {
        LevelProgress tempPrev;
        LevelProgress tempCur;
        tempPrev = null;

        for (int i = 0; i < this.listOfLevels.Count; i++)
        {
            tempCur = listOfLevels[i];

            if (tempPrev != null)
            {
                if (tempPrev.isCompleted)
                {
                    tempCur.isLocked = false;
                }
                else
                {
                    tempCur.isLocked = true;
                }
            }
            else
            {
                tempCur.isLocked = false;
            }

            tempPrev = tempCur;
        }
    }

    public bool isLevelAvailable(int zoneID, int levelID)
    {
        LevelProgress temp = OnGetLevel(zoneID, levelID);

        if (temp != null && !temp.isLocked)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only zone 0 counts as available; the stored progress plays no part.
    /// </summary>
    public bool isZoneAvailable(int zoneID)
    {
        if (zoneID == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Linear search that returns the first match, or null when no record has that zone and level.
    /// </summary>
    LevelProgress OnGetLevel(int zoneID, int LevelID)
    {
        LevelProgress temp = null;

        for (int i = 0; i < listOfLevels.Count; i++)
        {
            if (listOfLevels[i] != null && listOfLevels[i].ZoneID == zoneID && listOfLevels[i].ID == LevelID)
            {
                temp = listOfLevels[i];
                break;
            }
        }

        return temp;
    }

    /// <summary>
    /// Adds up the task counts of completed levels only, asking for level ids 0 to count-1.
    /// </summary>
    public int OnGetZoneTasksCompleted(int zoneID)
    {
        int levelCount = LevelDataManager.instance.OnGetZoneLevelCount(zoneID);
        int tasksCompleted = 0;
        LevelProgress temp = null;

        for (int i = 0; i < levelCount; i++)
        {
            temp = OnGetLevel(zoneID, i);

            if (temp != null && temp.isCompleted)
            {
                tasksCompleted += temp.compltedTasks;
            }
        }

        return tasksCompleted;
    }

    public int OnGetZoneCompletedLevels(int zoneID)
    {
        int levelCount = LevelDataManager.instance.OnGetZoneLevelCount(zoneID);
        int completed = 0;
        LevelProgress temp = null;

        for (int i = 0; i < levelCount; i++)
        {
            temp = OnGetLevel(zoneID, i);

            if (temp != null && temp.isCompleted)
            {
                completed += 1;
            }
        }

        return completed;
    }

    public string OnGetLevelProgress(int zoneID, int levelID)
    {
        LevelProgress prog = OnGetLevel(zoneID, levelID);
        return prog.compltedTasks + "/" + LevelDataManager.instance.OnGetLevelHintCount(zoneID, levelID);
    }

    /// <summary>
    /// Integer division comes before rounding: 2 tasks of 3 gives 200/3 = 66, so "66%". A level
    /// with no hints gives "0%".
    /// </summary>
    public string OnGetLevelCompletdProcent(int zoneID, int levelID)
    {
        LevelProgress prog = OnGetLevel(zoneID, levelID);
        int totalTask = LevelDataManager.instance.OnGetLevelHintCount(zoneID, levelID);

        if (totalTask == 0)
        {
            return "0%";
        }

        return Mathf.Round((prog.compltedTasks * 100) / totalTask) + "%";
    }

    public string OnGetLevelCompletedProcentFromTasks(int mainCompleted, int sideCompleted, int zoneID, int levelID)
    {
        int totalTask = LevelDataManager.instance.OnGetLevelHintCount(zoneID, levelID);

        if (totalTask == 0)
        {
            return "0%";
        }

        return Mathf.Round(((mainCompleted + sideCompleted) * 100) / totalTask) + "%";
    }

    /// <summary>
    /// Same arithmetic as the method above, on the caller's counts: main 1 plus side 2 out of 4
    /// gives 300/4 = 75.
    /// </summary>
    public int OnGetLevelCompletedValue(int mainCompleted, int sideCompleted, int zoneID, int levelID)
    {
        int totalTask = LevelDataManager.instance.OnGetLevelHintCount(zoneID, levelID);

        if (totalTask == 0)
        {
            return 0;
        }

        return Mathf.RoundToInt(((mainCompleted + sideCompleted) * 100) / totalTask);
    }

    public string OnGetLevelSideTaskValue(int sideCompleted, int zoneID, int levelID)
    {
        int totalTask = LevelDataManager.instance.OnGetSideTaskCount(zoneID, levelID);
        return sideCompleted + "/" + totalTask;
    }

    /// <summary>
    /// Side tasks are whatever is completed beyond the main tasks, clamped to the range. With 5
    /// completed, 3 main and 4 side tasks this gives "2/4"; with 2 completed and 3 main, -1 clamps
    /// to "0/4".
    /// </summary>
    public string OnGetLevelSideTasksCompleted(int zoneID, int levelID)
    {
        LevelProgress prog = OnGetLevel(zoneID, levelID);

        int completed = 0;
        int mainTasks = LevelDataManager.instance.OnGetMainTaskCount(zoneID, levelID);

        completed = prog.compltedTasks - mainTasks;
        int totalTaskCount = LevelDataManager.instance.OnGetSideTaskCount(zoneID, levelID);

        return Mathf.Clamp(completed, 0, totalTaskCount) + "/" + totalTaskCount;
    }

    public string OnGetLevelSecretsInfo(int zoneID, int levelID)
    {
        LevelProgress prog = OnGetLevel(zoneID, levelID);
        return prog.specialItemsFound.Count + "/" + LevelDataManager.instance.OnGetLevelSecretCount(zoneID, levelID);
    }

    //Is Special Item Collected?
    public bool isItemSpecialCollected(int zoneID, int levelID, int itemID)
    {
        LevelProgress prog = OnGetLevel(zoneID, levelID);

        if (prog != null && prog.specialItemsFound.Contains(itemID))
        {
            return true;
        }

        return false;
    }

    //Save special item 
    public void OnItemSpecialCollected(int zoneID, int levelID, int itemID)
    {
        LevelProgress prog = OnGetLevel(zoneID, levelID);

        if (prog == null)
        {
            Debug.LogWarning("Something wrong in Special Item Collect");
            return;
        }

        if (!prog.specialItemsFound.Contains(itemID))
        {
            prog.specialItemsFound.Add(itemID);
            OnSaveSimple(MenuController.Instance.currentZoneIndex, MenuController.Instance.currentLevelIndex);
        }
    }

    /// <summary>
    /// An empty string counts as no record in OnInitData, so the reset that follows rebuilds
    /// default records. The tutorial flags are left as they are.
    /// </summary>
    public void OnClearProgress()
    {
        Debug.LogError("All level progress cleared");
        int zones = LevelDataManager.instance.OnGetZoneCount();
        for (int zoneID = 0; zoneID < zones; zoneID++)
        {
            for (int levelID = 0; levelID < LevelDataManager.instance.OnGetZoneLevelCount(zoneID); levelID++)
            {
                PlayerPrefs.SetString("LvlData_Z" + zoneID + "L" + levelID, "");
            }
        }
        PlayerPrefs.Save();
        OnResetProgress();
    }

    public bool didSaveRobot(int zoneID, int levelID)
    {
        LevelProgress prog = OnGetLevel(zoneID, levelID);

        if(prog == null)
        {
            return false;
        }

        return prog.isRobotSaved;
    }

    /// <summary>
    /// True once any robot has been saved.
    /// </summary>
    public bool didSaveRobot()
    {
        return listOfLevels.Exists(level => level.isRobotSaved);
    }

    /// <summary>
    /// Persists the robot flag but does not work out the locks again.
    /// </summary>
    public void OnSaveRobot(int zoneID, int levelID)
    {
        LevelProgress prog = OnGetLevel(zoneID, levelID);
        prog.isRobotSaved = true;
        PlayerPrefs.SetString("LvlData_Z" + zoneID + "L" + levelID, JsonUtility.ToJson(prog));
        PlayerPrefs.Save();
    }
}
