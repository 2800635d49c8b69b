// Tests of level 0 (J34, issue 13): Level_00 with Level_00_Anim and Level_00_Tutorial — the intro
// and its skip, the energy ball and the exit button, the secret doors.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;
using static LevelScene;

public class Level00Tests
{
    /// <summary>
    /// Set by Scene and read by every test.
    /// </summary>
    Level_00 level;
    Level_00_Anim anim;

    public Level00Tests() => SceneKit.Fresh();

    /// <summary>The level-0 scene: managers, tutorial, intro animation and the level script.</summary>
    void Scene()
    {
        Managers();
        // The tutorial exists before the level, so Level_00_Tutorial.Instance is ready for the
        // level's steps.
        SceneKit.Make<Level_00_Tutorial>().Set("followKey", new GameObject("FollowKey")).Activate();

        anim = SceneKit.Make<Level_00_Anim>("Intro");
        anim.gameObject.AddComponent<Animator>();
        var ball = new GameObject("GameBall");
        // Kinematic during the intro; a skip must hand it to physics.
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
        // Off during the intro; a skip must switch it on.
        anim.BallLight.enabled = false;
        anim.Activate();

        level = SceneKit.Make<Level_00>();
        level.RoomLight = new GameObject("RoomLight").AddComponent<Light>();
        level.RoomLightExtra = new GameObject("RoomLightExtra").AddComponent<Light>();
        // Red while the intro runs, white once it is skipped or ends.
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
        // The open exit door ends at local (2, 3, 0).
        level.doorMoveX = 2f;
        level.doorMoveY = 3f;
        level.powerButton = new GameObject("PowerButton");
        level.energyCupol = new GameObject("Cupola");
        level.cupClouse = Sound();
        level.fusionMat = new Material((Shader)null);
        level.energyDestroy = new GameObject("Inside").AddComponent<DestroyInside>();
        level.machineEnergyBoot = Sound();
        // A 1.5 s boot clip, before the boot loop is asserted to be playing.
        level.machineEnergyBoot.clip = new AudioClip("boot", 1.5f);
        level.machineEnergyBootLoop = Sound();
        level.doorOpenSoundSource = Sound();
        // The level is activated last, after the animation it is given.
        level.Activate();
    }

