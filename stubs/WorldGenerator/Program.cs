// Stand-in for the world generator: the outside program that the game starts for a new game (registry
// Settings/WorldGenerator/Path), with the path of the configuration file that the game wrote for it
// (WorldGeneratorConfiguration: the output path, the world's options as properties, the empires). It writes the
// plainest world that the configuration asks for, through the game's own WorldAtlas serialization: Width x Height
// tiles (the properties that the world's size option gives), of plains, cut in vertical strips into one region for
// each empire and one region more, all of one biome and flat (the relief that a battle's units stand on is 0);
// each empire's spawn location is the middle of its region, and the last region holds a lake and, when the
// generator's settings (the configuration's SettingsPath) name minor factions, the first one's village; each empire's
// region holds, two tiles west of its spawn location, a point of interest of each template that the settings name
// for the empires' regions. It prints why it failed on its error output and ends with 1.
//
//   WorldGenerator CONFIGURATION
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Utilities.Maps;

public static class Program
{
	private const byte Plains = 0;

	private const byte InlandWaters = 1;

	public static int Main(string[] args)
	{
		try
		{
			if (args.Length != 1)
			{
				throw new ArgumentException("Usage: WorldGenerator CONFIGURATION");
			}

			Program.Generate(XDocument.Load(args[0]).Root);
			return 0;
		}
		catch (Exception exception)
		{
			Console.Error.WriteLine(exception.Message);
			return 1;
		}
	}

	private static void Generate(XElement configuration)
	{
		string outputPath = (string)configuration.Element("OutputPath");
		XElement properties = configuration.Element("Properties");
		int width = Program.ReadSize(properties, "Width");
		int height = Program.ReadSize(properties, "Height");
		int empires = configuration.Elements("Empires").Elements("Empire").Count();
		int regionCount = empires + 1;
		if (width < regionCount * 3 || height < 3)
		{
			throw new InvalidOperationException(string.Format("A world of {0} x {1} tiles is too small for {2} empires.", width, height, empires));
		}

		// Region r holds the columns from r * width / regionCount up to the next region's first.
		short[] regionIndices = new short[width * height];
		byte[] terrain = new byte[width * height];
		for (int row = 0; row < height; row++)
		{
			for (int column = 0; column < width; column++)
			{
				regionIndices[row * width + column] = (short)(column * regionCount / width);
			}
		}

		string settingsPath = (string)configuration.Element("SettingsPath");
		XElement settings = (!string.IsNullOrEmpty(settingsPath) && File.Exists(settingsPath)) ? XDocument.Load(settingsPath).Root : new XElement("WorldGeneratorSettings");
		XElement[] minorFactions = settings.Elements("MinorFaction").ToArray();
		XElement[] empirePointsOfInterest = settings.Elements("EmpirePointOfInterest").ToArray();
		List<PointOfInterestDefinition> pointsOfInterest = new List<PointOfInterestDefinition>();
		Region[] regions = new Region[regionCount];
		WorldPosition[] spawnLocations = new WorldPosition[empires];
		for (int index = 0; index < regionCount; index++)
		{
			List<WorldPosition> tiles = new List<WorldPosition>();
			for (int position = 0; position < regionIndices.Length; position++)
			{
				if (regionIndices[position] == index)
				{
					tiles.Add(new WorldPosition(position / width, position % width));
				}
			}

			WorldPosition middle = new WorldPosition(height / 2, (tiles.Min(tile => tile.Column) + tiles.Max(tile => tile.Column)) / 2);
			if (index < empires)
			{
				spawnLocations[index] = middle;
				foreach (XElement pointOfInterest in empirePointsOfInterest)
				{
					pointsOfInterest.Add(new PointOfInterestDefinition
					{
						PointOfInterestTemplateName = (string)pointOfInterest.Attribute("Template"),
						WorldPosition = new WorldPosition(middle.Row, Math.Max(tiles.Min(tile => tile.Column), middle.Column - 2))
					});
				}
			}
			else
			{
				terrain[middle.Row * width + middle.Column] = Program.InlandWaters;
				terrain[(middle.Row - 1) * width + middle.Column] = Program.InlandWaters;
			}

			regions[index] = Program.CreateRegion(index, tiles, middle, regionIndices, width, height);
			if (index >= empires && minorFactions.Length > 0)
			{
				XElement minorFaction = minorFactions[(index - empires) % minorFactions.Length];
				Program.Set(regions[index], "MinorEmpireFactionName", new StaticString((string)minorFaction.Attribute("Name")));
				pointsOfInterest.Add(new PointOfInterestDefinition
				{
					PointOfInterestTemplateName = (string)minorFaction.Attribute("VillageTemplate"),
					WorldPosition = new WorldPosition(middle.Row + 1, middle.Column)
				});
			}
		}

		WorldAtlas atlas = new WorldAtlas();
		atlas.RegisterMapInstance(new GridMap<byte>(WorldAtlas.Maps.Terrain, width, height, terrain));
		atlas.RegisterMapInstance(new Map<TerrainTypeName>(WorldAtlas.Tables.Terrains, new TerrainTypeName[]
		{
			new TerrainTypeName { TypeValue = Program.Plains, Value = "TerrainTypePlains" },
			new TerrainTypeName { TypeValue = Program.InlandWaters, Value = "TerrainTypeInlandWaters" }
		}));
		BiomeTypeName temperate = new BiomeTypeName();
		Program.Set(temperate, "TypeValue", 0);
		Program.Set(temperate, "Value", new StaticString("BiomeTypeTemperate"));
		atlas.RegisterMapInstance(new GridMap<byte>(WorldAtlas.Maps.Biomes, width, height, null));
		atlas.RegisterMapInstance(new Map<BiomeTypeName>(WorldAtlas.Tables.Biomes, new BiomeTypeName[] { temperate }));
		atlas.RegisterMapInstance(new GridMap<short>(WorldAtlas.Maps.Regions, width, height, regionIndices));
		atlas.RegisterMapInstance(new Map<Region>(WorldAtlas.Tables.Regions, regions));
		atlas.RegisterMapInstance(new Map<WorldPosition>(WorldAtlas.Tables.SpawnLocations, spawnLocations));
		atlas.RegisterMapInstance(new Map<PointOfInterestDefinition>(WorldAtlas.Tables.PointOfInterestDefinitions, pointsOfInterest.ToArray()));
		atlas.RegisterMapInstance(new GridMap<byte>(WorldAtlas.Maps.Anomalies, width, height, null));
		atlas.RegisterMapInstance(new Map<AnomalyTypeDefinition>(WorldAtlas.Tables.Anomalies));
		atlas.RegisterMapInstance(new GridMap<byte>(WorldAtlas.Maps.TerraformState, width, height, null));
		atlas.RegisterMapInstance(new GridMap<sbyte>(WorldAtlas.Maps.Relief, width, height, null));
		using (Archive archive = Archive.Open(outputPath, ArchiveMode.Create))
		{
			foreach (IMap map in ((Atlas)atlas).Maps.ToList())
			{
				atlas.Serialize(archive, map.ID);
			}
		}
	}

