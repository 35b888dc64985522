using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Xml;

/// <summary>
/// Saves the game in progress and lists and reads the saves. A save is an archive holding, under
/// the application's folder, its descriptor (GameSaveDescriptor.xml) and the game (Game.xml: the
/// game's turn and settings, then its empires and the ancillaries that keep a state, each as it
/// writes itself), beside the maps of the world (those of the world's map, then those the atlas
/// writes for a save) and what the listeners of GameSaving add.
/// </summary>
public class GameSerializationManager : Manager, IService, IGameSerializationService
{
	public const string GameSaveDescriptorEntryName = "GameSaveDescriptor.xml";

	public const string GameSaveFileExtension = ".sav";

	/// <summary>
	/// The lobby data that a save keeps of its session.
	/// </summary>
	private static readonly string[] SessionLobbyDataKeys = new string[]
	{
		"name",
		"sbs",
		"NumberOfMajorFactions",
		"FactionRandomizationMode",
		"GameDifficulty",
		"GameSpeed",
		"MinorFactionDifficulty",
		"DumpingMethod",
		"TimedTurn",
		"TimedEncounter",
		"EndTurnTimer",
		"EndTurnTimerPerCity",
		"EndTurnTimerLastPlayer",
		"EncounterSpeedScaleFactor",
		"EncounterDeploymentTimer",
		"EncounterTargetingTimer",
		"GlobalEvent"
	};

	private static readonly System.Xml.Serialization.XmlSerializer DescriptorSerializer = new System.Xml.Serialization.XmlSerializer(typeof(GameSaveDescriptor));

	public GameSerializationManager()
	{
	}

	public event EventHandler<GameSavingEventArgs> GameSaving;

