/*
 * Tests the layered music service by running Unity frames by hand. StartAudio builds an
 * AudioManager, runs its Ignite coroutine to the end, and registers one music definition per name,
 * each with the single theme "Music/" plus that name. It then returns the service. Each test plays
 * and checks its musics, then calls StopAudio to release and destroy the manager.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The layered musics of the audio service, on the audio engine's stand-in (its events end at
	/// the event system's next update).
	/// </summary>
	[Collection("PlayerLoop")]
	public class AudioTests
	{
		/// <summary>
		/// Runs a coroutine to completion within the call. A nested IEnumerator yielded by the top
		/// routine is pushed and finished before its parent resumes; any other yielded value just
		/// advances to the next step.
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

		private static Cyrotor.Unity.Audio.IAudioLayeredMusicService StartAudio(out Cyrotor.Unity.Audio.AudioManager audioManager, params string[] musics)
		{
			audioManager = new GameObject("AudioManager").AddComponent<Cyrotor.Unity.Audio.AudioManager>();
			AudioTests.Run(audioManager.Ignite());
			IDatabase<LayeredEventDefinition> database = Databases.GetDatabase<LayeredEventDefinition>(true);
			foreach (string music in musics)
			{
				LayeredMusicDefinition definition = new LayeredMusicDefinition();
				definition.XmlSerializableName = music;
				// So playing "TestBattleMusic" gives the current theme "Music/TestBattleMusic", as
				// the first test checks.
				definition.XmlSerializableThemes = new string[] { "Music/" + music };
				database.Add(definition);
			}

			return Services.GetService<Cyrotor.Unity.Audio.IAudioLayeredMusicService>();
		}

		private static void StopAudio(Cyrotor.Unity.Audio.AudioManager audioManager)
		{
			audioManager.Release();
			Object.Destroy(audioManager.gameObject);
			// Object.Destroy takes effect only at a frame's end, so this frame finishes the
			// teardown before the next test starts.
			PlayerLoop.RunFrame();
		}

		[Fact]
		public void OfTheMusicsPlayingTheFirstPriorityFadesInAndTheOthersFadeOut()
		{
			Cyrotor.Unity.Audio.AudioManager audioManager;
			Cyrotor.Unity.Audio.IAudioLayeredMusicService musicService = AudioTests.StartAudio(out audioManager, "TestAmbianceMusic", "TestBattleMusic");
			LayeredEvent ambiance = musicService.PlayLayeredMusic("TestAmbianceMusic", "Ambiance", 10);
			// Battle, given 0, is the music expected to reach full volume, while ambiance, given
			// 10, should fade to zero.
			LayeredEvent battle = musicService.PlayLayeredMusic("TestBattleMusic", "Battle", 0);
			Assert.Equal("Music/TestBattleMusic", battle.FmodEventCurrentThemeName);
			Assert.Null(musicService.PlayLayeredMusic("NoSuchMusic", "None", 0));

			float timeScale = Time.timeScale;
			// A scale of 1000 makes each frame cover far more game time, so the fades end within
			// the 200-frame cap. The finally block restores the old scale even if a frame throws.
			Time.timeScale = 1000f;
			try
			{
				for (int frame = 0; frame < 200 && battle.GetLayerValue("Volume") < 1f; frame++)
				{
					PlayerLoop.RunFrame();
				}
			}
			finally
			{
				Time.timeScale = timeScale;
			}

			Assert.Equal(1f, battle.GetLayerValue("Volume"));
			Assert.Equal(0f, ambiance.GetLayerValue("Volume"));
			musicService.StopAllMusics();
			Assert.False(musicService.IsMusicPlaying("Battle"));
			AudioTests.StopAudio(audioManager);
		}

		[Fact]
		public void AnEventInsertedInAMusicPlaysNextUnlessItsPlayIsCanceled()
		{
			Cyrotor.Unity.Audio.AudioManager audioManager;
			Cyrotor.Unity.Audio.IAudioLayeredMusicService musicService = AudioTests.StartAudio(out audioManager, "TestInsertMusic");
			LayeredEvent music = musicService.PlayLayeredMusic("TestInsertMusic", "Insert", 0);
			LayeredEvent.PlayEventHookHandler restriction = delegate(string eventName, ref bool canceled)
			{
				// The |= keeps a cancel already set by another handler and cancels only
				// "Music/Restricted", so the jingle inserted after it is the next theme to play.
				canceled |= eventName == "Music/Restricted";
			};

			LayeredEvent.PlayEventHook += restriction;
			try
			{
				musicService.InsertEventInLayeredMusic("Insert", "Music/Restricted", -1, 0f);
				musicService.InsertEventInLayeredMusic("Insert", "Gui/Jingle", -1, 0f);
				for (int frame = 0; frame < 5 && music.FmodEventCurrentThemeName == "Music/TestInsertMusic"; frame++)
				{
					PlayerLoop.RunFrame();
				}

				Assert.Equal("Gui/Jingle", music.FmodEventCurrentThemeName);
			}
			finally
			{
				// The hook is static, so it is removed here to stop it canceling events in later
				// tests.
				LayeredEvent.PlayEventHook -= restriction;
			}

			AudioTests.StopAudio(audioManager);
		}
	}
}
