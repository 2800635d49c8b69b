// Issue 7: GameProgress's unlock chain over the level data; issue 24: each zone keeps its own records.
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

    /// <summary>The kept progress over level data with a second zone, a copy of the first (the game's data has one zone).</summary>
    static GameProgress TwoZones()
    {
        var data = LevelDataManager.instance.Get<LevelDataManager.GameLevelData>("data");
        data.zones.Add(data.zones[0]);
        var progress = SceneKit.Make<GameProgress>().Activate();
        Engine.Step();
        return progress;
    }

    [Fact]
    public void ZoneOneSavesAndReadsItsOwnLevelsAcrossARestart()
    {
        SceneKit.Fresh();
        string saves = Application.persistentDataPath;
        var menu = SceneKit.Make<MenuController>().Activate();
        GameProgress progress = TwoZones();
        Assert.Equal(12, progress.listOfLevels.Count);

        // Zone 1: level 0 completed with two tasks, a special item found in level 1, the robot saved in level 2.
        progress.OnSaveProgress(1, 0, true, 2);
        menu.currentZoneIndex = 1;
        menu.currentLevelIndex = 1;
        progress.OnItemSpecialCollected(1, 1, 4);
        progress.OnSaveRobot(1, 2);

        Engine.Reset();
        Application.persistentDataPath = saves;
        SceneKit.Make<MenuController>().Activate();
        GameProgress again = TwoZones();
        Assert.Equal("2/3", again.OnGetLevelProgress(1, 0));
        Assert.Equal(1, again.OnGetZoneCompletedLevels(1));
        Assert.True(again.isItemSpecialCollected(1, 1, 4));
        Assert.True(again.isLevelAvailable(1, 1));
        Assert.True(again.didSaveRobot(1, 2));

        // Zone 0 is untouched.
        Assert.Equal("0/3", again.OnGetLevelProgress(0, 0));
        Assert.False(again.isLevelAvailable(0, 1));
        Assert.False(again.isItemSpecialCollected(0, 1, 4));
        Assert.False(again.didSaveRobot(0, 2));
        Assert.Empty(Engine.Exceptions);
    }
}
