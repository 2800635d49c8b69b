/*
 * Relays trigger enter and exit, with the other collider, to inspector-bound events.
 * CustomGameObjectEvent is the serializable UnityEvent<Collider> that stores those listeners.
 */
using System;
using UnityEngine;

public class GameAI_Trigger : MonoBehaviour
{
	[SerializeField]
	private CustomGameObjectEvent onTriggerEnter;
	[SerializeField]
	private CustomGameObjectEvent onTriggerExit;

	private void OnTriggerEnter(Collider other)
	{
		this.onTriggerEnter.Invoke(other);
	}

	private void OnTriggerExit(Collider other)
	{
		this.onTriggerExit.Invoke(other);
	}
}

[Serializable]
public class CustomGameObjectEvent : UnityEngine.Events.UnityEvent<Collider>
{
}