    GameObject EnergyBall()
    {
        // Built like a scene's energy ball, with a body, renderer, sparks and light.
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
        // One step in, the intro holds input, camera and task interaction, with the red start
        // light.
        Assert.False(GameLogic.IsInputEnabled);
        Assert.True(GameCamera.Instance.cinemaAction);
        Assert.True(TaskController.Instance.disabledInteraction);
        Assert.Equal(0, MenuController.Instance.currentLevelIndex);
        Assert.Equal(menuStep.GamePlay, MenuController.Instance.currentMenuStep);
        Assert.Equal(Color.red, level.RoomLight.color);
        Engine.RunSeconds(1.5f);
        Assert.Equal(LocalizationManager.OnGetValue("INTRO_TXT_1"), level.introTextField.text);

        SceneKit.Tap(KeyCode.Space);
        // The skip takes the camera out of cinema, stops the animator, drops the ball into physics
        // and lights it, but input waits for the fade.
        Assert.False(GameCamera.Instance.cinemaAction);
        Assert.False(anim.GetComponent<Animator>().enabled);
        Assert.False(anim.GameBall.GetComponent<Rigidbody>().isKinematic, "the intro ball is handed to physics");
        Assert.True(anim.BallLight.enabled);
        Assert.False(GameLogic.IsInputEnabled, "the lights fade first");
        Engine.RunSeconds(1.6f);
        Assert.True(GameLogic.IsInputEnabled);
        // After the fade, the room light is the complete colour and the extra light is half of it.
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
        // Four seconds after the press, the door is open, the button is at y 1.05 and the ball has
        // settled kinematic near y 2.1.
        Assert.Equal(1.05f, level.powerButton.transform.localPosition.y, 3);
        Assert.InRange(ball.transform.position.y, 1.99f, 2.21f);
        Assert.False(Done(TaskType.PASS_ITEMS_TROUGH, TaskObjectType.SpecialBall), "level 0 holds its tasks until the tab tutorial");
        NoExceptions();
    }
    [Fact]
    public void OnceTheTaskTabStepStartsTheBallAndTheExitButtonCompleteTheirTasks()
    {
        Scene();
        // Set before the first frame, so the intro is skipped at once.
        anim.skipIntro = true;
        Engine.RunSeconds(2f);
        var tasks = TaskController.Instance;
        // The tab tutorial parts exist before step 3 runs.
        tasks.TutorialTabHolder = new GameObject("TabTutorial");
        tasks.TutorialTab = new GameObject("Tab");
        tasks.TutorialTabHint = new GameObject("TabHint");
        tasks.Set("TutorialTabButton", SceneKit.Make<TutorialActionButton>("TabButton"));
        GameObject ball = EnergyBall();
        level.OnCheckForEnergy(ball);
        level.OnRemovedEnergyBall(ball);
        // A ball placed then removed completes nothing.
        Assert.Equal(0, DoneCount);

        // The scene's trigger calls the tutorial's step 3 (ShowTask), which starts the tab hint.
        Level_00_Tutorial.Instance.OnTriggerStep(3);
        Engine.RunSeconds(0.6f);
        Assert.False(tasks.disabledInteraction);
        Assert.True(tasks.TutorialTabHolder.activeSelf);
        // With the ball in place, one press completes both tasks.
        level.OnCheckForEnergy(ball);
        level.OnExitButtonPressed();
        Assert.True(Done(TaskType.PASS_ITEMS_TROUGH, TaskObjectType.SpecialBall));
        Assert.True(Done(TaskType.TRIGGER_OBJ, TaskObjectType.ExitButton));
        NoExceptions();
    }

    [Fact]
    public void WithoutABallTheExitRefusesAndStaysBlockedWhileTheCupolaCycles()
    {
        Scene();
        // The scene holds the game camera off until the intro hands it the view; a skipped intro hands it at once.
        GameCamera.Instance.GetComponent<Camera>().enabled = false;
        anim.skipIntro = true;
        Engine.RunSeconds(2f);
        Assert.True(GameCamera.Instance.GetComponent<Camera>().enabled);
        Assert.False(anim.introCamera.activeSelf);
        GameObject ball = EnergyBall();
        // A box does not count, and the ball is removed again, so this press finds no ball and the
        // cupola swings to 90°.
        level.OnCheckForEnergy(new GameObject("Box"));
        level.OnCheckForEnergy(ball);
        level.OnRemovedEnergyBall(ball);

        level.OnExitButtonPressed();
        Engine.RunSeconds(1.2f);
        Assert.Equal(90f, level.energyCupol.transform.localEulerAngles.x, 1);
        // With the ball back, a press during the cycle is refused: the cupola returns to 20° while
        // the button and door stay put.
        level.OnCheckForEnergy(ball);
        level.OnExitButtonPressed();
        Engine.RunSeconds(1.4f);
        Assert.Equal(20f, level.energyCupol.transform.localEulerAngles.x, 1);
        Assert.Equal(0f, level.powerButton.transform.localPosition.y, 3);
        Assert.Equal(Vector3.zero, level.LevelExitDoor.transform.localPosition);

        // A press after the cycle, with the ball still in, opens the door.
        level.OnExitButtonPressed();
        Engine.RunSeconds(4f);
        Assert.Equal(new Vector3(2f, 3f, 0f), level.LevelExitDoor.transform.localPosition);
        NoExceptions();
    }

