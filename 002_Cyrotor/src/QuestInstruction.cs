/*
 * Base type for quest instructions that has no behaviour of its own. Its binary serialization
 * writes and reads nothing, and Execute returns false. CanPushInstruction refuses while the game's
 * current state is of a type listed in nonPushableGameState.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Interop;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Quest;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class QuestInstruction : IBinarySerializable
{
	#region Fields

	/// <summary>
	/// Holds assembly-qualified type names of game states. The list starts empty, so by default
	/// every state allows pushing.
	/// </summary>
	protected List<StaticString> nonPushableGameState;

	#endregion

	#region Constructors

	protected QuestInstruction()
	{
		this.nonPushableGameState = new List<StaticString>();
		this.CanBeBypassOnDelay = true;
		this.MustBeDelayed = false;
	}

	#endregion

	#region Properties

	public bool CanBeBypassOnDelay
	{
		get;
		protected set;
	}

	public bool MustBeDelayed
	{
		get;
		protected set;
	}

	#endregion

	#region Serializable properties
	public virtual void Deserialize(BinaryReader reader)
	{
	}

	public virtual void Serialize(BinaryWriter writer)
	{
	}
	#endregion

	#region Methods

	/// <summary>
	/// Execute the instruction
	/// </summary>
	/// <returns>Whether the quest engine should continue or not</returns>
	public virtual bool Execute(Quest quest)
	{
		return false;
	}

	public virtual bool CanPushInstruction(IGameInterface gameInterface)
	{
		// The current state is matched by its type's assembly-qualified name, so entries must be
		// stored in exactly that form.
		StaticString currentState = (gameInterface.CurrentState.GetType().AssemblyQualifiedName);

		return !this.nonPushableGameState.Contains(currentState);
	}

	#endregion
}
