/*
 * Tests whether a personality includes the definition named in the XML element text; Inverted
 * flips the result, so the check can instead require that definition to be absent.
 */
using Cyrotor;
using System;
using System.Xml.Serialization;

public class PersonalityPrerequisite
{
	[XmlAttribute]
	public bool Inverted { get; set; }

	[XmlIgnore]
	public virtual StaticString PersonalityReference { get; protected set; }

	[XmlText]
	public string XmlSerializablePersonalityReference
	{
		get
		{
			return this.PersonalityReference;
		}
		set
		{
			this.PersonalityReference = value;
		}
	}

	public bool Check(Personality personality)
	{
		if (personality == null)
		{
			throw new ArgumentNullException("personality");
		}
		bool hasPersonality = personality.HasPersonality(this.PersonalityReference);
		if (this.Inverted)
		{
			return !hasPersonality;
		}
		return hasPersonality;
	}
}
