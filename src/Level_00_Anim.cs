/*
 * Holds the hooks for the level's intro sequence. They play impact sounds with camera shakes, turn
 * on shadows and physics for the falling roof and vent, swap the placeholder light for the ball
 * light, and hand off to the game camera at shaft sound 5. OnAnimationEnded is called from
 * Level_00's skip or from Start when skipIntro is set. It stops the Animator, reports
 * OnIntroCompleted through Level_Base.Instance, and snaps the roof, vent and ball to fixed poses.
 * Level-specific actions go through currentLevel cast to Level_00.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Level_00_Anim : MonoBehaviour
{
    public Boolean skipIntro = false;

    [Space(5)]
    public MeshRenderer roofRender;
    public Rigidbody roofRB;
    public MeshRenderer ventRender;


    [Header("Transfomations")]
	public Transform roofHolder;
	public Transform ventHolder;
	public Transform GameBall;
    public GameObject introCamera;

    public Light BallLight;
    public GameObject FakeLight;

    [Space(5)]
    [Header("Sounds for collision")]
    public AudioSource wallHitFX_1;
    public AudioSource wallHitFX_2;
    public AudioSource desktopHitFX_1;
    public AudioSource wallGroundHitFX_1;
    public AudioSource wallMetalHitFX_1;
    public PCKeyboard computerKeys;
    public Level_Base currentLevel;


    [Header("Start Shaft sounds")]
    public List<AudioSource> startSoundsForShaft = new List<AudioSource>();


    /// <summary>
    /// soundIndex must be a valid index into startSoundsForShaft. Index 5 also hands the view from the
    /// intro camera to the game camera.
    /// </summary>
    public void OnStartSound(Int32 soundIndex)
	{
        startSoundsForShaft[soundIndex].Play();
        if (soundIndex == 5)
        {
            GameCamera.Instance.GetComponent<Camera>().enabled = true;
            introCamera.SetActive(false);
        }
    }

    /// <summary>
    /// With skipIntro set, the scene jumps straight to the end of the intro on the first frame,
    /// and the view goes to the game camera as shaft sound 5 would hand it over.
    /// </summary>
    private void Start()
    {
        if (skipIntro)
        {
            GameCamera.Instance.GetComponent<Camera>().enabled = true;
            introCamera.SetActive(false);
            OnAnimationEnded();
        }
    }

    public void OnHitWall_1()
	{
        wallHitFX_1.Play();
        GameCamera.Instance.OnShakeCamera(0.1f, 0.15f);
	}

    public void OnHitPC_1()
    {
        desktopHitFX_1.Play();
        GameCamera.Instance.OnShakeCamera(0.1f, 0.15f);

        if (computerKeys != null)
        {
            // currentLevel must be a Level_00 here, because the as cast would otherwise yield
            // null.
            computerKeys.madAction = true;
            (currentLevel as Level_00).OnTriggerAlarmButton();
        }

    }

    public void OnMoveCosmosIn()
    {
        (currentLevel as Level_00).OnMoveCosmosIn();

    }

    public void OnWallHitGround_1()
    {
        wallGroundHitFX_1.Play();
        GameCamera.Instance.OnShakeCamera(0.1f, 0.2f);
    }

    public void OnRoofHitMetal_1()
    {
        wallMetalHitFX_1.Play();
    }


    /// <summary>
    /// The roof starts casting shadows and stops being kinematic, so it falls under physics.
    /// </summary>
    public void EnableShadowForRoof()
	{
        if (roofRender != null)
            roofRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

        if (roofRB != null)
            roofRB.isKinematic = false;


        wallHitFX_2.Play();
    }

    public void EnableShadowForVent()
    {

        if (ventRender != null)
            ventRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

    }

    public void OnEnableLightBall()
	{
        FakeLight.SetActive(false);
        BallLight.enabled = true;
    }

	public void OnAnimationEnded()
	{
        // The Animator is disabled right after reporting completion, so it stops overriding the
        // transforms set below.
        Level_Base.Instance.OnIntroCompleted();
        GetComponent<Animator>().enabled = false;


        // Reparenting lifts the ball out of the animated hierarchy, and clearing isKinematic hands
        // it to physics. The light range and emission rate set its end-of-intro look.
        GameBall.SetParent(transform.parent);
        GameBall.GetComponent<Rigidbody>().isKinematic = false;
        GameBall.GetComponentInChildren<Light>().range = 5f;
        var emission = GameBall.GetComponentInChildren<ParticleSystem>().emission;
        emission.rateOverTime = 64;


        // The roof is frozen and its CollisionSound removed, so it rests silently at the fixed
        // pose set next.
        roofRB.isKinematic = true;
        roofRB.useGravity = false;
        Destroy(roofRB.GetComponent<CollisionSound>());


        roofHolder.position = new Vector3(-1.648529f, 0.05000024f, -2.969296f);
        roofHolder.eulerAngles = new Vector3(0, 26.01f, 0);

        ventHolder.position = new Vector3(5.81f, 0.75f, -3.91f);
        ventHolder.eulerAngles = new Vector3(0, 8f, 0);

        GameBall.position = new Vector3(23.726f, 0.5f, -6.31f);


        // Repeats what OnEnableLightBall and the EnableShadow hooks do, so the end state is the
        // same whichever hooks already ran.
        FakeLight.SetActive(false);
        BallLight.enabled = true;

        if (ventRender != null)
            ventRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

        if (roofRender != null)
            roofRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
    }
}
