/*
 * A unit instruction recording that a simulation descriptor was added to or removed from a unit,
 * with a flag for silent application. Because it implements IReportSimulationInstruction,
 * RoundReportSimulation keeps it. Pack writes the GUID, the silent flag, the descriptor reference
 * as text and the action as a byte. Unpack reads them in that order and rebuilds the reference
 * from its text.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public class SimulationDescriptorChangeInstruction : IReportInstruction, IReportSimulationInstruction, IUnitReportInstruction
{
	public enum Action
	{
		Add,
		Remove
	}
	public SimulationDescriptorReference DescriptorReference
	{
		get;
		set;
	}
	public SimulationDescriptorChangeInstruction.Action InstructionAction
	{
		get;
		set;
	}
	public bool SilentInstruction
	{
		get;
		set;
	}
	public GameEntityGUID UnitGUID
	{
		get;
		private set;
	}
	public SimulationDescriptorChangeInstruction(GameEntityGUID unit, bool silent)
	{
		this.UnitGUID = unit;
		this.SilentInstruction = silent;
	}
	public void Pack(System.IO.BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new System.ArgumentNullException("writer");
		}
		writer.Write((ulong)this.UnitGUID);
		writer.Write(this.SilentInstruction);
		writer.Write(this.DescriptorReference.ToString());
		// By default enum numbering Add is 0 and Remove is 1, so reordering the enum changes the
		// meaning of packed data.
		writer.Write((byte)this.InstructionAction);
	}
	public override string ToString()
	{
		// Placeholder {3} is the unit GUID and {1} the descriptor, so the text reads type, unit,
		// action, then descriptor.
		return string.Format("{0} on unit {3}: {2} DescriptorReference={1}.", new object[]
		{
			base.GetType(),
			this.DescriptorReference,
			this.InstructionAction,
			this.UnitGUID
		});
	}
	public void Unpack(System.IO.BinaryReader reader)
	{
		if (reader == null)
		{
			throw new System.ArgumentNullException("reader");
		}
		this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
		this.SilentInstruction = reader.ReadBoolean();
		this.DescriptorReference = new SimulationDescriptorReference(reader.ReadString());
		this.InstructionAction = (SimulationDescriptorChangeInstruction.Action)reader.ReadByte();
	}
}
