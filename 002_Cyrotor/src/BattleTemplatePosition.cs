/*
 * XML-serialized battle template cell with a Priority. The row and column attributes read and
 * write one stored WorldPosition, which RelativeWorldPosition returns but the serializer skips.
 */
using Cyrotor;
using System.Xml.Serialization;

public class BattleTemplatePosition
{
	private WorldPosition worldPosition = default(WorldPosition);

	[XmlAttribute]
	public float Priority { get; set; }

	[XmlAttribute]
	public short RelativeColumn { get { return this.worldPosition.Column; } set { this.worldPosition.Column = value; } }

	[XmlAttribute]
	public short RelativeRow { get { return this.worldPosition.Row; } set { this.worldPosition.Row = value; } }

	[XmlIgnore]
	public WorldPosition RelativeWorldPosition { get { return this.worldPosition; } }
}
