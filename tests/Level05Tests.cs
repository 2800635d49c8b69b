// Tests of level 5 and the misc level (J39, issue 13): Level_05 locks the input and records its
// index; Level_Misc frees the input, caps the frame rate and drops its wall TV on F.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class Level05Tests
{
    public Level05Tests() => SceneKit.Fresh();

    [Fact]
    public void LevelFiveLocksAndRecordsItselfAndTheMiscLevelFreesInputAndDropsItsTVOnF()
    {
        LevelScene.Managers();
        SceneKit.Make<Level_05>().Activate();
        Assert.False(GameLogic.IsInputEnabled);
        Assert.Equal(5, MenuController.Instance.currentLevelIndex);
        Assert.Equal(0, MenuController.Instance.currentZoneIndex);
        Engine.Step();
        Assert.Equal(0, TaskController.Instance.availableTaskItems.FindAll(t => t.isAssigned).Count);

        var tv = new GameObject("WallTV").AddComponent<Rigidbody>();
        tv.isKinematic = true;
        SceneKit.Make<Level_Misc>().Set("WallTV", tv).Activate();
        Engine.Step();
        Assert.True(GameLogic.IsInputEnabled);
        Assert.Equal(60, Application.targetFrameRate);
        Assert.True(tv.isKinematic);
        SceneKit.Tap(KeyCode.F);
        Assert.False(tv.isKinematic);
    }
}
