using System;
using System.IO;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Something offered on the market (resources, units, heroes, boosters): a quantity of one
/// tradable category, priced from the category's reference price and the item's own value, moved
/// by the market's state (tendency and stock) and taxed on each transaction. The derived classes
/// say what the item is and how it is handed to the empire that buys it.
/// </summary>
public abstract class Tradable : ITradable, IBinarySerializable, IXmlSerializable
{
	/// <summary>
	/// Share of a unit's value added for each level it has gained.
	/// </summary>
	public static readonly float UnitLevelMultiplier = 0.1f;

	/// <summary>
	/// Share of the price the market takes on each transaction: a buyer pays it on top of the
	/// price, a seller is paid the price less it.
	/// </summary>
	public static readonly float SalesTaxRate = 0.2f;

	protected Tradable()
	{
		this.TurnWhenFirstPlacedOnMarket = -1;
		this.TurnWhenLastExchangedOnMarket = -1;
		this.TurnWhenLastHitOnMarket = -1;
	}

	/// <summary>
	/// Bit n set hides the item from the empire of index n.
	/// </summary>
	public int EmpireExclusionBits { get; set; }

	public float Quantity { get; set; }

	public TradableCategoryDefinition TradableCategoryDefinition { get; set; }

	public int TurnWhenFirstPlacedOnMarket { get; set; }

	public int TurnWhenLastExchangedOnMarket { get; set; }

	public int TurnWhenLastHitOnMarket { get; set; }

	public ulong UID { get; set; }

	/// <summary>
	/// The item's own worth on top of its category's reference price (a unit's design price,
	/// scaled by its level).
	/// </summary>
	public float Value { get; set; }

	/// <summary>
	/// The price after the transaction's tax: a buyout costs the price plus the tax, a sellout
	/// pays the price less the tax. A null empire pays or gets the taxed price all the same.
	/// </summary>
	public static float ApplySalesTaxes(float price, TradableTransactionType transactionType, Empire empire)
	{
		switch (transactionType)
		{
		case TradableTransactionType.Buyout:
			return price * (1f + Tradable.SalesTaxRate);
		case TradableTransactionType.Sellout:
			return price * (1f - Tradable.SalesTaxRate);
		default:
			return price;
		}
	}

	/// <summary>
	/// The price of one item of the category: the reference price plus the item's value
	/// (scaled by the category's value modifier), moved up by the market's tendency and down by
	/// its stock as far as the category is sensitive to them. Never below zero.
	/// </summary>
	public static float GetUnitPrice(TradableCategoryDefinition tradableCategoryDefinition, float value)
	{
		if (tradableCategoryDefinition == null)
		{
			throw new ArgumentNullException("tradableCategoryDefinition");
		}
		float price = Tradable.GetReferenceUnitPrice(tradableCategoryDefinition, value);
		ITradeManagementService tradeManagementService = Tradable.GetTradeManagementService();
		TradableCategoryTendency tendency;
		TradableCategoryStockFactor stockFactor;
		if (tradeManagementService != null && tradeManagementService.TryGetTradableCategoryState(tradableCategoryDefinition.Name, out tendency, out stockFactor))
		{
			if (tendency != null)
			{
				price *= 1f + tendency.Value * tradableCategoryDefinition.SensitivityToTendency;
			}
			if (stockFactor != null)
			{
				price *= 1f - stockFactor.Value * tradableCategoryDefinition.SensitivityToStockFactor;
			}
		}
		return Math.Max(0f, price);
	}

	public virtual bool IsTradableValid(Empire empire)
	{
		if (this.Quantity <= 0f || this.TradableCategoryDefinition == null)
		{
			return false;
		}
		return empire == null || (this.EmpireExclusionBits & empire.Bits) == 0;
	}

	public float GetPriceWithSalesTaxes(TradableTransactionType transactionType, Empire empire)
	{
		return this.GetPriceWithSalesTaxes(transactionType, empire, this.Quantity);
	}

	public virtual float GetPriceWithSalesTaxes(TradableTransactionType transactionType, Empire empire, float quantity)
	{
		float unitPrice = Tradable.GetUnitPrice(this.TradableCategoryDefinition, this.Value);
		return Tradable.ApplySalesTaxes(unitPrice * quantity, transactionType, empire);
	}

	/// <summary>
	/// The taxed price of one item with the market at rest (neither tendency nor stock): what
	/// the current price is measured against.
	/// </summary>
	public float GetReferencePriceWithSalesTaxes(TradableTransactionType transactionType, Empire empire)
	{
		float unitPrice = Tradable.GetReferenceUnitPrice(this.TradableCategoryDefinition, this.Value);
		return Tradable.ApplySalesTaxes(unitPrice, transactionType, empire);
	}

