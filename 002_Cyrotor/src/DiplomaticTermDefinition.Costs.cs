using System;
using System.Xml.Serialization;

public partial class DiplomaticTermDefinition
{
	/// <summary>
	/// The costs as the data holds them: the XmlSerializer reads no member typed by an interface, so
	/// it fills this one and each cost lands in <see cref="DiplomaticCosts"/>. Both element names fill
	/// one array. The element name picks the cost type created, and document order is kept.
	/// </summary>
	[XmlElement(Type = typeof(DiplomaticCustomCost), ElementName = "DiplomaticCustomCost")]
	[XmlElement(Type = typeof(DiplomaticCost), ElementName = "DiplomaticCost")]
	public object[] XmlSerializableDiplomaticCosts
	{
		get
		{
			return this.DiplomaticCosts;
		}

		set
		{
			this.DiplomaticCosts = (value == null) ? null : Array.ConvertAll(value, cost => (IDiplomaticCost)cost);
		}
	}
}
