/*
 * Breaks a desk when too much mass rests on it. Rigidbodies entering its trigger are listed once,
 * and their masses are summed on every enter and exit. Reaching maxWeightHold starts a random
 * 0.4–1 s countdown in Update. When it ends, the desk releases its joints, throws the pieces,
 * plays the sound, reports the task and disables itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeskTop : MonoBehaviour
{
	private List<Rigidbody> listOfItems = new List<Rigidbody>();

	private float totalWeight;

	public float maxWeightHold = 3f;

	/// <summary>
	/// Seconds until the desk breaks; a negative value means no countdown is running.
	/// </summary>
	private float randomBreakTime = -1f;

	public List<Joint> attachedJoints = new List<Joint>();

	public bool convertLegsToObjects = true;

	[Space(5f)]
	[SerializeField]
	private bool triggerTask = true;

	private bool breaking;

	public AudioSource breakSound;

	private void OnTriggerEnter(Collider other)
	{
		if (!breaking)
		{
			Rigidbody itemBody = other.GetComponent<Rigidbody>();
			if (itemBody != null && !listOfItems.Contains(itemBody))
			{
				listOfItems.Add(itemBody);
				OnCalculateMass();
			}
		}
	}

	private void OnCalculateMass()
	{
		float weight = 0f;
		// Destroyed bodies left in the list are skipped rather than removed.
		foreach (Rigidbody item in listOfItems)
		{
			if (item != null)
			{
				weight += item.mass;
			}
		}
		totalWeight = weight;
		// A countdown is started only when none is running, and dropped only when the weight falls
		// below the limit.
		if (totalWeight >= maxWeightHold && randomBreakTime < 0f)
		{
			randomBreakTime = UnityEngine.Random.Range(0.4f, 1f);
		}
		else if (totalWeight < maxWeightHold)
		{
			randomBreakTime = -1f;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (!breaking)
		{
			Rigidbody itemBody = other.GetComponent<Rigidbody>();
			if (itemBody != null)
			{
				listOfItems.Remove(itemBody);
				OnCalculateMass();
			}
		}
	}

	private void Update()
	{
		if (!breaking && randomBreakTime > 0f)
		{
			randomBreakTime -= Time.deltaTime;
			if (randomBreakTime <= 0f)
			{
				randomBreakTime = 0f;
				OnBreakDesk();
			}
		}
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Vector3 position = transform.position;
		position.y--;
		Gizmos.DrawSphere(position, 0.2f);
	}

	private void OnBreakDesk()
	{
		breaking = true;
		float force = 12f;
		float up = 6f;
		// A radius of 0 makes AddExplosionForce apply its full force at any distance.
		float radius = 0f;
		Vector3 position = transform.position;
		position.y = -1f;
		foreach (Joint attachedJoint in attachedJoints)
		{
			if (attachedJoint == null)
			{
				continue;
			}
			// When enabled, each leg is retagged and given a Stick component before its joint is
			// released.
			if (convertLegsToObjects)
			{
				attachedJoint.gameObject.tag = "Int_default";
				attachedJoint.gameObject.AddComponent<Stick>();
			}
			// A leg with a BreakCheck is released through its OnClear; otherwise the joint
			// component itself is destroyed.
			BreakCheck breakCheck = attachedJoint.GetComponent<BreakCheck>();
			if (breakCheck != null)
			{
				breakCheck.OnClear();
			}
			else
			{
				Destroy(attachedJoint);
			}
			attachedJoint.gameObject.GetComponent<Rigidbody>().AddExplosionForce(force, position, up, radius, ForceMode.Impulse);
		}
		if (breakSound)
		{
			breakSound.Play();
		}
		if (triggerTask)
		{
			TaskController.Instance.OnCompletedTask(TaskType.BREAK_ITEM, 1f, TaskObjectType.Desk);
		}
		// breaking stays true, so later trigger events change nothing.
		enabled = false;
	}
}
