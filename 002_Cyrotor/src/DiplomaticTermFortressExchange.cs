/*
 * Hands a fortress occupied by the providing empire over to the receiving empire. The signature
 * preprocessor gathers the garrison's units into an OrderTransferGarrisonToNewArmy aimed at the
 * first free position near the fortress and stores it in Order; the signature postprocessor runs
 * that order through the provider's defense agency; ApplyEffects swaps the fortress occupant to
 * the receiver. Order is the state these steps share, and Pack and Unpack carry it with the term,
 * while the XML form holds only the fortress id.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

public class DiplomaticTermFortressExchange : DiplomaticTerm, IDiplomaticTermManagement, IDiplomaticTermWithSignaturePostprocessorEffect, IDiplomaticTermWithSignaturePreprocessorEffect
{
	/// <summary>
	/// Looked up by id in the provider's OccupiedFortresses each time it is needed; set only by the
	/// constructor, ReadXml and Unpack.
	/// </summary>
	public GameEntityGUID FortressGUID { get; private set; }

	/// <summary>
	/// Null until ApplySignaturePreprocessorEffects builds an order the defense agency accepts;
	/// while it is null the postprocessor moves no units.
	/// </summary>
	public OrderTransferGarrisonToNewArmy Order { get; set; }

	public DiplomaticTermFortressExchange(DiplomaticTermFortressExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, GameEntityGUID fortressGUID) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		this.FortressGUID = fortressGUID;
		this.Order = null;
	}

	void IDiplomaticTermManagement.ApplyEffects()
	{
		DiplomaticTermFortressExchangeDefinition diplomaticTermFortressExchangeDefinition = this.Definition as DiplomaticTermFortressExchangeDefinition;
		Diagnostics.Assert(diplomaticTermFortressExchangeDefinition != null);
		Diagnostics.Assert(this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		DepartmentOfTheInterior providerInterior = this.EmpireWhichProvides.GetAgency<DepartmentOfTheInterior>();
		DepartmentOfTheInterior receiverInterior = this.EmpireWhichReceives.GetAgency<DepartmentOfTheInterior>();
		Diagnostics.Assert(providerInterior != null && receiverInterior != null);
		// Linear search by id; if the provider no longer holds the fortress this stays null and
		// the error is logged instead of a swap.
		Fortress fortress = null;
		for (int i = 0; i < providerInterior.OccupiedFortresses.Count; i++)
		{
			Fortress occupiedFortress = providerInterior.OccupiedFortresses[i];
			if (occupiedFortress.GUID == this.FortressGUID)
			{
				fortress = occupiedFortress;
				break;
			}
		}
		if (fortress == null)
		{
			Diagnostics.LogError("DiplomaticTermFortressExchange.ApplyEffect failed, can't retrieve the fortress {0} from the empire which provides the term ({1}).", new object[]
			{
				this.FortressGUID,
				this.EmpireWhichProvides
			});
		}
		else
		{
			receiverInterior.SwapFortressOccupant(fortress, this.EmpireWhichReceives, true, new object[0]);
		}
	}

	/// <summary>
	/// Ignores the caller's flags. Fails when the provider no longer occupies the fortress or the
	/// fortress is in an encounter.
	/// </summary>
	public override bool CanApply(IDiplomaticContract diplomaticContract, params string[] flags)
	{
		if (!base.CanApply(diplomaticContract, new string[0]))
		{
			return false;
		}
		Diagnostics.Assert(this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		DepartmentOfTheInterior providerInterior = this.EmpireWhichProvides.GetAgency<DepartmentOfTheInterior>();
		DepartmentOfTheInterior receiverInterior = this.EmpireWhichReceives.GetAgency<DepartmentOfTheInterior>();
		Diagnostics.Assert(providerInterior != null && receiverInterior != null);
		Fortress fortress = providerInterior.OccupiedFortresses.FirstOrDefault((Fortress match) => match.GUID == this.FortressGUID);
		if (fortress == null)
		{
			return false;
		}
		if (fortress.IsInEncounter)
		{
			return false;
		}
		// Compared by Index: when any empire other than the provider proposes, the receiver must
		// already have explored the fortress's position, and an invalid position also fails.
		if (diplomaticContract.EmpireWhichProposes.Index != this.EmpireWhichProvides.Index)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Diagnostics.Assert(gameService != null);
			IVisibilityService visibilityService = gameService.Game.Services.GetService<IVisibilityService>();
			Diagnostics.Assert(visibilityService != null);
			if (!fortress.WorldPosition.IsValid || !visibilityService.IsWorldPositionExploredFor(fortress.WorldPosition, this.EmpireWhichReceives))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Two terms are equal when they name the same fortress, whatever empires they involve.
	/// </summary>
	public override bool Equals(DiplomaticTerm other)
	{
		DiplomaticTermFortressExchange diplomaticTermFortressExchange = other as DiplomaticTermFortressExchange;
		return diplomaticTermFortressExchange != null && this.FortressGUID == diplomaticTermFortressExchange.FortressGUID;
	}

	/// <summary>
	/// Layout is base data, the id as a ulong, a bool telling whether an order follows, then the
	/// order; Unpack reads in the same sequence, so both must change together.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.FortressGUID);
		if (this.Order != null)
		{
			writer.Write(true);
			this.Order.Pack(writer);
		}
		else
		{
			writer.Write(false);
		}
	}

	/// <summary>
	/// Only FortressGUID goes through XML; Order is not read here.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.FortressGUID = reader.ReadElementString<ulong>("FortressGUID");
	}

	public override string ToString()
	{
		return string.Format("{0} FortressGUID: {1}", base.ToString(), this.FortressGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FortressGUID = reader.ReadUInt64();
		// When the flag is false, Order keeps whatever value it already had rather than being
		// reset.
		bool hasOrder = reader.ReadBoolean();
		if (hasOrder)
		{
			// Creates the order without running a constructor, so its fields hold defaults until
			// Unpack fills them.
			this.Order = (FormatterServices.GetUninitializedObject(typeof(OrderTransferGarrisonToNewArmy)) as OrderTransferGarrisonToNewArmy);
			this.Order.Unpack(reader);
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteElementString<ulong>("FortressGUID", this.FortressGUID);
	}

	/// <summary>
	/// Logs and returns when the fortress is gone; with no prepared order it returns without
	/// touching the garrison.
	/// </summary>
	public void ApplySignaturePostprocessorEffects()
	{
		DepartmentOfTheInterior providerInterior = this.EmpireWhichProvides.GetAgency<DepartmentOfTheInterior>();
		Diagnostics.Assert(providerInterior != null);
		Fortress fortress = providerInterior.OccupiedFortresses.FirstOrDefault((Fortress match) => match.GUID == this.FortressGUID);
		if (fortress == null)
		{
			Diagnostics.LogError("The fortress to be trade can't be found in the providing empire list.");
			return;
		}
		if (this.Order == null)
		{
			return;
		}
		DepartmentOfDefense providerDefense = this.EmpireWhichProvides.GetAgency<DepartmentOfDefense>();
		Diagnostics.Assert(providerDefense != null);
		// The new army's orientation is fixed to East; a null coroutine is skipped.
		Coroutine coroutine = Coroutine.StartCoroutine(providerDefense.TransferGarrisonToNewArmyProcessor(this.Order, WorldOrientation.East), null);
		if (coroutine != null)
		{
			coroutine.RunUntilIsFinished();
		}
	}

	public void ApplySignaturePreprocessorEffects()
	{
		Diagnostics.Assert(this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		DepartmentOfTheInterior providerInterior = this.EmpireWhichProvides.GetAgency<DepartmentOfTheInterior>();
		DepartmentOfTheInterior receiverInterior = this.EmpireWhichReceives.GetAgency<DepartmentOfTheInterior>();
		Diagnostics.Assert(providerInterior != null && receiverInterior != null);
		Fortress fortress = providerInterior.OccupiedFortresses.FirstOrDefault((Fortress match) => match.GUID == this.FortressGUID);
		if (fortress == null)
		{
			Diagnostics.LogError("The fortress to be trade can't be found in the providing empire list.");
			return;
		}
		// An empty garrison needs no transfer, so Order is left unchanged.
		if (fortress.UnitsCount <= 0)
		{
			return;
		}
		WorldPosition firstAvailablePositionForArmyCreation = DepartmentOfDefense.GetFirstAvailablePositionForArmyCreation(fortress.WorldPosition);
		// With no free position for a new army, Order is left unchanged, and the postprocessor
		// does nothing if it is null.
		if (firstAvailablePositionForArmyCreation == WorldPosition.Invalid)
		{
			return;
		}
		GameEntityGUID[] armyGuids = (from unit in fortress.Units
		select unit.GUID).ToArray<GameEntityGUID>();
		this.Order = new OrderTransferGarrisonToNewArmy(this.EmpireWhichProvides.Index, this.FortressGUID, armyGuids, firstAvailablePositionForArmyCreation, string.Empty, false);
		DepartmentOfDefense providerDefense = this.EmpireWhichProvides.GetAgency<DepartmentOfDefense>();
		Diagnostics.Assert(providerDefense != null);
		// If the defense agency rejects the order, clearing it stops the postprocessor from
		// running it.
		if (!providerDefense.TransferGarrisonToNewArmyPreprocessor(this.Order))
		{
			this.Order = null;
		}
	}
}
