using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Cyrotor.Utilities.Maps;
using Cyrotor.Xml;
using UnityEngine;

/// <summary>
/// The game's game service: it creates the game the session plays (a new one from the session's
/// lobby data and the world generator's map, or the one of the current save), hands it to the game
/// server and clients through its events, and releases it when asked or when the session closes.
/// A game is a "Game" object holding the game's ancillaries (one of each GameAncillary class),
/// its world and its empires.
/// </summary>
public partial class GameManager : Manager, IService, IGameService
{
	/// <summary>
	/// The title of the autosaves (a localization key).
	/// </summary>
	public const string AutoSaveFileName = "%AutoSaveFileName";

	/// <summary>
	/// The title of the save a server makes of a new game, for the clients to download.
	/// </summary>
	public const string InitialGameStateFileName = "%InitialGameStateFileName";

	/// <summary>
	/// The entry of a save that holds the game (its turn, settings, empires and ancillaries), under
	/// the application's folder.
	/// </summary>
	public const string GameEntryName = "Game.xml";

	private static GameManager instance;

	private readonly List<GameAncillary> ancillaries = new List<GameAncillary>();

	private ISessionService sessionService;

	private bool isCreating;

	public GameManager()
	{
	}

	public event EventHandler<CreateGameCompleteEventArgs> CreateGameComplete;

	public event EventHandler<CreateGameProgressChangeEventArgs> CreateGameProgressChange;

	public event EventHandler<GameChangeEventArgs> GameChange;

	/// <summary>
	/// How the clients dump their game at the end of each turn, from the lobby's "DumpingMethod".
	/// </summary>
	public static DumpingMethod DumpingMethod { get; set; }

	/// <summary>
	/// True while a game exists.
	/// </summary>
	public static bool IsInGame
	{
		get
		{
			return GameManager.instance != null && GameManager.instance.Game != null;
		}
	}

	public IGame Game { get; private set; }

	/// <summary>
	/// The game's ancillaries, in the order they were ignited.
	/// </summary>
	public IEnumerable<GameAncillary> Ancillaries
	{
		get
		{
			return this.ancillaries;
		}
	}

