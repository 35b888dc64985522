/*
 * Extends the layered music definition with season prerequisites read from XML: XmlSerializer
 * fills the string array from repeated SeasonPrerequisite elements, and its setter converts each
 * entry into the ignored StaticString property, keeping null as null.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Audio;
using System.Xml.Serialization;

[XmlRoot("LayeredAmbianceMusic"), XmlType("LayeredAmbianceMusic")]
public class LayeredAmbianceMusicDefinition : LayeredMusicDefinition
{
    [XmlIgnore]
    public StaticString[] SeasonPrerequisites { get; private set; }

    [XmlElement("SeasonPrerequisite")]
    public string[] XmlSerializableSeasonPrerequisites
    {
        get
        {
            return (SeasonPrerequisites == null) ? null : Array.ConvertAll<StaticString, string>(SeasonPrerequisites, (StaticString element) => element.ToString());
        }
        set
        {
            if (value == null)
            {
                SeasonPrerequisites = null;
            }
            else
            {
                SeasonPrerequisites = Array.ConvertAll<string, StaticString>(value, (string element) => new StaticString(element));
            }
        }
    }
}
