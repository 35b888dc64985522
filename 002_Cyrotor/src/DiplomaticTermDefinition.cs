/*
 * Holds the data shared by every diplomatic term type: a table of term name constants used as
 * lookup keys, and the settings of a term definition. Alignment, the proposition and application
 * methods, ability changes, a relation score modifier reference and an evaluation-bonus flag are
 * read from XML, while DiplomaticCosts is skipped by the serializer. The constructor sets the
 * values that an XML entry may leave out.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;

public partial class DiplomaticTermDefinition : DepartmentOfForeignAffairs.ConstructibleElement
{
	/// <summary>
	/// Some constants differ from their string value, such as VisionAndMapExchange holding
	/// "PeaceVisionAndMapExchange" and PrisonerExchange holding "PrisonerDeal", so match data files
	/// against the string, not the field name.
	/// </summary>
	public static class Names
	{
		public static StaticString Warning = "DiplomaticTermWarning";

		public static StaticString Gratify = "DiplomaticTermGratify";

		public static StaticString CloseBorders = "CloseBorders";

		public static StaticString OpenBorders = "OpenBorders";

		public static StaticString MapExchange = "MapExchange";

		public static StaticString VisionAndMapExchange = "PeaceVisionAndMapExchange";

		public static StaticString ColdWarToAlliance = "ColdWarToAlliance";

		public static StaticString PeaceToAlliance = "PeaceToAlliance";

		public static StaticString AllianceToPeace = "AllianceToPeace";

		public static StaticString ColdWarToPeace = "ColdWarToPeace";

		public static StaticString AllianceToWar = "AllianceToWar";

		public static StaticString PeaceToWar = "PeaceToWar";

		public static StaticString ColdWarToWar = "ColdWarToWar";

		public static StaticString TruceToWar = "TruceToWar";

		public static StaticString AllianceToColdWar = "AllianceToColdWar";

		public static StaticString PeaceToColdWar = "PeaceToColdWar";

		public static StaticString WarToTruce = "WarToTruce";

		public static StaticString MapEmbargo = "MapEmbargo";

		public static StaticString VisionAndMapEmbargo = "VisionAndMapEmbargo";

		public static StaticString VisionEmbargo = "VisionEmbargo";

		public static StaticString MarketBan = "MarketBan";

		public static StaticString MarketBanRemoval = "MarketBanRemoval";

		public static StaticString MarketBanNullification = "MarketBanNullification";

		public static StaticString CommercialAgreement = "CommercialAgreement";

		public static StaticString ResearchAgreement = "ResearchAgreement";

		public static StaticString CommercialEmbargo = "CommercialEmbargo";

		public static StaticString ResearchEmbargo = "ResearchEmbargo";

		public static StaticString MoneyPrint = "MoneyPrint";

		public static StaticString MoneyPrintNullification = "MoneyPrintNullification";

		public static StaticString PrisonerExchange = "PrisonerDeal";

		public static StaticString BlackSpot = "BlackSpot";

		public static StaticString BlackSpotNullification = "BlackSpotNullification";

		public static StaticString BlackSpotRemoval = "BlackSpotRemoval";

		public static StaticString AskToDeclareWar = "AskToDeclareWar";

		public static StaticString AskToBlackSpot = "AskToBlackSpot";

		public static StaticString WarToTruceDeclaration = "WarToTruceDeclaration";

		public static StaticString ColdWarToPeaceDeclaration = "ColdWarToPeaceDeclaration";

		public static StaticString ColdWarToAllianceDeclaration = "ColdWarToAllianceDeclaration";

		public static StaticString PeaceToAllianceDeclaration = "PeaceToAllianceDeclaration";
	}

	/// <summary>
	/// The constructor assigns this to DefaultClass, so every definition starts in the empire
	/// class.
	/// </summary>
	public static readonly string ReadOnlyDefaultClass = "ClassEmpire";

	/// <summary>
	/// XmlSerializer omits the attribute when the value equals this default, and the constructor
	/// sets the same value, so a missing attribute still reads back as Neutral.
	/// </summary>
	[DefaultValue(DiplomaticTermAlignment.Neutral)]
	[XmlAttribute("Alignment")]
	public DiplomaticTermAlignment Alignment { get; set; }

	[XmlElement("DiplomaticAbilityChange")]
	public DiplomaticAbilityChange[] DiplomaticAbilityChanges { get; set; }

	/// <summary>
	/// Not read from XML and not set by the constructor, so it stays null until code assigns it.
	/// </summary>
	[XmlIgnore]
	public IDiplomaticCost[] DiplomaticCosts { get; set; }

	[XmlElement("DiplomaticRelationScoreModifierReference")]
	public XmlNamedReference DiplomaticRelationScoreModifierReference { get; set; }

	[XmlAttribute("PropositionMethod")]
	public DiplomaticTerm.PropositionMethod PropositionMethod { get; set; }

	[XmlAttribute("ApplicationMethod")]
	public DiplomaticTerm.ApplicationMethod ApplicationMethod { get; set; }

	/// <summary>
	/// Has no DefaultValue, so it is always written; when the attribute is absent on read, the
	/// constructor's true stays in place.
	/// </summary>
	[XmlAttribute("CanUseEvaluationBonus")]
	public bool CanUseEvaluationBonus { get; set; }

	/// <summary>
	/// XmlSerializer runs this constructor before it fills attributes and elements, so these
	/// assignments act as defaults for anything the XML omits.
	/// </summary>
	public DiplomaticTermDefinition()
	{
		this.CanUseEvaluationBonus = true;
		this.Alignment = DiplomaticTermAlignment.Neutral;
		this.DefaultClass = DiplomaticTermDefinition.ReadOnlyDefaultClass;
	}
}
