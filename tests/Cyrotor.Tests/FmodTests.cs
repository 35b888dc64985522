/*
 * Starts the audio manager, then checks an emitter's persistent event: playing the same name twice
 * gives one event, parameter writes are kept, and stopping leaves it READY. Run finishes the
 * manager's start-up coroutine without any frames, and ParameterValue reads a value back, failing
 * on any result but OK.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The game's sound emitters on the audio engine's stand-in (stubs/FMOD): events play silently and
	/// keep the parameters set on them.
	/// </summary>
	[Collection("PlayerLoop")]
	public class FmodTests
	{
		/// <summary>
		/// Steps the coroutine by hand: each yielded IEnumerator is pushed and run to its end
		/// before the outer one resumes, and any other yielded value is ignored, so waits finish at
		/// once.
		/// </summary>
		private static void Run(IEnumerator coroutine)
		{
			Stack<IEnumerator> stack = new Stack<IEnumerator>();
			stack.Push(coroutine);
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				if (!top.MoveNext())
				{
					stack.Pop();
				}
				else if (top.Current is IEnumerator)
				{
					stack.Push((IEnumerator)top.Current);
				}
			}
		}

		private static float ParameterValue(FMOD.Event fmodEvent, string name)
		{
			FMOD.EventParameter parameter = null;
			Assert.Equal(FMOD.RESULT.OK, fmodEvent.getParameter(name, ref parameter));
			float value = 0f;
			Assert.Equal(FMOD.RESULT.OK, parameter.getValue(ref value));
			return value;
		}

		[Fact]
		public void EmitterPlaysPersistentEventWithItsParameters()
		{
			Cyrotor.Unity.Audio.AudioManager audioManager = new GameObject("AudioManager").AddComponent<Cyrotor.Unity.Audio.AudioManager>();
			FmodTests.Run(audioManager.Ignite());
			AudioEmitter emitter = new GameObject("Emitter").AddComponent<AudioEmitter>();
			// The emitter becomes ready over frames, and five frames bound the wait.
			for (int frame = 0; frame < 5 && !emitter.IsReady; frame++)
			{
				PlayerLoop.RunFrame();
			}

			Assert.True(emitter.IsReady);
			FMOD.Event fmodEvent = emitter.PlayPersistantEvent("Ambiance/Test", "_Intensity", 0.5f);
			Assert.NotNull(fmodEvent);
			// Playing the name again without a parameter returns the same event instead of a new
			// one.
			Assert.Same(fmodEvent, emitter.PlayPersistantEvent("Ambiance/Test"));
			Assert.Equal(0.5f, FmodTests.ParameterValue(fmodEvent, "_Intensity"));

			emitter.SetPersistentEventParameter("Ambiance/Test", "_Intensity", 0.25f);
			Assert.Equal(0.25f, FmodTests.ParameterValue(fmodEvent, "_Intensity"));

			emitter.StopPersistentEvent("Ambiance/Test");
			FMOD.EVENT_STATE state = FMOD.EVENT_STATE.ERROR;
			Assert.Equal(FMOD.RESULT.OK, fmodEvent.getState(ref state));
			Assert.Equal(FMOD.EVENT_STATE.READY, state);

			Object.Destroy(emitter.gameObject);
			audioManager.Release();
			Object.Destroy(audioManager.gameObject);
			// This frame carries out the two deferred Destroy calls.
			PlayerLoop.RunFrame();
		}
	}
}
