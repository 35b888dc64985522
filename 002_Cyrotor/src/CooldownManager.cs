/*
 * Tracks cooldowns per entity, measured in game turns, and offers them as
 * ICooldownManagementService once BindServices registers it. AddCooldown stamps each entry with
 * the current game turn. OnBeginTurn later drops entries whose start turn plus duration has been
 * reached, and TryGetCooldown looks an entry up by GUID. The list and the last-checked turn go
 * through WriteXml and ReadXml, so expiry resumes from a saved game.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;

public class CooldownManager : GameAncillary, IXmlSerializable, IService, ICooldownManagementService
{
	/// <summary>
	/// AddCooldown removes an earlier entry for the same GUID before adding, so it never creates
	/// duplicates.
	/// </summary>
	private List<Cooldown> cooldowns = new List<Cooldown>();

	public CooldownManager()
	{
		// Starting at -1 keeps the first OnBeginTurn call, on turn 0 or later, from being skipped.
		TurnWhenCooldownsWereLastChecked = -1;
	}

	void ICooldownManagementService.AddCooldown(GameEntityGUID gameEntityGUID, float duration)
	{
		// A zero or negative duration is ignored and leaves any existing entry untouched.
		if (duration > 0f)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Diagnostics.Assert(gameService != null);
			Diagnostics.Assert(gameService.Game != null);
			// A new cooldown replaces the old one and restarts from the current turn rather than
			// extending it.
			for (int i = 0; i < cooldowns.Count; i++)
			{
				if (cooldowns[i].GameEntityGUID == gameEntityGUID)
				{
					cooldowns.RemoveAt(i);
					break;
				}
			}
			Cooldown item = new Cooldown
			{
				GameEntityGUID = gameEntityGUID,
				TurnWhenStarted = ((Game)gameService.Game).Turn,
				Duration = duration
			};
			cooldowns.Add(item);
		}
	}

	void ICooldownManagementService.RemoveCooldown(GameEntityGUID gameEntityGUID)
	{
		for (int i = 0; i < cooldowns.Count; i++)
		{
			if (cooldowns[i].GameEntityGUID == gameEntityGUID)
			{
				cooldowns.RemoveAt(i);
			}
		}
	}

	bool ICooldownManagementService.TryGetCooldown(GameEntityGUID gameEntityGUID, out Cooldown cooldown)
	{
		for (int i = 0; i < cooldowns.Count; i++)
		{
			if (cooldowns[i].GameEntityGUID == gameEntityGUID)
			{
				cooldown = cooldowns[i];
				return true;
			}
		}
		// On a miss the caller gets the default Cooldown and false.
		cooldown = default(Cooldown);
		return false;
	}

	public virtual void ReadXml(XmlReader reader)
	{
		// Root attributes must be read before ReadStartElement moves past the root element.
		TurnWhenCooldownsWereLastChecked = reader.GetAttribute<int>("TurnWhenCooldownsWereLastChecked");
		int version = reader.ReadVersionAttribute();
		reader.ReadStartElement();
		cooldowns.Clear();
		// Count comes from the Cooldowns element before entering it and sets how many entries are
		// read.
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Cooldowns");
		for (int i = 0; i < count; i++)
		{
			Cooldown item = default(Cooldown);
			item.Duration = reader.GetAttribute<float>("Duration");
			item.GameEntityGUID = (GameEntityGUID)reader.GetAttribute<ulong>("GameEntityGUID");
			item.TurnWhenStarted = reader.GetAttribute<int>("TurnWhenStarted");
			cooldowns.Add(item);
			reader.Skip("Cooldown");
		}
		reader.ReadEndElement("Cooldowns");
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("AssemblyQualifiedName", GetType().AssemblyQualifiedName);
		writer.WriteAttributeString("TurnWhenCooldownsWereLastChecked", TurnWhenCooldownsWereLastChecked);
		int version = writer.WriteVersionAttribute(2);
		writer.WriteStartElement("Cooldowns");
		writer.WriteAttributeString("Count", cooldowns.Count);
		for (int i = 0; i < cooldowns.Count; i++)
		{
			writer.WriteStartElement("Cooldown");
			writer.WriteAttributeString("Duration", cooldowns[i].Duration);
			writer.WriteAttributeString("GameEntityGUID", (ulong)cooldowns[i].GameEntityGUID);
			writer.WriteAttributeString("TurnWhenStarted", cooldowns[i].TurnWhenStarted);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	private int TurnWhenCooldownsWereLastChecked { get; set; }

	/// <summary>
	/// Repeated calls on the same or an earlier turn return early, so expiry runs at most once per
	/// turn.
	/// </summary>
	public void OnBeginTurn()
	{
		if (this.Game.Turn <= TurnWhenCooldownsWereLastChecked)
		{
			return;
		}
		TurnWhenCooldownsWereLastChecked = this.Game.Turn;
		// Walking backwards keeps RemoveAt from shifting unvisited entries. For example, start 5
		// with duration 2.5 survives turn 7 (7.5 > 7) and goes at turn 8.
		for (int index = cooldowns.Count - 1; index >= 0; index--)
		{
			Cooldown cooldown = cooldowns[index];
			if (cooldown.TurnWhenStarted + cooldowns[index].Duration <= this.Game.Turn)
			{
				cooldowns.RemoveAt(index);
			}
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService((ICooldownManagementService)this);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
	}

	protected override void Releasing()
	{
		base.Releasing();
	}
}
