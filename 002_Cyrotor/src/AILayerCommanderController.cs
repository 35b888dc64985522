using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// A layer that leads commanders. Each turn it drops the commanders whose mission is finished and
/// lets GenerateNewCommander create the ones it lacks (CheckCommanders pass), then brings every
/// commander's objective and missions up to date (RefreshCommanders pass). Its commanders are saved
/// with it: each is created from its element's name, bound to the entity's player and empire and
/// initialized before it reads itself.
/// </summary>
public abstract class AILayerCommanderController : AILayer
{
	protected List<AICommander> aiCommanders = new List<AICommander>();

	protected AILayerCommanderController(string name)
	{
		this.Name = name;
	}

	public ReadOnlyCollection<AICommander> AICommanders
	{
		get
		{
			return this.aiCommanders.AsReadOnly();
		}
	}

	/// <summary>
	/// The name of the layer, which prefixes the names of the passes it registers.
	/// </summary>
	public string Name { get; private set; }

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		base.AIEntity.RegisterPass(AIEntity.Passes.CheckCommanders.ToString(), this.Name + "_CheckCommanders", new AIEntity.AIAction(this.CheckCommanders), this, new StaticString[0]);
		base.AIEntity.RegisterPass(AIEntity.Passes.RefreshCommanders.ToString(), this.Name + "_RefreshCommanders", new AIEntity.AIAction(this.RefreshCommanders), this, new StaticString[0]);
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		for (int index = 0; index < this.aiCommanders.Count; index++)
		{
			this.aiCommanders[index].Load();
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		if (!reader.IsStartElement("Commanders"))
		{
			return;
		}

		int count = reader.GetAttribute<int>("Count");
		if (count == 0 || reader.IsEmptyElement())
		{
			reader.Skip();
			return;
		}

		reader.ReadStartElement("Commanders");
		for (int index = 0; index < count; index++)
		{
			string typeName = System.Xml.XmlConvert.DecodeName(reader.LocalName);
			Type type = typeof(AICommander).Assembly.GetType(typeName, false);
			if (type == null || type.IsAbstract || !typeof(AICommander).IsAssignableFrom(type))
			{
				Diagnostics.LogWarning("No commander of type '{0}', the xml node has been skipped.", typeName);
				reader.Skip();
				continue;
			}

			AICommander commander = (AICommander)Activator.CreateInstance(type, true);
			commander.AIPlayer = base.AIEntity.AIPlayer;
			commander.Empire = base.AIEntity.Empire;
			commander.Initialize();
			reader.ReadElementSerializable<AICommander>(ref commander);
			this.aiCommanders.Add(commander);
		}

		reader.ReadEndElement();
	}

	public override void Release()
	{
		for (int index = 0; index < this.aiCommanders.Count; index++)
		{
			this.aiCommanders[index].Release();
		}

		this.aiCommanders.Clear();
		base.Release();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("Commanders");
		writer.WriteAttributeString<int>("Count", this.aiCommanders.Count);
		for (int index = 0; index < this.aiCommanders.Count; index++)
		{
			IXmlSerializable commander = this.aiCommanders[index];
			writer.WriteElementSerializable<IXmlSerializable>(ref commander);
		}

		writer.WriteEndElement();
	}

	/// <summary>
	/// Takes a new commander in: it is initialized and given its first missions.
	/// </summary>
	protected void AddCommander(AICommander commander)
	{
		if (commander == null || this.aiCommanders.Contains(commander))
		{
			return;
		}

		this.aiCommanders.Add(commander);
		commander.Initialize();
		commander.PopulateMission();
		commander.PromoteMission();
	}

	/// <summary>
	/// Drops the commanders whose mission is finished, then creates the ones that are lacking.
	/// </summary>
	protected virtual void CheckCommanders(StaticString context, StaticString pass)
	{
		for (int index = this.aiCommanders.Count - 1; index >= 0; index--)
		{
			if (this.aiCommanders[index].IsMissionFinished(false))
			{
				this.RemoveCommander(this.aiCommanders[index]);
			}
		}

		this.GenerateNewCommander();
	}

	/// <summary>
	/// Creates the commanders the layer needs this turn; the overrides call the base first.
	/// </summary>
	protected virtual void GenerateNewCommander()
	{
	}

	/// <summary>
	/// Brings each commander's objective, then its missions, up to date.
	/// </summary>
	protected virtual void RefreshCommanders(StaticString context, StaticString pass)
	{
		for (int index = 0; index < this.aiCommanders.Count; index++)
		{
			this.aiCommanders[index].RefreshObjective();
			this.aiCommanders[index].RefreshMission();
		}
	}

	/// <summary>
	/// Releases a commander, with its missions, and drops it.
	/// </summary>
	protected void RemoveCommander(AICommander commander)
	{
		if (commander != null && this.aiCommanders.Remove(commander))
		{
			commander.Release();
		}
	}
}
