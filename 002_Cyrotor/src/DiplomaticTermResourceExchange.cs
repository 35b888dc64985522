using System;
using System.IO;
using Cyrotor;
using Cyrotor.Xml;

/// <summary>
/// A term by which the providing empire gives an amount of one of its resources to the receiving
/// empire. It applies only while the provider holds that amount; its effect moves the amount from
/// one treasury to the other.
/// </summary>
public class DiplomaticTermResourceExchange : DiplomaticTerm, IDiplomaticTermManagement
{
	public DiplomaticTermResourceExchange(DiplomaticTermResourceExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, StaticString resourceName, float amount) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		this.ResourceName = resourceName;
		this.Amount = amount;
	}

	public float Amount { get; set; }

	public StaticString ResourceName { get; private set; }

	/// <summary>
	/// A positive amount the providing empire holds in stock.
	/// </summary>
	public override bool CanApply(IDiplomaticContract diplomaticContract, params string[] flags)
	{
		if (!base.CanApply(diplomaticContract, flags))
		{
			return false;
		}

		if (StaticString.IsNullOrEmpty(this.ResourceName) || this.Amount <= 0f)
		{
			return false;
		}

		Diagnostics.Assert(this.EmpireWhichProvides != null);
		DepartmentOfTheTreasury departmentOfTheTreasury = this.EmpireWhichProvides.GetAgency<DepartmentOfTheTreasury>();
		Diagnostics.Assert(departmentOfTheTreasury != null);
		float stock;
		if (!departmentOfTheTreasury.TryGetResourceStockValue(this.EmpireWhichProvides.SimulationObject, this.ResourceName, out stock, false))
		{
			return false;
		}

		return stock >= this.Amount;
	}

	public override bool CheckTermDataValidity()
	{
		return base.CheckTermDataValidity() && !StaticString.IsNullOrEmpty(this.ResourceName) && this.Amount > 0f;
	}

	/// <summary>
	/// Two exchanges are the same term when they exchange the same resource.
	/// </summary>
	public override bool Equals(DiplomaticTerm other)
	{
		DiplomaticTermResourceExchange diplomaticTermResourceExchange = other as DiplomaticTermResourceExchange;
		if (diplomaticTermResourceExchange == null)
		{
			return false;
		}

		return base.Equals(other) && this.ResourceName == diplomaticTermResourceExchange.ResourceName;
	}

	/// <summary>
	/// The amount leaves the provider's stock first; the receiver gets it only once it has left.
	/// </summary>
	void IDiplomaticTermManagement.ApplyEffects()
	{
		Diagnostics.Assert(this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		DepartmentOfTheTreasury provider = this.EmpireWhichProvides.GetAgency<DepartmentOfTheTreasury>();
		DepartmentOfTheTreasury receiver = this.EmpireWhichReceives.GetAgency<DepartmentOfTheTreasury>();
		Diagnostics.Assert(provider != null && receiver != null);
		if (!provider.TryTransferResources(this.EmpireWhichProvides.SimulationObject, this.ResourceName, -this.Amount))
		{
			Diagnostics.LogError("DiplomaticTermResourceExchange: the empire {0} can't give {1} {2}.", this.EmpireWhichProvides.Index, this.Amount, this.ResourceName);
			return;
		}

		if (!receiver.TryTransferResources(this.EmpireWhichReceives.SimulationObject, this.ResourceName, this.Amount))
		{
			Diagnostics.LogError("DiplomaticTermResourceExchange: the empire {0} can't receive {1} {2}.", this.EmpireWhichReceives.Index, this.Amount, this.ResourceName);
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ResourceName.ToString());
		writer.Write(this.Amount);
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.ResourceName = (StaticString)reader.ReadElementString<string>("ResourceName");
		this.Amount = reader.ReadElementString<float>("Amount");
	}

	public override string ToString()
	{
		return string.Format("{0} Resource: {1} Amount: {2}", base.ToString(), this.ResourceName, this.Amount);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ResourceName = (StaticString)reader.ReadString();
		this.Amount = reader.ReadSingle();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteElementString<string>("ResourceName", this.ResourceName.ToString());
		writer.WriteElementString<float>("Amount", this.Amount);
	}
}
