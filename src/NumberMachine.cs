/*
 * Keeps a counter between 0 and 100 that other objects raise and lower through the public increase
 * and decrease calls. It shows the counter as a liquid column, a hum whose pitch rises with it, a
 * spinning vent, and a display that counts toward it a few steps per frame. Every change is pushed
 * to the cable event listeners. Holding the maximum long enough makes the machine explode: the
 * counter drops to zero, connected fix spots break, and steam vents. Input is ignored until the
 * display has counted back down and the steam sequence has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;


public class NumberMachine : MonoBehaviour
{
    [Header("Audio")]
    [SerializeField]
    private AudioSource audioSource = null;
    [SerializeField]
    private AudioClip audioMachineIdle = null, audioMachineShutdown = null;


    /// <summary>
    /// Set on explosion. While true, increase and decrease calls return at once and the display
    /// keeps its dashes; Update clears it.
    /// </summary>
    private bool waitForColldown = false;
    private int maxNumber = 100;
    private int _currentNumber = 0;
    /// <summary>
    /// Every assignment, even of an unchanged value, invokes each event in the cable list with the
    /// new number.
    /// </summary>
    private int currentNumber
    {
        get
        {
            return _currentNumber;
        }
        set
        {
            _currentNumber = value;
            foreach (IntValueEvent item in listOfEventsCable)
            {
                item.Invoke(_currentNumber);
            }
        }
    }
    /// <summary>
    /// The displayed number, which trails the real one as worked in Update.
    /// </summary>
    private int currentVisualNumber = 0;
    private float visualStep = 0f;

    [SerializeField]
    private TextMeshPro textValueScreen = null;

    [SerializeField]
    private Transform transformVolume = null;

    [SerializeField]
    private ParticleSystem ParticleSystemVolume = null;
    private ParticleSystem.ShapeModule particleShape;
    /// <summary>
    /// Seconds the counter must sit at the maximum before exploding. It is refilled only on
    /// explosion, so time spent at the top before a drop still counts later.
    /// </summary>
    private float explosionTimer = 2f;

    [SerializeField]
    private Transform transformVent = null;
    [SerializeField]
    private GameObject holderVentDoor = null;
    [SerializeField]
    private ParticleSystem particleVentDoor = null;

    [SerializeField]
    private List<FixSpot> listConnections = new List<FixSpot>();

    [Space(5f), SerializeField]
    private UnityEvent OnExplodeCall = null;

    [SerializeField]
    private List<IntValueEvent> listOfEventsCable = new List<IntValueEvent>();

    private Vector3 volumeScaleVec = Vector3.one;
    private void Awake()
    {
        particleShape = ParticleSystemVolume.shape;
    }

    private void Start()
    {
        // The int overload excludes the upper bound, so the start is 10 to 20. The screen stays
        // blank until Update counts the visual number up from 0.
        currentNumber = UnityEngine.Random.Range(10, 21);
        OnUpdateVolume();
        textValueScreen.text = "";
    }

    private void OnShowExploded()
    {
        textValueScreen.text = "---";
        StartCoroutine(OnReleaseSteam());
    }

    private void OnClearScreen()
    {
        textValueScreen.text = "";
    }

    public void OnIncreaseNumber(int value)
    {
        if (waitForColldown)
            return;

        // Sums at or above the maximum clamp to it. For example, 95 + 10 gives 100, which starts
        // the explosion countdown in Update.
        if (currentNumber + value >= maxNumber)
            currentNumber = maxNumber;
        else
            currentNumber += value;

        OnManageAudioLoop();
        OnUpdateVolume();
    }

    private void OnManageAudioLoop()
    {
        if (audioSource != null)
        {
            // The clip is swapped only when it differs, so the idle loop is not restarted on each
            // change. After an explosion this puts the idle loop back in place of the shutdown
            // clip.
            if (audioSource.clip != audioMachineIdle)
            {
                audioSource.clip = audioMachineIdle;
                audioSource.loop = true;
                audioSource.Play();
            }

            // Pitch runs linearly from 0.8 at zero to 1.4 at the maximum; 50 of 100 gives 0.8 +
            // 0.5 * 0.6 = 1.1.
            audioSource.pitch = 0.8f + (((float)currentNumber / (float)maxNumber) * 0.6f);
        }

    }
    public void OnDecreaseNumber(int value)
    {

        if (waitForColldown)
        {
            return;
        }

        if (currentNumber - value <= 0)
            currentNumber = 0;
        else
            currentNumber -= value;

        OnManageAudioLoop();
        OnUpdateVolume();
    }

    private void OnExplodeMachine()
    {
        waitForColldown = true;
        explosionTimer = 2f;
        currentNumber = 0;

        OnShowExploded();

        foreach (var item in listConnections)
        {
            item.OnBreakSpot();
        }
        // The drop back to empty uses the longer two-second tween.
        OnUpdateVolume(true);

        if (OnExplodeCall != null)
        {
            OnExplodeCall.Invoke();
        }

        if (audioSource != null)
        {
            audioSource.clip = audioMachineShutdown;
            audioSource.loop = false;
            audioSource.pitch = 1f;
            audioSource.Play();
        }
    }

    private void OnUpdateVolume(bool reset = false)
    {
        // Cancelling first stops an older tween from fighting the new one, which starts from
        // whatever scale the old one had reached.
        LeanTween.cancel(transformVolume.gameObject);
        float startScale = transformVolume.localScale.y;
        // Lerp between 0 and 1 yields the fill ratio clamped to 0..1; 30 of 100 gives 0.3.
        float targetScale = Mathf.Lerp(0.0f, 1.0f, (float)currentNumber / (float)maxNumber);
        float estTime = reset ? 2f : 0.5f;

        LeanTween.value(transformVolume.gameObject, (float value) =>
        {
            // The ease overshoots its target, so the scale is clamped between 0.01 and 1, while
            // the particle shape length follows the raw value times four.
            volumeScaleVec.y = Mathf.Clamp(value, 0.01f, 1f);
            transformVolume.localScale = volumeScaleVec;
            particleShape.length = value * 4f;

        }, startScale, targetScale, estTime).setEase(LeanTweenType.easeOutBack);
    }

    private void Update()
    {
        if (currentVisualNumber != currentNumber)
        {
            // Each frame moves a tenth of the gap, at least one unit. From 20 toward 50 the step
            // is 3.0, giving 23. A gap of 5 gives 0.5, raised to 1. A gap of -15 gives -1.5, which
            // CeilToInt turns into -1.
            visualStep = ((float)currentNumber - (float)currentVisualNumber) / 10f;
            if (visualStep < 0f && visualStep > -1f)
                visualStep = -1f;
            else if (visualStep > 0f && visualStep < 1f)
                visualStep = 1f;
            currentVisualNumber += Mathf.CeilToInt(visualStep);
            if (!waitForColldown)
            {
                textValueScreen.text = currentVisualNumber.ToString();
            }
        }

        // Counts down only while at the maximum. Exploding sets the counter to 0, so this fires
        // once per stay at the top.
        if (currentNumber >= maxNumber)
        {
            explosionTimer -= Time.deltaTime;
            if (explosionTimer <= 0f)
            {
                OnExplodeMachine();
            }
        }

        // Input resumes only once the display has reached the zeroed counter and the steam
        // coroutine has set its flag.
        if (waitForColldown && currentVisualNumber == currentNumber && steamReleaseCompleted)
        {
            waitForColldown = false;
            textValueScreen.text = currentVisualNumber.ToString();
        }

        if (transformVent != null)
        {
            // Spin speed in degrees per second is three times the counter, so an empty machine's
            // vent stands still.
            transformVent.Rotate(Vector3.up * Time.deltaTime * currentNumber * 3, Space.World);
        }
    }

    private bool steamReleaseCompleted = false;
    /// <summary>
    /// Opens the vent door, vents steam for one second, closes the door again, and flags completion
    /// two seconds after starting.
    /// </summary>
    private IEnumerator OnReleaseSteam()
    {
        steamReleaseCompleted = false;
        LeanTween.scale(holderVentDoor, new Vector3(140f, 140f, 25f), 0.5f).setEase(LeanTweenType.easeOutQuad);
        yield return new WaitForSeconds(0.5f);
        particleVentDoor.Play();
        yield return new WaitForSeconds(1f);
        particleVentDoor.Stop();
        LeanTween.scale(holderVentDoor, new Vector3(160f, 160, 25f), 1f).setEase(LeanTweenType.easeOutQuad);
        yield return new WaitForSeconds(0.5f);
        steamReleaseCompleted = true;
    }
}
