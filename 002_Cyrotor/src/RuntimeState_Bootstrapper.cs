/*
 * Startup state that loads custom factions from XML files and waits for the GUI to be ready,
 * stepping that work as a coroutine from Run, then picks the next state. A save named on the
 * command line leads to the lobby, pending lobby data also leads to the lobby, otherwise the
 * trailer plays when DownloadableContent12 is activated, or else the out-game state follows.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Serialization;

public class RuntimeState_Bootstrapper : RuntimeState
{
	private Coroutine coroutine;

	public int DatabaseRevision { get; private set; }

	/// <summary>
	/// Skips base.Begin, so the Steam invite and join handlers are not attached in this state.
	/// </summary>
	public override void Begin(params object[] parameters)
	{
		DatabaseRevision = Databases.CurrentRevision;
		Databases.Commit();
		coroutine = Coroutine.StartCoroutine(RunAsync());
	}

	public override void Run()
	{
		base.Run();
		// The coroutine is cleared once it finishes, so the transition choice below runs on one
		// Run call only.
		if (coroutine != null)
		{
			coroutine.Run();
			if (!coroutine.IsFinished)
			{
				return;
			}
			coroutine = null;
			IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
			if (!string.IsNullOrEmpty(Application.CommandLineArguments.LoadGame))
			{
				string saveTitle = Application.CommandLineArguments.LoadGame;
				// Strips one pair of surrounding quotes, so "My Save" becomes My Save.
				if (saveTitle.StartsWith("\"") && saveTitle.EndsWith("\""))
				{
					saveTitle = saveTitle.Substring(1, saveTitle.Length - 2);
				}
				// Cleared before the lookup, so the load is tried only once even if no save
				// matches.
				Application.CommandLineArguments.LoadGame = null;
				IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
				if (gameSerializationService != null)
				{
					// Titles match case-insensitively and the first hit wins; with no match,
					// control falls through to the lobby-data and trailer checks.
					GameSaveDescriptor gameSaveDescriptor = gameSerializationService.GetListOfGameSaveDescritors(false).FirstOrDefault((GameSaveDescriptor iterator) => string.Compare(iterator.Title, saveTitle, ignoreCase: true) == 0);
					if (gameSaveDescriptor != null)
					{
						runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), gameSaveDescriptor);
						return;
					}
				}
			}
			if (RuntimeManager.LobbyData != null)
			{
				runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), RuntimeManager.LobbyData);
				RuntimeManager.LobbyData = null;
			}
			else
			{
				IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
				bool playTrailer = false;
				if (downloadableContentService != null)
				{
					DownloadableContentAccessibility accessibility = downloadableContentService.GetAccessibility(DownloadableContent12.ReadOnlyName);
					// The Activated flag itself must be set; other accessibility flags alone do
					// not start the trailer.
					playTrailer = (accessibility & DownloadableContentAccessibility.Activated) == DownloadableContentAccessibility.Activated;
				}
				if (playTrailer)
				{
					runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_DownloadableContent12Trailer));
				}
				else
				{
					runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
				}
			}
		}
	}

	protected IEnumerator RunAsync()
	{
		yield return LoadCustomFactions();
		yield return LoadGui();
	}

	private IEnumerator LoadCustomFactions()
	{
		string resourcePath = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.GameDirectory, "Custom Factions");
		DirectoryInfo directoryInfo = new DirectoryInfo(resourcePath);
		if (!directoryInfo.Exists)
		{
			yield break;
		}
		// Only top-level .xml files are read; subfolders are ignored.
		FileInfo[] files = directoryInfo.GetFiles("*.xml", SearchOption.TopDirectoryOnly);
		if (files != null)
		{
			IDatabase<Faction> propertyDatabaseFaction = Databases.GetDatabase<Faction>(true);
			ISerializationService serializationService = Services.GetService<ISerializationService>();
			if (serializationService != null)
			{
				XmlSerializer serializer = serializationService.GetXmlSerializer<Faction>();
				for (int i = 0; i < files.Length; i++)
				{
					// An exception from one file is caught and ignored, so the remaining files
					// still load.
					try
					{
						using (Stream stream = files[i].OpenRead())
						{
							// A null XmlResolver keeps the reader from resolving external
							// resources while parsing.
							Faction customFaction = serializer.Deserialize(XmlReader.Create(stream, new XmlReaderSettings { XmlResolver = null })) as Faction;
							if (customFaction != null)
							{
								int remainingPoints;
								// A negative remaining-points value still counts as valid; it is
								// only logged as partially valid.
								if (!Faction.IsValidCustomFaction(customFaction, out remainingPoints))
								{
									continue;
								}
								if (remainingPoints < 0)
								{
									Diagnostics.LogWarning("Custom faction is partially valid (faction: '{0}', remaining points: {1}).", customFaction.LocalizedName, remainingPoints);
								}
								customFaction.FileName = files[i].FullName;
								propertyDatabaseFaction.Add(customFaction);
							}
						}
					}
					catch
					{
					}
					// Yields once per file to spread loading over frames; continue skips this
					// yield for an invalid faction.
					yield return null;
				}
			}
		}
	}

	private IEnumerator LoadGui()
	{
		// Each wait yields a frame: first until AgeManager is initialized, then until the GUI
		// service exists, then until its scene is loaded or unloading.
		while (AgeManager.Instance == null || !AgeManager.Instance.IsInitialized)
		{
			yield return null;
		}
		IGuiService serviceInstance = Services.GetService<IGuiService>();
		while (serviceInstance == null)
		{
			yield return null;
			serviceInstance = Services.GetService<IGuiService>();
		}
		while (serviceInstance.LastGuiSceneState != GuiSceneStateChangedEventArgs.GuiSceneState.Loaded && serviceInstance.LastGuiSceneState != GuiSceneStateChangedEventArgs.GuiSceneState.Unloading)
		{
			yield return null;
		}
		GuiTooltipManager guiTooltipManager = Services.GetService<IGuiTooltipService>() as GuiTooltipManager;
		if (guiTooltipManager != null)
		{
			// Reads the private loading field by reflection and waits until it is null; if the
			// field is not found, there is no wait.
			FieldInfo field = typeof(GuiTooltipManager).GetField("loading", BindingFlags.Instance | BindingFlags.NonPublic);
			if (field != null)
			{
				while (field.GetValue(guiTooltipManager) != null)
				{
					yield return null;
				}
			}
		}
	}
}
