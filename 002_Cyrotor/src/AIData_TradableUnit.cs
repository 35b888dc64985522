/*
 * Extends the tradable AI record for units: Initialize resolves the live Unit through the game's
 * trade management service. Each RunAIThread then creates HeroData once and refreshes it, but only
 * while the unit's design is a UnitProfile.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;

public class AIData_TradableUnit : AIData_Tradable
{
	private Unit unit;
	
	public HeroData HeroData
	{
		get;
		set;
	}

	public override void Initialize(ITradable tradable)
	{
		base.Initialize(tradable);

		var tradableUnit = tradable as TradableUnit;
		// Any other tradable keeps unit null, so RunAIThread returns at once for it.
		if (tradableUnit == null)
			return;

		var tradeManagementService =  Services.GetService<IGameService>().Game.Services.GetService<ITradeManagementService>();
		
		tradeManagementService.TryRetrieveUnit(tradableUnit.GameEntityGUID, out this.unit);
	}

	public override void RunAIThread()
	{
		if (this.unit == null)
			return;

		if (this.unit.UnitDesign is UnitProfile)
		{
			if (this.HeroData == null)
			{
				this.HeroData = new HeroData();
				this.HeroData.Initialize(this.unit);
			}

			this.HeroData.Update(this.unit);
		}
	}
}
