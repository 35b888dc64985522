using UnityEngine;
using Cyrotor.Unity.Framework;

public class StartWithRandomParticlePlayback : Cyrotor.Unity.Framework.Behaviour 
{
    // Vitesse minimale de la particule (default 0.80f)
    public float MinimalSpeed = 0.80f;

    // Vitesse maximale de la particule (default 2.0f)
    public float MaximalSpeed = 2.0f;

	protected virtual void Start()
	{
		ParticleSystem[] particlesSystem = GetComponentsInChildren<ParticleSystem> ();

		// "negative pick a time" ensure each given component will have a different Time,
		// but children share the same Time.
		float time = -1.0f;
		// One speed is shared by every particle system found, so the effect stays coherent.
		float speed = Random.Range (this.MinimalSpeed, this.MaximalSpeed);

		for(int i = 0; i < particlesSystem.Length; i++)
		{
			// Only the first system picks a random start time; the rest reuse it so all children
			// stay in sync.
			if(time < 0.0f)
			{
				// The time is drawn inside the first system's duration.
				time = Random.Range(0.0f, particlesSystem[i].duration);
			}
			particlesSystem[i].time = time;
			particlesSystem[i].playbackSpeed = speed;
		}

		// Destroy this script != disable
		Destroy (this);
	}

}
