/*
 * Game option whose registry path is the base path placed under Settings/Game, so a base path X
 * becomes Settings/Game/X.
 */
using Cyrotor;
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;

public class GameOptionDefinition : OptionDefinition
{
	[XmlIgnore]
	public override string RegistryPath
	{
		get
		{
			return GameOptionDefinition.RegistryPathPrefix + "/" + base.RegistryPath;
		}
	}

	public static StaticString Advanced = new StaticString("Advanced");

	private static readonly StaticString RegistryPathPrefix = "Settings/Game";
}
