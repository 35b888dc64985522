/*
 * Sends a quest's GUID together with a list of quest instructions of varying concrete types. Pack
 * writes each instruction's runtime type name ahead of its own Serialize output. Unpack uses that
 * name to create an uninitialized instance of the type, which then reads its own data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class OrderUpdateQuest : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderUpdateQuest");

	#endregion

	#region Constructor

    public OrderUpdateQuest(Quest quest, IEnumerable<QuestInstruction> questInstructions)
	{
		if (quest == null)
			throw new ArgumentNullException("quest");

		if (questInstructions == null)
			throw new ArgumentNullException("questInstructions");

		// The quest GUID is asserted to be valid, and the instruction sequence is copied into an
		// array once, here.
		Diagnostics.Assert(quest.GUID.IsValid);

		this.QuestGUID = quest.GUID;
	    this.QuestInstructions = questInstructions.ToArray();
	}

	#endregion

	#region Properties

	public override StaticString Path
	{
		get
		{
			return OrderUpdateQuest.AuthenticationPath;
		}
	}

	[Flow(Order.Control.Empire)]
	public GameEntityGUID QuestGUID { get; set; }

	[Flow(Order.Control.Empire)]
    public QuestInstruction[] QuestInstructions { get; set; }

	#endregion

	#region Methods

    public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((UInt64)QuestGUID);
	    // A null instruction array is sent as a zero count and comes back as an empty array.
	    if (this.QuestInstructions != null)
	    {
			writer.Write(QuestInstructions.Length);
            for (int i = 0; i < QuestInstructions.Length; i++)
			{
				writer.Write(QuestInstructions[i].GetType().FullName);
				QuestInstructions[i].Serialize(writer);
			}
		}
		else
		{
			writer.Write(0);
		}
	}

    public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.QuestGUID = (GameEntityGUID) reader.ReadUInt64();
        
		int count = reader.ReadInt32();
        List<QuestInstruction> questInstructions = new List<QuestInstruction>();
		for (int i = 0; i < count; i++)
		{
			string s = reader.ReadString();
			try
			{
				Type type = Type.GetType(s);
				if (type != null && typeof(QuestInstruction).IsAssignableFrom(type))
				{
					// GetUninitializedObject runs no constructor, so Deserialize must restore
					// every field an instruction needs.
					QuestInstruction questInstruction = FormatterServices.GetUninitializedObject(type) as QuestInstruction;
					if (questInstruction != null)
					{
						questInstruction.Deserialize(reader);
                        // Only instructions whose type resolves and derives from QuestInstruction
                        // are added, so the final array can be shorter than the count that was
                        // read.
                        questInstructions.Add(questInstruction);
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and then rethrown, which ends the Unpack.
				Diagnostics.Log(ex.Message);
				throw;
			}
		}

		this.QuestInstructions = questInstructions.ToArray();
	}

	#endregion
}
