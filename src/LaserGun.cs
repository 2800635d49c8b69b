/*
 * Drives a hand-held laser item: an interaction switches the beam on for up to 30 seconds, and one
 * made while the beam is on cuts it short. While the beam is active, Update keeps the line at zero
 * length at the muzzle. If a tracked fix spot returns true from OnFixSpot, the line ends at that
 * spot and contact particles play there. OnFixSpotEnter and OnFixSpotExit maintain the tracked
 * list, and OnManageAudio steps through the turn-on, idle-loop and turn-off clips. The activeTime
 * countdown drives the colour fade-out and the switch-off.
 */
using System.Collections.Generic;
using UnityEngine;

public class LaserGun : ItemBase
{
    [SerializeField]
    private LayerMask laserMask = ~0;
    [SerializeField]
    private MeshRenderer laserBeamMat = null;
    [SerializeField]
    private GameObject laserBeamHolder = null;
    [SerializeField]
    private LineRenderer laserLine = null;
    [SerializeField]
    private Transform fromTransPosition = null;
    [SerializeField]
    private ParticleSystem contactParticle = null;

    private bool laserActive = false;
    /// <summary>
    /// True while the colours sit at, or fade toward, their faded values; tweens start only when
    /// this flag flips, so repeated calls start nothing new.
    /// </summary>
    private bool laserColorFade = true;
    private RaycastHit laserHit;

    /// <summary>
    /// Seconds left before the beam switches off; set to 30 on activation.
    /// </summary>
    private float activeTime;

    [SerializeField]
    private Color laserStartColor = Color.white;
    [SerializeField]
    private Color laserStartColorOut = Color.white;
    [SerializeField]
    private Color laserEndColor = Color.white;
    [SerializeField]
    private Color laserEndColorOut = Color.white;

    private List<GameObject> listOfFixObjects = new List<GameObject>();

    private bool didStartParticles = false;
    private ParticleSystem.EmissionModule contactParticleEmi;

    [Space(5)]
    [Header("Audio")]
    [SerializeField]
    private AudioClip audioTurnOn = null;
    [SerializeField]
    private AudioClip audioTurnOff = null;
    [SerializeField]
    private AudioClip audioIdle = null;
    [SerializeField]
    private AudioSource sourceAudio = null;

    private bool didStartLoopSound = false;
    private float audioWaitIdleTime = 0.0f;

    private void Awake()
    {
        laserLine.enabled = false;
        laserLine.useWorldSpace = true;
        laserLine.SetPosition(0, Vector3.zero);
        laserLine.SetPosition(1, Vector3.zero);
        contactParticleEmi = contactParticle.emission;
    }

    private void OnActivateLaser()
    {
        if (laserActive)
        {
            // A second interaction with more than 0.4 s left drops the timer to 0.35, which starts
            // the fade on the next frame and switches the beam off 0.35 s later.
            if (activeTime > 0.4)
            {
                activeTime = 0.35f;
            }

            return;
        }

        OnManageLaserVisual(true);
        OnManageLaserFade(false);
        OnManageAudio(0);
    }

    private void OnManageLaserVisual(bool visible)
    {
        laserActive = visible;
        activeTime = visible ? 30 : 0;

        laserLine.enabled = visible;

        // The beam starts at zero length in the faded colours, which the fade-in tween then brings
        // up.
        laserLine.SetPosition(0, fromTransPosition.position);
        laserLine.SetPosition(1, fromTransPosition.position);
        laserLine.startColor = laserStartColorOut;
        laserLine.endColor = laserEndColorOut;

        laserBeamHolder.SetActive(visible);

        // Emptied on every switch, so only spots entered after it are tracked.
        listOfFixObjects.Clear();
    }

