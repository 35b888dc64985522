using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The marketplace, where the empires trade units, heroes, resources and boosters: it keeps the
/// tradables on sale (by UID, each of a category of the TradableCategoryDefinition database), the
/// units and unit designs it holds for the units on sale, the state of each category (its tendency
/// and its stock factor, that move the prices) and the past transactions.
/// </summary>
public class Marketplace : GameAncillary, ITradeManagementService, IXmlSerializable, IService
{
	/// <summary>
	/// The categories of tradables whose units the host sends to the clients when they are put on
	/// the market (units and heroes).
	/// </summary>
	public static readonly StaticString[] TradableUnitCategoriesToReplicate = new StaticString[]
	{
		TradableUnit.ReadOnlyCategory,
		TradableHero.ReadOnlyCategory
	};

	private readonly Dictionary<ulong, Tradable> tradables = new Dictionary<ulong, Tradable>();

	private readonly Dictionary<GameEntityGUID, Unit> units = new Dictionary<GameEntityGUID, Unit>();

	private readonly Dictionary<ulong, UnitDesign> unitDesigns = new Dictionary<ulong, UnitDesign>();

	private readonly Dictionary<StaticString, TradableCategoryTendency> tendencies = new Dictionary<StaticString, TradableCategoryTendency>();

	private readonly Dictionary<StaticString, TradableCategoryStockFactor> stockFactors = new Dictionary<StaticString, TradableCategoryStockFactor>();

	private readonly List<TradableTransaction> pastTransactions = new List<TradableTransaction>();

	private ulong nextUID = 1UL;

	public event EventHandler<TradableCollectionChangeEventArgs> CollectionChange;

	public event EventHandler<TradableTransactionCompleteEventArgs> TransactionComplete;

