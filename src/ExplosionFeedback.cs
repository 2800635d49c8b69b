/*
 * Holds an inspector-set UnityEvent for other code to fire.
 */
using UnityEngine;
using UnityEngine.Events;

public class ExplosionFeedback : MonoBehaviour
{
    public UnityEvent callbackForAction;
}
