using Xunit;

namespace Cyrotor.Tests
{
	public class GameRulesTests
	{
		/// <summary>
		/// Ownership of a content pack is asked of Steam: with no Steam client running, no pack is
		/// installed or owned (the founder packs that unlock faction traits included); the event
		/// pack, which needs no purchase, counts as owned all the same.
		/// </summary>
		[Fact]
		public void NoContentPackIsOwnedWithoutSteamButTheFreeEventPack()
		{
			DownloadableContent2 mezariPack = new DownloadableContent2();
			Assert.False(mezariPack.IsInstalled);
			Assert.False(mezariPack.IsSubscribed);
			Assert.False(DownloadableContent.FounderPack.IsSubscribed);
			Assert.False(DownloadableContent.DungeonOfTheEndlessFounderPack.IsSubscribed);
			Assert.Equal(DownloadableContentSharing.SharedByClient, mezariPack.Sharing);
			Assert.Contains(mezariPack.Restrictions, (DownloadableContentRestriction restriction) => restriction.Category == DownloadableContentRestrictionCategory.Faction && restriction.ContentId == "FactionMezari" && restriction.Replacement == "FactionVaulters");

			DownloadableContent8 eventPack = new DownloadableContent8();
			Assert.True(eventPack.IsInstalled);
			Assert.True(eventPack.IsSubscribed);
		}
	}
}
