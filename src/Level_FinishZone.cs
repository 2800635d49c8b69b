/*
 * Completes the current level when an object tagged Player enters this trigger.
 */
using UnityEngine;

public class Level_FinishZone : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            Level_Base.Instance.OnLevelCompleted();
        }
    }
}
