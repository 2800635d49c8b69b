/*
 * Measures how deeply a briefly enabled collider overlaps other bodies and reports that depth to
 * the PlayerLogic host. Each check enables the collider, waits for OnCollisionStay to record the
 * latest collision, takes the deepest contact and disables the collider again. Starting a new
 * check stops the previous one.
 */
using System.Collections;
using UnityEngine;

public class SafePickCheck : MonoBehaviour
{
	[SerializeField]
	private PlayerLogic hostLogic;
	[SerializeField]
	private Collider localCollider;
	private Collision activeCollision;
	private IEnumerator activeCoroutine;

	private void OnCollisionStay(Collision collisionInfo)
	{
		activeCollision = collisionInfo;
	}

	private void OnCollisionExit(Collision collisionInfo)
	{
		activeCollision = null;
	}

	public void OnCheckItemPlacement()
	{
		if (activeCoroutine != null)
		{
			StopCoroutine(activeCoroutine);
			activeCoroutine = null;
		}
		activeCoroutine = CheckPlacement();
		StartCoroutine(activeCoroutine);
	}

	public void OnCancelAll()
	{
		if (activeCoroutine != null)
		{
			StopCoroutine(activeCoroutine);
			activeCoroutine = null;
			// The stopped check never reaches its own disable.
			localCollider.enabled = false;
		}
		activeCollision = null;
	}

	private IEnumerator CheckPlacement()
	{
		localCollider.enabled = true;
		// Two physics steps give the newly enabled collider time to report its contacts.
		yield return new WaitForFixedUpdate();
		yield return new WaitForFixedUpdate();
		// Separation is negative when overlapping. Starting at 0 ignores gaps, so deepestSeparation
		// ends as the deepest penetration, or 0 with no contact.
		float deepestSeparation = 0f;
		if (activeCollision != null)
		{
			ContactPoint[] contacts = activeCollision.contacts;
			for (int i = 0; i < contacts.Length; i++)
			{
				ContactPoint contactPoint = contacts[i];
				if (contactPoint.separation < deepestSeparation)
				{
					deepestSeparation = contactPoint.separation;
				}
			}
		}
		localCollider.enabled = false;
		if (hostLogic != null)
		{
			// Example: separations of -0.02, 0.01 and -0.05 report 0.05.
			hostLogic.OnSafeCheckCompleted(Mathf.Abs(deepestSeparation));
		}
		activeCoroutine = null;
	}
}
