/*
 * Starts the object's Animator at a random point of its current state, then removes this
 * component.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;

public class StartWithRandomAnimationTime : Cyrotor.Unity.Framework.Behaviour 
{
	protected virtual void Start()
	{
		Animator animator = GetComponent<Animator> ();

		animator.ForceStateNormalizedTime(Random.Range(0.0f,1.0f));

		// Destroy this script != disable
		Destroy (this);
	}

}
