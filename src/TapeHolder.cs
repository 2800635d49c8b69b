/*
 * Handles a tape break once. The first call sets every LineRenderer under lineRenderHolder to 3
 * cap vertices and plays a random clip from listOfClips. Later calls return at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class TapeHolder : MonoBehaviour
{
    [SerializeField] Transform lineRenderHolder;

    bool didBreakTape = false;

    [Space(5)]
    [SerializeField] AudioSource audioSource;
    [SerializeField] List<AudioClip> listOfClips = new List<AudioClip>();


    public void OnBreakTape()
    {
        if(didBreakTape == true)
        {
            return;
        }

        didBreakTape = true;

        for (int i = 0; i < lineRenderHolder.childCount; i++)
        {
            lineRenderHolder.GetChild(i).GetComponent<LineRenderer>().numCapVertices = 3;
        }

        if(audioSource != null)
        {
            audioSource.clip = listOfClips[Random.Range(0, listOfClips.Count)];
            audioSource.Play();
        }
    }
}
