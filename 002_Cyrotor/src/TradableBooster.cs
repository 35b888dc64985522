/*
 * Boosters of one definition, offered on the market with the GUIDs they had in the seller's vault.
 * The static price looks up the category built from the category prefix and the booster's name,
 * without needing an instance. Binary and XML storage write the base fields first, then the
 * definition name, then the GUID list, and read them back in the same order. Buying turns the
 * quantity into whole vault items in the buyer's vault.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Boosters of one definition offered on the market. Bought boosters go to the buying empire's
/// vault, one vault item each.
/// </summary>
public class TradableBooster : Tradable, IXmlSerializable
{
	/// <summary>
	/// Prefix that is joined to a booster definition name to form the key of its tradable category.
	/// </summary>
	public static readonly StaticString ReadOnlyCategory = new StaticString("TradableBooster");

	public TradableBooster()
	{
		// Starts empty because Serialize and WriteXml read its Length and would fail on null.
		this.GameEntityGUIDs = new GameEntityGUID[0];
	}

	public StaticString BoosterDefinitionName { get; set; }

	/// <summary>
	/// The GUIDs the boosters had in the vault of the empire that sold them.
	/// </summary>
	public GameEntityGUID[] GameEntityGUIDs { get; set; }

	/// <summary>
	/// Price for quantity boosters after sales taxes, from the category "TradableBooster"
	/// followed by the booster's name; 0 when there is no such category.
	/// </summary>
	public static float GetPriceWithSalesTaxes(StaticString boosterDefinitionName, TradableTransactionType transactionType, Empire empire, float quantity = 1f)
	{
		IDatabase<TradableCategoryDefinition> database = Databases.GetDatabase<TradableCategoryDefinition>(false);
		Diagnostics.Assert(database != null);
		StaticString key = TradableBooster.ReadOnlyCategory + boosterDefinitionName;
		TradableCategoryDefinition tradableCategoryDefinition;
		if (database.TryGetValue(key, out tradableCategoryDefinition))
		{
			// A booster has no value of its own, so its unit price is the category's reference
			// price moved by tendency and stock. With the market at rest, a reference price of 10
			// and two boosters bought, the cost is 10 × 2 × 1.2 = 24.
			float unitPrice = Tradable.GetUnitPrice(tradableCategoryDefinition, 0f);
			return Tradable.ApplySalesTaxes(unitPrice * quantity, transactionType, empire);
		}
		return 0f;
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		this.BoosterDefinitionName = reader.ReadString();
		// The count comes after the name, matching the order Serialize writes them in.
		int count = reader.ReadInt32();
		this.GameEntityGUIDs = new GameEntityGUID[count];
		for (int index = 0; index < count; index++)
		{
			this.GameEntityGUIDs[index] = (GameEntityGUID)reader.ReadUInt64();
		}
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write((string)this.BoosterDefinitionName);
		writer.Write(this.GameEntityGUIDs.Length);
		for (int index = 0; index < this.GameEntityGUIDs.Length; index++)
		{
			writer.Write((ulong)this.GameEntityGUIDs[index]);
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.BoosterDefinitionName = reader.ReadElementString("BoosterDefinitionName");
		List<GameEntityGUID> guids = new List<GameEntityGUID>();
		// The count is an attribute, so it must be read before ReadStartElement moves past the
		// element's start.
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("GameEntityGUIDs");
		for (int index = 0; index < count; index++)
		{
			guids.Add((GameEntityGUID)reader.ReadElementString<ulong>("GameEntityGUID"));
		}
		// With no GUIDs the element is written with no children, so there is no end tag to read.
		if (count > 0)
		{
			reader.ReadEndElement("GameEntityGUIDs");
		}
		this.GameEntityGUIDs = guids.ToArray();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteElementString<StaticString>("BoosterDefinitionName", this.BoosterDefinitionName);
		writer.WriteStartElement("GameEntityGUIDs");
		writer.WriteAttributeString<int>("Count", this.GameEntityGUIDs.Length);
		for (int index = 0; index < this.GameEntityGUIDs.Length; index++)
		{
			writer.WriteElementString<ulong>("GameEntityGUID", (ulong)this.GameEntityGUIDs[index]);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Puts quantity boosters into the empire's vault. The parameters, when given, are the GUIDs
	/// of the new vault items; the others get fresh GUIDs from the game's entity repository.
	/// </summary>
	public override bool TryAllocateTo(Empire empire, float quantity, params object[] parameters)
	{
		if (empire == null)
		{
			throw new NullReferenceException("empire");
		}
		DepartmentOfEducation departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
		IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
		BoosterDefinition boosterDefinition;
		if (departmentOfEducation == null || database == null || !database.TryGetValue(this.BoosterDefinitionName, out boosterDefinition))
		{
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = null;
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null && gameService.Game != null)
		{
			gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		}
		// Only whole boosters are handed over: a quantity of 2.7 gives 2 vault items.
		int count = (int)quantity;
		for (int index = 0; index < count; index++)
		{
			GameEntityGUID guid = GameEntityGUID.Zero;
			// Parameters are matched to boosters by index. With three boosters and one GUID given,
			// the first booster takes that GUID and the other two get generated ones.
			if (parameters != null && index < parameters.Length && parameters[index] is GameEntityGUID)
			{
				guid = (GameEntityGUID)parameters[index];
			}
			else if (gameEntityRepositoryService != null)
			{
				guid = gameEntityRepositoryService.GenerateGUID();
			}
			// An invalid GUID ends the loop and returns false, and the vault items added before it
			// stay in the vault.
			if (!guid.IsValid)
			{
				return false;
			}
			departmentOfEducation.AddVaultItem(new VaultItem(guid, boosterDefinition));
		}
		return true;
	}

	public override bool TryGetReferenceName(Empire empire, out string referenceName)
	{
		// A missing definition name yields an empty reference name and false.
		referenceName = StaticString.IsNullOrEmpty(this.BoosterDefinitionName) ? string.Empty : (string)this.BoosterDefinitionName;
		return referenceName != string.Empty;
	}

	public override string ToString()
	{
		// Adds the booster's name in parentheses after the base text of category, UID and
		// quantity.
		return string.Format("{0} ({1})", base.ToString(), this.BoosterDefinitionName);
	}
}
