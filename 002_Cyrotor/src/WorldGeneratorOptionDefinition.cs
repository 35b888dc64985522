/*
 * Option definition for world generator settings, whose registry path is the base path with
 * Settings/WorldGenerator in front, so an option named Size is stored at
 * Settings/WorldGenerator/Size.
 */
using System.Xml.Serialization;
using Cyrotor;

public class WorldGeneratorOptionDefinition : OptionDefinition
{
	public static StaticString Advanced = new StaticString("Advanced");

	private static readonly StaticString RegistryPathPrefix = (StaticString)"Settings/WorldGenerator";

	public WorldGeneratorOptionDefinition()
	{
	}

	[XmlIgnore]
	public override string RegistryPath
	{
		get
		{
			return (string)WorldGeneratorOptionDefinition.RegistryPathPrefix + "/" + base.RegistryPath;
		}
	}
}