	private int Turn
	{
		get
		{
			return (base.Game != null) ? base.Game.Turn : 0;
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<ITradeManagementService>(this);
	}

	public void Clear()
	{
		List<StaticString> categories = this.tradables.Values.Select((Tradable tradable) => tradable.TradableCategoryDefinition.Name).Distinct().ToList();
		this.tradables.Clear();
		this.units.Clear();
		this.unitDesigns.Clear();
		foreach (StaticString category in categories)
		{
			this.OnCollectionChange(category);
		}
	}

	public Tradable CreateNewTradableBooster(StaticString boosterDefinitionName, float quantity, params GameEntityGUID[] gameEntityGUIDs)
	{
		TradableBooster tradable = new TradableBooster();
		tradable.BoosterDefinitionName = boosterDefinitionName;
		tradable.GameEntityGUIDs = gameEntityGUIDs;
		return this.Register(tradable, TradableBooster.ReadOnlyCategory + boosterDefinitionName, quantity, 0f);
	}

	public Tradable CreateNewTradableHero(Unit unit)
	{
		return this.RegisterUnit(new TradableHero(), TradableHero.ReadOnlyCategory, unit);
	}

	public Tradable CreateNewTradableUnit(Unit unit)
	{
		return this.RegisterUnit(new TradableUnit(), TradableUnit.ReadOnlyCategory, unit);
	}

	public Tradable CreateNewTradableResources(StaticString resourceName, float quantity)
	{
		TradableResource tradable = new TradableResource();
		tradable.ResourceName = resourceName;
		return this.Register(tradable, "TradableResource" + resourceName, quantity, 0f);
	}

	/// <summary>
	/// Takes off the market what is sold out and what has stayed longer than its category allows.
	/// </summary>
	public void Collect()
	{
		int turn = this.Turn;
		List<Tradable> collected = this.tradables.Values.Where((Tradable tradable) => tradable.Quantity <= 0f || (tradable.TradableCategoryDefinition.MaximumLifeTimeOnMarket > 0 && turn - tradable.TurnWhenFirstPlacedOnMarket >= tradable.TradableCategoryDefinition.MaximumLifeTimeOnMarket)).ToList();
		foreach (Tradable tradable in collected)
		{
			this.Remove(tradable);
		}

		foreach (StaticString category in collected.Select((Tradable tradable) => tradable.TradableCategoryDefinition.Name).Distinct())
		{
			this.OnCollectionChange(category);
		}
	}

	public bool CollectTradableBooster(TradableBooster tradableBooster)
	{
		return this.Collect(tradableBooster) != null;
	}

	/// <summary>
	/// Puts on the market a unit that an empire sells, and holds the unit and its design.
	/// </summary>
	public bool CollectTradableUnit(TradableUnit tradableUnit, Unit unit, int empireIndex)
	{
		if (tradableUnit == null || unit == null)
		{
			return false;
		}

		tradableUnit.LastKnownOrigin = (TradableOrigin)empireIndex;
		this.units[unit.GUID] = unit;
		this.unitDesigns[unit.UnitDesign.Barcode] = unit.UnitDesign;
		return this.Collect(tradableUnit) != null;
	}

	public bool CollectTradableResource(TradableResource tradableResource)
	{
		return this.Collect(tradableResource) != null;
	}

	public ReadOnlyCollection<TradableTransaction> GetPastTransactions()
	{
		return this.pastTransactions.AsReadOnly();
	}

	public void NotifyTradableTransactionComplete(TradableTransactionType transactionType, Empire empire, ITradable tradable, float quantity, float price)
	{
		string referenceName;
		tradable.TryGetReferenceName(empire, out referenceName);
		TradableTransaction transaction = new TradableTransaction(transactionType, (uint)empire.Index, (uint)this.Turn, referenceName, quantity, price);
		this.pastTransactions.Add(transaction);
		if (this.TransactionComplete != null)
		{
			this.TransactionComplete(this, new TradableTransactionCompleteEventArgs(transaction));
		}
	}

	/// <summary>
	/// A new turn: the categories' flags are cleared and their stock factors follow the stock, from
	/// 0 at the category's reference stock (its reference ratio of its maximum stock) to 1 when the
	/// stock is twice as high above it (the higher the stock, the lower the prices).
	/// </summary>
	public void OnBeginTurn()
	{
		foreach (TradableCategoryTendency tendency in this.tendencies.Values)
		{
			tendency.Flags = 0;
		}

		foreach (KeyValuePair<StaticString, TradableCategoryStockFactor> stockFactor in this.stockFactors)
		{
			TradableCategoryDefinition definition = Marketplace.FindCategoryDefinition(stockFactor.Key);
			float referenceStock = (definition != null) ? definition.MaximumStock * definition.ReferenceStockRatio : 0f;
			float stock = this.tradables.Values.Where((Tradable tradable) => tradable.TradableCategoryDefinition.Name == stockFactor.Key).Sum((Tradable tradable) => tradable.Quantity);
			stockFactor.Value.Value = (referenceStock > 0f) ? Math.Max(-1f, Math.Min(1f, (stock - referenceStock) / referenceStock)) : 0f;
		}
	}

	public void RefreshEmpireExclusionBits(Tradable tradable, int bits)
	{
		tradable.EmpireExclusionBits = bits;
		this.OnCollectionChange(tradable.TradableCategoryDefinition.Name);
	}

	/// <summary>
	/// A client learns the unit that the host's market holds for a unit on sale.
	/// </summary>
	public void ReplicateUnit(Unit unit)
	{
		this.units[unit.GUID] = unit;
	}

	public void ReplicateUnitDesign(UnitDesign unitDesign)
	{
		this.unitDesigns[unitDesign.Barcode] = unitDesign;
	}

	public void SetTendency(StaticString tradableCategoryName, float tendency)
	{
		TradableCategoryTendency state = this.GetTendency(tradableCategoryName);
		state.Flags |= TradableCategoryTendency.HasBeenUpdatedThisTurn;
		if (state.Value != tendency)
		{
			state.Value = tendency;
			state.Flags |= TradableCategoryTendency.HasChangedThisTurn;
		}
	}

	public bool TryConsumeTradable(ulong uid, float quantity)
	{
		Tradable tradable;
		if (!this.tradables.TryGetValue(uid, out tradable) || quantity <= 0f || tradable.Quantity < quantity)
		{
			return false;
		}

		tradable.Quantity -= quantity;
		tradable.TurnWhenLastExchangedOnMarket = this.Turn;
		if (tradable.Quantity <= 0f)
		{
			this.Remove(tradable);
		}

		this.OnCollectionChange(tradable.TradableCategoryDefinition.Name);
		return true;
	}

	/// <summary>
	/// Buys a quantity of a tradable for an empire: the tradable allocates itself to the empire
	/// (with the parameters its class reads), then the quantity leaves the market.
	/// </summary>
	public bool TryConsumeTradableAndAllocateTo(ulong uid, float quantity, Empire empire, params object[] parameters)
	{
		Tradable tradable;
		if (!this.tradables.TryGetValue(uid, out tradable) || quantity <= 0f || tradable.Quantity < quantity)
		{
			return false;
		}

		return tradable.TryAllocateTo(empire, quantity, parameters) && this.TryConsumeTradable(uid, quantity);
	}

	/// <summary>
	/// Holds a quantity of a tradable for a buyer: the tradable is given back if it has that much on sale.
	/// </summary>
	public bool TryReserveTradable(ulong uid, float quantity, out ITradable tradable)
	{
		Tradable match;
		if (!this.tradables.TryGetValue(uid, out match) || quantity <= 0f || match.Quantity < quantity)
		{
			tradable = null;
			return false;
		}

		match.TurnWhenLastHitOnMarket = this.Turn;
		tradable = match;
		return true;
	}

	/// <summary>
	/// Moves the tendency of a category by an amount and gives back its new value.
	/// </summary>
	public float UpdateTendency(TradableCategoryDefinition tradableCategoryDefinition, float amount)
	{
		TradableCategoryTendency tendency = this.GetTendency(tradableCategoryDefinition.Name);
		this.SetTendency(tradableCategoryDefinition.Name, tendency.Value + amount);
		return tendency.Value;
	}

	public bool TryGetTradableByUID(ulong uid, out ITradable tradable)
	{
		Tradable match;
		bool found = this.tradables.TryGetValue(uid, out match);
		tradable = match;
		return found;
	}

	public bool TryGetTradableCategories(out List<TradableCategoryDefinition> tradableCategoryDefinitions)
	{
		IDatabase<TradableCategoryDefinition> database = Databases.GetDatabase<TradableCategoryDefinition>(false);
		tradableCategoryDefinitions = (database != null) ? database.GetValues().ToList() : new List<TradableCategoryDefinition>();
		return tradableCategoryDefinitions.Count > 0;
	}

	public bool TryGetTradableCategoryState(StaticString tradableCategoryName, out TradableCategoryTendency state)
	{
		TradableCategoryStockFactor stockFactor;
		return this.TryGetTradableCategoryState(tradableCategoryName, out state, out stockFactor);
	}

	public bool TryGetTradableCategoryState(StaticString tradableCategoryName, out TradableCategoryTendency tendency, out TradableCategoryStockFactor stockFactor)
	{
		if (Marketplace.FindCategoryDefinition(tradableCategoryName) == null)
		{
			tendency = null;
			stockFactor = null;
			return false;
		}

		tendency = this.GetTendency(tradableCategoryName);
		stockFactor = this.GetStockFactor(tradableCategoryName);
		return true;
	}

	/// <summary>
	/// The tradables on sale of a category definition (an empty list for none); false for a category
	/// the database lacks.
	/// </summary>
	public bool TryGetTradables(StaticString tradableCategoryName, out List<ITradable> tradables)
	{
		tradables = this.tradables.Values.Where((Tradable tradable) => tradable.TradableCategoryDefinition.Name == tradableCategoryName).Cast<ITradable>().ToList();
		return Marketplace.FindCategoryDefinition(tradableCategoryName) != null;
	}

	/// <summary>
	/// The tradables on sale whose category definition is of a category (Unit, Resource, ...).
	/// </summary>
	public bool TryGetTradablesByCategory(StaticString tradableCategoryCategory, out List<ITradable> tradables)
	{
		tradables = this.tradables.Values.Where((Tradable tradable) => tradable.TradableCategoryDefinition.Category == tradableCategoryCategory).Cast<ITradable>().ToList();
		return tradables.Count > 0;
	}

	public bool TryRetrieveUnit(GameEntityGUID gameEntityGUID, out Unit unit)
	{
		return this.units.TryGetValue(gameEntityGUID, out unit);
	}

	public bool TryRetrieveUnitDesign(ulong barcode, out UnitDesign unitDesign)
	{
		return this.unitDesigns.TryGetValue(barcode, out unitDesign);
	}

	public void DumpAsText(StringBuilder content, string indent = "")
	{
		foreach (Tradable tradable in this.tradables.Values.OrderBy((Tradable tradable) => tradable.UID))
		{
			content.AppendFormat("{0}{1}\r\n", indent, tradable);
		}
	}

	public byte[] DumpAsBytes()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				foreach (Tradable tradable in this.tradables.Values.OrderBy((Tradable tradable) => tradable.UID))
				{
					tradable.Serialize(writer);
				}
			}

