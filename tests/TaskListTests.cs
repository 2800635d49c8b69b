// Tests of the tasks (J17): tasks completed by type, object and amount from the scene's reporters
// (OutsideCollision, TrigerTouch, TaskData, TaskSignLogic), the counter and the notices.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TaskListTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts from a freshly reset scene.
    /// </summary>
    public TaskListTests() { SceneKit.Fresh(); }

    static Collider Ball(string name) => new GameObject(name).AddComponent<SphereCollider>();

    /// <summary>
    /// Sends the trigger message by hand, in place of the physics engine, so the entry happens at a
    /// known point in the test.
    /// </summary>
    static void Enter(Component zone, Collider c) => zone.gameObject.SendMessage("OnTriggerEnter", c);

    [Fact]
    public void ScenePartsCompleteTasksCountThemAndDropNotices()
    {
        // An amount of 2 with sum set shows a "0/2" counter. An amount of 1 hides the counter.
        TaskController tasks = Play.Tasks(Play.Task(0, TaskType.COLLECT_ITEM, 2, sum: true), Play.Task(1, TaskType.PASS_ITEMS_TROUGH, 1));
        Assert.Equal("0/2", Play.Slot(0).counterText.text);
        Assert.False(Play.Slot(1).counter.activeSelf);
        Collider a = Ball("A"), b = Ball("B"), c = Ball("C");
        var outside = new GameObject("Outside").AddComponent<OutsideCollision>();
        outside.hitOutside.AddRange(new[] { a, b });
        Enter(outside, a);
        // A collider missing from hitOutside is ignored, so the count stays at 1/2.
        Enter(outside, Ball("Stranger"));
        Assert.Equal("1/2", Play.Slot(0).counterText.text);
        Enter(outside, b);
        Assert.True(Play.Slot(0).isCompleted && !Play.Slot(0).holder.activeSelf);
        // The list counter counts finished tasks against all tasks. One of two finished reads
        // "1/2".
        Assert.Equal("1/2", tasks.TaskCounter.text);

        var sign = new GameObject("Sign").AddComponent<TaskSignLogic>();
        sign.taskID = 1;
        sign.taskValue = TaskType.PASS_ITEMS_TROUGH;
        sign.taskToDo = new GameObject("ToDo").AddComponent<SpriteRenderer>().gameObject;
        sign.taskCompleted = new GameObject("Done").AddComponent<SpriteRenderer>().gameObject;
        var goal = SceneKit.Make<TrigerTouch>("Goal");
        goal.waitingObjects.Add(c);
        goal.AudioImpact = goal.gameObject.AddComponent<AudioSource>();
        goal.gameObject.AddComponent<TaskData>().Type = TaskType.PASS_ITEMS_TROUGH;
        // The zone is activated and given one frame before any entry is sent.
        goal.Activate();
        Engine.Step();
        Enter(goal, c);
        Assert.True(goal.GetComponent<TaskData>().isCompleted);
        Assert.True(Play.Slot(1).isCompleted, "the task list hears the goal zone");
        Assert.Equal("2/2", tasks.TaskCounter.text);
        Assert.True(tasks.allTasksCompleted.activeSelf);
        // After 0.6 s the sign for task 1 has faded its to-do sprite to alpha 0.
        Engine.RunSeconds(0.6f);
        Assert.Equal(0f, sign.taskToDo.GetComponent<SpriteRenderer>().color.a, 2);

        // The newest notice sits at -90, the one before at -180; both go after 3 s.
        Transform hud = tasks.Get<Transform>("CompletedTaskHolder");
        // The count is read before waiting. The two notices from the two completions are the ones
        // removed after 3 s.
        int n = hud.childCount;
        Assert.Equal(-90f, ((RectTransform)hud.GetChild(n - 1)).anchoredPosition.y, 1);
        Assert.Equal(-180f, ((RectTransform)hud.GetChild(n - 2)).anchoredPosition.y, 1);
        Engine.RunSeconds(3f);
        Assert.Equal(n - 2, hud.childCount);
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
        // Thresholds: a fall counts only below -14, so -10 misses and -15 hits. A hit counts only
        // above 4, so 2 misses and 6 hits. A threshold of 0 takes any value, even -3.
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
    public void AGoalZoneCountsItsAmountAndThreeEntriesLessThanTwoSecondsApartMakeABigBang()
    {
        Play.Tasks(Play.Task(0, TaskType.PASS_AMOUNT_TROUGH, 1), Play.Task(1, TaskType.BIG_BANG_FROM_DROPS, 1));
        Collider a = Ball("A"), b = Ball("B"), stranger = Ball("Stranger");
        var goal = SceneKit.Make<TrigerTouch>("Goal");
        goal.waitingObjects.AddRange(new[] { a, b, Ball("C") });
        goal.passObjectsTrough = 2;
        goal.AudioImpact = goal.gameObject.AddComponent<AudioSource>();
        goal.ImpactSoft = new AudioClip("soft", 0.1f);
        goal.ImpactHard = new AudioClip("hard", 2f);
        var amount = goal.gameObject.AddComponent<TaskData>();
        amount.Type = TaskType.PASS_AMOUNT_TROUGH;
        goal.Activate();
        Engine.Step();
        var progress = new List<string>();
        goal.OnProgressChange += progress.Add;

        // Entry times are a at 0 s, the stranger at 2.1 s and 4.0 s, then b at 4.0 s. The 2.1 s
        // gap breaks the run, so only the last three entries fall within 2 s.
        Enter(goal, a);
        Engine.RunSeconds(2.1f);
        Enter(goal, stranger);
        Engine.RunSeconds(1.9f);
        Enter(goal, stranger);
        // Strangers never add to the amount. The third quick entry has not come yet.
        Assert.True(!Play.Slot(1).isCompleted && !amount.isCompleted && !Play.Slot(0).isCompleted);
        Enter(goal, b);
        // Only waiting objects move the progress. passObjectsTrough = 2 gives the "/2".
        Assert.Equal(new[] { "1/2", "2/2" }, progress);
        Assert.True(amount.isCompleted && Play.Slot(0).isCompleted && Play.Slot(1).isCompleted);
        Engine.RunSeconds(0.5f);
        // The 2 s hard clip is still playing at 0.5 s. The 0.1 s soft clip would have ended.
        Assert.True(goal.AudioImpact.isPlaying, "the hard impact rings");
    }

    [Fact]
    public void TabOpensTheListThatStopsThePlayerBrowsesOpenTasksWithWrapAndAnyOtherKeyClosesIt()
    {
        Play.Level(null, Play.Task(0, TaskType.HIT_WALL, 1), Play.Task(1, TaskType.FALL_DOWN, 1), Play.Task(2, TaskType.THROW_ITEM, 1));
        TaskController tasks = TaskController.Instance;
        bool Hint(int i) => Play.Slot(i).hintHolder.fadeIn;
        // A key held from before does not close the list, and walks no more.
        Play.Hold(KeyCode.W, 2);
        SceneKit.Tap(KeyCode.Tab);
        Play.body.velocity = Vector3.zero;
        Engine.RunSeconds(0.3f);
        Assert.True(Play.body.velocity.magnitude < 0.01f, "no walk while the list is open");
        Input.ReleaseKey(KeyCode.W);
        Assert.True(TaskController.IsTasksVisible && Cursor.visible && Hint(0));
        // These are the bar positions while the list is open. Closed, the quick bar returns to x =
        // 50.
        Assert.True(tasks.QuickTaskBar.localPosition.x == -100f && tasks.AllTaskBar.localPosition.y == -44f);

        // Slot 1 is finished, so browsing skips it.
        tasks.OnCompletedTask(TaskType.FALL_DOWN, 1f);
        SceneKit.Tap(KeyCode.RightArrow);
        Assert.True(Hint(2) && !Hint(1));
        // Right from slot 2 wraps to slot 0. Left then wraps back to slot 2, again passing over
        // finished slot 1.
        SceneKit.Tap(KeyCode.RightArrow);
        SceneKit.Tap(KeyCode.LeftArrow);
        Assert.True(Hint(2));
        Assert.True(TaskController.IsTasksVisible);
        // E is not a browse key, so it closes the list.
        SceneKit.Tap(KeyCode.E);
        Engine.RunSeconds(0.3f);
        Assert.True(!TaskController.IsTasksVisible && !Cursor.visible && tasks.QuickTaskBar.localPosition.x == 50f);
        Play.Hold(KeyCode.W, 10);
        Assert.True(Play.body.velocity.magnitude > 0.1f);
    }

    [Fact]
    public void ATaskLoadedIntoALaterSlotIsBrowsedAndCompletedByThatSlot()
    {
        TaskInfo late = Play.Task(0, TaskType.HIT_WALL, 1);
        // sortingIndex 2 places task 0 in slot 2. The list opens on that slot, and the right arrow
        // wraps to slot 0.
        late.sortingIndex = 2;
        Play.Level(null, late, Play.Task(1, TaskType.FALL_DOWN, 1));
        TaskController tasks = TaskController.Instance;
        bool Hint(int i) => Play.Slot(i).hintHolder.fadeIn;
        SceneKit.Tap(KeyCode.Tab);
        Assert.True(Hint(2) && !Hint(0) && !Hint(1));
        SceneKit.Tap(KeyCode.RightArrow);
        Assert.True(Hint(0) && !Hint(2));
        tasks.OnCompletedTask(TaskType.HIT_WALL, 1f);
        tasks.OnCompletedTask(TaskType.FALL_DOWN, 1f);
        Assert.True(tasks.allTasksCompleted.activeSelf);
    }
}
