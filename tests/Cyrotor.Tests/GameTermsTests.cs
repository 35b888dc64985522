using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The diplomatic terms that move things between two empires.
	/// </summary>
	public class GameTermsTests
	{
		/// <summary>
		/// A booster exchange moves the boosters it names from the vault of the empire that provides
		/// them to the vault of the one that receives them.
		/// </summary>
		[Fact]
		public void ABoosterExchangeMovesTheBoosterToTheReceiversVault()
		{
			EducatedEmpire provider = new EducatedEmpire("GameTermsTests#0");
			EducatedEmpire receiver = new EducatedEmpire("GameTermsTests#1");
			DepartmentOfEducation providerVault = provider.GetAgency<DepartmentOfEducation>();
			DepartmentOfEducation receiverVault = receiver.GetAgency<DepartmentOfEducation>();
			VaultItem booster = new VaultItem(new GameEntityGUID(42UL), new BoosterDefinition());
			providerVault.AddVaultItem(booster);

			DiplomaticTermBoosterExchange term = new DiplomaticTermBoosterExchange(new DiplomaticTermBoosterExchangeDefinition(), provider, provider, receiver, new GameEntityGUID[] { booster.GUID }, "BoosterFood");
			((IDiplomaticTermManagement)term).ApplyEffects();

			Assert.Equal(0, providerVault.VaultCount);
			Assert.Same(booster, receiverVault.FirstOrDefault(booster.GUID));
		}

		/// <summary>
		/// A major empire with only its department of education (what the vault needs).
		/// </summary>
		private class EducatedEmpire : MajorEmpire
		{
			public EducatedEmpire(string name) : base(name, null, 0)
			{
				base.AddAgency(new DepartmentOfEducation(this));
			}
		}
	}
}
