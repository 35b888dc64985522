using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// What the game's screens ask of the services around them.
	/// </summary>
	[Collection("PlayerLoop")]
	public class GamePanelTests
	{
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

		private static float CategoryVolume(Cyrotor.Unity.Audio.AudioManager audioManager, string categoryName)
		{
			// The private event system is read by reflection to see the category's actual volume.
			FMOD.EventSystem eventSystem = (FMOD.EventSystem)typeof(Cyrotor.Unity.Audio.AudioManager).GetField("eventSystem", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(audioManager);
			FMOD.EventCategory category = null;
			eventSystem.getCategory(categoryName, ref category);
			// -1 keeps a read that writes nothing from matching a target of 0 or more.
			float volume = -1f;
			category.getVolume(ref volume);
			return volume;
		}

		private static void RunFramesUntil(Cyrotor.Unity.Audio.AudioManager audioManager, float volume)
		{
			float timeScale = Time.timeScale;
			// Fades of seconds end in a few frames at 1000 times speed; the old scale is put back
			// for the other tests.
			Time.timeScale = 1000f;
			try
			{
				// Stops on an exact match or after 200 frames.
				for (int frame = 0; frame < 200 && GamePanelTests.CategoryVolume(audioManager, "master") != volume; frame++)
				{
					PlayerLoop.RunFrame();
				}
			}
			finally
			{
				Time.timeScale = timeScale;
			}
		}

		/// <summary>
		/// The launch of a session fades the whole mix out behind the loading screen, and the first
		/// turn fades it back to the volume it had; the player's volume setting is left as it was.
		/// </summary>
		[Fact]
		public void TheLaunchFadesTheMixOutAndTheFirstTurnBringsItBack()
		{
			Cyrotor.Unity.Audio.AudioManager audioManager = new GameObject("AudioManager").AddComponent<Cyrotor.Unity.Audio.AudioManager>();
			GamePanelTests.Run(audioManager.Ignite());
			try
			{
				IAudioService audioService = Services.GetService<IAudioService>();
				float masterVolumeBeforeLaunch = audioService.MasterVolume;
				audioService.SetCategoryVolume("master", 0f, 2.5f);
				// The fade starts from the current volume: right after the call it has not moved.
				Assert.Equal(masterVolumeBeforeLaunch, GamePanelTests.CategoryVolume(audioManager, "master"));
				GamePanelTests.RunFramesUntil(audioManager, 0f);
				Assert.Equal(0f, GamePanelTests.CategoryVolume(audioManager, "master"));

				audioService.SetCategoryVolume("master", masterVolumeBeforeLaunch, 0.5f);
				GamePanelTests.RunFramesUntil(audioManager, masterVolumeBeforeLaunch);
				Assert.Equal(masterVolumeBeforeLaunch, GamePanelTests.CategoryVolume(audioManager, "master"));
				// Fades leave the player's volume setting as it was.
				Assert.Equal(masterVolumeBeforeLaunch, audioService.MasterVolume);
			}
			finally
			{
				audioManager.Release();
				Object.Destroy(audioManager.gameObject);
				PlayerLoop.RunFrame();
			}
		}
	}
}
