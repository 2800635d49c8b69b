// Issue 7: GameProgress's unlock chain over the level data.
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
}
