// Tests of level 1 (J35, issue 13): Level_01 (the walk in, the doors, the freezer, the rooms, the
// stairs) and Level_01_ (the intro tweens and the Q/E hints).
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static LevelScene;

public class Level01Tests
{
    PlayerMovement player;
    Level_01 level;
    GameObject storage, freezer, office, entrance, wall;
    Material lcd;
    AudioSource beep;

    public Level01Tests() => SceneKit.Fresh();

    void Scene()
    {
        player = Managers();
        player.transform.position = new Vector3(-20f, 0f, 0f);
        var machine = new GameObject("Freezer").AddComponent<MeshRenderer>();
        lcd = new Material((Shader)null);
        lcd.SetTextureOffset("_MainTex", new Vector2(0.5f, 0.5f));
        machine.sharedMaterials = new[] { new Material((Shader)null), lcd };
        beep = Sound("Beep");
        level = SceneKit.Make<Level_01>()
            .Set("LeftColissionWall", wall = new GameObject("Wall")).Set("EnteranceDoor", entrance = new GameObject("Entrance"))
            .Set("EnterLevelSound", Sound()).Set("OfficeBreakStart", Sound()).Set("OfficeBreakGround", Sound())
            .Set("storageDoor", storage = new GameObject("Storage")).Set("storageDoorSFX", Sound())
            .Set("freezerDoor", freezer = new GameObject("FreezerDoor")).Set("freezerDoorSFX", Sound())
            .Set("freezerMachine", machine.gameObject).Set("freezerBeepSource", beep)
            .Set("freezerBeep_1", new AudioClip("beep1", 0.2f)).Set("freezerBeep_2", new AudioClip("beep2", 0.2f))
            .Set("officeDoor", office = new GameObject("Office")).Set("officeDoorSFX", Sound()).Activate();
    }

    [Fact]
    public void ThePlayerWalksInAndTheDoorsRoomsAndExitCompleteTheirTasks()
    {
        Scene();
        Assert.False(GameLogic.IsInputEnabled);
        Assert.Equal(1, MenuController.Instance.currentLevelIndex);
        Assert.Equal(Vector2.zero, lcd.mainTextureOffset);
        Engine.RunSeconds(1f);
        Assert.False(wall.activeSelf);
        Assert.Equal(new Vector3(0f, 9f, -30.4f), entrance.transform.localPosition);
        Assert.True(GameLogic.Instance.disableMovementSoundStop);

        // The walk ends where the player reaches x -8; the physics stand-in moves no body, so the test does.
        player.transform.position = new Vector3(-8f, 0f, 0f);
        Engine.RunSeconds(0.3f);
        Assert.True(GameLogic.IsInputEnabled);
        Assert.True(wall.activeSelf);
        Assert.False(GameLogic.Instance.disableMovementSoundStop);
        Engine.RunSeconds(0.3f);
        Assert.Equal(new Vector3(0f, 3f, -30.1f), entrance.transform.localPosition);

        level.OnOpenStorageDoor();
        level.OnOpenFreezerDoor();
        level.OnPlayerEnteredControlRoom();
        level.OnJumpedInsideBox();
        level.OnBreakedGlass();
        level.OnOpenOfficeDoor();
        level.OnActivatedExit();
        Engine.RunSeconds(8.1f);
        Assert.Equal(7.2f, storage.transform.localPosition.y, 3);
        Assert.Equal(-2.45f, freezer.transform.localPosition.y, 3);
        Assert.Equal(3.11f, office.transform.localPosition.z, 3);
        foreach (TaskObjectType obj in new[] { TaskObjectType.Activate_1, TaskObjectType.Activate_2, TaskObjectType.Activate_3,
            TaskObjectType.Activate_4, TaskObjectType.RoomEnter_1, TaskObjectType.RoomEnter_2 })
        {
            Assert.True(Done(TaskType.TRIGGER_OBJ, obj), obj.ToString());
        }
        Assert.True(Done(TaskType.BREAK_ITEM, TaskObjectType.Glass));
        Assert.Equal("7/7", TaskController.Instance.TaskCounter.text);
        NoExceptions();
    }

    [Fact]
    public void TheFreezerCountsDownInFallingBeepsForSixSecondsOnlyOnce()
    {
        Scene();
        level.OnOpenFreezerDoor();
        level.OnOpenFreezerDoor();
        Engine.RunSeconds(1.01f);
        Assert.Equal(new Vector2(0f, 0.75f), lcd.mainTextureOffset);
        Assert.Equal(1f, beep.pitch, 3);
        Engine.RunSeconds(4.6f);
        Assert.Equal(new Vector2(0.5f, 0.25f), lcd.mainTextureOffset);
        Assert.Equal("beep2", beep.clip.name);
        Assert.Equal(0.5f, beep.pitch, 3);
        Assert.Equal(0f, freezer.transform.localPosition.y);
        Assert.False(Done(TaskType.TRIGGER_OBJ, TaskObjectType.Activate_1));
        Engine.RunSeconds(2.5f);
        Assert.Equal(-2.45f, freezer.transform.localPosition.y, 3);
        Assert.True(Done(TaskType.TRIGGER_OBJ, TaskObjectType.Activate_1));
    }

    [Fact]
    public void TheOtherLevelOneBringsInItsButtonAndShowsAQHintUntilThePickUp()
    {
        Managers();
        GameObject button = new GameObject("Nope"), doors = new GameObject("NopeDoors"), finish = new GameObject("Finish");
        button.transform.position = new Vector3(1f, 2f, 3f);
        doors.transform.position = new Vector3(5f, 0f, 0f);
        GameObject q = new GameObject("Q"), box = new GameObject("Box");
        var tab = Rect("TaskTab");
        var level = SceneKit.Make<Level_01_>();
        level.HUD_TaskTab = tab;
        level.NopeButton = button;
        level.NopeButtonStartPos = new Vector3(9f, -4f, 9f);
        level.NopeDoors = doors;
        level.NopeDoorOpenPos = new Vector3(5f, 6f, 0f);
        level.FinishDoors = finish;
        level.introSoundSource = Sound();
        level.indicatorQ = q;
        level.indicatorE = new GameObject("E");
        level.helpHighlights.Add(new Level_01_.HighLightAction { obj = box, type = 0 });
        level.Activate();
        Assert.Equal(new Vector3(1f, -4f, 3f), button.transform.position);
        Engine.RunSeconds(0.6f);
        Assert.Equal(new Vector3(5f, 6f, 0f), doors.transform.position);
        Assert.False(GameLogic.Instance.LevelLoaded);
        Engine.RunSeconds(0.7f);
        Assert.Equal(new Vector3(1f, 2f, 3f), button.transform.position);
        Assert.Equal(new Vector3(5f, 0f, 0f), doors.transform.position);
        Assert.True(GameLogic.Instance.LevelLoaded);
        Assert.Equal(1, MenuController.Instance.currentLevelIndex);

        level.OnObjectHighlight(box);
        Engine.RunSeconds(0.7f);
        Assert.Equal(Vector3.one, q.transform.localScale);
        Assert.InRange(q.transform.position.y, 3.2f, 4f);
        level.OnObjectPickedUp(box);
        Engine.RunSeconds(0.3f);
        Assert.Equal(Vector3.zero, q.transform.localScale);
        Assert.Empty(level.helpHighlights);
        NoExceptions();
    }
}
