/*
 * A tradable that stands for a quantity of one named resource. Binary and XML serialization both
 * write the base data first and ResourceName after it, and reading follows the same order. A
 * static helper prices a quantity of a resource from its category definition, applies sales taxes
 * and then applies a luxury or strategic cost multiplier. Allocation hands the quantity to the
 * empire's treasury. TryStack merges a matching offer into this one.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class TradableResource : Tradable, Cyrotor.Xml.Serialization.IXmlSerializable, ITradableWithStacking
{
	public StaticString ResourceName { get; set; }

	public TradableResource()
	{
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		this.ResourceName = reader.ReadString();
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write((string)this.ResourceName);
	}

	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		base.ReadXml(reader);
		this.ResourceName = reader.ReadElementString("ResourceName");
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteElementString<StaticString>("ResourceName", this.ResourceName);
	}

	public static float GetPriceWithSalesTaxes(StaticString resourceName, TradableTransactionType transactionType, Empire empire, float quantity = 1f)
	{
		TradableCategoryDefinition tradableCategoryDefinition = null;
		IDatabase<TradableCategoryDefinition> database = Databases.GetDatabase<TradableCategoryDefinition>(false);
		Diagnostics.Assert(database != null);
		StaticString key = "TradableResource" + resourceName;
		if (database.TryGetValue(key, out tradableCategoryDefinition))
		{
			float unitPrice = Tradable.GetUnitPrice(tradableCategoryDefinition, default(float));
			// Taxes apply to the whole amount. With a unit price of 10 and a quantity of 3,
			// ApplySalesTaxes receives 30.
			float price = Tradable.ApplySalesTaxes(unitPrice * quantity, transactionType, empire);
			// Luxury is checked first, so a name containing both words gets only the luxury
			// multiplier.
			if (resourceName.ToString().Contains("Luxury"))
			{
				price *= empire.GetPropertyValue(SimulationProperties.MarketplaceLuxuryCostMultiplier);
			}
			else if (resourceName.ToString().Contains("Strategic"))
			{
				price *= empire.GetPropertyValue(SimulationProperties.MarketplaceStrategicCostMultiplier);
			}
			return price;
		}
		return 0f;
	}

	public override bool TryAllocateTo(Empire empire, float quantity, params object[] parameters)
	{
		if (empire == null)
		{
			throw new NullReferenceException("empire");
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		// False when the empire has no treasury; otherwise the result of the transfer.
		return departmentOfTheTreasury != null && departmentOfTheTreasury.TryTransferResources(empire, this.ResourceName, quantity);
	}

	public override bool TryGetReferenceName(Empire empire, out string referenceName)
	{
		// Always succeeds and uses the resource name as the reference.
		referenceName = this.ResourceName;
		return true;
	}

    #region Stackable
    public virtual bool TryStack(ITradableWithStacking other)
    {
        // Merges only another TradableResource with the same category definition name and resource
        // name. Its quantity is added to this one, and the other object is not changed here.
        if (other == null) { return false; }
        TradableResource otherResource = other as TradableResource;
        if (otherResource == null) { return false; }
        if (otherResource.TradableCategoryDefinition.Name != this.TradableCategoryDefinition.Name) { return false; }
        if (otherResource.ResourceName != this.ResourceName) { return false; }
        this.Quantity += otherResource.Quantity;
        if (otherResource.Value != this.Value)
        {
            Diagnostics.LogError("Merging tradables with different value prices; aligning on highest one.");
            // A mismatch is logged and the higher value kept. Values of 4 and 5 leave 5.
            this.Value = Mathf.Max(this.Value, otherResource.Value);
        }
        return true;
    }
    #endregion
}
