using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department that moves the empire's armies along their paths, turn after turn.
/// It holds one go-to instruction a moving army; each update a standing instruction starts its
/// next leg (posting the move of that leg), a leg whose arrival time is reached ends, and a
/// finished or cancelled instruction is dropped. Each new turn the instructions still pending go
/// on.
/// </summary>
public partial class DepartmentOfTransportation : Agency, IXmlSerializable
{
	private readonly List<ArmyGoToInstruction> armiesWithPendingGoToInstructions = new List<ArmyGoToInstruction>();

	public DepartmentOfTransportation(global::Empire empire) : base(empire)
	{
	}

	/// <summary>
	/// The go-to instructions of the armies still on their way, one an army.
	/// </summary>
	public List<ArmyGoToInstruction> ArmiesWithPendingGoToInstructions
	{
		get
		{
			return this.armiesWithPendingGoToInstructions;
		}
	}

	/// <summary>
	/// Gives the army the instruction to walk the path (replacing the one it had, which is
	/// cancelled silently).
	/// </summary>
	public void AddGoToInstruction(ArmyGoToInstruction instruction, WorldPath worldPath)
	{
		if (instruction == null)
		{
			throw new ArgumentNullException("instruction");
		}
		this.RemoveGoToInstruction(instruction.ArmyGUID, true);
		instruction.Reset(worldPath);
		this.armiesWithPendingGoToInstructions.Add(instruction);
	}

	/// <summary>
	/// Stops the army's journey, if it has one; false when it had none.
	/// </summary>
	public bool RemoveGoToInstruction(GameEntityGUID armyGuid, bool silent)
	{
		ArmyGoToInstruction instruction = this.armiesWithPendingGoToInstructions.Find((ArmyGoToInstruction match) => match.ArmyGUID == armyGuid);
		if (instruction == null)
		{
			return false;
		}
		this.armiesWithPendingGoToInstructions.Remove(instruction);
		instruction.Cancel(silent);
		return true;
	}

	/// <summary>
	/// Moves the instructions on at that game time: ends the legs that arrived, drops the
	/// finished and cancelled instructions, starts the next leg of the standing ones.
	/// </summary>
	public void UpdateGoToInstructions(double time)
	{
		foreach (ArmyGoToInstruction instruction in this.armiesWithPendingGoToInstructions.ToArray())
		{
			if (instruction.IsMoving)
			{
				instruction.CompleteLeg(time);
			}
			if (instruction.IsMoveCancelled || instruction.IsFinished || instruction.Army == null)
			{
				this.armiesWithPendingGoToInstructions.Remove(instruction);
				continue;
			}
			if (!instruction.IsMoving && instruction.StartNextLeg(time))
			{
				this.PostMove(instruction);
			}
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.armiesWithPendingGoToInstructions.Clear();
		if (reader.IsStartElement("ArmiesWithPendingGoToInstructions"))
		{
			int count = reader.GetAttribute<int>("Count");
			reader.ReadStartElement("ArmiesWithPendingGoToInstructions");
			for (int index = 0; index < count; index++)
			{
				ArmyGoToInstruction instruction = null;
				reader.ReadElementSerializable<ArmyGoToInstruction>(ref instruction);
				if (instruction != null)
				{
					this.armiesWithPendingGoToInstructions.Add(instruction);
				}
			}
			reader.ReadEndElement("ArmiesWithPendingGoToInstructions");
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("ArmiesWithPendingGoToInstructions");
		writer.WriteAttributeString<int>("Count", this.armiesWithPendingGoToInstructions.Count);
		for (int index = 0; index < this.armiesWithPendingGoToInstructions.Count; index++)
		{
			ArmyGoToInstruction instruction = this.armiesWithPendingGoToInstructions[index];
			writer.WriteElementSerializable<ArmyGoToInstruction>(ref instruction);
		}
		writer.WriteEndElement();
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "ContinueGoToInstructions", new Cyrotor.Unity.Game.Empire.PassDelegate(this.GameClientState_Turn_Begin_ContinueGoToInstructions));
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.armiesWithPendingGoToInstructions.Clear();
	}

	private IEnumerator GameClientState_Turn_Begin_ContinueGoToInstructions(string context, string name)
	{
		this.UpdateGoToInstructions(global::Game.Time);
		yield break;
	}

	/// <summary>
	/// Posts the move of the leg just started, through the empire's server.
	/// </summary>
	private void PostMove(ArmyGoToInstruction instruction)
	{
		global::Empire empire = base.Empire as global::Empire;
		if (empire == null || empire.PlayerControllers.Server == null)
		{
			return;
		}
		empire.PlayerControllers.Server.PostOrder(new OrderMoveTo(empire.Index, instruction));
	}
}
