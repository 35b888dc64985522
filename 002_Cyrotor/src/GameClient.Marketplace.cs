using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

/// <summary>
/// Each client's processing of the orders that bring its marketplace to the host's: the designs
/// and the units on sale that the client lacks are made from what the orders carry, and the
/// refresh checks the client's market against the host's.
/// </summary>
[OrderProcessor(typeof(OrderReplicateMarketplaceUnitDesign), "ReplicateMarketplaceUnitDesign")]
[OrderProcessor(typeof(OrderReplicateMarketplaceUnitProfile), "ReplicateMarketplaceUnitProfile")]
[OrderProcessor(typeof(OrderReplicateMarketplaceUnits), "ReplicateMarketplaceUnits")]
[OrderProcessor(typeof(OrderRefreshMarketplace), "RefreshMarketplace")]
public partial class GameClient
{
	private IEnumerator ReplicateMarketplaceUnitDesignProcessor(OrderReplicateMarketplaceUnitDesign order)
	{
		ITradeManagementService tradeManagementService = (this.Game != null) ? this.Game.GetService<ITradeManagementService>() : null;
		UnitDesign unitDesign;
		if (tradeManagementService != null && !tradeManagementService.TryRetrieveUnitDesign(order.Barcode, out unitDesign))
		{
			unitDesign = new UnitDesign(order.UnitDesignName)
			{
				UnitBodyDefinitionReference = new XmlNamedReference(order.UnitBodyDefinitionReference),
				UnitEquipmentSet = order.UnitEquipmentSet,
				Barcode = order.Barcode
			};
			tradeManagementService.ReplicateUnitDesign(unitDesign);
		}
		yield break;
	}

	private IEnumerator ReplicateMarketplaceUnitProfileProcessor(OrderReplicateMarketplaceUnitProfile order)
	{
		ITradeManagementService tradeManagementService = (this.Game != null) ? this.Game.GetService<ITradeManagementService>() : null;
		UnitDesign unitDesign;
		if (tradeManagementService != null && !tradeManagementService.TryRetrieveUnitDesign(order.Barcode, out unitDesign))
		{
			UnitProfile unitProfile = new UnitProfile(order.UnitProfileName)
			{
				UnitBodyDefinitionReference = new XmlNamedReference(order.UnitBodyDefinitionReference),
				UnitEquipmentSet = order.UnitEquipmentSet,
				ProfileAbilityReferences = order.ProfileAbilityReferences,
				LocalizationKey = order.LocalizationKey,
				UserDefinedName = order.UserDefinedName,
				Barcode = order.Barcode
			};
			tradeManagementService.ReplicateUnitDesign(unitProfile);
		}
		yield break;
	}

	/// <summary>
	/// A unit the client's market lacks is made of its design (replicated before it), at its
	/// level and with its skills.
	/// </summary>
	private IEnumerator ReplicateMarketplaceUnitsProcessor(OrderReplicateMarketplaceUnits order)
	{
		ITradeManagementService tradeManagementService = (this.Game != null) ? this.Game.GetService<ITradeManagementService>() : null;
		for (int index = 0; tradeManagementService != null && index < order.GameEntityGUIDs.Length; index++)
		{
			Unit unit;
			UnitDesign unitDesign;
			if (tradeManagementService.TryRetrieveUnit((GameEntityGUID)order.GameEntityGUIDs[index], out unit) || !tradeManagementService.TryRetrieveUnitDesign(order.Barcodes[index], out unitDesign))
			{
				continue;
			}
			unit = DepartmentOfDefense.CreateUnitByDesign((GameEntityGUID)order.GameEntityGUIDs[index], unitDesign);
			unit.SetPropertyBaseValue(SimulationProperties.Level, order.Levels[index]);
			foreach (System.Collections.Generic.KeyValuePair<StaticString, int> skill in order.UnlockedSkills[index])
			{
				unit.UnlockSkill(skill.Key, skill.Value);
			}
			unit.Refresh(true);
			tradeManagementService.ReplicateUnit(unit);
		}
		yield break;
	}

	/// <summary>
	/// The client's market must hold what the host's held when it sent the refresh.
	/// </summary>
	private IEnumerator RefreshMarketplaceProcessor(OrderRefreshMarketplace order)
	{
		ITradeManagementService tradeManagementService = (this.Game != null) ? this.Game.GetService<ITradeManagementService>() : null;
		if (tradeManagementService != null && order.Bytes != null && !tradeManagementService.DumpAsBytes().SequenceEqual(order.Bytes))
		{
			Diagnostics.LogWarning("[Net] The marketplace of the client differs from the host's.");
		}
		yield break;
	}
}
