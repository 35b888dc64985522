using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The animation events that the scene's setup helper hands to the event manager.
	/// </summary>
	[Collection("PlayerLoop")]
	public class MiscTests
	{
		[Fact]
		public void AnimationEventFiresOnceEachLoopWhenTheStatePassesItsTime()
		{
			RuntimeAnimatorController controller = new RuntimeAnimatorController();
			GameObject scene = new GameObject("MecanimEvents");
			MecanimEventData data = scene.AddComponent<MecanimEventData>();
			MecanimEvent footStep = new MecanimEvent { NormalizedTime = 0.5f };
			data.Data = new[] { new MecanimEventData.MecanimEventDataEntry { AnimatorController = controller, Layer = 0, NameHash = Animator.StringToHash("Walk"), Events = new[] { footStep } } };
			MecanimEventSetupHelper helper = scene.AddComponent<MecanimEventSetupHelper>();
			helper.DataSources = new[] { data };
			// Called by hand because no scene is loaded to call it.
			helper.Awake();

			Animator animator = new GameObject("Pawn").AddComponent<Animator>();
			animator.runtimeAnimatorController = controller;
			List<MecanimEvent> events = new List<MecanimEvent>();
			// 0.4 is before the event at 0.5. 0.6 passes it, and 0.6 again passes nothing new.
			// 1.55 passes 1.5 on the second loop.
			float[] times = { 0.4f, 0.6f, 0.6f, 1.55f };
			int[] fired = new int[times.Length];
			for (int index = 0; index < times.Length; index++)
			{
				animator.Play("Walk", 0, times[index]);
				MecanimEventManager.GetEvents(events, controller.GetInstanceID(), animator);
				fired[index] = events.Count;
				// Cleared so that each count belongs to one call only.
				events.Clear();
			}

			Assert.Equal(new[] { 0, 1, 0, 1 }, fired);
		}
	}
}
