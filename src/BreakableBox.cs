/*
 * Tracks damage on a box's breakable parts and breaks the whole box when one part runs out of HP.
 * OnCollisionEnter finds which listed part was struck and subtracts the hit's relative speed from
 * its HP, showing a damage sprite partway down. OnBreakBox then removes the box Rigidbody and part
 * objects, throws the after-break objects outward with an explosion impulse and retags the inside
 * items. A boxBroken flag makes breaking happen once.
 */
using System.Collections.Generic;
using UnityEngine;

public class BreakableBox : MonoBehaviour
{
    /// <summary>
    /// One hittable part. Example: currentHP 30 hit at relative speed 12 drops to 18, which is at
    /// or below damageShowHP 20, so damageSprite turns on.
    /// </summary>
    [System.Serializable]
    public class BreakableItem
    {
        public GameObject gameObj;
        public ParticleSystem particle;
        public GameObject damageSprite;
        public float currentHP = 30f;
        public float damageShowHP = 20f;
    }

    [System.Serializable]
    public class InsideItem
    {
        public GameObject gameObj;
        /// <summary>
        /// Assigned to gameObj when the box breaks.
        /// </summary>
        public string tagToSet = "";
    }

    [SerializeField] private List<BreakableItem> breakableItems = new List<BreakableItem>();
    [Space(5f)]
    [SerializeField] private List<GameObject> itemsAfterBreak = new List<GameObject>();
    [Space(5f)]
    [SerializeField] private List<InsideItem> boxInsideItems = new List<InsideItem>();
    [Space(5f)]
    [SerializeField] private List<string> ignoreCollisionList = new List<string>();

    /// <summary>
    /// Impulse settings for the explosion applied to itemsAfterBreak.
    /// </summary>
    float power = 30;
    float radius = 2;
    float upForce = 5;
    
    [Header("Audio")]
    [SerializeField] private AudioSource boxAudioSource;
    [SerializeField] private AudioClip impactGlassSound;
    [SerializeField] private AudioClip impactFrameSound;
    [SerializeField] private AudioClip destroySound;

    private bool boxBroken = false;
    private Rigidbody boxRB;

    /// <summary>
    /// Time the frame sound last started, used to keep frame hits from overlapping.
    /// </summary>
    private float lastAudioPlayTime = 0f;

    // Start is called before the first frame update
    void Start()
    {
        boxRB = GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnBreakBox()
    {
        // Later hits, or other parts reaching zero, do nothing once the box has broken.
        if (boxBroken) return;

        boxBroken = true;
        // The box body stops simulating so the pieces can scatter on their own.
        Destroy(boxRB);

        foreach (BreakableItem item in breakableItems)
        {
            if (item.particle != null)
                item.particle.Play();
            Destroy(item.gameObj);
        }

        foreach (GameObject item in itemsAfterBreak)
        {
            // Each piece gets a fresh 3 kg Rigidbody and an impulse from the box centre, with an
            // upward bias.
            Rigidbody itemRB = item.AddComponent<Rigidbody>();
            itemRB.mass = 3f;
            itemRB.AddExplosionForce(power, transform.position, radius, upForce, ForceMode.Impulse);
        }

        foreach (InsideItem item in boxInsideItems)
        {
            item.gameObj.tag = item.tagToSet;
        }

        boxAudioSource.PlayOneShot(destroySound);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (ignoreCollisionList.Contains(collision.collider.tag))
        {
            return;
        }    

        BreakableItem currentBreakItem = null;

        foreach (BreakableItem item in breakableItems)
        {
            // The first contact's own collider tells which part of this box was hit.
            if (item.gameObj == collision.contacts[0].thisCollider.gameObject)
            {
                currentBreakItem = item;
                break;
            }
        }

        if (currentBreakItem == null)
        {
            // Frame hits only sound again after the previous frame clip's full length has passed.
            if (Time.time - lastAudioPlayTime > impactFrameSound.length)
            {
                lastAudioPlayTime = Time.time;
                boxAudioSource.PlayOneShot(impactFrameSound);
            }
            return;
        }

        // Part hits play the glass sound on every impact, with no time gap.
        boxAudioSource.PlayOneShot(impactGlassSound);

        var hitVelocity = collision.relativeVelocity.magnitude;
        currentBreakItem.currentHP -= hitVelocity;

        if (currentBreakItem.currentHP <= 0)
        {
            // Damage goes to the single struck part, but its reaching zero breaks the entire box.
            OnBreakBox();
        }
        else if (currentBreakItem.currentHP <= currentBreakItem.damageShowHP)
        {
            if (currentBreakItem.damageSprite != null && currentBreakItem.damageSprite.activeSelf == false)
            {
                currentBreakItem.damageSprite.SetActive(true);
            }
        }
    }

}
