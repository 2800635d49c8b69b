// Issue 7: a level's tasks load from Data/LevelData into TaskController's HUD, and a task its level reports completes.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TaskDataTests
{
    /// <summary>The managers a level scene finds: the texts (one English font setting per style), the sounds, the menu.</summary>
    internal static void MakeManagers(int zone, int level)
    {
        var eng = new LocalizationManager.LanguageSettings { lang = "ENG" };
        foreach (LanguageFontStyle style in System.Enum.GetValues(typeof(LanguageFontStyle)))
            eng.listOfData.Add(new LocalizationManager.LanguageFontSettings { fontStyle = style });
        SceneKit.Make<LocalizationManager>().Set("fontSettings", new List<LocalizationManager.LanguageSettings> { eng }).Activate();
        SceneKit.Make<AudioManager>().Activate();
        var menu = SceneKit.Make<MenuController>().Activate();
        menu.currentZoneIndex = zone;
        menu.currentLevelIndex = level;
    }

    static T UI<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        if (parent != null) go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>The task HUD: slots of holder, icons, counter and hint line; the total counter; the completion notice prefab.</summary>
    internal static TaskController MakeHud(int slots)
    {
        var hud = SceneKit.Make<TaskController>();
        for (int i = 0; i < slots; i++)
        {
            var holder = UI<RectTransform>("Task" + i).gameObject;
            holder.SetActive(false);
            var hint = UI<GameTaskHint>("Hint" + i, holder.transform);
            hint.textField = hint.gameObject.AddComponent<TextMeshProUGUI>();
            hud.availableTaskItems.Add(new TaskController.TaskItem
            {
                taskID = i,
                holder = holder,
                icon = UI<Image>("Icon", holder.transform),
                mainTaskIcon = UI<RectTransform>("Main", holder.transform).gameObject,
                sideTaskIcon = UI<RectTransform>("Side", holder.transform).gameObject,
                counter = UI<RectTransform>("Counter", holder.transform).gameObject,
                counterText = UI<TextMeshProUGUI>("CounterText", holder.transform),
                hintHolder = hint,
            });
        }
        hud.TaskCounter = UI<TextMeshProUGUI>("TaskCounter");
        hud.allTasksCompleted = UI<TextMeshProUGUI>("AllDone").gameObject;

        var notice = UI<CanvasGroup>("CompletedTask");
        notice.gameObject.SetActive(false);
        var noticeBase = UI<RectTransform>("Base", notice.transform);
        UI<Image>("LongBar", noticeBase);
        UI<Image>("Icon", noticeBase);
        UI<RectTransform>("Main", noticeBase);
        UI<RectTransform>("Side", noticeBase);
        UI<Image>("Flash", noticeBase);
        UI<TextMeshProUGUI>("Text", notice.transform);
        hud.Set("CompletedTaskPref", notice.gameObject);
        hud.Set("CompletedTaskHolder", UI<RectTransform>("CompletedTasks").transform);
        return hud.Activate();
    }

    [Fact]
    public void LevelTasksLoadIntoTheHud()
    {
        SceneKit.Fresh();
        MakeManagers(0, 1);
        var hud = MakeHud(8);
        Engine.Run(2);

        var slots = hud.availableTaskItems;
        Assert.Equal(7, hud.OnGetTotalTaskCount());
        Assert.Equal("0/7", hud.TaskCounter.text);
        // Data order fills the slots: three main tasks, then four side tasks.
        Assert.Equal("Open the freezer door", slots[0].hintHolder.textField.text);
        Assert.Equal(TaskObjectType.Activate_1, slots[0].data.objType);
        Assert.True(slots[0].holder.activeSelf);
        Assert.True(slots[0].mainTaskIcon.activeSelf);
        Assert.False(slots[0].sideTaskIcon.activeSelf);
        Assert.Equal("Break the glass", slots[6].hintHolder.textField.text);
        Assert.True(slots[6].sideTaskIcon.activeSelf);
        Assert.False(slots[7].isAssigned);
        Assert.False(slots[7].holder.activeSelf);
        Assert.False(hud.allTasksCompleted.activeSelf);
    }

    [Fact]
    public void ATaskTheLevelReportsCompletesWithItsCounter()
    {
        SceneKit.Fresh();
        MakeManagers(0, 1);
        var hud = MakeHud(8);
        Engine.Run(2);
        var level = SceneKit.Make<Level_01>();

        level.OnBreakedGlass();
        Engine.Run(2);

        var glass = hud.availableTaskItems[6];
        Assert.True(glass.isCompleted);
        Assert.False(glass.holder.activeSelf);
        Assert.Equal("1/7", hud.TaskCounter.text);
        Assert.Equal(0, hud.OnGetMainTaskCompletedCount());
        Assert.Equal(1, hud.OnGetSideTaskCompletedCount());
        Assert.True(hud.isTaskCompleted(TaskType.BREAK_ITEM, 1f, TaskObjectType.Glass));
        // The completion notice shows the task's text.
        var notice = hud.Get<Transform>("CompletedTaskHolder").GetChild(0);
        Assert.Equal("Break the glass", notice.GetChild(1).GetComponent<TextMeshProUGUI>().text);

        // Another main task of the same type stays open until its own object reports.
        Assert.False(hud.availableTaskItems[0].isCompleted);
        level.OnActivatedExit();
        Assert.True(hud.availableTaskItems[2].isCompleted);
        Assert.False(hud.availableTaskItems[0].isCompleted);
        Assert.Equal("2/7", hud.TaskCounter.text);
        Assert.Equal(1, hud.OnGetMainTaskCompletedCount());
    }

    [Fact]
    public void TheBrowsedTaskFadesItsHintIn()
    {
        SceneKit.Fresh();
        MakeManagers(0, 2);
        var hud = MakeHud(10);
        hud.mainTaskHigh = new Color(1f, 0.5f, 0f, 1f);
        Engine.Run(2);

        hud.OnShowTaskHint(0);
        Engine.Run(10);
        var hint = hud.availableTaskItems[0].hintHolder.textField;
        Assert.Equal(1f, hint.color.a);
        Assert.Equal(0.5f, hint.color.g);
        Assert.False(hud.availableTaskItems[1].hintHolder.fadeIn);

        hud.OnHideTaskHint();
        Engine.Run(10);
        Assert.Equal(0f, hint.color.a);
    }

    [Fact]
    public void EveryLevelTaskIsOneOfItsKindWithAText()
    {
        SceneKit.Fresh();
        MakeManagers(0, 0);
        var data = LevelDataManager.instance;

        Assert.Equal(1, data.OnGetZoneCount());
        Assert.Equal(6, data.OnGetZoneLevelCount(0));
        for (int level = 0; level < data.OnGetZoneLevelCount(0); level++)
        {
            int count = data.OnGetZoneLevelTaskCount(0, level);
            Assert.Equal(count, data.OnGetMainTaskCount(0, level) + data.OnGetSideTaskCount(0, level));
            Assert.Equal(count, data.OnGetLevelHintCount(0, level));
            var kinds = new HashSet<(TaskType, TaskObjectType)>();
            var ids = new HashSet<int>();
            for (int i = 0; i < count; i++)
            {
                TaskInfo task = data.OnGetLevelTask(0, level, i);
                Assert.True(kinds.Add((task.type, task.objType)), "level " + level + " task " + i);
                Assert.True(ids.Add(task.id));
                Assert.Equal(-1, task.sortingIndex);
                Assert.DoesNotContain("[", LocalizationManager.OnGetValue(task.desc));
            }
        }
        Assert.Equal(3, data.OnGetZoneLevelTaskCount(0, 0));
        Assert.Equal(0, data.OnGetZoneLevelTaskCount(0, 5));
    }
}
