/*
 * Breaks an item when a tagged rigidbody hits it fast enough, otherwise plays a bump sound. Each
 * ItemBreakData entry pairs a tag substring with a speed threshold and two multipliers. On a
 * break, the intact holder object is swapped for the parts object, the item's Rigidbody is
 * removed, the hitting body can get a velocity kick, and OnBreakCallback fires.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A break rule: which rigidbody tags can break the item, the speed needed, and how strongly the
/// hitting body is pushed.
/// </summary>
[System.Serializable]
public class ItemBreakData
{
    public float breakForce = 0f;
    public string breakTag = "";

    [Space(5f)]
    public float extraVelocityPositive = 0.5f;
    public float extraVelocityNegative = -2f;
}

public class BreakableItem : MonoBehaviour
{
    [Space(5f)]
    [SerializeField] private List<ItemBreakData> listOfDamageItems = new List<ItemBreakData>();

    [SerializeField] private Collider bodyCollider = null;
    [SerializeField] private Rigidbody bodyRB = null;
    [SerializeField] private GameObject holderBase = null;
    [SerializeField] private GameObject holderParts = null;

    [SerializeField] private float hitSoundImpactForce = 0f;

    [Header("Sounds")]
    [SerializeField] private AudioSource soundSource = null;

    [Space(5f)]
    [SerializeField] private AudioClip hitSound = null;
    [SerializeField] private AudioClip breakSound = null;

    [Space]
    public UnityEvent OnBreakCallback;

    private void Awake()
    {
        // The body collider is handed to the main player's OnSetIgnoreToTriggers as soon as the
        // item exists.
        GameLogic.Instance.OnGetMainPlayer.OnSetIgnoreToTriggers(bodyCollider);
    }

    public void OnForceBreak()
    {
        // A forced break skips the impulse, so no rigidbody is needed.
        OnBreakItem(false, null, Vector3.zero);
    }

    private void OnCollisionEnter(Collision collision)
    {
        var canBreak = false;
        var shouldForceImpact = false;

        var impactForce = collision.relativeVelocity.magnitude;
        
        var forceImpactVelocity = Vector3.zero;

        if (collision.collider != null && collision.collider.attachedRigidbody != null)
        {
            // Every entry is checked without stopping, so a later matching entry overwrites the
            // velocity picked by an earlier one.
            foreach (var item in listOfDamageItems)
            {
                // The tag match is a substring test on the other body's tag, not its collider's
                // tag.
                if (collision.collider.attachedRigidbody.tag.Contains(item.breakTag))
                {
                    //extra check for velocity
                    if (collision.collider.attachedRigidbody.velocity.magnitude >= item.breakForce)
                    {
                        canBreak = true;
                        shouldForceImpact = true;

                        // Uses the other body's own speed first. Example: velocity (4,0,0) with
                        // the default -2 gives (-8,0,0), reversing it.
                        forceImpactVelocity = collision.collider.attachedRigidbody.velocity * item.extraVelocityNegative;
                    }
                    else if (collision.relativeVelocity.magnitude >= item.breakForce)
                    {
                        canBreak = true;
                        shouldForceImpact = true;

                        // Otherwise relative speed is enough. Relative velocity (6,0,0) times 0.5
                        // gives (3,0,0).
                        forceImpactVelocity = collision.relativeVelocity * item.extraVelocityPositive;
                    }
                }
            }
        }

        if (canBreak)
        {
            OnBreakItem(shouldForceImpact, collision.collider.attachedRigidbody, forceImpactVelocity);
        }
        else
        {
            OnBumpItem(impactForce);
        }
    }

    private void OnBumpItem(float impactForce)
    {
        // Soft hits under hitSoundImpactForce make no sound.
        if (impactForce >= hitSoundImpactForce)
        {
            OnPlaySound(hitSound);
        }
    }

    private void OnBreakItem(bool shouldForce, Rigidbody rb, Vector3 velocity)
    {
        OnPlaySound(breakSound);

        if (bodyRB != null)
        {
            Destroy(bodyRB);
            bodyRB = null;
        }

        // holderBase and holderParts must both be assigned, since they are not null-checked.
        holderBase.SetActive(false);
        holderParts.SetActive(true);

        if (shouldForce)
        {
            // The velocity change goes to the hitting body, not this item.
            rb.AddForce(velocity, ForceMode.VelocityChange);
        }

        OnBreakCallback?.Invoke();
    }

    /// <summary>
    /// Each sound replaces the source's clip, cutting off any clip still playing; pitch is
    /// randomized between 0.9 and 1.1 by default.
    /// </summary>
    private void OnPlaySound(AudioClip audioClip, float pitchLow = 0.9f, float pitchHigh = 1.1f)
    {
        if (soundSource != null)
        {
            soundSource.clip = audioClip;
            soundSource.pitch = Random.Range(pitchLow, pitchHigh);
            soundSource.Play();
        }
    }
}
