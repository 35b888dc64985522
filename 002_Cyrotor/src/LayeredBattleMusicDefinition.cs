/*
 * Adds two float timeline thresholds, for battle start and deployment start, read as same-named
 * XML attributes of LayeredBattleMusic.
 */
using System.Xml.Serialization;

[XmlRoot("LayeredBattleMusic"), XmlType("LayeredBattleMusic")]
public class LayeredBattleMusicDefinition : Cyrotor.Unity.Audio.LayeredMusicDefinition
{
    [XmlAttribute("TimelineBattleStartThresold")]
    public float TimelineBattleStartThresold { get; set; }

    [XmlAttribute("TimelineDeploymentStartThresold")]
    public float TimelineDeploymentStartThresold { get; set; }
}
