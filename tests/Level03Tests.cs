// Tests of level 3 (J37, issue 13): Level_03 — the walk in, the keypad code, the lobby power
// circle, the drone rooms, the pink rooms, the NBA door and the exit doors.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static LevelScene;

public class Level03Tests
{

    public Level03Tests() => SceneKit.Fresh();

    [Fact]
    public void ThePlayerWalksInAndTheRoomsDoorsAndDronesCompleteLevelThree()
    {
        PlayerMovement player = Managers();
        player.transform.position = new Vector3(0f, 0f, 12f);
        GameObject wall = new GameObject("Wall"), exitHolder = new GameObject("ExitDoor"), camera = new GameObject("KeypadCamera");
        camera.SetActive(false);
        var boxes = new List<TextMeshPro>();
        for (int i = 0; i < 5; i++) boxes.Add(new GameObject("Box" + i).AddComponent<TextMeshPro>());
        var keypad = SceneKit.Make<Keypad>();
        var fill = new GameObject("Circle").AddComponent<Image>();
        fill.fillAmount = 0.7f;
        var window = new Rigidbody[] { new GameObject("W1").AddComponent<Rigidbody>(), new GameObject("W2").AddComponent<Rigidbody>() };
        foreach (var w in window) w.isKinematic = true;
        int lobbyOpened = 0;
        var lobby = new UnityEvent();
        lobby.AddListener(() => lobbyOpened++);
        var exit = SceneKit.Make<DoorLogic_Scale>().Set("listOfDoors", new List<DoorLogic_Scale.DoorScale>
            { new DoorLogic_Scale.DoorScale { holder = exitHolder, scaleVec = new Vector3(1f, 0.05f, 1f) } }).Activate();
        var nbaDoor = new GameObject("NBADoor").AddComponent<Rigidbody>();
        nbaDoor.isKinematic = true;
        GameObject nbaParticle = new GameObject("Boom");
        nbaParticle.SetActive(false);
        var level = SceneKit.Make<Level_03>().Set("CollisionWall", wall).Set("EnteranceDoor", new GameObject("Entrance"))
            .Set("listDroneReleaseKinematic", new List<Rigidbody>(window)).Set("ExitDoor", exit)
            .Set("NBA_ExplodeDoor", nbaDoor).Set("NBA_ExplodePosition", new GameObject("BoomAt").transform)
            .Set("NBA_ExplodeParticle", nbaParticle).Set("NBA_ExplodeSource", Sound())
            .Set("doorCircleFill", fill).Set("doorCircleFillSound", Sound()).Set("callbackForLobbyDoor", lobby)
            .Set("topLobbyEnter", SceneKit.Make<DoorLogic_Move>().Activate())
            .Set("topLobyKeypadCamera", camera.AddComponent<CameraWallSwitch>())
            .Set("topLobbyKeypad", keypad).Set("listOfKeypadBoxes", boxes);
        level.Activate();
        Assert.False(GameLogic.IsInputEnabled);
        Assert.Equal(3, MenuController.Instance.currentLevelIndex);
        Engine.RunSeconds(0.5f);
        Assert.False(wall.activeSelf);
        Assert.Equal(0f, fill.fillAmount);
        Assert.Equal(string.Join(" ", boxes.GetRange(0, 4).ConvertAll(b => b.text)), keypad.Get<string>("combination"));

        // The player is pushed on -z until z 5; the physics stand-in moves no body, so the test does.
        player.transform.position = new Vector3(0f, 0f, 5f);
        Engine.RunSeconds(0.3f);
        Assert.True(GameLogic.IsInputEnabled);
        Assert.True(wall.activeSelf);

        level.OnDroneRoomEnter();
        level.OnDroneBreakA();
        level.OnDroneRide();
        level.OnDroneExploded();
        level.OnPinkBigRoomEnter();
        level.OnPinkSmallRoomEnter();
        level.OnTopLobbyKeypadUnlock();
        level.OnExplodeNBASecretDoor();
        level.OnOpenExitDoors();
        var powerBox = new GameObject("power_box (2)").AddComponent<BoxCollider>();
        level.OnPowerItemEnter(new GameObject("ball").AddComponent<SphereCollider>(), null);
        level.OnPowerItemEnter(powerBox, null);
        Engine.RunSeconds(3.1f);
        Assert.Equal(1, lobbyOpened);
        Assert.Equal(1f, fill.fillAmount, 3);
        Assert.False(window[1].isKinematic);
        Assert.False(nbaDoor.isKinematic);
        Assert.True(nbaParticle.activeSelf);
        Assert.True(camera.activeSelf);
        Assert.Equal(0.05f, exitHolder.transform.localScale.y, 3);
        Assert.Equal("9/9", TaskController.Instance.TaskCounter.text);
        NoExceptions();
    }

    [Fact]
    public void ThePowerCircleRestartsWhenTheBoxLeavesAndOpensTheLobbyOnce()
    {
        Managers();
        var fill = new GameObject("Circle").AddComponent<Image>();
        int opened = 0;
        var lobby = new UnityEvent();
        lobby.AddListener(() => opened++);
        var level = SceneKit.Make<Level_03>().Set("CollisionWall", new GameObject()).Set("EnteranceDoor", new GameObject())
            .Set("doorCircleFill", fill).Set("doorCircleFillSound", Sound()).Set("callbackForLobbyDoor", lobby)
            .Set("topLobbyKeypad", SceneKit.Make<Keypad>()).Activate();
        Engine.Step();

        var box = new GameObject("power_box").AddComponent<BoxCollider>();
        level.OnPowerItemEnter(box, null);
        Engine.RunSeconds(2f);
        level.OnPowerItemExit(box, null);
        Assert.Equal(0f, fill.fillAmount);
        level.OnPowerItemEnter(box, null);
        Engine.RunSeconds(2f);
        Assert.Equal(0, opened);
        Engine.RunSeconds(1.1f);
        Assert.Equal(1, opened);
        level.OnPowerItemExit(box, null);
        level.OnPowerItemEnter(box, null);
        Engine.RunSeconds(3.1f);
        Assert.Equal(1, opened);

        NoExceptions();
    }
}
