/*
 * Models a broken spot that is repaired by repeated calls to OnFixSpot, with smoke particles
 * thinning as damage falls. OnBreakSpot sets a fresh random damage and restores full particles.
 * Repair subtracts from that damage and, at zero, stops both particle systems and fires
 * onFixedEvent. isFixed reads the same currentDamage.
 */
using UnityEngine;
using UnityEngine.Events;


public class FixSpot : MonoBehaviour
{
    [SerializeField] private ParticleSystem damageParticles;
    [SerializeField] private ParticleSystem damageParticlesSparks;

    private float currentParticles=0;


    /// <summary>
    /// When false, Awake marks the spot fixed at once, which also fires onFixedEvent.
    /// </summary>
    [SerializeField] private bool isBroken;
    
    private float startDamage = 100;
    private float currentDamage = 100;
    [ReadOnly] public int forceDamageValue = 100;

    [SerializeField] private int maxParticles = 32;
    [SerializeField] private int minParticles=4;


    /// <summary>
    /// Particle modules write through to their system, so setting their fields changes it directly.
    /// </summary>
    private ParticleSystem.EmissionModule particleEmi;
    private ParticleSystem.MainModule particleMain;
    /// <summary>
    /// A copy of startLifetime; it must be assigned back to particleMain after edits.
    /// </summary>
    private ParticleSystem.MinMaxCurve particleLifetime;

    [SerializeField] private UnityEvent onDamageEvent;
    [SerializeField] private UnityEvent onFixedEvent;

    [SerializeField] private AudioClip audioOnBreak;
    [SerializeField] private AudioClip audioOnFix;
    [SerializeField] private AudioSource sourceAudio;

    public bool isFixed { get { return currentDamage<=0; } }

    private void Awake()
    {
        particleMain = damageParticles.main;
        particleLifetime = particleMain.startLifetime;
        particleEmi = damageParticles.emission;
        particleEmi.rateOverTime = maxParticles;

        if (!isBroken)
            OnFixedItem();
    }

    public bool OnFixSpot(float amount)
    {
        // A spot that is already fixed changes nothing and returns false.
        if (currentDamage > 0)
        {
            currentDamage -= amount;

            // With startDamage 100 and currentDamage 50, the ratio 0.5 gives 18 particles per
            // second and lifetimes of 0.8 to 1.15. Lerp clamps the ratio, so damage below zero
            // stays at the minimums.
            float ratio = currentDamage / startDamage;
            currentParticles = Mathf.Lerp(minParticles, maxParticles, ratio);

            particleLifetime.constantMax = Mathf.Lerp(0.3f, 2, ratio);
            particleLifetime.constantMin = Mathf.Lerp(0.1f, 1.5f, ratio);

            particleMain.startLifetime = particleLifetime;

            if (currentDamage <= 0)
            {
                currentDamage = 0;
                OnFixedItem();
            }
            else
            {
                particleEmi.rateOverTime = currentParticles;

                if (sourceAudio!=null)
                {
                    // Keeps the repair clip playing without restarting it on every call.
                    if(sourceAudio.clip != audioOnFix)
                    {
                        sourceAudio.clip = audioOnFix;
                    }

                    if(!sourceAudio.isPlaying)
                    {
                        sourceAudio.Play();
                    }
                }

            }
        }

        // True while damage remains, so callers can keep repairing.
        return currentDamage > 0;
    }

    private void OnFixedItem()
    {
        currentDamage = 0;
        particleEmi.rateOverTime = 0;

        damageParticles.Stop();
        damageParticlesSparks.Stop();

        if(onFixedEvent!=null)
        {
            onFixedEvent.Invoke();
        }
    }

    public void OnBreakSpot()
    {

        // onDamageEvent fires only when a fixed spot breaks again, not when an already broken one
        // is hit.
        if(currentDamage <= 0)
        {
            if(onDamageEvent != null)
            {
                onDamageEvent.Invoke();
            }
        }

        if (sourceAudio != null)
        {
            sourceAudio.clip = audioOnBreak;
            sourceAudio.Play();
        }

        // The integer Range excludes its top value, so damage is 80 to 119.
        startDamage = currentDamage = Random.Range(80,120);

        particleEmi.rateOverTime = maxParticles;

        particleLifetime.constantMax = 2.0f;
        particleLifetime.constantMin = 1.5f;

        particleMain.startLifetime = particleLifetime;

        damageParticles.Play();
        damageParticlesSparks.Play();
    }
}
