using System.Xml.Serialization;

/// <summary>
/// A targeting strategy a contender can give its units in battle (BattleTargetingStrategy.xml).
/// One of them is the default strategy every contender starts with; choosing a strategy flagged
/// with CancelTargetingIntentionOnSelection drops the target the player set for the unit.
/// </summary>
public class BattleTargetingStrategy : DatatableElement
{
	public BattleTargetingStrategy()
	{
		this.IsDefaultStrategy = false;
		this.CancelTargetingIntentionOnSelection = false;
	}

	[XmlAttribute("CancelTargetingIntentionOnSelection")]
	public bool CancelTargetingIntentionOnSelection { get; set; }

	[XmlAttribute("IsDefault")]
	public bool IsDefaultStrategy { get; set; }
}
