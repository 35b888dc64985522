/*
 * Destroys its object, after a set number of skipped frames, once no child particle system that
 * was active at Start still has live particles.
 */
using UnityEngine;

public class DestroyObjectOnParticlesExhaustion : MonoBehaviour
{
	private ParticleSystem[] particleSystems;

	/// <summary>
	/// Counts down once per Update; no particle check runs until it reaches zero.
	/// </summary>
	[SerializeField]
	private int idleFrames = 10;

	protected virtual void Start()
	{
		// Inactive children are excluded, and systems added later are never checked.
		this.particleSystems = base.GetComponentsInChildren<ParticleSystem>(false);
	}

	protected virtual void Update()
	{
		if (this.idleFrames > 0)
		{
			this.idleFrames--;
			return;
		}
		if (this.particleSystems != null)
		{
			// One live particle in any system keeps the object for this frame.
			for (int i = 0; i < this.particleSystems.Length; i++)
			{
				if (this.particleSystems[i].particleCount > 0)
				{
					return;
				}
			}
		}
		Object.Destroy(base.gameObject);
	}
}
