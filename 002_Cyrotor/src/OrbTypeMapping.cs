/*
 * Terrain type mapping that only adds the static category "Orb".
 */
#pragma warning disable 1591

using System.CodeDom;
using Cyrotor;

public class OrbTypeMapping : TerrainTypeMapping
{
	public static StaticString ReadOnlyCategory = "Orb";
}
