using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Session;

/// <summary>
/// What a saved game keeps of its session: the session mode, the lobby data of the session (as
/// text, e.g. "sbs", the contents the server shared) and which lobby members were there at which
/// turns (the server tracks them at the beginning of each turn).
/// </summary>
public class GameSaveSessionDescriptor
{
	public GameSaveSessionDescriptor()
	{
		this.SessionMode = SessionMode.Single;
		this.LobbyData = new LobbyDataEntry[0];
		this.UserPresences = new UserPresence[0];
	}

	[XmlElement("LobbyData")]
	public LobbyDataEntry[] LobbyData { get; set; }

	[XmlAttribute]
	public SessionMode SessionMode { get; set; }

	[XmlElement("UserPresence")]
	public UserPresence[] UserPresences { get; set; }

	/// <summary>
	/// The lobby value of that key, read as a T; the default value when there is none or it can't
	/// be read.
	/// </summary>
	public T GetLobbyData<T>(StaticString key, T defaultValue)
	{
		if (this.LobbyData == null || StaticString.IsNullOrEmpty(key))
		{
			return defaultValue;
		}

		string name = key.ToString();
		for (int index = 0; index < this.LobbyData.Length; index++)
		{
			if (this.LobbyData[index] == null || this.LobbyData[index].Key != name)
			{
				continue;
			}

			string value = this.LobbyData[index].Value;
			if (value == null)
			{
				return defaultValue;
			}

			try
			{
				TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
				return (T)converter.ConvertFromString(null, CultureInfo.InvariantCulture, value);
			}
			catch (Exception exception)
			{
				Diagnostics.LogWarning("The lobby data '{0}' of the save ('{1}') is no {2}: {3}", name, value, typeof(T).Name, exception.Message);
				return defaultValue;
			}
		}

		return defaultValue;
	}

	/// <summary>
	/// Records the session's mode and, for each lobby member (or the local player when the session
	/// has no lobby), that it was there at this turn: its first and last turns and how many turns it
	/// was seen.
	/// </summary>
	public void TrackUserPresence(global::Game game, global::Session session, int turn)
	{
		if (session == null)
		{
			throw new ArgumentNullException("session");
		}

		this.SessionMode = session.SessionMode;
		SteamID[] members = session.GetLobbyMembers();
		List<UserPresence> presences = new List<UserPresence>(this.UserPresences ?? new UserPresence[0]);
		if (members == null || members.Length == 0)
		{
			members = new SteamID[] { global::Session.LocalGameServerSteamID };
		}

		for (int index = 0; index < members.Length; index++)
		{
			if (members[index] == null)
			{
				continue;
			}

			ulong steamID = (ulong)members[index];
			UserPresence presence = presences.Find((UserPresence match) => match.SteamID == steamID);
			if (presence == null)
			{
				presence = new UserPresence
				{
					SteamID = steamID,
					FirstTurn = turn,
					LastTurn = turn,
					TurnCount = 1
				};
				presences.Add(presence);
				continue;
			}

			if (presence.LastTurn != turn)
			{
				presence.LastTurn = turn;
				presence.TurnCount++;
			}
		}

		this.UserPresences = presences.ToArray();
	}

	public class LobbyDataEntry
	{
		[XmlAttribute]
		public string Key { get; set; }

		[XmlText]
		public string Value { get; set; }
	}

	public class UserPresence
	{
		[XmlAttribute]
		public int FirstTurn { get; set; }

		[XmlAttribute]
		public int LastTurn { get; set; }

		[XmlAttribute]
		public ulong SteamID { get; set; }

		[XmlAttribute]
		public int TurnCount { get; set; }
	}
}