			return stream.ToArray();
		}
	}

	/// <summary>
	/// The next UID, the categories' tendencies, then the tradables on sale, each under its class's name.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		this.nextUID = reader.GetAttribute<ulong>("NextUID", 1UL);
		reader.ReadStartElement();
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Tendencies");
		for (int index = 0; index < count; index++)
		{
			TradableCategoryTendency tendency = this.GetTendency(reader.GetAttribute("Name"));
			tendency.Value = reader.ReadElementString<float>("Tendency");
		}

		reader.ReadEndElement("Tendencies");
		count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Tradables");
		for (int index = 0; index < count; index++)
		{
			Type type = typeof(Tradable).Assembly.GetType(reader.LocalName, false);
			if (type == null || !typeof(Tradable).IsAssignableFrom(type) || type.IsAbstract)
			{
				Diagnostics.LogWarning("[Marketplace] Unknown tradable class '{0}'.", reader.LocalName);
				reader.Skip();
				continue;
			}

			Tradable tradable = (Tradable)Activator.CreateInstance(type);
			tradable.ReadXml(reader);
			reader.ReadEndElement();
			if (tradable.TradableCategoryDefinition != null)
			{
				this.tradables[tradable.UID] = tradable;
			}
		}

		reader.ReadEndElement("Tradables");
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("AssemblyQualifiedName", base.GetType().AssemblyQualifiedName);
		writer.WriteAttributeString<ulong>("NextUID", this.nextUID);
		writer.WriteStartElement("Tendencies");
		writer.WriteAttributeString<int>("Count", this.tendencies.Count);
		foreach (KeyValuePair<StaticString, TradableCategoryTendency> tendency in this.tendencies)
		{
			writer.WriteStartElement("Tendency");
			writer.WriteAttributeString("Name", (string)tendency.Key);
			writer.WriteString<float>(tendency.Value.Value);
			writer.WriteEndElement();
		}

		writer.WriteEndElement();
		writer.WriteStartElement("Tradables");
		writer.WriteAttributeString<int>("Count", this.tradables.Count);
		foreach (Tradable tradable in this.tradables.Values)
		{
			writer.WriteStartElement(tradable.GetType().Name);
			tradable.WriteXml(writer);
			writer.WriteEndElement();
		}

		writer.WriteEndElement();
	}

	protected override void Releasing()
	{
		this.tradables.Clear();
		this.units.Clear();
		this.unitDesigns.Clear();
		this.tendencies.Clear();
		this.stockFactors.Clear();
		this.pastTransactions.Clear();
		base.Releasing();
	}

	/// <summary>
	/// A sold tradable joins a stack of the same on sale if it can, else it is put on sale; gives
	/// back what is on sale.
	/// </summary>
	private Tradable Collect(Tradable tradable)
	{
		if (tradable == null || tradable.TradableCategoryDefinition == null)
		{
			return null;
		}

		ITradableWithStacking stacking = tradable as ITradableWithStacking;
		Tradable onSale = (stacking == null) ? null : this.tradables.Values.FirstOrDefault((Tradable match) => match.TradableCategoryDefinition == tradable.TradableCategoryDefinition && match is ITradableWithStacking && ((ITradableWithStacking)match).TryStack(stacking));
		if (onSale == null)
		{
			onSale = tradable;
			onSale.UID = this.nextUID++;
			onSale.TurnWhenFirstPlacedOnMarket = this.Turn;
			this.tradables.Add(onSale.UID, onSale);
		}

		onSale.TurnWhenLastHitOnMarket = this.Turn;
		this.OnCollectionChange(onSale.TradableCategoryDefinition.Name);
		return onSale;
	}

	private static TradableCategoryDefinition FindCategoryDefinition(StaticString tradableCategoryName)
	{
		IDatabase<TradableCategoryDefinition> database = Databases.GetDatabase<TradableCategoryDefinition>(false);
		TradableCategoryDefinition definition;
		return (database != null && !StaticString.IsNullOrEmpty(tradableCategoryName) && database.TryGetValue(tradableCategoryName, out definition)) ? definition : null;
	}

	private TradableCategoryStockFactor GetStockFactor(StaticString tradableCategoryName)
	{
		TradableCategoryStockFactor stockFactor;
		if (!this.stockFactors.TryGetValue(tradableCategoryName, out stockFactor))
		{
			stockFactor = new TradableCategoryStockFactor();
			this.stockFactors.Add(tradableCategoryName, stockFactor);
		}

		return stockFactor;
	}

	private TradableCategoryTendency GetTendency(StaticString tradableCategoryName)
	{
		TradableCategoryTendency tendency;
		if (!this.tendencies.TryGetValue(tradableCategoryName, out tendency))
		{
			tendency = new TradableCategoryTendency();
			this.tendencies.Add(tradableCategoryName, tendency);
		}

		return tendency;
	}

	private void OnCollectionChange(StaticString tradableCategoryName)
	{
		if (this.CollectionChange != null)
		{
			List<ITradable> tradables;
			this.TryGetTradables(tradableCategoryName, out tradables);
			this.CollectionChange(this, new TradableCollectionChangeEventArgs(tradableCategoryName, tradables));
		}
	}

	private Tradable Register(Tradable tradable, StaticString tradableCategoryName, float quantity, float value)
	{
		tradable.TradableCategoryDefinition = Marketplace.FindCategoryDefinition(tradableCategoryName);
		if (tradable.TradableCategoryDefinition == null)
		{
			Diagnostics.LogError("[Marketplace] No tradable category '{0}'.", tradableCategoryName);
			return null;
		}

		tradable.Quantity = quantity;
		tradable.Value = value;
		return this.Collect(tradable);
	}

	/// <summary>
	/// Takes a tradable off the market, and lets go of the unit it stood for.
	/// </summary>
	private void Remove(Tradable tradable)
	{
		this.tradables.Remove(tradable.UID);
		TradableUnit tradableUnit = tradable as TradableUnit;
		if (tradableUnit != null)
		{
			this.units.Remove(tradableUnit.GameEntityGUID);
		}
	}

	private Tradable RegisterUnit(TradableUnit tradable, StaticString tradableCategoryName, Unit unit)
	{
		tradable.GameEntityGUID = unit.GUID;
		tradable.Barcode = unit.UnitDesign.Barcode;
		tradable.Level = (short)unit.Level;
		this.units[unit.GUID] = unit;
		this.unitDesigns[unit.UnitDesign.Barcode] = unit.UnitDesign;
		return this.Register(tradable, tradableCategoryName, 1f, TradableUnit.GetValue(unit));
	}
}