    [Fact]
    public void TheCaptionsRunToTheEndAndTheAnimationsEndFreesThePlayer()
    {
        Scene();
        var music = new AudioClip("intro", 60f);
        // A 60 s intro clip of type IntroZone1Level0, added before the captions run.
        AudioManager.instance.musicList.Add(new AudioManager.GlobalMusic { clip = music, type = MusicType.IntroZone1Level0 });
        // Disabled, so the test can see that the end of the captions enables it.
        level.animIntro.enabled = false;
        // At 10.6 s, the third caption shows and the space camera holder is at its set position.
        Engine.RunSeconds(10.6f);
        Assert.Equal(LocalizationManager.OnGetValue("INTRO_TXT_3"), level.introTextField.text);
        Assert.Equal(new Vector3(-13.978f, 4.673f, -1.602f), level.CameraSpaceHolder.localPosition);
        // Five seconds later the captions are gone, the animator is back on and the intro music
        // plays, but input stays locked.
        Engine.RunSeconds(5f);
        Assert.True(level.introTextCanvas == null);
        Assert.True(level.animIntro.enabled);
        Assert.Same(music, AudioManager.instance.Get<AudioSource>("musicSource").clip);
        Assert.False(GameLogic.IsInputEnabled, "the intro animation has not ended");

        // The intro animation's last event, as the Animator sends it; the shaft sound 5 hands the view over.
        for (int i = 0; i < 6; i++) anim.startSoundsForShaft.Add(Sound());
        GameCamera.Instance.GetComponent<Camera>().enabled = false;
        anim.OnStartSound(5);
        Assert.True(GameCamera.Instance.GetComponent<Camera>().enabled);
        Assert.False(anim.introCamera.activeSelf);
        anim.OnAnimationEnded();
        Engine.RunSeconds(1.5f);
        Assert.True(GameLogic.IsInputEnabled);
        SceneKit.Tap(KeyCode.Space);
        // Space after the end skips nothing: the intro camera survives and the game camera stays
        // on.
        Assert.True(anim.introCamera != null && GameCamera.Instance.GetComponent<Camera>().enabled, "no skip after the end");
        NoExceptions();
    }

    [Fact]
    public void TheSecretDoorsOpenOnceAndDropTheirItemAndTheLightsSwitchOneFadeAtATime()
    {
        Scene();
        var screenText = Child<TextMeshProUGUI>(new GameObject("Screen").transform, "Text");
        level.SpecialComputer = SceneKit.Make<PCKeyboard>().Set("screenText", screenText)
            .Set("screenMat", new Material((Shader)null)).Set("screenAnim", new GameObject().AddComponent<Animator>());
        level.SpecialDoors = new GameObject("SecretDoors");
        level.SpecialDoorButton = new GameObject("SecretButton").transform;
        level.doorHitJam = Sound();
        var item = new GameObject("Item").AddComponent<Rigidbody>();
        item.isKinematic = true;
        level.specialDoorDropItem = item;
        anim.skipIntro = true;
        Engine.RunSeconds(2f);

        level.OnTrigerDoorOpen();
        // Turning the doors by hand, then calling again, shows that the second call does not
        // restart the opening.
        level.SpecialDoors.transform.localEulerAngles = new Vector3(0f, 5f, 0f);
        level.OnTrigerDoorOpen();
        Assert.Equal(new Vector2(0.5f, 0f), level.SpecialDoorMat.mainTextureOffset);
        Assert.Equal("0%", screenText.text);
        Engine.RunSeconds(3.6f);
        // At 3.6 s the doors reach 20° while the item is still carried kinematic.
        Assert.Equal(20f, level.SpecialDoors.transform.localEulerAngles.y, 1);
        Assert.True(item.isKinematic, "the item is still on its path");
        Engine.RunSeconds(1f);
        // A second later the item is released at a set point.
        Assert.False(item.isKinematic);
        Assert.Equal(new Vector3(9.69f, 0.25f, 5.18f), item.position);

        level.OnSwitchLights();
        // The second switch, made during the first fade, is dropped, so the room ends red.
        level.OnSwitchLights();
        Engine.RunSeconds(0.3f);
        Assert.Equal(Color.red, level.RoomLight.color);
        level.OnSwitchLights();
        Engine.RunSeconds(0.3f);
        // A switch after the fade goes back to white.
        Assert.Equal(Color.white, level.RoomLight.color);
        NoExceptions();
    }
}
