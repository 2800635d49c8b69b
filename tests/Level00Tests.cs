// Tests of level 0 (J34, issue 13): Level_00 with Level_00_Anim and Level_00_Tutorial — the intro
// and its skip, the energy ball and the exit button, the secret doors and the light switch.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;
using static LevelScene;

public class Level00Tests : IDisposable
{
    readonly List<string> log = new List<string>();
    Level_00 level;
    Level_00_Anim anim;

    public Level00Tests()
    {
        SceneKit.Fresh();
        Engine.LogWritten += log.Add;
        GameLogic.IsInputEnabled = true;
        Input.ReleaseAllKeys();
    }

    public void Dispose() => Engine.LogWritten -= log.Add;

    /// <summary>The level-0 scene: managers, tutorial, intro animation and the level script.</summary>
    void Scene()
    {
        Managers();
        SceneKit.Make<Level_00_Tutorial>().Set("followKey", new GameObject("FollowKey")).Activate();

        anim = SceneKit.Make<Level_00_Anim>("Intro");
        anim.gameObject.AddComponent<Animator>();
        var ball = new GameObject("GameBall");
        ball.AddComponent<Rigidbody>().isKinematic = true;
        Child<Light>(ball.transform, "BallLight");
        Child<ParticleSystem>(ball.transform, "Sparks");
        anim.GameBall = ball.transform;
        anim.roofRB = new GameObject("Roof").AddComponent<Rigidbody>();
        anim.roofHolder = new GameObject("RoofHolder").transform;
        anim.ventHolder = new GameObject("VentHolder").transform;
        anim.introCamera = new GameObject("IntroCamera");
        anim.FakeLight = new GameObject("FakeLight");
        anim.BallLight = new GameObject("Light").AddComponent<Light>();
        anim.BallLight.enabled = false;
        anim.Activate();

        level = SceneKit.Make<Level_00>();
        level.RoomLight = new GameObject("RoomLight").AddComponent<Light>();
        level.RoomLightExtra = new GameObject("RoomLightExtra").AddComponent<Light>();
        level.RoomStartLight = Color.red;
        level.RoomCompleteLight = Color.white;
        level.animIntro = new GameObject("IntroAnimator").AddComponent<Animator>();
        level.SpecialDoorMat = new Material((Shader)null);
        level.introTextCanvas = new GameObject("IntroCanvas").AddComponent<Canvas>();
        level.introTextField = Child<TextMeshProUGUI>(level.introTextCanvas.transform, "IntroText");
        level.LeftSideStarFall = Child<ParticleSystem>(new GameObject("Cosmos").transform, "LeftStars");
        level.RightSideStarFall = new GameObject("RightStars").AddComponent<ParticleSystem>();
        level.CameraSpaceHolder = new GameObject("SpaceCamera").transform;
        level.animationOfLevel = anim;
        level.LevelExitDoor = new GameObject("ExitDoor");
        level.doorMoveX = 2f;
        level.doorMoveY = 3f;
        level.powerButton = new GameObject("PowerButton");
        level.energyCupol = new GameObject("Cupola");
        level.cupClouse = Sound();
        level.fusionMat = new Material((Shader)null);
        level.energyDestroy = new GameObject("Inside").AddComponent<DestroyInside>();
        level.machineEnergyBoot = Sound();
        level.machineEnergyBoot.clip = new AudioClip("boot", 1.5f);
        level.machineEnergyBootLoop = Sound();
        level.doorOpenSoundSource = Sound();
        level.Activate();
    }

    GameObject EnergyBall()
    {
        var ball = new GameObject("EnergyBall (1)");
        ball.AddComponent<Rigidbody>();
        ball.AddComponent<MeshRenderer>();
        Child<ParticleSystem>(ball.transform, "Sparks");
        Child<Light>(ball.transform, "Light");
        return ball;
    }

    [Fact]
    public void TheIntroLocksTheLevelAKeySkipsItAndTheEnergyBallOpensTheExit()
    {
        Scene();
        Engine.Step();
        Assert.False(GameLogic.IsInputEnabled);
        Assert.True(GameCamera.Instance.cinemaAction);
        Assert.True(TaskController.Instance.disabledInteraction);
        Assert.Equal(0, MenuController.Instance.currentLevelIndex);
        Assert.Equal(menuStep.GamePlay, MenuController.Instance.currentMenuStep);
        Assert.Equal(Color.red, level.RoomLight.color);
        Engine.RunSeconds(1.5f);
        Assert.Equal(LocalizationManager.OnGetValue("INTRO_TXT_1"), level.introTextField.text);

        SceneKit.Tap(KeyCode.Space);
        Assert.False(GameCamera.Instance.cinemaAction);
        Assert.False(anim.GetComponent<Animator>().enabled);
        Assert.False(anim.GameBall.GetComponent<Rigidbody>().isKinematic, "the intro ball is handed to physics");
        Assert.True(anim.BallLight.enabled);
        Assert.False(GameLogic.IsInputEnabled, "the lights fade first");
        Engine.RunSeconds(1.6f);
        Assert.True(GameLogic.IsInputEnabled);
        Assert.Equal(Color.white, level.RoomLight.color);
        Assert.Equal(Color.white * 0.5f, level.RoomLightExtra.color);
        Assert.True(level.introTextCanvas == null, "the skipped captions fade and go");
        Assert.Equal(Level_00_Tutorial.TutorialStep.BasicMovement, Level_00_Tutorial.Instance.Get<Level_00_Tutorial.TutorialStep>("currentStep"));

        GameObject ball = EnergyBall();
        level.OnCheckForEnergy(ball);
        level.OnExitButtonPressed();
        Engine.RunSeconds(4f);
        Assert.Equal(new Vector3(2f, 3f, 0f), level.LevelExitDoor.transform.localPosition);
        Assert.True(level.doorOpenSoundSource.isPlaying);
        Assert.True(level.machineEnergyBootLoop.isPlaying);
        Assert.True(ball.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(1.05f, level.powerButton.transform.localPosition.y, 3);
        Assert.InRange(ball.transform.position.y, 1.99f, 2.21f);
        Assert.False(Done(TaskType.PASS_ITEMS_TROUGH, TaskObjectType.SpecialBall), "level 0 holds its tasks until the tab tutorial");
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
    }
}