	/// <summary>
	/// The classes of the ancillaries every game holds: each concrete class deriving from
	/// GameAncillary that no other one derives from.
	/// </summary>
	public static Type[] GetAncillaryTypes()
	{
		Type[] types;
		try
		{
			types = typeof(GameAncillary).Assembly.GetTypes();
		}
		catch (System.Reflection.ReflectionTypeLoadException exception)
		{
			types = exception.Types.Where((Type type) => type != null).ToArray();
		}

		List<Type> candidates = types.Where((Type type) => typeof(GameAncillary).IsAssignableFrom(type) && type != typeof(GameAncillary) && type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters).ToList();
		return candidates.Where((Type type) => !candidates.Any((Type other) => other != type && type.IsAssignableFrom(other))).OrderBy((Type type) => type.FullName, StringComparer.Ordinal).ToArray();
	}

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		GameManager.instance = this;
		Services.AddService<IGameService>(this);
		Services.AddService<IGameDiagnosticsService>(this);
		Services.AddService<ISynchronizationService>(this);
		yield return base.BindService<ISessionService>(delegate(ISessionService service)
		{
			this.sessionService = service;
			this.sessionService.SessionChange += this.SessionService_SessionChange;
		});
	}

	/// <summary>
	/// Starts creating the game (over the frames to come): the one of the current save when the
	/// game serialization service holds one, else a new one for the current session. The end is
	/// told by CreateGameComplete.
	/// </summary>
	public void CreateGame()
	{
		if (this.isCreating)
		{
			Diagnostics.LogWarning("[Game] A game is being created already.");
			return;
		}

		if (this.Game != null)
		{
			this.ReleaseGame();
		}

		this.isCreating = true;
		base.StartCoroutine(this.CreateGameAsync());
	}

	/// <summary>
	/// Releases the ancillaries (last ignited first), the empires and the game object; the game
	/// change events tell it as Releasing, Release, Destroy, then Released.
	/// </summary>
	public void ReleaseGame()
	{
		global::Game game = this.Game as global::Game;
		if (game == null)
		{
			return;
		}

		Diagnostics.Log("[Game] Releasing the game...");
		this.OnGameChange(GameChangeAction.Releasing, game);
		for (int index = this.ancillaries.Count - 1; index >= 0; index--)
		{
			if (this.ancillaries[index] != null)
			{
				this.ancillaries[index].Release();
			}
		}

		this.OnGameChange(GameChangeAction.Release, game);
		foreach (global::Empire empire in game.Empires)
		{
			if (empire != null)
			{
				empire.Release();
			}
		}

		this.ancillaries.Clear();
		game.Dispose();
		this.Game = null;
		this.OnGameChange(GameChangeAction.Destroy, game);
		UnityEngine.Object.Destroy(game.gameObject);
		this.OnGameChange(GameChangeAction.Released, game);
	}

	protected override void Releasing()
	{
		this.ReleaseGame();
		if (this.sessionService != null)
		{
			this.sessionService.SessionChange -= this.SessionService_SessionChange;
			this.sessionService = null;
		}

		if (GameManager.instance == this)
		{
			GameManager.instance = null;
		}

		base.Releasing();
	}

	/// <summary>
	/// Runs the routine to its end, the enumerators it yields included, a frame at a time for
	/// everything else it yields; the exception it throws (if any) is given to onException.
	/// </summary>
	internal static IEnumerator Guard(IEnumerator routine, Action<Exception> onException)
	{
		Stack<IEnumerator> stack = new Stack<IEnumerator>();
		stack.Push(routine);
		while (stack.Count > 0)
		{
			object current = null;
			bool frame = false;
			try
			{
				IEnumerator top = stack.Peek();
				if (top.MoveNext())
				{
					IEnumerator nested = top.Current as IEnumerator;
					if (nested != null)
					{
						stack.Push(nested);
					}
					else
					{
						current = top.Current;
						frame = true;
					}
				}
				else
				{
					stack.Pop();
				}
			}
			catch (Exception exception)
			{
				onException(exception);
				yield break;
			}

			if (frame)
			{
				yield return current;
			}
		}
	}

	/// <summary>
	/// Runs the routines side by side, a step of each every frame, until all have ended: each may
	/// wait for a service that another binds. waiting runs at each frame they wait.
	/// </summary>
	internal static IEnumerator RunSideBySide(IList<IEnumerator> routines, Action waiting)
	{
		List<Stack<IEnumerator>> stacks = routines.Select((IEnumerator routine) => new Stack<IEnumerator>(new IEnumerator[] { routine })).ToList();
		while (stacks.Any((Stack<IEnumerator> stack) => stack.Count > 0))
		{
			foreach (Stack<IEnumerator> stack in stacks)
			{
				while (stack.Count > 0)
				{
					IEnumerator top = stack.Peek();
					if (!top.MoveNext())
					{
						stack.Pop();
						continue;
					}

					IEnumerator nested = top.Current as IEnumerator;
					if (nested == null)
					{
						break;
					}

					stack.Push(nested);
				}
			}

			if (stacks.Any((Stack<IEnumerator> stack) => stack.Count > 0))
			{
				waiting();
				yield return null;
			}
		}
	}

	private IEnumerator CreateGameAsync()
	{
		Exception exception = null;
		global::Game game = null;
		yield return GameManager.Guard(this.DoCreateGame((global::Game created) => game = created), (Exception caught) => exception = caught);
		this.isCreating = false;
		if (exception != null)
		{
			Diagnostics.LogError("[Game] The game creation has failed: {0}", exception);
			if (game != null)
			{
				this.OnGameChange(GameChangeAction.Exception, game);
				this.ReleaseGame();
			}

			this.OnCreateGameComplete(new CreateGameCompleteEventArgs(null, new GameException("The game creation has failed.", exception), false));
			yield break;
		}

		Diagnostics.Log("[Game] The game is created (turn {0}, {1} empire(s)).", game.Turn, game.Empires.Length);
		this.OnCreateGameComplete(new CreateGameCompleteEventArgs(game, null, false));
	}

	private IEnumerator DoCreateGame(Action<global::Game> created)
	{
		IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
		GameSaveDescriptor gameSaveDescriptor = (gameSerializationService != null) ? gameSerializationService.GameSaveDescriptor : null;
		global::Session session = (this.sessionService != null) ? this.sessionService.Session as global::Session : null;
		Archive archive;
		if (gameSaveDescriptor != null)
		{
			Diagnostics.Log("[Game] Loading the game of the save '{0}'...", gameSaveDescriptor.Title);
			gameSaveDescriptor.Reloads++;
			archive = this.OpenSave(gameSaveDescriptor);
		}
		else
		{
			if (session == null)
			{
				throw new GameException("There is no session to create a game for.");
			}

			Diagnostics.Log("[Game] Creating a new game...");
			this.OnCreateGameProgressChange(0.1f, "%GameCreationWorldGenerator");
			archive = Archive.Open(this.GenerateWorld(session), ArchiveMode.Read);
		}

		using (archive)
		{
			GameObject gameObject = new GameObject("Game");
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
			global::Game game = gameObject.AddComponent<global::Game>();
			this.Game = game;
			created(game);

			this.OnCreateGameProgressChange(0.2f, "%GameCreationAncillaries");
			List<IEnumerator> ignitions = new List<IEnumerator>();
			foreach (Type type in GameManager.GetAncillaryTypes())
			{
				GameObject ancillaryObject = new GameObject(type.Name);
				ancillaryObject.transform.parent = gameObject.transform;
				GameAncillary ancillary = (GameAncillary)ancillaryObject.AddComponent(type);
				this.ancillaries.Add(ancillary);
				ignitions.Add(ancillary.Ignite(game));
			}

			float reportTime = Time.realtimeSinceStartup + 5f;
			yield return GameManager.RunSideBySide(ignitions, delegate
			{
				if (Time.realtimeSinceStartup >= reportTime)
				{
					reportTime = Time.realtimeSinceStartup + 5f;
					Diagnostics.LogWarning("[Game] Still waiting for ancillaries to ignite: {0}.", string.Join(", ", this.ancillaries.Where((GameAncillary ancillary) => !ancillary.HasBeenIgnited).Select((GameAncillary ancillary) => ancillary.GetType().Name).ToArray()));
				}
			});

			this.OnCreateGameProgressChange(0.4f, "%GameCreationWorld");
			XmlReader reader = null;
			MemoryStream stream;
			if (gameSaveDescriptor != null)
			{
				if (!archive.TryGet(GameManager.GetEntryName(GameManager.GameEntryName), out stream))
				{
					throw new GameException(string.Format("The save '{0}' holds no game.", gameSaveDescriptor.Title));
				}

				reader = XmlReader.Create(stream);
				reader.Reader.MoveToContent();
				game.Turn = reader.GetAttribute<int>("Turn");
				game.GameDifficulty = reader.GetAttribute("GameDifficulty") ?? string.Empty;
				game.GameSpeed = reader.GetAttribute("GameSpeed") ?? string.Empty;
				game.MinorFactionDifficulty = reader.GetAttribute("MinorFactionDifficulty") ?? string.Empty;
				World.Seed = reader.GetAttribute<int>("Seed");
				game.World = GameManager.LoadWorld(archive, reader.GetAttribute<bool>("IsCyclicWorld"));
			}
			else
			{
				game.Turn = 0;
				game.GameDifficulty = session.GetLobbyData<string>("GameDifficulty", string.Empty);
				game.GameSpeed = session.GetLobbyData<string>("GameSpeed", string.Empty);
				game.MinorFactionDifficulty = session.GetLobbyData<string>("MinorFactionDifficulty", string.Empty);
				World.Seed = session.GetLobbyData<int>("Seed", 0);
				game.World = GameManager.LoadWorld(archive, session.GetLobbyData<bool>("CyclicWorld", false));
			}

			this.OnGameChange(GameChangeAction.Create, game);
			for (int index = 0; index < this.ancillaries.Count; index++)
			{
				yield return this.ancillaries[index].OnWorldLoaded(game.World);
			}

			this.OnCreateGameProgressChange(0.6f, "%GameCreationEmpires");
			List<global::Empire> empires = new List<global::Empire>();
			if (reader != null)
			{
				using (reader)
				{
					reader.ReadStartElement("Game");
					int count = reader.GetAttribute<int>("Count");
					reader.ReadStartElement("Empires");
					for (int index = 0; index < count; index++)
					{
						global::Empire empire = reader.ReadElementSerializable<global::Empire>();
						empires.Add(empire);
						game.Empires = empires.ToArray();
						yield return empire.Initialize(index);
					}

					for (int index = 0; index < empires.Count && reader.IsStartElement("Agencies"); index++)
					{
						count = reader.GetAttribute<int>("Count");
						reader.ReadStartElement("Agencies");
						for (int agencyIndex = 0; agencyIndex < count; agencyIndex++)
						{
							string elementName = reader.LocalName;
							Cyrotor.Xml.Serialization.IXmlSerializable agency = empires[index].Agencies.FirstOrDefault((Agency match) => System.Xml.XmlConvert.EncodeLocalName(match.GetType().ToString()) == elementName);
							if (agency == null)
							{
								reader.Skip();
								continue;
							}

							reader.ReadElementSerializable<Cyrotor.Xml.Serialization.IXmlSerializable>(ref agency);
						}

						reader.ReadEndElement("Agencies");
					}

					reader.ReadEndElement("Empires");
					count = reader.GetAttribute<int>("Count");
					reader.ReadStartElement("Ancillaries");
					for (int index = 0; index < count; index++)
					{
						string assemblyQualifiedName = reader.GetAttribute("AssemblyQualifiedName");
						string elementName = reader.LocalName;
						Cyrotor.Xml.Serialization.IXmlSerializable ancillary = this.ancillaries.FirstOrDefault((GameAncillary match) => match.GetType().AssemblyQualifiedName == assemblyQualifiedName || System.Xml.XmlConvert.EncodeLocalName(match.GetType().ToString()) == elementName) as Cyrotor.Xml.Serialization.IXmlSerializable;
						if (ancillary == null)
						{
							Diagnostics.LogWarning("[Game] The save holds the state of an ancillary that the game lacks ('{0}').", elementName);
							reader.Skip();
							continue;
						}

						reader.ReadElementSerializable<Cyrotor.Xml.Serialization.IXmlSerializable>(ref ancillary);
					}

					reader.ReadEndElement("Ancillaries");
					reader.ReadEndElement("Game");
				}
			}
			else
			{
				int count = session.GetLobbyData<int>("NumberOfMajorFactions", 0);
				for (int index = 0; index < count; index++)
				{
					string descriptor = session.GetLobbyData<string>(string.Format("Faction{0}", index), null);
					Faction faction = Faction.Decode(descriptor);
					if (faction == null)
					{
						throw new GameException(string.Format("Unable to decode the faction of the empire #{0} (descriptor: '{1}').", index, descriptor));
					}

					global::Empire empire = new MajorEmpire(string.Format("Empire#{0}", index), faction, session.GetLobbyData<int>(string.Format("Color{0}", index), index));
					empires.Add(empire);
					game.Empires = empires.ToArray();
					yield return empire.Initialize(index);
				}

				// Then the minor empire of each region the map gives a minor faction.
				IDatabase<Faction> factions = Databases.GetDatabase<Faction>(false);
				foreach (Region region in game.World.Regions)
				{
					if (region == null || StaticString.IsNullOrEmpty(region.MinorEmpireFactionName))
					{
						continue;
					}

					Faction faction;
					MinorFaction minorFaction = (factions != null && factions.TryGetValue(region.MinorEmpireFactionName, out faction)) ? faction as MinorFaction : null;
					if (minorFaction == null)
					{
						Diagnostics.LogWarning("[Game] The minor faction '{0}' of the region #{1} is unknown.", region.MinorEmpireFactionName, region.Index);
						continue;
					}

					MinorEmpire minorEmpire = new MinorEmpire(string.Format("MinorEmpire#{0}", region.Index), minorFaction, 0);
					minorEmpire.Region = region;
					region.MinorEmpire = minorEmpire;
					empires.Add(minorEmpire);
					game.Empires = empires.ToArray();
					yield return minorEmpire.Initialize(empires.Count - 1);
				}

				// Last, the empire of the wildlings, of the (non-standard) faction of the lesser affinity.
				Faction lesserFaction = (factions != null) ? factions.GetValues().FirstOrDefault((Faction match) => !match.IsStandard && match.Affinity != null && match.Affinity.Name == WildlingsManager.LesserFactionAffinityName) : null;
				if (lesserFaction == null)
				{
					throw new GameException(string.Format("No faction of the affinity '{0}' for the lesser empire.", WildlingsManager.LesserFactionAffinityName));
				}

				LesserEmpire lesserEmpire = new LesserEmpire("LesserEmpire#0", lesserFaction, 0);
				empires.Add(lesserEmpire);
				game.Empires = empires.ToArray();
				yield return lesserEmpire.Initialize(empires.Count - 1);
			}

			game.Empires = empires.ToArray();
			GameManager.CreatePointsOfInterest(game);
			this.OnCreateGameProgressChange(0.8f, "%GameCreationLoading");
			for (int index = 0; index < game.Empires.Length; index++)
			{
				yield return game.Empires[index].Load();
				// Its properties take their values, which the ancillaries read as they load the game
				// (the game's speed the seasons' durations are stretched by...).
				game.Empires[index].Refresh(true);
			}

			for (int index = 0; index < this.ancillaries.Count; index++)
			{
				yield return this.ancillaries[index].LoadGame(game);
			}

			for (int index = 0; index < game.Empires.Length; index++)
			{
				yield return game.Empires[index].LoadGame(game);
			}

			if (gameSaveDescriptor == null)
			{
				GameManager.SpawnStartingUnits(game);
			}
		}

		global::Game createdGame = (global::Game)this.Game;
		if (gameSaveDescriptor == null && gameSerializationService != null)
		{
			// The clients that join download the game as it starts.
			string path = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.TempDirectory, "InitialGameState.sav");
			yield return gameSerializationService.SaveGameAsync(GameManager.InitialGameStateFileName, path, GameSaveOptions.None);
		}

		this.OnCreateGameProgressChange(1f, "%GameCreationDone");
		this.OnGameChange(GameChangeAction.Created, createdGame);
		this.OnGameChange(GameChangeAction.Set, createdGame);
	}

	/// <summary>
	/// The points of interest of each region, from the map's table of them: an entity of the game
	/// for each, of its template (the PointOfInterestTemplate database), on the map of the points of
	/// interest. Created once the game's entities of a save are read, so that their GUIDs follow.
	/// </summary>
	private static void CreatePointsOfInterest(global::Game game)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
		IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();
		IDatabase<PointOfInterestTemplate> templates = Databases.GetDatabase<PointOfInterestTemplate>(false);
		Map<PointOfInterestDefinition> definitions = game.World.Atlas.GetMap(WorldAtlas.Tables.PointOfInterestDefinitions) as Map<PointOfInterestDefinition>;
		GridMap<PointOfInterest> pointOfInterestMap = game.World.Atlas.GetMap(WorldAtlas.Maps.PointOfInterest) as GridMap<PointOfInterest>;
		List<PointOfInterest>[] pointsOfInterest = game.World.Regions.Select((Region region) => new List<PointOfInterest>()).ToArray();
		foreach (PointOfInterestDefinition definition in (definitions != null) ? definitions.Data : new PointOfInterestDefinition[0])
		{
			Region region = worldPositionningService.GetRegion(definition.WorldPosition);
			if (region == null)
			{
				Diagnostics.LogWarning("[Game] The point of interest '{0}' at {1} is in no region.", definition.PointOfInterestTemplateName, definition.WorldPosition);
				continue;
			}

			PointOfInterestTemplate template;
			if (templates != null && templates.TryGetValue(definition.PointOfInterestTemplateName, out template))
			{
				definition.PointOfInterestTemplate = template;
			}

			PointOfInterest pointOfInterest = new PointOfInterest(definition, gameEntityRepositoryService.GenerateGUID(), region);
			pointOfInterest.Refresh(true);
			gameEntityRepositoryService.Register(pointOfInterest);
			pointsOfInterest[region.Index].Add(pointOfInterest);
			if (pointOfInterestMap != null)
			{
				pointOfInterestMap.SetValue(definition.WorldPosition, pointOfInterest);
			}
		}

		foreach (Region region in game.World.Regions)
		{
			region.PointOfInterests = pointsOfInterest[region.Index].ToArray();
		}
	}

	/// <summary>
	/// What a new game begins with: each major empire, a settler army at its spawn location (the
	/// world's spawn locations, one for each major empire in their order), of one unit of the first
	/// design the empire may use that can colonize; each minor empire, what its own code spawns.
	/// </summary>
	private static void SpawnStartingUnits(global::Game game)
	{
		Map<WorldPosition> spawnLocations = game.World.Atlas.GetMap(WorldAtlas.Tables.SpawnLocations) as Map<WorldPosition>;
		IGameEntityRepositoryService gameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
		foreach (global::Empire empire in game.Empires)
		{
			if (empire is MajorEmpire)
			{
				DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
				UnitDesign settler = departmentOfDefense.UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable().FirstOrDefault((UnitDesign unitDesign) => unitDesign.CheckUnitAbility(UnitAbility.ReadonlyColonize, -1));
				if (spawnLocations == null || empire.Index >= spawnLocations.Count || settler == null)
				{
					Diagnostics.LogError("[Game] The empire #{0} begins with no settler: the map gives it no spawn location, or it has no design that can colonize.", empire.Index);
					continue;
				}

				DepartmentOfDefense.UnitDescriptor unitDescriptor = new DepartmentOfDefense.UnitDescriptor
				{
					GameEntityGUID = gameEntityRepositoryService.GenerateGUID(),
					UnitDesignModel = settler.Model,
					UnitDesignName = settler.Name
				};
				departmentOfDefense.SpawnArmy(gameEntityRepositoryService.GenerateGUID(), new DepartmentOfDefense.UnitDescriptor[] { unitDescriptor }, spawnLocations[empire.Index], false, new StaticString[0], new StaticString[0], 0, 0, true);
			}
			else if (empire is MinorEmpire)
			{
				((MinorEmpire)empire).GenerateStartingUnits();
			}
		}
	}

	/// <summary>
	/// The name of an entry of a save, under the application's folder.
	/// </summary>
	internal static string GetEntryName(string name)
	{
		return System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.Name, name).Replace('\\', '/');
	}

	/// <summary>
	/// The world of the maps of the archive: the size is the terrain map's, the regions those of the
	/// regions table; the maps of the armies, districts, encounters and points of interest start empty.
	/// </summary>
	private static World LoadWorld(Archive archive, bool isCyclicWorld)
	{
		WorldAtlas atlas = new WorldAtlas();
		atlas.Deserialize(archive);
		if (archive.Contains(WorldAtlas.Maps.TerraformState))
		{
			atlas.RegisterMapType<GridMap<byte>>(WorldAtlas.Maps.TerraformState);
			atlas.Deserialize(archive, WorldAtlas.Maps.TerraformState);
		}

		GridMap<byte> terrain = atlas.GetMap(WorldAtlas.Maps.Terrain) as GridMap<byte>;
		if (terrain == null)
		{
			throw new WorldGeneratorException("The map holds no terrain.");
		}

		// The maps of what stands on the tiles are filled as the game places its entities.
		atlas.RegisterMapInstance(new GridMap<Army>(WorldAtlas.Maps.Armies, terrain.Width, terrain.Height, null));
		atlas.RegisterMapInstance(new GridMap<District>(WorldAtlas.Maps.Districts, terrain.Width, terrain.Height, null));
		atlas.RegisterMapInstance(new GridMap<Encounter>(WorldAtlas.Maps.Encounters, terrain.Width, terrain.Height, null));
		atlas.RegisterMapInstance(new GridMap<PointOfInterest>(WorldAtlas.Maps.PointOfInterest, terrain.Width, terrain.Height, null));
		World world = new World(new WorldParameters((short)terrain.Width, (short)terrain.Height, isCyclicWorld), atlas);
		Map<Region> regions = atlas.GetMap(WorldAtlas.Tables.Regions) as Map<Region>;
		if (regions != null)
		{
			world.Regions = regions.Data;
			GameManager.LoadRegionWorldPositions(world, atlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>);
		}

		Map<TerrainTypeName> terrains = atlas.GetMap(WorldAtlas.Tables.Terrains) as Map<TerrainTypeName>;
		if (terrains != null)
		{
			foreach (TerrainTypeName terrainTypeName in terrains.Data)
			{
				world.TerrainTypeValuesByName[terrainTypeName.Value] = (byte)terrainTypeName.TypeValue;
			}
		}

		return world;
	}

	/// <summary>
	/// Each region's tiles, as the regions map gives them (the map tables hold none).
	/// </summary>
	private static void LoadRegionWorldPositions(World world, GridMap<short> regionMap)
	{
		List<WorldPosition>[] worldPositions = new List<WorldPosition>[world.Regions.Length];
		for (int index = 0; index < worldPositions.Length; index++)
		{
			worldPositions[index] = new List<WorldPosition>();
		}

		for (int row = 0; regionMap != null && row < regionMap.Height; row++)
		{
			for (int column = 0; column < regionMap.Width; column++)
			{
				short index = regionMap.GetValue(row, column);
				if (index >= 0 && index < worldPositions.Length)
				{
					worldPositions[index].Add(new WorldPosition(row, column));
				}
			}
		}

		for (int index = 0; index < worldPositions.Length; index++)
		{
			world.Regions[index].WorldPositions = worldPositions[index].ToArray();
		}
	}

	/// <summary>
	/// Runs the world generator on the configuration of the session (each world generator option
	/// as the lobby sets it, or its default, with the properties of the item chosen) and gives the
	/// path of the map it wrote.
	/// </summary>
	private string GenerateWorld(global::Session session)
	{
		WorldGeneratorConfiguration configuration = new WorldGeneratorConfiguration();
		IDatabase<WorldGeneratorOptionDefinition> optionDefinitions = Databases.GetDatabase<WorldGeneratorOptionDefinition>(false);
		if (optionDefinitions != null)
		{
			foreach (WorldGeneratorOptionDefinition optionDefinition in optionDefinitions)
			{
				string value = session.GetLobbyData<string>(optionDefinition.Name, (string)optionDefinition.DefaultName);
				configuration.Properties[optionDefinition.Name] = value;
				OptionDefinition.ItemDefinition itemDefinition = (optionDefinition.ItemDefinitions != null) ? optionDefinition.ItemDefinitions.FirstOrDefault((OptionDefinition.ItemDefinition match) => (string)match.Name == value) : null;
				if (itemDefinition != null && itemDefinition.KeyValuePairs != null)
				{
					foreach (OptionDefinition.ItemDefinition.KeyValuePair keyValuePair in itemDefinition.KeyValuePairs)
					{
						configuration.Properties[keyValuePair.Key] = keyValuePair.Value;
					}
				}
			}
		}

		Directory.CreateDirectory(configuration.OutputDirectory);
		string configurationPath = System.IO.Path.Combine(configuration.OutputDirectory, "WorldGeneratorConfiguration.xml");
		using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(configurationPath, new System.Xml.XmlWriterSettings { Indent = true }))
		{
			configuration.WriteOuterXml(writer, null);
		}

		if (File.Exists(configuration.OutputPath))
		{
			File.Delete(configuration.OutputPath);
		}

		string generatorPath = Cyrotor.Unity.Framework.Path.GetFullPath(Cyrotor.Unity.Framework.Application.Registry.GetValue<string>("Settings/WorldGenerator/Path", "WorldGenerator/WorldGenerator.exe"));
		if (!File.Exists(generatorPath))
		{
			throw new WorldGeneratorException(string.Format("The world generator is missing ('{0}').", generatorPath));
		}

		System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(generatorPath, string.Format("\"{0}\"", configurationPath))
		{
			UseShellExecute = false,
			CreateNoWindow = true,
			RedirectStandardError = true
		};
		using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo))
		{
			string errors = process.StandardError.ReadToEnd();
			process.WaitForExit();
			if (process.ExitCode != 0 || !File.Exists(configuration.OutputPath))
			{
				throw new WorldGeneratorProcessException(string.Format("The world generator has failed (exit code: {0}). {1}", process.ExitCode, errors).Trim());
			}
		}

		return configuration.OutputPath;
	}

	/// <summary>
	/// The archive of the save: its file, or its bytes when it is kept in memory only.
	/// </summary>
	private Archive OpenSave(GameSaveDescriptor gameSaveDescriptor)
	{
		string path = gameSaveDescriptor.SourceFileName;
		if ((string.IsNullOrEmpty(path) || !File.Exists(path)) && gameSaveDescriptor.Source != null)
		{
			path = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.TempDirectory, string.Format("{0}.sav", gameSaveDescriptor.GUID));
			Directory.CreateDirectory(Cyrotor.Unity.Framework.Application.TempDirectory);
			File.WriteAllBytes(path, gameSaveDescriptor.Source);
			gameSaveDescriptor.SourceFileName = path;
		}

		if (string.IsNullOrEmpty(path) || !File.Exists(path))
		{
			throw new GameException(string.Format("The file of the save '{0}' is missing.", gameSaveDescriptor.Title));
		}

		return Archive.Open(path, ArchiveMode.Read);
	}

	private void OnCreateGameComplete(CreateGameCompleteEventArgs e)
	{
		if (this.CreateGameComplete != null)
		{
			this.CreateGameComplete(this, e);
		}
	}

	private void OnCreateGameProgressChange(float progress, string message)
	{
		if (this.CreateGameProgressChange != null)
		{
			this.CreateGameProgressChange(this, new CreateGameProgressChangeEventArgs(progress, message));
		}
	}

	private void OnGameChange(GameChangeAction action, IGame game)
	{
		if (this.GameChange != null)
		{
			this.GameChange(this, new GameChangeEventArgs(action, game));
		}
	}

	/// <summary>
	/// The player leaves the game with the session: the game is released, and its save is no longer
	/// the one the next game loads.
	/// </summary>
	private void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
	{
		switch (e.Action)
		{
		case SessionChangeAction.Closing:
		case SessionChangeAction.Terminating:
		case SessionChangeAction.Destroy:
			if (this.Game != null)
			{
				this.OnGameChange(GameChangeAction.GameLeave, this.Game);
				this.ReleaseGame();
				IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
				if (gameSerializationService != null)
				{
					gameSerializationService.GameSaveDescriptor = null;
				}
			}

			break;
		}
	}

	/// <summary>
	/// The game's settings for this run: graphics and gameplay display switches and debugging aids.
	/// </summary>
	public abstract class Preferences
	{
		static Preferences()
		{
			Preferences.GameGraphicSettings = new GameGraphicSettings();
			Preferences.GameplayGraphicOptions = new GameplayGraphicOptions();
		}

		protected Preferences()
		{
		}

		/// <summary>
		/// Shows the approval beside the fids that a world position would give a city.
		/// </summary>
		public static bool DisplayApprovalWithFids { get; set; }

		/// <summary>
		/// Shows whom the enemy units of a battle target.
		/// </summary>
		public static bool DisplayEnemyTargeting { get; set; }

		/// <summary>
		/// Battles go on without their targeting phases.
		/// </summary>
		public static bool EnableSkipBattleTargetingPhases { get; set; }

		/// <summary>
		/// Battles run one step at a time.
		/// </summary>
		public static bool EnableStepByStepBattle { get; set; }

		public static GameGraphicSettings GameGraphicSettings { get; private set; }

		public static GameplayGraphicOptions GameplayGraphicOptions { get; private set; }

		/// <summary>
		/// The quests log what their prerequisites and variables evaluate to.
		/// </summary>
		public static bool QuestVerboseMode { get; set; }
	}
}
