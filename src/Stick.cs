/*
 * Sets the item type at start and reacts to collisions. While the stick is kinematic, a hit at
 * relative speed 11 or more from an object under a different parent calls OnDeatach and hands the
 * stick to physics. Any hit at speed 2 or more plays the impact sound.
 */
using UnityEngine;

public class Stick : ItemBase
{
    public AudioSource impactAudio;
    void Start()
    {
        itemType = ItemType.Stick;

        if(impactAudio == null)
        {
            impactAudio = GetComponent<AudioSource>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnHit()
    {
        Debug.LogError("Want to hit!!!");      
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (GetComponent<Rigidbody>().isKinematic)
        {
            if (collision.relativeVelocity.magnitude >= 11f)
            {
                if (collision.transform.parent != transform.parent)
                {
                    OnDeatach();
                    GetComponent<Rigidbody>().isKinematic = false;
                }
            }
        }

        if (collision.relativeVelocity.magnitude >= 2f)
        {
            if (impactAudio != null)
            {
                if (!impactAudio.isPlaying)
                {
                    // A pitch between 0.9 and 1.1 varies repeated knocks, and the isPlaying check
                    // keeps a sound that is still playing from restarting.
                    impactAudio.pitch = Random.Range(0.9f, 1.1f);
                    impactAudio.Play();
                }
            }
        }
    }
}