	/// <summary>
	/// A land region: its tiles' middle as its centers, and a border with each region it touches, along its own
	/// tiles that touch it.
	/// </summary>
	private static Region CreateRegion(int index, List<WorldPosition> tiles, WorldPosition middle, short[] regionIndices, int width, int height)
	{
		Dictionary<int, List<WorldPosition>> borders = new Dictionary<int, List<WorldPosition>>();
		foreach (WorldPosition tile in tiles)
		{
			foreach (WorldPosition neighbour in WorldPosition.GetDirectNeighbourTiles(tile))
			{
				if (neighbour.Row < 0 || neighbour.Column < 0 || neighbour.Row >= height || neighbour.Column >= width)
				{
					continue;
				}

				int neighbourIndex = regionIndices[neighbour.Row * width + neighbour.Column];
				if (neighbourIndex == index)
				{
					continue;
				}

				List<WorldPosition> border;
				if (!borders.TryGetValue(neighbourIndex, out border))
				{
					border = new List<WorldPosition>();
					borders.Add(neighbourIndex, border);
				}

				if (!border.Contains(tile))
				{
					border.Add(tile);
				}
			}
		}

		Region region = new Region();
		Program.Set(region, "Index", index);
		Program.Set(region, "Name", string.Format("Region{0}", index));
		Program.Set(region, "MinorEmpireFactionName", StaticString.Empty);
		Program.Set(region, "Flags", RegionFlags.Continent);
		Program.Set(region, "Barycenter", middle);
		Program.Set(region, "MaximumRadiusFromBarycenter", tiles.Max(tile => WorldPosition.GetDistance(middle, tile, false, (short)width)));
		region.VisualCenter = middle;
		region.Borders = borders.Select(pair => new Region.Border(pair.Key, pair.Value.ToArray())).ToArray();
		return region;
	}

	private static int ReadSize(XElement properties, string name)
	{
		int size;
		string value = (properties != null) ? (string)properties.Element(name) : null;
		if (value == null || !int.TryParse(value, out size) || size <= 0)
		{
			throw new InvalidOperationException(string.Format("The configuration gives no world {0} (property '{1}': '{2}').", name.ToLowerInvariant(), name, value));
		}

		return size;
	}

	/// <summary>
	/// Sets a property of the game's map tables that only the game's own reading sets: this program writes the
	/// maps that the game reads.
	/// </summary>
	private static void Set(object target, string name, object value)
	{
		target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}
}
