using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>The engine's rules that the game's scripts rest on, as the engine stand-in (stubs/UnityEngine) runs them.</summary>
	[Collection("PlayerLoop")]
	public class EngineTests
	{
		[Fact]
		public void DestroyedObjectEqualsNullOnceTheFrameEnds()
		{
			GameObject gameObject = new GameObject("Doomed");
			Probe probe = gameObject.AddComponent<Probe>();

			// Destroy is deferred, so the object still compares non-null until the frame ends.
			Object.Destroy(gameObject);
			Assert.True(gameObject != null);

			// One frame carries out the pending destruction: the overloaded equality then reports
			// null and OnDestroy has run.
			PlayerLoop.RunFrame();
			Assert.True(gameObject == null);
			Assert.False(probe);
			Assert.Contains("OnDestroy", probe.Calls);
		}

		[Fact]
		public void AwakeAndOnEnableRunOnAddComponentAndStartBeforeTheFirstUpdate()
		{
			Probe probe = new GameObject("Probe").AddComponent<Probe>();
			// Awake and OnEnable fire inside AddComponent itself, before any frame.
			Assert.Equal(new[] { "Awake", "OnEnable" }, probe.Calls);

			PlayerLoop.RunFrame();
			PlayerLoop.RunFrame();
			// Start runs once, in the first frame before its Update, and each frame then gives
			// Update followed by LateUpdate.
			Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "Update", "LateUpdate" }, probe.Calls);

			probe.gameObject.SetActive(false);
			PlayerLoop.RunFrame();
			Assert.Equal("OnDisable", probe.Calls[probe.Calls.Count - 1]);
			Object.DestroyImmediate(probe.gameObject);
		}

		[Fact]
		public void CoroutineResumesAfterWaitForSecondsAndAfterANestedRoutine()
		{
			Probe probe = new GameObject("Waiter").AddComponent<Probe>();
			probe.StartCoroutine(probe.Wait(0.05f));
			// StartCoroutine runs the routine up to its first yield at once.
			Assert.Equal("waiting", probe.Calls[probe.Calls.Count - 1]);

			// Sleeps let real time pass for WaitForSeconds, and the 100-frame cap ends the loop if
			// "done" never comes.
			for (int frame = 0; frame < 100 && !probe.Calls.Contains("done"); frame++)
			{
				Thread.Sleep(5);
				PlayerLoop.RunFrame();
			}

			int nested = probe.Calls.IndexOf("nested");
			Assert.True(nested > probe.Calls.IndexOf("waiting"));
			// A yielded IEnumerator runs as a nested routine, and the outer one resumes only after
			// it ends, so "done" directly follows "nested".
			Assert.Equal(nested + 1, probe.Calls.IndexOf("done"));
			Assert.True(Time.time >= 0.05f);
			Object.DestroyImmediate(probe.gameObject);
		}

		[Fact]
		public void AnimationCurveEvaluatesBetweenKeys()
		{
			AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 2f, 10f);

			// From (0,0) to (2,10), time 1 is halfway and gives 5; time 5 lies past the last key
			// and gives its value, 10.
			Assert.Equal(5f, curve.Evaluate(1f), 3);
			Assert.Equal(10f, curve.Evaluate(5f), 3);
			Assert.Equal(0f, new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)).Evaluate(0f), 3);
		}

		private class Probe : MonoBehaviour
		{
			public readonly List<string> Calls = new List<string>();

			public IEnumerator Wait(float seconds)
			{
				this.Calls.Add("waiting");
				yield return new WaitForSeconds(seconds);
				yield return this.Nested();
				this.Calls.Add("done");
			}

			private IEnumerator Nested()
			{
				this.Calls.Add("nested");
				yield break;
			}

			private void Awake() { this.Calls.Add("Awake"); }
			private void OnEnable() { this.Calls.Add("OnEnable"); }
			private void Start() { this.Calls.Add("Start"); }
			private void Update() { this.Calls.Add("Update"); }
			private void LateUpdate() { this.Calls.Add("LateUpdate"); }
			private void OnDisable() { this.Calls.Add("OnDisable"); }
			private void OnDestroy() { this.Calls.Add("OnDestroy"); }
		}
	}
}
