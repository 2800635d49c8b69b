/*
 * Plays the robot's wall-hit, hard-landing and fast-run effects. A wall collision picks a strength
 * band from impact speed, plays that band's sound and a random particle system from it, and
 * reports the strength to the task system. Run smoke ramps up while the robot is fast on the
 * ground.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerParticles : MonoBehaviour
{
	[SerializeField]
	private GameObject hitGroundHardParticle;

	[Header("Particles")]
	[Header("Wall Hit")]
	[SerializeField]
	private List<ParticleSystem> listOfParticles_Low = new List<ParticleSystem>();

	[SerializeField]
	private List<ParticleSystem> listOfParticles_Med = new List<ParticleSystem>();

	[SerializeField]
	private List<ParticleSystem> listOfParticles_High = new List<ParticleSystem>();

	[Header("Fast Run")]
	[SerializeField]
	private ParticleSystem fastRunParticle;

	private ParticleSystem.EmissionModule fastRunParticleEmission;

	private float fastRunSmokeValue;

	[Header("References")]
	[SerializeField]
	private PlayerAudio baseAudio;

	[Space(5f)]
	[SerializeField]
	private Transform groundHitTransform;

	private void Start()
	{
		fastRunParticleEmission = fastRunParticle.emission;
	}

	public void OnCollision(Collision collision)
	{
		int hitStrength = 0;
		float hitSpeed = 0f;
		// Any tag containing "Wall" counts; hits whose relative velocity has a Y part of 5 or more
		// are ignored.
		if (collision.gameObject.tag.Contains("Wall"))
		{
			hitSpeed = collision.relativeVelocity.magnitude;
			if (!(collision.relativeVelocity.y >= 5f))
			{
				// Speed 17 or more gives strength 6, 10 to 17 gives 4 and 5 to 10 gives 2, so a
				// speed of 12 plays a medium hit with strength 4. Below 5 nothing plays, but
				// strength 0 is still reported. Each particle list must be non-empty.
				if (hitSpeed >= 17f)
				{
					hitStrength = 6;
					baseAudio.OnPlayRobotSound(RobotAudioType.HitWallHard);
					listOfParticles_High[UnityEngine.Random.Range(0, listOfParticles_High.Count)].Play();
				}
				else if (hitSpeed >= 10f)
				{
					hitStrength = 4;
					baseAudio.OnPlayRobotSound(RobotAudioType.HitWallMed);
					listOfParticles_Med[UnityEngine.Random.Range(0, listOfParticles_Med.Count)].Play();
				}
				else if (hitSpeed >= 5f)
				{
					hitStrength = 2;
					baseAudio.OnPlayRobotSound(RobotAudioType.HitWallSoft);
					listOfParticles_Low[UnityEngine.Random.Range(0, listOfParticles_Low.Count)].Play();
				}
				TaskController.Instance.OnCompletedTask(TaskType.HIT_WALL, hitStrength, TaskObjectType.None);
			}
		}
	}

	public void OnHitGroundHard()
	{
		GameObject dust = UnityEngine.Object.Instantiate(hitGroundHardParticle, base.transform.parent);
		dust.transform.position = groundHitTransform.position;
		dust.GetComponent<ParticleSystem>().Play();
		// Detaching leaves the dust where it landed while the player moves on; it is destroyed
		// after one second.
		dust.transform.parent = null;
		UnityEngine.Object.Destroy(dust, 1f);
		baseAudio.OnPlayRobotSound(RobotAudioType.FallDownHard);
	}

	public void UpdateRunParticles(bool isOnGround, float vMagnitude = 0f)
	{
		if (!isOnGround)
		{
			fastRunParticleEmission.rateOverTime = 0f;
		}
		else if (vMagnitude > 11f)
		{
			// Each call above speed 11 adds 5, up to 50, so ten calls reach the full rate. Leaving
			// the ground only mutes emission and keeps the level, while slowing down resets it.
			if (fastRunSmokeValue < 50f)
			{
				fastRunSmokeValue += 5f;
			}
			fastRunParticleEmission.rateOverTime = fastRunSmokeValue;
		}
		else
		{
			fastRunSmokeValue = 0f;
			fastRunParticleEmission.rateOverTime = 0f;
		}
	}
}
