// Tests of the tasks (J17): completion by type, object and amount from the scene's reporters
// (OutsideCollision, TrigerTouch, TaskData, TaskSignLogic), the counter, the notices, the task list
// opened with Tab, and the extra hints.
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TaskListTests
{
    public TaskListTests()
    {
        SceneKit.Fresh();
        Input.ReleaseAllKeys();
        GameLogic.IsInputEnabled = true;
        GameLogic.IsMoveInputEnabled = true;
        SceneKit.Make<InputController>().Activate();
        SceneKit.Make<GameCamera>().Activate();
        // Zone 0 level 5 has no tasks in the level data, so each test's own tasks fill the list.
        MenuController menu = SceneKit.Make<MenuController>().Activate();
        menu.currentMenuStep = menuStep.GamePlay;
        menu.currentLevelIndex = 5;
    }

    static TrigerTouch Goal(int passAmount, params Collider[] waiting)
    {
        var goal = SceneKit.Make<TrigerTouch>("Goal");
        goal.waitingObjects.AddRange(waiting);
        goal.passObjectsTrough = passAmount;
        goal.AudioImpact = goal.gameObject.AddComponent<AudioSource>();
        goal.ImpactSoft = new AudioClip("soft", 0.1f);
        goal.ImpactHard = new AudioClip("hard", 0.1f);
        return goal;
    }

    static Collider Ball(string name) => new GameObject(name).AddComponent<SphereCollider>();

    [Fact]
    public void ScenePartsCompleteTasksCountThemAndDropNotices()
    {
        TaskInfo collect = Play.Task(0, TaskType.COLLECT_ITEM, 2, sum: true);
        TaskInfo pass = Play.Task(1, TaskType.PASS_ITEMS_TROUGH, 1, main: false);
        TaskController tasks = Play.Tasks(collect, pass);
        Assert.Equal("0/2", Play.Slot(collect).counterText.text);
        Assert.False(Play.Slot(pass).counter.activeSelf);

        Collider a = Ball("A"), b = Ball("B");
        var outside = new GameObject("Outside").AddComponent<OutsideCollision>();
        outside.hitOutside.Add(a);
        outside.hitOutside.Add(b);
        outside.gameObject.SendMessage("OnTriggerEnter", a);
        outside.gameObject.SendMessage("OnTriggerEnter", Ball("Stranger"));
        Assert.Equal("1/2", Play.Slot(collect).counterText.text);
        outside.gameObject.SendMessage("OnTriggerEnter", b);
        Assert.True(Play.Slot(collect).isCompleted);
        Assert.False(Play.Slot(collect).holder.activeSelf);
        Assert.Equal("1/2", tasks.TaskCounter.text);

        var sign = new GameObject("Sign").AddComponent<TaskSignLogic>();
        sign.taskID = 1;
        sign.taskValue = TaskType.PASS_ITEMS_TROUGH;
        sign.taskToDo = new GameObject("ToDo").AddComponent<SpriteRenderer>().gameObject;
        sign.taskCompleted = new GameObject("Done").AddComponent<SpriteRenderer>().gameObject;
        sign.taskCompleted.GetComponent<SpriteRenderer>().color = Color.clear;
        Collider c = Ball("C");
        TrigerTouch goal = Goal(0, c);
        goal.gameObject.AddComponent<TaskData>().Type = TaskType.PASS_ITEMS_TROUGH;
        goal.Activate();
        Engine.Step();
        goal.gameObject.SendMessage("OnTriggerEnter", c);
        Assert.True(goal.GetComponent<TaskData>().isCompleted);
        Assert.True(Play.Slot(pass).isCompleted, "the task list hears the goal zone");
        Assert.Equal("2/2", tasks.TaskCounter.text);
        Assert.True(tasks.allTasksCompleted.activeSelf);
        Engine.RunSeconds(0.6f);
        Assert.Equal(0f, sign.taskToDo.GetComponent<SpriteRenderer>().color.a, 2);
        Assert.Equal(1f, sign.taskCompleted.GetComponent<SpriteRenderer>().color.a, 2);

        Transform notices = tasks.Get<Transform>("CompletedTaskHolder");
        Assert.Equal(2, notices.childCount);
        Assert.Equal(-90f, ((RectTransform)notices.GetChild(1)).anchoredPosition.y, 1);
        Assert.Equal(-180f, ((RectTransform)notices.GetChild(0)).anchoredPosition.y, 1);
        Engine.RunSeconds(3f);
        Assert.Equal(0, notices.childCount);
    }

    [Fact]
    public void AnAmountCountsOnlyForItsObjectAndReplacesUnlessSummed()
    {
        TaskInfo spin = Play.Task(0, TaskType.SpinAround, 1, TaskObjectType.Spin_2);
        TaskInfo far = Play.Task(1, TaskType.THROW_ITEM, 2);
        TaskController tasks = Play.Tasks(spin, far);
        tasks.OnCompletedTask(TaskType.SpinAround, 1f, TaskObjectType.Spin_1);
        tasks.OnCompletedTask(TaskType.SpinAround, 1f);
        Assert.False(Play.Slot(spin).isCompleted);
        tasks.OnCompletedTask(TaskType.THROW_ITEM, 1.2f);
        tasks.OnCompletedTask(TaskType.THROW_ITEM, 0.5f);
        Assert.Equal(0.5f, Play.Slot(far).currentAmount);
        Assert.False(tasks.isTaskCompleted(TaskType.THROW_ITEM, 2f));
        tasks.OnCompletedTask(TaskType.THROW_ITEM, 2f);
        tasks.OnCompletedTask(TaskType.SpinAround, 1f, TaskObjectType.Spin_2);
        Assert.True(tasks.isTaskCompleted(TaskType.THROW_ITEM, 2f));
        Assert.True(Play.Slot(spin).isCompleted);
        tasks.OnCompletedTask(TaskType.THROW_ITEM, 0.1f);
        Assert.Equal(2f, Play.Slot(far).currentAmount);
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
        Assert.False(fall.isCompleted);
        Assert.False(hit.isCompleted);
        Assert.True(any.isCompleted);
        tasks.OnCompletedTask(TaskType.FALL_DOWN, -15f);
        tasks.OnCompletedTask(TaskType.HIT_WALL, 6f);
        Assert.True(fall.isCompleted && hit.isCompleted);
    }

    [Fact]
    public void AGoalZoneCountsListedPassesAndBangsOnThreeQuickEntries()
    {
        TaskInfo bang = Play.Task(0, TaskType.BIG_BANG_FROM_DROPS, 1);
        TaskInfo amount = Play.Task(1, TaskType.PASS_AMOUNT_TROUGH, 1);
        Play.Tasks(bang, amount);
        Collider a = Ball("A"), b = Ball("B"), c = Ball("C");
        TrigerTouch goal = Goal(2, a, b, c);
        goal.gameObject.AddComponent<TaskData>().Type = TaskType.PASS_AMOUNT_TROUGH;
        goal.Activate();
        goal.ultraHitParticle = new GameObject("Ultra").AddComponent<ParticleSystem>();
        string progress = null;
        goal.OnProgressChange += v => progress = v;
        Engine.Step();

        goal.gameObject.SendMessage("OnTriggerEnter", a);
        Assert.Equal("1/2", progress);
        Engine.RunSeconds(2.1f);
        goal.gameObject.SendMessage("OnTriggerEnter", Ball("Stranger"));
        goal.gameObject.SendMessage("OnTriggerEnter", b);
        Assert.Equal("2/2", progress);
        Assert.True(Play.Slot(amount).isCompleted);
        Assert.False(Play.Slot(bang).isCompleted, "the count restarted after 2 s");
        goal.gameObject.SendMessage("OnTriggerEnter", a);
        Assert.True(Play.Slot(bang).isCompleted);
        Assert.NotNull(GameObject.Find("Ultra(Clone)"));
    }

    [Fact]
    public void TabOpensTheListLeftAndRightBrowseAroundAndAnyOtherKeyCloses()
    {
        TaskController tasks = Play.Tasks(Play.Task(0, TaskType.HIT_WALL, 9), Play.Task(1, TaskType.FALL_DOWN, -20), Play.Task(2, TaskType.THROW_ITEM, 9));
        GameTaskHint Hint(int i) => tasks.availableTaskItems[i].hintHolder;
        SceneKit.Tap(KeyCode.Tab);
        Assert.True(TaskController.IsTasksVisible);
        Assert.False(GameLogic.IsMoveInputEnabled);
        Assert.True(Hint(0).fadeIn);
        SceneKit.Tap(KeyCode.LeftArrow);
        Assert.True(Hint(2).fadeIn && !Hint(0).fadeIn);
        SceneKit.Tap(KeyCode.RightArrow);
        SceneKit.Tap(KeyCode.RightArrow);
        Assert.True(Hint(1).fadeIn);
        SceneKit.Tap(KeyCode.Space);
        Assert.False(TaskController.IsTasksVisible);
        Assert.True(GameLogic.IsMoveInputEnabled);
    }

    [Fact]
    public void OnlyOneExtraHintShowsAndOnlyItsOwnHideRemovesIt()
    {
        TaskController tasks = Play.Tasks();
        tasks.OnShowExtraHint();
        tasks.OnShowExtraHint_MoveSideWays();
        Assert.Equal(TaskController.ExtraHintType.ThrowItem, tasks.currentExtraHintVisible);
        tasks.OnHideExtraHint(TaskController.ExtraHintType.MoveSideWays);
        Assert.Equal(TaskController.ExtraHintType.ThrowItem, tasks.currentExtraHintVisible);
        tasks.OnHideExtraHint(TaskController.ExtraHintType.ThrowItem);
        tasks.OnShowExtraHint_MoveSideWays();
        Assert.Equal(TaskController.ExtraHintType.MoveSideWays, tasks.currentExtraHintVisible);
    }
}
