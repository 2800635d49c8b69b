/*
 * Counts down hit points; when they run out, it swaps the collider for a part holder, fires an
 * event and plays a sound.
 */
using UnityEngine;
using UnityEngine.Events;

public class ExplosionHP : MonoBehaviour
{
    [SerializeField] private Collider attachedCollider;
    [SerializeField] private float totalHP = 0;

    [Space(5)]
    [SerializeField] private GameObject partHolder;

    [SerializeField] private AudioSource audioSource;

    [Space(5)]
    [SerializeField] private UnityEvent callbackOnDismantle;

    public void OnRemoveHP(float  value)
    {
        // Once HP is at or below zero, further hits are ignored; with 10 HP, hits of 4 leave 6,
        // then 2, then -2, which dismantles.
        if (totalHP <= 0)
            return;

        totalHP -= value;
        if(totalHP <= 0)
        {
            OnDismantle();
        }
    }

    private void OnDismantle()
    {
        attachedCollider.enabled = false;
        partHolder.SetActive(true);

        if(callbackOnDismantle!=null)
        {
            callbackOnDismantle.Invoke();
        }

        audioSource.Play();
        // Removes the AudioSource component two seconds after playback starts.
        Destroy(audioSource, 2);
    }
}
