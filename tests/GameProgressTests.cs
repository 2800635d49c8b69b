// Issue 7: GameProgress's unlock chain over the level data, and its records read back after a restart.
using UnityEngine;
using Xunit;

public class GameProgressTests
{
    [Fact]
    public void CompletingLevelZeroUnlocksLevelOne()
    {
        SceneKit.Fresh();
        var progress = SceneKit.Make<GameProgress>().Activate();
        Engine.Run(1);

        Assert.Equal(6, progress.listOfLevels.Count);
        Assert.True(progress.isLevelAvailable(0, 0));
        Assert.False(progress.isLevelAvailable(0, 1));
        Assert.Equal("0/3", progress.OnGetLevelProgress(0, 0));

        progress.OnSaveProgress(0, 0, true, 2);

        Assert.True(progress.isLevelAvailable(0, 1));
        Assert.False(progress.isLevelAvailable(0, 2));
        Assert.Equal("2/3", progress.OnGetLevelProgress(0, 0));
        Assert.Equal("66%", progress.OnGetLevelCompletdProcent(0, 0));
        Assert.Equal("0/1", progress.OnGetLevelSideTasksCompleted(0, 0));
        Assert.Equal("0/1", progress.OnGetLevelSecretsInfo(0, 0));
    }

    [Fact]
    public void SavedRecordsReadBackAfterARestart()
    {
        SceneKit.Fresh();
        string saves = Application.persistentDataPath;
        var progress = SceneKit.Make<GameProgress>().Activate();
        Engine.Run(1);
        progress.OnSaveProgress(0, 0, true, 3);
        progress.OnSaveProgress(0, 1, true, 5);

        Engine.Reset();
        Application.persistentDataPath = saves;
        var again = SceneKit.Make<GameProgress>().Activate();
        Engine.Run(1);

        Assert.NotSame(progress, again);
        Assert.Same(again, GameProgress.Instance);
        Assert.True(again.listOfLevels[0].isCompleted);
        Assert.Equal(5, again.listOfLevels[1].compltedTasks);
        Assert.True(again.isLevelAvailable(0, 2));
        Assert.False(again.isLevelAvailable(0, 3));
        Assert.Equal(2, again.OnGetZoneCompletedLevels(0));
        Assert.Equal(8, again.OnGetZoneTasksCompleted(0));
        Assert.Equal("2/4", again.OnGetLevelSideTasksCompleted(0, 1));
        Assert.Equal("71%", again.OnGetLevelCompletdProcent(0, 1));
    }
}
