/*
 * Describes a layered ambiance read from XML: season prerequisites and statistic names are held as
 * StaticString arrays for code, while string-array twins carry them through XmlSerializer as
 * repeated SeasonPrerequisite and StatisticName elements.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Audio;
using System.Xml.Serialization;

[XmlRoot("LayeredAmbiance"), XmlType("LayeredAmbiance")]
public class LayeredAmbianceDefinition : LayeredEventDefinition {
	[XmlIgnore]
	public StaticString[] SeasonPrerequisites { get; private set; }

	[XmlIgnore]
	public StaticString[] StatisticNames { get; private set; }

	[XmlElement("SeasonPrerequisite")]
	public string[] XmlSerializableSeasonPrerequisites {
		get {
			// A null array maps to null both ways; otherwise each element is converted one to one,
			// so order and count are preserved.
			return (SeasonPrerequisites == null) ? null : Array.ConvertAll<StaticString, string>(SeasonPrerequisites, (StaticString element) => element.ToString());
		}
		set {
			if (value == null) {
				SeasonPrerequisites = null;
			}
			else {
				SeasonPrerequisites = Array.ConvertAll<string, StaticString>(value, (string element) => new StaticString(element));
			}
		}
	}

	[XmlElement("StatisticName")]
	public string[] XmlSerializableStatisticNames {
		get {
			return (StatisticNames == null) ? null : Array.ConvertAll<StaticString, string>(StatisticNames, (StaticString element) => element.ToString());
		}
		set {
			if (value == null) {
				StatisticNames = null;
			}
			else {
				StatisticNames = Array.ConvertAll<string, StaticString>(value, (string element) => new StaticString(element));
			}
		}
	}
}
