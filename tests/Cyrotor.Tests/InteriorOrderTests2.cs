/*
 * Builds an empire by hand, without the dissent trait, and checks that the server's preprocessing
 * turns down its dissent order.
 */
using Cyrotor.Unity.Framework;
using Xunit;

namespace Cyrotor.Tests
{
	public class InteriorOrderTests2
	{
		/// <summary>
		/// Only an empire with the dissent trait may make a village rise.
		/// </summary>
		[Fact]
		public void DissentIsRefusedWithoutTheDissentTrait()
		{
			// Created only when missing, as an earlier test may have registered one.
			if (Services.GetService<IDownloadableContentService>() == null)
			{
				FrameworkTests.CreateManager<DownloadableContentManager>();
			}

			MajorEmpire empire = new MajorEmpire("InteriorOrderTests2#0", null, 0);
			OrderHandlerTests.Initialize(empire, 0);
			global::Game game = new global::Game { Empires = new global::Empire[] { empire } };
			OrderDissentVillage dissent = new OrderDissentVillage(0, new WorldPosition(1, 1));
			// Only Preprocess runs; false is the refusal.
			Assert.False(GameServer.FindOrderProcessorInfo(null, game, dissent).Preprocess(dissent));
		}
	}
}
