/*
 * Ground battle action read from XML, with a priority-sensitivity flag that defaults to false and
 * a negative-ground-effect flag.
 */
using System.Xml.Serialization;

public class BattleActionGround : BattleAction
{
	public BattleActionGround()
	{
		this.PrioritySensitive = false;
	}
	[XmlAttribute]
	public bool PrioritySensitive { get; set; }

	[XmlAttribute]
	public bool IsNegativeGroundEffect { get; set; }
}
