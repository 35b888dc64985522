/*
 * Definition of a constructible booster generator. It fixes its category and default class, and
 * names the booster definition it refers to through an XML element.
 */
using System.Xml.Serialization;

public class BoosterGeneratorDefinition : ConstructibleElement
{
	public static readonly string ReadOnlyCategory = "BoosterGenerator";
	public static readonly string ReadOnlyDefaultClass = "BoosterGenerator";


	public BoosterGeneratorDefinition()
	{
		this.Category = ReadOnlyCategory;
		this.DefaultClass = ReadOnlyDefaultClass;
	}

	[XmlElement]
	public string BoosterDefinitionName { get; set; }
}
