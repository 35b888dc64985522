/*
 * Checks that the Steam managers, the achievement manager and downloadable content fall back to a
 * not-owned, disabled state when no Steam client is running. Each manager's Ignite coroutine is
 * run to the end synchronously by Run, so the asserts read the state left after start-up. Services
 * is static and shared, and the "Framework" collection keeps these tests from running alongside
 * the others in it.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Achievement;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Steam;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// Steam as the project's own managers see it through the stand-in (stubs/Steamworks): no client
	/// runs and no user is logged on.
	/// </summary>
	[Collection("Framework")]
	public class SteamTests
	{
		/// <summary>
		/// Runs a coroutine to its end without the engine's loop. A stack holds the chain of nested
		/// enumerators, and any value that is not an IEnumerator is skipped, so waits end at once.
		/// An enumerator that never finishes keeps this loop running forever.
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
					// The parent stays under the child, so it resumes with its next MoveNext only
					// after the child returns false and is popped.
					stack.Push((IEnumerator)top.Current);
				}
			}
		}

		[Fact]
		public void SteamManagersStartWithoutSteamAndPublishNoWorkshop()
		{
			Cyrotor.Unity.Steam.SteamManager steamManager = new GameObject("SteamManager").AddComponent<Cyrotor.Unity.Steam.SteamManager>();
			SteamTests.Run(steamManager.Ignite());
			Assert.True(steamManager.HasBeenIgnited);
			Assert.False(Services.GetService<ISteamService>().IsSteamRunning);

			SteamUGCManager workshop = new GameObject("SteamUGCManager").AddComponent<SteamUGCManager>();
			SteamTests.Run(workshop.Ignite());
			Assert.True(workshop.HasBeenIgnited);
			Assert.Null(workshop.SteamUGC);
			Assert.NotSame(workshop, Services.GetService<ISteamUGCService>());
		}

		[Fact]
		public void AchievementsAreDisabledWithoutSteam()
		{
			SteamAchievementManager achievements = new GameObject("SteamAchievementManager").AddComponent<SteamAchievementManager>();

			achievements.Load();

			Assert.True(achievements.IsDisabled);
			Assert.False(achievements.SteamStatsAndAchievementsRequested);
			Assert.False(achievements.SteamStatsAndAchievementsReceived);
			Assert.Equal(-1L, achievements.GetNetworkGlobalStatisticInteger("Test"));
		}

		[Fact]
		public void DownloadableContentIsNotOwnedWithoutSteam()
		{
			Assert.False(DownloadableContent.FounderPack.IsSubscribed);
			Assert.False(DownloadableContent.DungeonOfTheEndlessFounderPack.IsInstalled);
			Assert.False(new DownloadableContent18().IsSubscribed);

			// The free event pack needs no purchase.
			DownloadableContent8 eventPack = new DownloadableContent8();
			Assert.True(eventPack.IsSubscribed && eventPack.IsInstalled);
		}
	}
}