	/// <summary>
	/// Hands the quantity bought to the empire (resources to its treasury, a unit to a
	/// garrison...); false when it could not.
	/// </summary>
	public abstract bool TryAllocateTo(Empire empire, float quantity, params object[] parameters);

	/// <summary>
	/// The name the item is shown under to the empire.
	/// </summary>
	public abstract bool TryGetReferenceName(Empire empire, out string referenceName);

	public virtual void Deserialize(BinaryReader reader)
	{
		this.UID = reader.ReadUInt64();
		this.TradableCategoryDefinition = Tradable.FindCategoryDefinition(reader.ReadString());
		this.Quantity = reader.ReadSingle();
		this.Value = reader.ReadSingle();
		this.EmpireExclusionBits = reader.ReadInt32();
		this.TurnWhenFirstPlacedOnMarket = reader.ReadInt32();
		this.TurnWhenLastExchangedOnMarket = reader.ReadInt32();
		this.TurnWhenLastHitOnMarket = reader.ReadInt32();
	}

	public virtual void Serialize(BinaryWriter writer)
	{
		writer.Write(this.UID);
		writer.Write((this.TradableCategoryDefinition == null) ? string.Empty : (string)this.TradableCategoryDefinition.Name);
		writer.Write(this.Quantity);
		writer.Write(this.Value);
		writer.Write(this.EmpireExclusionBits);
		writer.Write(this.TurnWhenFirstPlacedOnMarket);
		writer.Write(this.TurnWhenLastExchangedOnMarket);
		writer.Write(this.TurnWhenLastHitOnMarket);
	}

	/// <summary>
	/// Reads the attributes, enters the element and reads the base's elements; the derived class
	/// reads its own next, the caller the end of the element.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		this.UID = reader.GetAttribute<ulong>("UID");
		this.TradableCategoryDefinition = Tradable.FindCategoryDefinition(reader.GetAttribute("TradableCategoryDefinitionName"));
		this.EmpireExclusionBits = reader.GetAttribute<int>("EmpireExclusionBits", 0);
		reader.ReadStartElement();
		this.Quantity = reader.ReadElementString<float>("Quantity");
		this.Value = reader.ReadElementString<float>("Value");
		this.TurnWhenFirstPlacedOnMarket = reader.ReadElementString<int>("TurnWhenFirstPlacedOnMarket");
		this.TurnWhenLastExchangedOnMarket = reader.ReadElementString<int>("TurnWhenLastExchangedOnMarket");
		this.TurnWhenLastHitOnMarket = reader.ReadElementString<int>("TurnWhenLastHitOnMarket");
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("UID", this.UID);
		writer.WriteAttributeString("TradableCategoryDefinitionName", (this.TradableCategoryDefinition == null) ? string.Empty : (string)this.TradableCategoryDefinition.Name);
		writer.WriteAttributeString<int>("EmpireExclusionBits", this.EmpireExclusionBits);
		writer.WriteElementString<float>("Quantity", this.Quantity);
		writer.WriteElementString<float>("Value", this.Value);
		writer.WriteElementString<int>("TurnWhenFirstPlacedOnMarket", this.TurnWhenFirstPlacedOnMarket);
		writer.WriteElementString<int>("TurnWhenLastExchangedOnMarket", this.TurnWhenLastExchangedOnMarket);
		writer.WriteElementString<int>("TurnWhenLastHitOnMarket", this.TurnWhenLastHitOnMarket);
	}

	public override string ToString()
	{
		return string.Format("{0} #{1} x{2}", (this.TradableCategoryDefinition == null) ? "?" : (string)this.TradableCategoryDefinition.Name, this.UID, this.Quantity);
	}

	private static TradableCategoryDefinition FindCategoryDefinition(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		IDatabase<TradableCategoryDefinition> database = Databases.GetDatabase<TradableCategoryDefinition>(false);
		TradableCategoryDefinition tradableCategoryDefinition;
		if (database != null && database.TryGetValue(name, out tradableCategoryDefinition))
		{
			return tradableCategoryDefinition;
		}
		Diagnostics.LogWarning("Unable to find the tradable category definition '{0}'.", new object[]
		{
			name
		});
		return null;
	}

	private static float GetReferenceUnitPrice(TradableCategoryDefinition tradableCategoryDefinition, float value)
	{
		if (tradableCategoryDefinition == null)
		{
			return 0f;
		}
		float valueModifier = (tradableCategoryDefinition.ValueModifier == 0f) ? 1f : tradableCategoryDefinition.ValueModifier;
		return tradableCategoryDefinition.ReferencePrice + value * valueModifier;
	}

	private static ITradeManagementService GetTradeManagementService()
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			return null;
		}
		return gameService.Game.Services.GetService<ITradeManagementService>();
	}
}
