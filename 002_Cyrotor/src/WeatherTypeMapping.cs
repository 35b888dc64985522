/*
 * Terrain type mapping that only adds the static category "Weather".
 */
using System.CodeDom;
using Cyrotor;

public class WeatherTypeMapping : TerrainTypeMapping
{
	public static StaticString ReadOnlyCategory = "Weather";
}
