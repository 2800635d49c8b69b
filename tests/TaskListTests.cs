// Tests of the tasks (J17): tasks completed by type, object and amount from the scene's reporters
// (OutsideCollision, TrigerTouch, TaskData, TaskSignLogic), the counter and the notices.
using UnityEngine;
using Xunit;

public class TaskListTests
{
    public TaskListTests()
    {
        SceneKit.Fresh();
        Input.ReleaseAllKeys();
        GameLogic.IsInputEnabled = true;
        SceneKit.Make<InputController>().Activate();
        SceneKit.Make<GameCamera>().Activate();
        // Zone 0 level 5 has no tasks in the level data, so each test's own tasks fill the list.
        MenuController menu = SceneKit.Make<MenuController>().Activate();
        menu.currentMenuStep = menuStep.GamePlay;
        menu.currentLevelIndex = 5;
    }

    static Collider Ball(string name) => new GameObject(name).AddComponent<SphereCollider>();

    static TrigerTouch Goal(int passAmount, TaskType dataType, params Collider[] waiting)
    {
        var goal = SceneKit.Make<TrigerTouch>("Goal");
        goal.waitingObjects.AddRange(waiting);
        goal.passObjectsTrough = passAmount;
        goal.AudioImpact = goal.gameObject.AddComponent<AudioSource>();
        goal.gameObject.AddComponent<TaskData>().Type = dataType;
        return goal.Activate();
    }

    static void Enter(Component zone, Collider c) => zone.gameObject.SendMessage("OnTriggerEnter", c);

    [Fact]
    public void ScenePartsCompleteTasksCountThemAndDropNotices()
    {
        TaskController tasks = Play.Tasks(Play.Task(0, TaskType.COLLECT_ITEM, 2, sum: true), Play.Task(1, TaskType.PASS_ITEMS_TROUGH, 1));
        Assert.Equal("0/2", Play.Slot(0).counterText.text);
        Assert.False(Play.Slot(1).counter.activeSelf);
        Collider a = Ball("A"), b = Ball("B"), c = Ball("C");
        var outside = new GameObject("Outside").AddComponent<OutsideCollision>();
        outside.hitOutside.AddRange(new[] { a, b });
        Enter(outside, a);
        Enter(outside, Ball("Stranger"));
        Assert.Equal("1/2", Play.Slot(0).counterText.text);
        Enter(outside, b);
        Assert.True(Play.Slot(0).isCompleted && !Play.Slot(0).holder.activeSelf);
        Assert.Equal("1/2", tasks.TaskCounter.text);

        var sign = new GameObject("Sign").AddComponent<TaskSignLogic>();
        sign.taskID = 1;
        sign.taskValue = TaskType.PASS_ITEMS_TROUGH;
        sign.taskToDo = new GameObject("ToDo").AddComponent<SpriteRenderer>().gameObject;
        sign.taskCompleted = new GameObject("Done").AddComponent<SpriteRenderer>().gameObject;
        TrigerTouch goal = Goal(0, TaskType.PASS_ITEMS_TROUGH, c);
        Engine.Step();
        Enter(goal, c);
        Assert.True(goal.GetComponent<TaskData>().isCompleted);
        Assert.True(Play.Slot(1).isCompleted, "the task list hears the goal zone");
        Assert.Equal("2/2", tasks.TaskCounter.text);
        Assert.True(tasks.allTasksCompleted.activeSelf);
        Engine.RunSeconds(0.6f);
        Assert.Equal(0f, sign.taskToDo.GetComponent<SpriteRenderer>().color.a, 2);

        Transform notices = tasks.Get<Transform>("CompletedTaskHolder");
        Assert.Equal(-90f, ((RectTransform)notices.GetChild(1)).anchoredPosition.y, 1);
        Assert.Equal(-180f, ((RectTransform)notices.GetChild(0)).anchoredPosition.y, 1);
        Engine.RunSeconds(3f);
        Assert.Equal(0, notices.childCount);
    }

    [Fact]
    public void TaskDataHearsEveryReportButOnlyPastItsThreshold()
    {
        TaskController tasks = Play.Tasks();
        TaskData Data(TaskType type, float threshold)
        {
            var d = new GameObject("Data").AddComponent<TaskData>();
            d.Type = type;
            d.extraValue = threshold;
            return d;
        }
        TaskData fall = Data(TaskType.FALL_DOWN, -14f), hit = Data(TaskType.HIT_WALL, 4f), any = Data(TaskType.BREAK_ITEM, 0f);
        tasks.OnCompletedTask(TaskType.FALL_DOWN, -10f);
        tasks.OnCompletedTask(TaskType.HIT_WALL, 2f);
        tasks.OnCompletedTask(TaskType.BREAK_ITEM, -3f);
        Assert.True(!fall.isCompleted && !hit.isCompleted && any.isCompleted);
        tasks.OnCompletedTask(TaskType.FALL_DOWN, -15f);
        tasks.OnCompletedTask(TaskType.HIT_WALL, 6f);
        Assert.True(fall.isCompleted && hit.isCompleted);
    }

    [Fact]
    public void AGoalZoneCountsListedPassesAndBangsOnThreeQuickEntries()
    {
        Play.Tasks(Play.Task(0, TaskType.BIG_BANG_FROM_DROPS, 1), Play.Task(1, TaskType.PASS_AMOUNT_TROUGH, 1));
        Collider a = Ball("A"), b = Ball("B"), c = Ball("C");
        TrigerTouch goal = Goal(2, TaskType.PASS_AMOUNT_TROUGH, a, b, c);
        string progress = null;
        goal.OnProgressChange += v => progress = v;
        Engine.Step();
        Enter(goal, a);
        Assert.Equal("1/2", progress);
        Engine.RunSeconds(2.1f);
        Enter(goal, Ball("Stranger"));
        Enter(goal, b);
        Assert.Equal("2/2", progress);
        Assert.True(Play.Slot(1).isCompleted && goal.GetComponent<TaskData>().isCompleted);
        Assert.False(Play.Slot(0).isCompleted, "the count restarted after 2 s");
        Enter(goal, a);
        Assert.True(Play.Slot(0).isCompleted);
    }
}