	/// <summary>
	/// The save of the game in progress (the one it was loaded from, or its last save), or the
	/// save to load next.
	/// </summary>
	public GameSaveDescriptor GameSaveDescriptor { get; set; }

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		Services.AddService<IGameSerializationService>(this);
	}

	/// <summary>
	/// The saves of the save folder, the most recent first; the autosaves only when asked.
	/// </summary>
	public IEnumerable<GameSaveDescriptor> GetListOfGameSaveDescritors(bool withAutoSave = true)
	{
		List<GameSaveDescriptor> gameSaveDescriptors = new List<GameSaveDescriptor>();
		string directory = Application.GameSaveDirectory;
		if (!Directory.Exists(directory))
		{
			return gameSaveDescriptors;
		}

		foreach (string fileName in Directory.GetFiles(directory, "*" + GameSerializationManager.GameSaveFileExtension))
		{
			GameSaveDescriptor gameSaveDescriptor;
			if (!this.TryExtractGameSaveDescriptorFromFile(fileName, out gameSaveDescriptor, false))
			{
				continue;
			}

			if (!withAutoSave && gameSaveDescriptor.Title == GameManager.AutoSaveFileName)
			{
				continue;
			}

			gameSaveDescriptors.Add(gameSaveDescriptor);
		}

		return gameSaveDescriptors.OrderByDescending((GameSaveDescriptor gameSaveDescriptor) => gameSaveDescriptor.DateTime).ToList();
	}

	public GameSaveDescriptor GetMostRecentGameSaveDescritor()
	{
		return this.GetListOfGameSaveDescritors(true).FirstOrDefault();
	}

	/// <summary>
	/// The number the next copy of that file gets: one more than the highest of the copies in the
	/// folder ("Name (1).sav", "Name (2).sav"...), 1 when there is none.
	/// </summary>
	public int ProcessIncremental(string path, string fileNameWithoutExtension)
	{
		int highest = 0;
		if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
		{
			return highest + 1;
		}

		Regex regex = new Regex("^" + Regex.Escape(fileNameWithoutExtension) + @" \((\d+)\)$", RegexOptions.IgnoreCase);
		foreach (string fileName in Directory.GetFiles(path, "*" + GameSerializationManager.GameSaveFileExtension))
		{
			Match match = regex.Match(System.IO.Path.GetFileNameWithoutExtension(fileName));
			int number;
			if (match.Success && int.TryParse(match.Groups[1].Value, out number) && number > highest)
			{
				highest = number;
			}
		}

		return highest + 1;
	}

	/// <summary>
	/// Saves the game in progress to the file and makes the save the current one. An incremental
	/// save keeps the file it replaces as the next numbered copy; a save in memory also keeps its
	/// bytes, and one in memory only writes no file.
	/// </summary>
	public IEnumerator SaveGameAsync(string title, string outputFilePath, GameSaveOptions gameSaveOptions = GameSaveOptions.None)
	{
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = (gameService != null) ? gameService.Game as global::Game : null;
		if (game == null)
		{
			throw new InvalidOperationException("There is no game to save.");
		}

		GameSaveDescriptor previous = this.GameSaveDescriptor;
		List<KeyValuePair<string, byte[]>> worldMaps = GameSerializationManager.ReadWorldMaps((previous != null) ? previous.SourceFileName : null);
		bool memoryOnly = (gameSaveOptions & GameSaveOptions.MemoryOnly) == GameSaveOptions.MemoryOnly;
		string fileName = memoryOnly ? System.IO.Path.Combine(Application.TempDirectory, string.Format("{0}{1}", Guid.NewGuid(), GameSerializationManager.GameSaveFileExtension)) : outputFilePath;
		Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(fileName)));
		if (!memoryOnly && (gameSaveOptions & GameSaveOptions.Incremental) != GameSaveOptions.None && File.Exists(fileName))
		{
			string directory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(fileName));
			string name = System.IO.Path.GetFileNameWithoutExtension(fileName);
			File.Move(fileName, System.IO.Path.Combine(directory, string.Format("{0} ({1}){2}", name, this.ProcessIncremental(directory, name), GameSerializationManager.GameSaveFileExtension)));
		}

		GameSaveDescriptor gameSaveDescriptor = new GameSaveDescriptor
		{
			Closed = (gameSaveOptions & GameSaveOptions.Closed) != GameSaveOptions.None,
			DateTime = DateTime.Now,
			GUID = (previous != null && previous.GUID != Guid.Empty) ? previous.GUID : Guid.NewGuid(),
			Reloads = (previous != null) ? previous.Reloads : 0,
			RuntimeModules = GameSerializationManager.GetRuntimeModuleNames(),
			Title = title,
			Turn = game.Turn,
			Version = Application.Version,
			GameSaveSessionDescriptor = GameSerializationManager.DescribeSession((previous != null) ? previous.GameSaveSessionDescriptor : null)
		};

		using (Archive archive = Archive.Open(fileName, ArchiveMode.Create))
		{
			foreach (KeyValuePair<string, byte[]> worldMap in worldMaps)
			{
				using (MemoryStream stream = new MemoryStream(worldMap.Value, false))
				{
					archive.Add(worldMap.Key, stream);
				}
			}

			if (game.World != null && game.World.Atlas != null)
			{
				game.World.Atlas.SaveGame(archive);
			}

			yield return null;
			using (MemoryStream stream = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(stream))
				{
					GameSerializationManager.WriteGame(writer, game, gameService as GameManager);
				}

				archive.Add(GameManager.GetEntryName(GameManager.GameEntryName), stream);
			}

			if (this.GameSaving != null)
			{
				this.GameSaving(this, new GameSavingEventArgs(archive));
			}

			using (MemoryStream stream = new MemoryStream())
			{
				GameSerializationManager.DescriptorSerializer.Serialize(stream, gameSaveDescriptor);
				archive.Add(GameManager.GetEntryName(GameSerializationManager.GameSaveDescriptorEntryName), stream);
			}

			archive.Close();
		}

		if ((gameSaveOptions & GameSaveOptions.Memory) != GameSaveOptions.None)
		{
			gameSaveDescriptor.Source = File.ReadAllBytes(fileName);
		}

		if (memoryOnly)
		{
			File.Delete(fileName);
		}
		else
		{
			gameSaveDescriptor.SourceFileName = fileName;
		}

		this.GameSaveDescriptor = gameSaveDescriptor;
		Diagnostics.Log("[Game] The game is saved ('{0}', turn {1}).", title, game.Turn);
	}

	/// <summary>
	/// Reads the descriptor of the save in the file; false when the file is no save.
	/// </summary>
	public bool TryExtractGameSaveDescriptorFromFile(string outputFilePath, out GameSaveDescriptor gameSaveDescriptor, bool makeCurrent = true)
	{
		gameSaveDescriptor = null;
		if (string.IsNullOrEmpty(outputFilePath) || !File.Exists(outputFilePath))
		{
			return false;
		}

		try
		{
			using (Archive archive = Archive.Open(outputFilePath, ArchiveMode.Read))
			{
				MemoryStream stream;
				if (!archive.TryGet(GameManager.GetEntryName(GameSerializationManager.GameSaveDescriptorEntryName), out stream))
				{
					return false;
				}

				using (stream)
				{
					gameSaveDescriptor = (GameSaveDescriptor)GameSerializationManager.DescriptorSerializer.Deserialize(stream);
				}
			}
		}
		catch (Exception exception)
		{
			Diagnostics.LogWarning("The file '{0}' is no save: {1}", outputFilePath, exception.Message);
			gameSaveDescriptor = null;
			return false;
		}

		gameSaveDescriptor.SourceFileName = outputFilePath;
		if (makeCurrent)
		{
			this.GameSaveDescriptor = gameSaveDescriptor;
		}

		return true;
	}

	/// <summary>
	/// The maps of the world's map (the save the game was loaded from, or the world generator's
	/// map), which the atlas does not write itself: read before the save replaces that file.
	/// </summary>
	private static List<KeyValuePair<string, byte[]>> ReadWorldMaps(string sourceFileName)
	{
		List<KeyValuePair<string, byte[]>> worldMaps = new List<KeyValuePair<string, byte[]>>();
		if (string.IsNullOrEmpty(sourceFileName))
		{
			sourceFileName = new WorldGeneratorConfiguration().OutputPath;
		}

		if (!File.Exists(sourceFileName))
		{
			return worldMaps;
		}

		using (Archive source = Archive.Open(sourceFileName, ArchiveMode.Read))
		using (ICSharpCode.SharpZipLib.Zip.ZipFile zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(sourceFileName))
		{
			foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in zipFile)
			{
				MemoryStream stream;
				if (entry.IsFile && entry.Name.StartsWith("Atlas/", StringComparison.Ordinal) && source.TryGet(entry.Name, out stream))
				{
					using (stream)
					{
						worldMaps.Add(new KeyValuePair<string, byte[]>(entry.Name, stream.ToArray()));
					}
				}
			}
		}

		return worldMaps;
	}

	private static GameSaveSessionDescriptor DescribeSession(GameSaveSessionDescriptor previous)
	{
		GameSaveSessionDescriptor gameSaveSessionDescriptor = new GameSaveSessionDescriptor();
		if (previous != null)
		{
			gameSaveSessionDescriptor.SessionMode = previous.SessionMode;
			gameSaveSessionDescriptor.LobbyData = previous.LobbyData;
			gameSaveSessionDescriptor.UserPresences = previous.UserPresences;
		}

		ISessionService sessionService = Services.GetService<ISessionService>();
		Cyrotor.Unity.Session.Session session = (sessionService != null) ? sessionService.Session : null;
		if (session == null)
		{
			return gameSaveSessionDescriptor;
		}

		gameSaveSessionDescriptor.SessionMode = session.SessionMode;
		List<string> keys = new List<string>(GameSerializationManager.SessionLobbyDataKeys);
		int count = session.GetLobbyData<int>("NumberOfMajorFactions", 0);
		for (int index = 0; index < count; index++)
		{
			keys.Add(string.Format("Faction{0}", index));
			keys.Add(string.Format("Empire{0}", index));
		}

		List<GameSaveSessionDescriptor.LobbyDataEntry> lobbyData = new List<GameSaveSessionDescriptor.LobbyDataEntry>();
		foreach (string key in keys)
		{
			object value = session.GetLobbyData(key);
			if (value != null)
			{
				lobbyData.Add(new GameSaveSessionDescriptor.LobbyDataEntry { Key = key, Value = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) });
			}
		}

		if (lobbyData.Count > 0)
		{
			gameSaveSessionDescriptor.LobbyData = lobbyData.ToArray();
		}

		return gameSaveSessionDescriptor;
	}

	private static string[] GetRuntimeModuleNames()
	{
		IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
		if (runtimeService == null || runtimeService.Runtime == null || runtimeService.Runtime.RuntimeModules == null)
		{
			return new string[0];
		}

		return runtimeService.Runtime.RuntimeModules.Select((RuntimeModule runtimeModule) => runtimeModule.Name.ToString()).ToArray();
	}

	/// <summary>
	/// Writes the game as GameManager reads it back: its turn, settings and world, its empires in
	/// their order, then the ancillaries that keep a state.
	/// </summary>
	private static void WriteGame(XmlWriter writer, global::Game game, GameManager gameManager)
	{
		writer.WriteStartElement("Game");
		writer.WriteAttributeString<int>("Turn", game.Turn);
		writer.WriteAttributeString("GameDifficulty", (string)game.GameDifficulty ?? string.Empty);
		writer.WriteAttributeString("GameSpeed", (string)game.GameSpeed ?? string.Empty);
		writer.WriteAttributeString("MinorFactionDifficulty", (string)game.MinorFactionDifficulty ?? string.Empty);
		writer.WriteAttributeString<int>("Seed", World.Seed);
		writer.WriteAttributeString<bool>("IsCyclicWorld", game.World != null && game.World.WorldParameters.IsCyclicWorld);
		writer.WriteStartElement("Empires");
		writer.WriteAttributeString<int>("Count", game.Empires.Length);
		for (int index = 0; index < game.Empires.Length; index++)
		{
			Cyrotor.Xml.Serialization.IXmlSerializable empire = game.Empires[index];
			writer.WriteElementSerializable<Cyrotor.Xml.Serialization.IXmlSerializable>(ref empire);
		}

		// The departments of each empire, in the empires' order: read back once every empire is initialized.
		for (int index = 0; index < game.Empires.Length; index++)
		{
			writer.WriteStartElement("Agencies");
			writer.WriteAttributeString<int>("Count", game.Empires[index].Agencies.Count());
			foreach (Cyrotor.Xml.Serialization.IXmlSerializable agency in game.Empires[index].Agencies.ToArray())
			{
				Cyrotor.Xml.Serialization.IXmlSerializable value = agency;
				writer.WriteElementSerializable<Cyrotor.Xml.Serialization.IXmlSerializable>(ref value);
			}

			writer.WriteEndElement();
		}

		writer.WriteEndElement();
		List<Cyrotor.Xml.Serialization.IXmlSerializable> ancillaries = (gameManager != null) ? gameManager.Ancillaries.OfType<Cyrotor.Xml.Serialization.IXmlSerializable>().ToList() : new List<Cyrotor.Xml.Serialization.IXmlSerializable>();
		writer.WriteStartElement("Ancillaries");
		writer.WriteAttributeString<int>("Count", ancillaries.Count);
		for (int index = 0; index < ancillaries.Count; index++)
		{
			Cyrotor.Xml.Serialization.IXmlSerializable ancillary = ancillaries[index];
			writer.WriteElementSerializable<Cyrotor.Xml.Serialization.IXmlSerializable>(ref ancillary);
		}

		writer.WriteEndElement();
		writer.WriteEndElement();
	}
}
