/*
 * Keeps a list of the colliders currently inside this trigger, each listed once, so other code can
 * ask whether a given collider is in range.
 */
using System.Collections.Generic;
using UnityEngine;

public class SafePullCheck : MonoBehaviour
{
	private List<Collider> inRangeBodys = new List<Collider>();

	private void OnTriggerEnter(Collider other)
	{
		if (!inRangeBodys.Contains(other))
		{
			inRangeBodys.Add(other);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (inRangeBodys.Contains(other))
		{
			inRangeBodys.Remove(other);
		}
	}

	public bool doesContainCollider(Collider cBody)
	{
		return inRangeBodys.Contains(cBody);
	}
}
