using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// Weights that tell a unit's targeting how to behave in battle (referenced by unit bodies, unit
/// abilities and battle effects). Those that name targeting strategies apply only while the unit
/// follows one of them; those that name none apply whatever the strategy.
/// </summary>
public class BattleTargetingUnitBehaviorWeight : DatatableElement
{
	public BattleTargetingUnitBehaviorWeight()
	{
		this.Strategies = new StaticString[0];
	}

	[XmlIgnore]
	public StaticString[] Strategies { get; private set; }

	/// <summary>
	/// The names of the strategies, separated by commas or spaces.
	/// </summary>
	[XmlAttribute("Strategies")]
	public string XmlSerializableStrategies
	{
		get
		{
			return string.Join(",", System.Array.ConvertAll(this.Strategies, (StaticString strategy) => strategy.ToString()));
		}

		set
		{
			string[] names = (value ?? string.Empty).Split(new char[] { ',', ' ', ';' }, System.StringSplitOptions.RemoveEmptyEntries);
			this.Strategies = System.Array.ConvertAll(names, (string name) => new StaticString(name.Trim()));
		}
	}

	/// <summary>
	/// Whether the weights apply to a unit following that strategy.
	/// </summary>
	public bool MatchStrategy(StaticString strategy)
	{
		if (this.Strategies == null || this.Strategies.Length == 0)
		{
			return true;
		}

		for (int index = 0; index < this.Strategies.Length; index++)
		{
			if (this.Strategies[index] == strategy)
			{
				return true;
			}
		}

		return false;
	}
}
