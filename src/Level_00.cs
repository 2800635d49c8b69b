/*
 * Runs the opening level. Awake locks input and interaction, dims the room lights and starts
 * DialogCinema, a timed coroutine that fades localized lines in and out while the space camera
 * drifts. A key pressed before the intro completes stops that coroutine and calls
 * Level_00_Anim.OnAnimationEnded to jump to the end state. That method reports OnIntroCompleted
 * through Level_Base.Instance, which brightens the lights and re-enables input once the tween
 * finishes. Object interaction events go to the tutorial singleton. Handlers called from scene
 * objects track the energy ball in the receiver, run the cupola and exit-door sequences when the
 * exit button is pressed, and open a secret door, trigger the alarm vent and toggle the lights.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Level_00 : Level_Base
{
    [Space(5)]
    [Header("Lightning actions")]
    [Space(3)]
    public Light RoomLight;
    public Light RoomLightExtra;
    public Color RoomStartLight;
    public Color RoomCompleteLight;

    [Space(5)]
	[Header("Intro objects")]
	public AudioClip startLevelSound;
    public AudioSource ballFlyInside;
    public Animator animIntro;

    [Space(5)]
    [Header("Special Stuff")]
    public GameObject SpaceHolder;
    public GameObject SpecialDoors;
    public Transform SpecialDoorButton;
    public Material SpecialDoorMat;
    public Transform AlarmButton;
    public PCKeyboard SpecialComputer;
    public AudioSource doorHitJam;
    public Transform wetnAxis;
    public GameObject FreshVent;
    public GameObject ExplodedVent;

    [Space(5)]
    [Header("Extra quick intro")]
    public TextMeshProUGUI introTextField;
    public Canvas introTextCanvas;

    [Space(5)]
    public ParticleSystem LeftSideStarFall;
    public ParticleSystem RightSideStarFall;
    public Transform CameraSpaceHolder;
    /// <summary>
    /// True only during the first part of DialogCinema; Update reads it every frame to bob
    /// CameraSpaceHolder.
    /// </summary>
    private Boolean canFloatSpaceCamera;

    [Space(5)]
    public AudioSource doorOpenSoundSource;


    [Space(5)]
    private IEnumerator introSceneCourantine;

	private Boolean didCutCinema		= false;

    [HideInInspector]
    public Boolean didIntroComplete;
    public Level_00_Anim animationOfLevel;

    /// <summary>
    /// Interaction stuff not the animations
    /// </summary>
    private Boolean canActivateEnergy = false;
    private Boolean didAcceptEnergy = false;
    /// <summary>
    /// Blocks repeated exit-button presses while a cupola sequence runs. EnergyFailAccept clears it
    /// at its end; EnergyBallAccept never does.
    /// </summary>
    private Boolean isLevelExitShowed;

    [Header("GamePlay Stuff")]
    public GameObject LevelExitDoor;
    public Single doorMoveX;
    public Single doorMoveY;
    public GameObject powerButton;
    public GameObject energyCupol;
    public AudioSource cupClouse;
    /// <summary>
    /// The object accepted by OnCheckForEnergy. It is null until a ball is accepted and again after
    /// OnRemovedEnergyBall.
    /// </summary>
    private GameObject energyBall;
    public LayerMask energyBallParticleMask;
    private bool updateEnergyRotate = false;


    public Gradient fusionColor;
    public Material fusionMat;
    [Space(4)]
    public Color ballStartColor;
    public Color ballStartEmission;
    public Color ballFusionColor;
    public Color ballFusionEmission;

    [Space(4)]
    public Color ballFusionLightColor;
    public Color ballLightColor;
    [Space(5)]
    public DestroyInside energyDestroy;

    [Space(5)]
    public AudioSource machineEnergyBoot;
    public AudioSource machineEnergyBootLoop;

    [Header("Special Item Drop")]
    public Rigidbody specialDoorDropItem;

    private Boolean didOpenSecretDoors = false;
    /// <summary>
    /// lightsAreOn chooses the fade direction in OnSwitchLights. lightSwitchActive blocks a new
    /// toggle until the 0.2 s fade completes.
    /// </summary>
    private Boolean lightsAreOn = true;
    private Boolean lightSwitchActive = false;


    public override void Awake()
	{
        base.Awake();

        // Input stays off from here until OnShowIntroMovement, which runs after the intro and the
        // light fade.
        GameLogic.IsInputEnabled = false;
		GameCamera.Instance.cinemaAction = true;

		TaskController.Instance.disabledInteraction = true;

		RoomLight.color = RoomStartLight;
		// RoomLightExtra mirrors RoomLight at half brightness everywhere in this class.
		RoomLightExtra.color = RoomStartLight * 0.5f;

		// The enumerator is stored before it starts so that StopCoroutine can target this
		// instance.
		introSceneCourantine = DialogCinema();
		StartCoroutine(introSceneCourantine);

		MenuController.Instance.currentLevelIndex = 0;
		MenuController.Instance.currentZoneIndex = 0;

        // OnTrigerDoorOpen shifts this offset to (0.5, 0). Zeroing it here makes each load begin
        // with the unshifted offset.
        SpecialDoorMat.mainTextureOffset = Vector2.zero;
	}

	private void OnCutIntro() {
		// Returns if the intro was already skipped or has finished normally, so the skip runs at
		// most once.
		if (didCutCinema || didIntroComplete)
			return;


		didCutCinema = true;
		didIntroComplete = true;

		StopCoroutine(introSceneCourantine);

		// OnAnimationEnded snaps the scene to its end state and calls OnIntroCompleted, which sets
		// didIntroComplete again.
		animationOfLevel.OnAnimationEnded();



        // Hands the view to the game camera, as shaft sound 5 does when the intro plays through.
        GameCamera.Instance.GetComponent<Camera>().enabled = true;
        animationOfLevel.introCamera.SetActive(false);


        // The running text tween is cancelled first, so a fade-in in progress cannot overwrite the
        // fade-out. The canvas is destroyed once the text has faded.
        if (introTextField != null)
        {
            LeanTween.cancel(introTextField.gameObject);
            LeanTween.value(introTextField.gameObject, (value) =>
            {
                introTextField.alpha = value;
            }, 1f, 0, 0.4f).setEase(LeanTweenType.easeInSine).setOnComplete(() =>
			{
                Destroy(introTextCanvas.gameObject);
			});
        }

        
    }

    private void OnUpdateSpaceCameraFloat()
	{
        // Bobs 0.1 units around (-13.978, 4.673) and keeps z. At 0.6 rad/s the x period is 2π/0.6,
        // about 10.5 s; at 0.3 rad/s y takes about 21 s.
        if (canFloatSpaceCamera)
            CameraSpaceHolder.localPosition = new Vector3(-13.978f + Mathf.Sin(Time.time * 0.6f) * 0.1f, 4.673f + Mathf.Sin(Time.time * 0.3f) * 0.1f, CameraSpaceHolder.localPosition.z);
    }

	/// <summary>
	/// Each of the four lines fades in over 0.4 s and starts fading out 3 s after its fade-in
	/// began. The next line waits until no tween remains on the text object.
	/// </summary>
	private IEnumerator DialogCinema()
	{
        introTextField.alpha = 0;
        canFloatSpaceCamera = true;

        yield return new WaitForSeconds(1f);



        LocalizationManager.OnSetValue(introTextField, "INTRO_TXT_1", LanguageFontStyle.none);
        LeanTween.value(introTextField.gameObject, (value) =>
        {
            introTextField.alpha = value;
        }, 0, 1f, 0.4f).setEase(LeanTweenType.easeInSine);

        yield return new WaitForSeconds(3);

        LeanTween.value(introTextField.gameObject, (value) =>
        {
            introTextField.alpha = value;
        }, 1, 0f, 0.4f).setEase(LeanTweenType.easeInSine);

        // Waits out the fade-out before the text is replaced. Any other tween on the same object
        // would also delay this step.
        yield return new WaitWhile(() => LeanTween.isTweening(introTextField.gameObject));
        RightSideStarFall.Play();




        LocalizationManager.OnSetValue(introTextField, "INTRO_TXT_2", LanguageFontStyle.none);
        LeanTween.value(introTextField.gameObject, (value) =>
        {
            introTextField.alpha = value;
        }, 0, 1f, 0.4f).setEase(LeanTweenType.easeInSine);

        yield return new WaitForSeconds(3);

        LeanTween.value(introTextField.gameObject, (value) =>
        {
            introTextField.alpha = value;
        }, 1, 0f, 0.4f).setEase(LeanTweenType.easeInSine);

        yield return new WaitWhile(() => LeanTween.isTweening(introTextField.gameObject));



        LocalizationManager.OnSetValue(introTextField, "INTRO_TXT_3", LanguageFontStyle.none);
        LeanTween.value(introTextField.gameObject, (value) =>
        {
            introTextField.alpha = value;
        }, 0, 1f, 0.4f).setEase(LeanTweenType.easeInSine);


        // Bobbing must stop first, because Update would otherwise overwrite the tweened position
        // every frame. The camera eases to its rest point over 2.5 s.
        canFloatSpaceCamera = false;
        LeanTween.moveLocal(CameraSpaceHolder.gameObject, new Vector3(-13.978f, 4.673f, -1.602f), 2.5f).setEase(LeanTweenType.easeInOutSine);

        yield return new WaitForSeconds(3);


        LeanTween.value(introTextField.gameObject, (value) =>
        {
            introTextField.alpha = value;
        }, 1, 0f, 0.4f).setEase(LeanTweenType.easeInSine);

        LeftSideStarFall.Play();
        // The music and the intro Animator start while the third line fades out.
        AudioManager.instance.OnPlayMusic(MusicType.IntroZone1Level0, 0.5f);


        animIntro.enabled = true;


        yield return new WaitWhile(() => LeanTween.isTweening(introTextField.gameObject));

        LocalizationManager.OnSetValue(introTextField, "INTRO_TXT_4", LanguageFontStyle.none);
        LeanTween.value(introTextField.gameObject, (value) =>
        {
            introTextField.alpha = value;
        }, 0, 1f, 0.4f).setEase(LeanTweenType.easeInSine);

        yield return new WaitForSeconds(3);

        LeanTween.value(introTextField.gameObject, (value) =>
        {
            introTextField.alpha = value;
        }, 1, 0f, 0.4f).setEase(LeanTweenType.easeInSine);

        yield return new WaitWhile(() => LeanTween.isTweening(introTextField.gameObject));
        Destroy(introTextCanvas.gameObject);



    }


	/// <summary>
	/// Each interaction event is handled by the base level first and then passed to the tutorial.
	/// </summary>
	public override void OnObjectHighlight(GameObject obj) {
		base.OnObjectHighlight(obj);
		Level_00_Tutorial.Instance.OnObjectHighlight(obj);
	}

	public override void OnObjectDehighlight(GameObject obj) {
		base.OnObjectDehighlight(obj);
		Level_00_Tutorial.Instance.OnObjectDeHighlight(obj);
	}

	public override void OnObjectActivated(GameObject obj) {
		base.OnObjectActivated(obj);
		Level_00_Tutorial.Instance.OnObjectActivated(obj);
	}

	public override void OnObjectPickedUp(GameObject obj) {
		base.OnObjectPickedUp(obj);
		Level_00_Tutorial.Instance.OnObjectPickedUp(obj);
	}

	public override void OnObjectThrowAway(GameObject obj) {
		base.OnObjectThrowAway(obj);
		Level_00_Tutorial.Instance.OnObjectThrow(obj);
	}

	/// <summary>
	/// Releases the cinema camera. The room light fades from RoomStartLight to RoomCompleteLight
	/// over 0.75 s after a 0.7 s delay, so input returns about 1.45 s later, in
	/// OnShowIntroMovement.
	/// </summary>
	public override void OnIntroCompleted() {
		base.OnIntroCompleted();
		GameCamera.Instance.cinemaAction = false;

        LeanTween.value(gameObject, (Color color) =>
        {
            RoomLight.color = color;
            RoomLightExtra.color = color * 0.5f;
        }, RoomStartLight, RoomCompleteLight, 0.75f).setEase(LeanTweenType.easeInOutSine).setOnComplete(OnShowIntroMovement).setDelay(0.7f);

        didIntroComplete = true;
        AudioManager.instance.OnPlaySound(startLevelSound, Vector2.one, 0.4f);
    }


    private void OnShowIntroMovement()
	{
        // Sets the final colours explicitly, so the lights end exactly on RoomCompleteLight.
        RoomLight.color = RoomCompleteLight;
        RoomLightExtra.color = RoomCompleteLight * 0.5f;
        GameLogic.IsInputEnabled = true;
        Level_00_Tutorial.Instance.OnShowTutorialStep(Level_00_Tutorial.TutorialStep.BasicMovement);
    }



	/// <summary>
	/// Failure path: the cupola's X angle eases from 20 to 90 over 1.2 s, and then from 90 back to
	/// 20. Only at the end is the exit button usable again.
	/// </summary>
	private IEnumerator EnergyFailAccept()
	{
        LeanTween.value(energyCupol, (value) =>
        {
            energyCupol.transform.localEulerAngles = new Vector3(value, 90, 90);
        }, 20, 90, 1.2f).setEase(LeanTweenType.easeInOutSine);


        cupClouse.Play();
		yield return new WaitWhile(() => LeanTween.isTweening(energyCupol));


        energyDestroy.OnDestroyNotNeeded();


        yield return new WaitWhile(() => LeanTween.isTweening(energyCupol));
        LeanTween.value(energyCupol, (value) =>
        {
            energyCupol.transform.localEulerAngles = new Vector3(value, 90, 90);
        }, 90, 20, 1.2f).setEase(LeanTweenType.easeInOutSine);


        cupClouse.Play();
        yield return new WaitWhile(() => LeanTween.isTweening(energyCupol));

        isLevelExitShowed = false;
    }
    /// <summary>
    /// Success path: the cupola closes to (90, 90, 90). The loop sound is delayed by the boot
    /// clip's length, so the loop starts as the boot sound ends.
    /// </summary>
    private IEnumerator EnergyBallAccept()
    {
        LeanTween.rotateLocal(energyCupol, new Vector3(90, 90, 90), 1.2f).setEase(LeanTweenType.easeInOutSine);

        cupClouse.Play();
        yield return new WaitWhile(() => LeanTween.isTweening(energyCupol));

        Single bootTime = machineEnergyBoot.clip.length;
        machineEnergyBoot.Play();
        machineEnergyBootLoop.PlayDelayed(bootTime);

        energyDestroy.OnDestroyNotNeeded();


        // The ball becomes kinematic without gravity, so the position tweens below move it with no
        // physics interference.
        energyBall.GetComponent<Rigidbody>().useGravity = false;
        energyBall.GetComponent<Rigidbody>().isKinematic = true;
        energyBall.layer = 10;


        // A negative gravity modifier makes the particles drift upward. Local simulation space
        // keeps them with the moving ball.
        ParticleSystem particle = energyBall.GetComponentInChildren<ParticleSystem>();
        ParticleSystem.MainModule mainModule = particle.main;
        mainModule.gravityModifier = -0.1f;
        mainModule.startSpeed = 4;
        mainModule.maxParticles = 128;

        mainModule.startColor = fusionColor;
        mainModule.simulationSpace = ParticleSystemSimulationSpace.Local;


        ParticleSystem.EmissionModule emission = particle.emission;
        emission.rateOverTime = 64;

        ParticleSystem.ShapeModule shape = particle.shape;
        shape.radius = 0.75f;


        ParticleSystem.CollisionModule collision = particle.collision;
        collision.collidesWith = energyBallParticleMask;


        // The start colours are set before the material is assigned, so the ball's first rendered
        // frame already uses them.
        fusionMat.SetColor("_Color", ballStartColor);
        fusionMat.SetColor("_EmissionColor", ballStartEmission);
        energyBall.GetComponent<Renderer>().material = fusionMat;

        // The colour, movement and light tweens all target energyBall and last at most 0.5 s, so
        // the WaitWhile below waits for all of them.
        LeanTween.value(energyBall, (color) =>
        {
            fusionMat.SetColor("_Color", color);
        }, ballStartColor, ballFusionColor, 0.5f);

        LeanTween.value(energyBall, (color) =>
        {
            fusionMat.SetColor("_EmissionColor", color);
        }, ballStartEmission, ballFusionEmission, 0.5f);

        LeanTween.move(energyBall, new Vector3(21.639f, 2.2f, 1.672f), 0.5f).setEase(LeanTweenType.easeInOutSine);
        LeanTween.rotateLocal(energyBall, Vector3.zero, 0.2f);


        Light ballLight = energyBall.GetComponentInChildren<Light>();
        LeanTween.value(energyBall, (color) =>
        {
            ballLight.color = color;
        }, ballLightColor, ballFusionLightColor, 0.5f);

        LeanTween.value(energyBall, (range) =>
        {
            ballLight.range = range;
        }, 6f, 4f, 0.5f);

        yield return new WaitWhile(() => LeanTween.isTweening(energyBall));


        updateEnergyRotate = true;
        // After rising to y 2.2, the ball ping-pongs between 2.2 and 2.0 with no end. Meanwhile
        // Update spins it at 100 degrees per second.
        LeanTween.move(energyBall, new Vector3(21.639f, 2f, 1.672f), 0.5f).setEase(LeanTweenType.easeInOutSine).setLoopPingPong();


        yield return new WaitForSeconds(0.5f);
        // The door slides on X for 0.3 s. Its Y move is delayed 0.3 s, so the two motions run one
        // after the other.
        LeanTween.moveLocalX(LevelExitDoor, doorMoveX, 0.3f).setEase(LeanTweenType.easeOutSine);
        LeanTween.moveLocalY(LevelExitDoor, doorMoveY, 0.3f).setEase(LeanTweenType.easeInSine).setDelay(0.3f);

        doorOpenSoundSource.Play();
    }

    private void OnFloatBallInAir()
	{
        // The null check covers the case where OnRemovedEnergyBall has already cleared the
        // reference.
        if (energyBall != null)
            energyBall.transform.Rotate(Vector3.down * Time.deltaTime * 100f);
    }


    public override void Update()
	{
		base.Update();

        if (updateEnergyRotate)
            OnFloatBallInAir();

		// 180 degrees per second is half a turn each second.
		if (wetnAxis != null)
			wetnAxis.Rotate(Vector3.forward * Time.deltaTime * 180f);

        if (!didIntroComplete && Input.anyKeyDown)
            OnCutIntro();

        OnUpdateSpaceCameraFloat();
	}





	/* Public void action methods from Game Objects */

	public void OnExitButtonPressed()
	{
        // Ignored while a cupola sequence is running. After a successful fusion this stays true,
        // so later presses do nothing.
        if (isLevelExitShowed)
            return;

        AudioManager.instance.OnPlaySound(SoundType.ComputerNothing);

        if (canActivateEnergy)
		{
            isLevelExitShowed = true;

			StartCoroutine(EnergyBallAccept());
            TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1, TaskObjectType.ExitButton);

            // On success the button stays down at y 1.05. On failure, setLoopPingPong(1) sends it
            // down and back up once.
            if (!LeanTween.isTweening(powerButton))
                LeanTween.moveLocalY(powerButton, 1.05f, 0.1f).setEase(LeanTweenType.easeInOutSine);
        }
        else
        {
            isLevelExitShowed = true;

            StartCoroutine(EnergyFailAccept());
            if (!LeanTween.isTweening(powerButton))
                LeanTween.moveLocalY(powerButton, 1.05f, 0.1f).setEase(LeanTweenType.easeInOutSine).setLoopPingPong(1);
        }
	}

	public void OnRemovedEnergyBall(GameObject obj)
	{
		// Any object whose name contains "EnergyBall" matches, including numbered copies.
		if (obj.name.Contains("EnergyBall"))
		{
			didAcceptEnergy = false;
			canActivateEnergy = false;
            energyBall = null;
        }
	}

	public void OnCheckForEnergy(GameObject obj)
	{
        // The first accepted ball wins. Further balls are ignored until that one is removed.
        if (didAcceptEnergy)
            return;

        if (obj.name.Contains("EnergyBall"))
		{
			didAcceptEnergy = true;
			canActivateEnergy = true;
            energyBall = obj;
            // The task is reported on every acceptance, so removing a ball and inserting it again
            // reports it again.
            TaskController.Instance.OnCompletedTask(TaskType.PASS_ITEMS_TROUGH, 1, TaskObjectType.SpecialBall);
        }
	}

    public void OnMoveCosmosIn()
    {
        // Destroys the left star-fall's parent object together with all of its children.
        Destroy(LeftSideStarFall.transform.parent.gameObject);
    }

    public void OnTrigerDoorOpen()
	{
        // A one-shot guard: the secret doors open only once per load.
        if (didOpenSecretDoors)
            return;
        didOpenSecretDoors = true;


        SpecialDoorMat.mainTextureOffset = new Vector2(0.5f, 0);


        // The doors swing after a 3 s delay, with easeOutBack overshooting the 20 degree target.
        // The jam sound at 3.2 s falls 0.2 s into the 0.5 s swing.
        LeanTween.rotateLocal(SpecialDoors, new Vector3(0, 20, 0f), 0.5f).setDelay(3f).setEase(LeanTweenType.easeOutBack).setOnComplete(OnDropOutItemFromDoors);


        doorHitJam.PlayDelayed(3.2f);
        SpecialDoorButton.localPosition = new Vector3(-6.478671f, 0.770000f, -0.767000f);
        SpecialComputer.OnSetScreenState(3);
        AudioManager.instance.OnPlaySound(SoundType.ComputerButton);
    }

    private void OnDropOutItemFromDoors()
	{
        // Without a drop item the doors simply stay open.
        if (specialDoorDropItem == null)
            return;


        // Existing: Current and last location
        var current = specialDoorDropItem.transform.position;
        var last = new Vector3(7.68f, 2.82f, 6.12f);

        // Control points: arc upward and slightly away
        var controlPoint = new Vector3(9.33f, 3.9f, 5.34f); // peak above wall

        var finalLanding = new Vector3(9.69f, 0.25f, 5.18f);

        // Create arc using Bezier
        LTBezierPath path = new LTBezierPath(new Vector3[]
        {
            current,     // Start
            controlPoint,  // Arc peak, outside wall
            last,          // End near wall
            finalLanding   // Falls to floor
        });

        // When the 0.86 s flight ends, isKinematic is cleared so physics takes over. The item is
        // checked again in case it was destroyed in flight.
        LeanTween.move(specialDoorDropItem.gameObject, path, 0.86f)
            .setEase(LeanTweenType.easeInSine).setOnComplete(() =>
            {
                if (specialDoorDropItem != null)
                    specialDoorDropItem.isKinematic = false;
            });
        LeanTween.rotateLocal(specialDoorDropItem.gameObject, new Vector3(180, -65, 0), 0.86f);
    }

    /// <summary>
    /// Also called from Level_00_Anim.OnHitPC_1. Calling it again only reapplies the same pressed
    /// pose and vent swap.
    /// </summary>
    public void OnTriggerAlarmButton()
    {
        AlarmButton.localPosition = new Vector3(-3.286339f, 0.766f, -0.768f);
        ExplodedVent.SetActive(true);
        FreshVent.SetActive(false);
    }


	public void OnSwitchLights()
	{
        if (lightSwitchActive)
            return;
        lightSwitchActive = true;
        

        AudioManager.instance.OnPlaySound(SoundType.ComputerButton);

        Color fromColor;
        Color toColor;

        // The direction comes from lightsAreOn. For example, with the lights on, the fade runs
        // from RoomCompleteLight to RoomStartLight over 0.2 s, and the flag then flips to false.
        if (lightsAreOn)
        {
            fromColor = RoomCompleteLight;
            toColor = RoomStartLight;
        }
        else
        {
            fromColor = RoomStartLight;
            toColor = RoomCompleteLight;
        }
        lightsAreOn = !lightsAreOn;

        LeanTween.value(gameObject, (Color color) =>
        {
            RoomLight.color = color;
            RoomLightExtra.color = color * 0.5f;
        }, fromColor, toColor, 0.2f).setEase(LeanTweenType.easeInOutSine).setOnComplete(()=> lightSwitchActive = false);
    }
}
