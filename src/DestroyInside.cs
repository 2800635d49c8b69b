/*
 * Collects objects inside a trigger and, when OnDestroyNotNeeded is called, shrinks and destroys
 * all of them. An object is collected when its tag, or its rigidbody's tag, contains Int_. The
 * dontDestroy object and Player_Search tags are skipped. When the dontDestroy object leaves the
 * trigger, both callbacks fire.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// UnityEvent that passes a GameObject and can be assigned in the inspector.
/// </summary>
[Serializable]
public class GameObjectEvent : UnityEvent<GameObject>
{
}

public class DestroyInside : MonoBehaviour
{
	private List<GameObject> objInside = new List<GameObject>();

	public GameObject dontDestroy;

	[Space(5f)]
	public ParticleSystem failParticle;

	public Light failLight;

	public AudioSource failSound;

	[Space(3f)]
	public UnityEvent onRemoveDontDestroyCallback;

	public GameObjectEvent onRemoveDontDestroyCallbackObj;

	public void OnDestroyNotNeeded()
	{
		bool hadItems = objInside.Count > 0;
		float delay = 0f;
		Rigidbody rigidbody = null;
		for (int i = 0; i < objInside.Count; i++)
		{
			// A kinematic body is not moved by physics while it shrinks.
			rigidbody = objInside[i].GetComponentInChildren<Rigidbody>();
			if (rigidbody != null)
			{
				rigidbody.useGravity = false;
				rigidbody.isKinematic = true;
			}
			// A copy per iteration, so each completion destroys its own object even after the list
			// is cleared below.
			GameObject objToDestroy = objInside[i];
			LeanTween.scale(objInside[i], Vector3.zero, 0.2f).setEase(LeanTweenType.easeInBack).setDelay(delay)
				.setOnComplete((Action)delegate
				{
					UnityEngine.Object.Destroy(objToDestroy);
				});
			// Staggers the shrinks; for example, the third object starts after 0.2 s.
			delay += 0.1f;
		}
		// The count is read before Clear and is reported even when it is 0.
		TaskController.Instance.OnCompletedTask(TaskType.BlowItemsAny, objInside.Count, TaskObjectType.None);
		objInside.Clear();
		if (hadItems)
		{
			failSound.Play();
			failLight.enabled = true;
			LeanTween.delayedCall(0.25f, (Action)delegate
			{
				failLight.enabled = false;
			});
			failParticle.Play();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.gameObject == dontDestroy)
		{
			return;
		}
		if (other.tag.Contains("Player_Search"))
		{
			return;
		}
		// An object whose rigidbody is tagged is listed by that rigidbody's object, so several
		// colliders on one body are listed once.
		if (other.attachedRigidbody != null && other.attachedRigidbody.tag.Contains("Int_"))
		{
			if (!objInside.Contains(other.attachedRigidbody.gameObject))
			{
				objInside.Add(other.attachedRigidbody.gameObject);
			}
		}
		else if (other.tag.Contains("Int_") && !objInside.Contains(other.gameObject))
		{
			objInside.Add(other.gameObject);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		// The object listed at enter: the rigidbody's, when it carries the Int_ tag.
		GameObject leaving = (other.attachedRigidbody != null && other.attachedRigidbody.tag.Contains("Int_")) ? other.attachedRigidbody.gameObject : other.gameObject;
		if (objInside.Contains(leaving))
		{
			objInside.Remove(leaving);
		}
		if (other.gameObject == dontDestroy)
		{
			if (onRemoveDontDestroyCallback != null)
			{
				onRemoveDontDestroyCallback.Invoke();
			}
			if (onRemoveDontDestroyCallbackObj != null)
			{
				onRemoveDontDestroyCallbackObj.Invoke(other.gameObject);
			}
		}
	}
}