    private void OnManageLaserFade(bool fadeOut)
    {
        if (fadeOut)
        {
            if (!laserColorFade)
            {
                laserColorFade = true;
                // Fade-out takes 0.3 s; the fade-in below takes 0.2 s.
                LeanTween.value(laserLine.gameObject, (Color value) =>
                {
                    laserLine.startColor = value;
                }, laserStartColor, laserStartColorOut, 0.3f).setEase(LeanTweenType.easeOutSine);

                LeanTween.value(laserLine.gameObject, (Color value) =>
                {
                    laserLine.endColor = value;
                }, laserEndColor, laserEndColorOut, 0.3f).setEase(LeanTweenType.easeOutSine);
            }
        }
        else
        {
            if (laserColorFade)
            {
                laserColorFade = false;
                LeanTween.value(laserLine.gameObject, (Color value) =>
                {
                    laserLine.startColor = value;
                }, laserStartColorOut, laserStartColor, 0.2f).setEase(LeanTweenType.easeOutSine);

                LeanTween.value(laserLine.gameObject, (Color value) =>
                {
                    laserLine.endColor = value;
                }, laserEndColorOut, laserEndColor, 0.2f).setEase(LeanTweenType.easeOutSine);
            }
        }
    }

    private void OnManageFixParticle(bool visible)
    {
        if (!contactParticle)
        {
            return;
        }

        if (visible)
        {
            if (!didStartParticles)
            {
                didStartParticles = true;
                // Emission is turned off by a zero rate rather than by stopping the system, so
                // particles already emitted finish their lifetime.
                contactParticleEmi.rateOverTime = 11;
                contactParticle.Play();
            }
        }
        else
        {
            if (didStartParticles)
            {
                didStartParticles = false;
                contactParticleEmi.rateOverTime = 0;
            }
        }
    }

    private void Update()
    {
        if (laserActive)
        {
            // Starts the idle loop once the turn-on clip's length has passed.
            if (!didStartLoopSound &&
                audioWaitIdleTime > 0)
            {
                audioWaitIdleTime -= Time.deltaTime;

                if (audioWaitIdleTime <= 0)
                {
                    OnManageAudio(1);
                }
            }

            // Both ends are reset to the muzzle each frame; only a spot returning true moves the
            // end.
            laserLine.SetPosition(0, fromTransPosition.position);
            laserLine.SetPosition(1, fromTransPosition.position);

            if (listOfFixObjects.Count > 0)
            {
                foreach (GameObject spot in listOfFixObjects)
                {
                    // With several spots, the last one in list order decides the particle state,
                    // and the last to return true sets the beam end. Each tracked object needs a
                    // FixSpot component.
                    if (spot.GetComponent<FixSpot>().OnFixSpot(0.5f))
                    {
                        laserLine.SetPosition(1, spot.transform.position);
                        contactParticle.transform.position = spot.transform.position;
                        OnManageFixParticle(true);
                    }
                    else
                    {
                        OnManageFixParticle(false);
                    }
                }
            }
            else
            {
                OnManageFixParticle(false);
            }

            activeTime -= Time.deltaTime;

            // From 0.35 s left the fade-out is requested each frame; laserColorFade lets it start
            // only once.
            if (activeTime <= 0.35f)
            {
                OnManageLaserFade(true);
            }

            // At zero the beam hides, the particles stop and the turn-off clip plays.
            if (activeTime <= 0)
            {
                OnManageLaserVisual(false);
                
                OnManageFixParticle(false);

                OnManageAudio(2);
            }
        }
    }

    public void OnFixSpotEnter(GameObject obj)
    {
        // Duplicates are ignored, so each spot is tracked once however often it enters.
        if (listOfFixObjects.Contains(obj))
        {
            return;
        }

        listOfFixObjects.Add(obj);
    }

    public void OnFixSpotExit(GameObject obj)
    {
        if (!listOfFixObjects.Contains(obj))
        {
            return;
        }

        listOfFixObjects.Remove(obj);
    }

    private void OnManageAudio(int state = 0)
    {
        if (state == 0) // turn on
        {
            sourceAudio.clip = audioTurnOn;
            sourceAudio.loop = false;
            audioWaitIdleTime = sourceAudio.clip.length;
            sourceAudio.Play();
            // Cleared so that Update waits out audioWaitIdleTime before starting the idle loop.
            didStartLoopSound = false;
        }
        else if (state == 1) // idle loop
        {
            sourceAudio.clip = audioIdle;
            sourceAudio.loop = true;
            sourceAudio.Play();
            didStartLoopSound = true;
        }
        else if (state == 2) // turn off
        {
            sourceAudio.clip = audioTurnOff;
            sourceAudio.loop = false;
            sourceAudio.Play();
        }
    }

    public override void Interact()
    {
        // The base interaction runs before the laser toggles.
        base.Interact();
        OnActivateLaser();
    }
}
