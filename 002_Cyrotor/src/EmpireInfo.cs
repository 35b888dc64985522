/*
 * Each EmpireInfo is built in two layers. Lobby data comes first and always applies. Then, only
 * when the game service holds a game whose empire array reaches this index, the live empire
 * overrides the color and the localized name, may mark the entry as the active player's, and
 * supplies the alliances. Out of a game, AlliedIndexList stays empty and the name and color come
 * from the faction and the palette. The victory string is shared by all empires and is filtered
 * per index.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// What the end of a game tells of one major empire, read from the session's lobby data (so that
/// it survives the game): its faction and color ("Faction{0}", "Color{0}"), its players ("Empire{0}",
/// their Steam IDs), whether it was eliminated ("Empire{0}Eliminated"), the victory conditions it
/// met (the "Victory" entry: "&amp;"-separated pairs of a condition's name and an empire's index),
/// and, while the game is there, the empires it was allied with.
/// </summary>
public class EmpireInfo
{
	public EmpireInfo()
	{
		// Both collections start empty, not null, so readers can enumerate them even when Read
		// finds nothing.
		this.AlliedIndexList = new List<int>();
		this.VictoryConditions = new VictoryCondition[0];
	}

	public int EmpireIndex { get; private set; }

	/// <summary>
	/// The empire's name in the game ("Empire#0"), under which the statistics keep its scores.
	/// </summary>
	public string EmpireName { get; private set; }

	public Faction Faction { get; private set; }

	public Color FactionColor { get; private set; }

	public string LocalizedName { get; private set; }

	/// <summary>
	/// The Steam IDs of the empire's players, separated as Cyrotor.String.Separators.
	/// </summary>
	public string Players { get; private set; }

	public bool EmpireEliminated { get; private set; }

	public bool IsActiveOrLocalPlayer { get; private set; }

	public VictoryCondition[] VictoryConditions { get; private set; }

	public List<int> AlliedIndexList { get; private set; }

	public static EmpireInfo Read(Cyrotor.Unity.Session.Session session, int empireIndex)
	{
		EmpireInfo empireInfo = new EmpireInfo();
		empireInfo.EmpireIndex = empireIndex;
		empireInfo.EmpireName = "Empire#" + empireIndex;
		empireInfo.Players = session.GetLobbyData<string>(string.Format("Empire{0}", empireIndex), null);
		empireInfo.EmpireEliminated = session.GetLobbyData<bool>(string.Format("Empire{0}Eliminated", empireIndex), false);
		empireInfo.Faction = Faction.Decode(session.GetLobbyData<string>(string.Format("Faction{0}", empireIndex), null));
		empireInfo.LocalizedName = (empireInfo.Faction != null) ? empireInfo.Faction.LocalizedName : empireInfo.EmpireName;
		// The index itself is the default color key. With no "Color3" entry, empire 3 takes
		// palette slot 3, wrapped by GetPaletteColor.
		empireInfo.FactionColor = EmpireInfo.GetPaletteColor(session.GetLobbyData<int>(string.Format("Color{0}", empireIndex), empireIndex));
		empireInfo.VictoryConditions = EmpireInfo.ReadVictoryConditions(session.GetLobbyData<string>(VictoryCondition.ReadOnlyVictory, null), empireIndex);
		// The local player is found by matching the current Steam user's ID against the separated
		// list of player IDs. Without a Steam user, this stays false unless the game check below
		// sets it.
		if (!string.IsNullOrEmpty(empireInfo.Players) && SteamAPI.SteamUser != null)
		{
			string localSteamId = SteamAPI.SteamUser.SteamID.ToString();
			empireInfo.IsActiveOrLocalPlayer = Array.IndexOf(empireInfo.Players.Split(Cyrotor.String.Separators), localSteamId) >= 0;
		}
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = (gameService != null) ? (gameService.Game as global::Game) : null;
		// Values here replace the lobby-derived color and name, because the live empire's may be
		// more current.
		if (game != null && game.Empires != null && empireIndex < game.Empires.Length)
		{
			global::Empire empire = game.Empires[empireIndex];
			empireInfo.FactionColor = empire.Color;
			empireInfo.LocalizedName = empire.LocalizedName;
			IPlayerControllerRepositoryService playerControllerRepositoryService = game.Services.GetService<IPlayerControllerRepositoryService>();
			// Even when the Steam ID did not match, the empire counts as the local player's if it
			// is the active controller's.
			if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.Empire == empire)
			{
				empireInfo.IsActiveOrLocalPlayer = true;
			}
			DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
			if (departmentOfForeignAffairs != null)
			{
				for (int index = 0; index < game.Empires.Length; index++)
				{
					// The empire itself and non-major empires (minor and others) are never counted
					// as allies.
					if (index == empireIndex || !(game.Empires[index] is MajorEmpire))
					{
						continue;
					}
					DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(game.Empires[index]);
					// An alliance is recognized only by the relation state's name being the
					// Alliance name. Any other state, or a missing relation, is skipped.
					if (diplomaticRelation != null && diplomaticRelation.State != null && diplomaticRelation.State.Name == DiplomaticRelationState.Names.Alliance)
					{
						empireInfo.AlliedIndexList.Add(index);
					}
				}
			}
		}
		return empireInfo;
	}

	private static VictoryCondition[] ReadVictoryConditions(string victory, int empireIndex)
	{
		List<VictoryCondition> victoryConditions = new List<VictoryCondition>();
		if (string.IsNullOrEmpty(victory))
		{
			return victoryConditions.ToArray();
		}
		IDatabase<VictoryCondition> database = Databases.GetDatabase<VictoryCondition>(false);
		// Entries are separated by '&', and each entry is split on Cyrotor.String.Separators into
		// a condition name and an empire index.
		string[] entries = victory.Split(new char[]
		{
			'&'
		}, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < entries.Length; i++)
		{
			string[] parts = entries[i].Split(Cyrotor.String.Separators, StringSplitOptions.RemoveEmptyEntries);
			int index;
			VictoryCondition victoryCondition;
			// Entries with fewer than two parts, an index that does not parse, another empire's
			// index, or a name unknown to the database are silently skipped. So for empire 2, an
			// entry naming empire 3 adds nothing.
			if (parts.Length > 1 && int.TryParse(parts[1], out index) && index == empireIndex && database != null && database.TryGetValue(parts[0], out victoryCondition))
			{
				victoryConditions.Add(victoryCondition);
			}
		}
		return victoryConditions.ToArray();
	}

	private static Color GetPaletteColor(int colorIndex)
	{
		IDatabase<Palette> database = Databases.GetDatabase<Palette>(false);
		if (database != null)
		{
			foreach (Palette palette in database)
			{
				if (palette.Colors != null && palette.Colors.Length > 0)
				{
					// The first palette with colors decides, and the index wraps around its
					// length. With 4 colors, index 9 gives slot 1, and index -5 gives Math.Abs(-5)
					// % 4 = slot 1.
					return palette.Colors[Math.Abs(colorIndex) % palette.Colors.Length];
				}
			}
		}
		// White is returned when there is no palette database or no palette has any color.
		return Color.white;
	}
}
