/*
 * Checks that a ulong converts to a GameEntityGUID, that only non-zero values are valid, that it
 * equals only a boxed ulong, and that it sorts above Zero.
 */
using Xunit;

namespace Cyrotor.Tests
{
	public class GameEntityGuidTests
	{
		[Fact]
		public void ZeroIsInvalidAndEqualsItsRawValue()
		{
			GameEntityGUID guid = 42UL;
			Assert.True(guid.IsValid);
			Assert.False(GameEntityGUID.Zero.IsValid);
			Assert.True(guid.Equals((object)42UL));
			Assert.False(guid.Equals((object)42L));
			Assert.True(guid.CompareTo(GameEntityGUID.Zero) > 0);
		}
	}
}
