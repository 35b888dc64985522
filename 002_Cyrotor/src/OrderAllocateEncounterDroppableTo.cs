/*
 * Carries an encounter's GUID, a set of empire indexes and, for each empire, a list of droppables,
 * and converts them to and from a binary stream. Pack and Unpack must handle the fields in the
 * same order. Each droppable is written as its runtime type's full name, followed by its own
 * Serialize output. Unpack uses that name to build an instance of the matching type before calling
 * Deserialize on it.
 */
using System;
using Cyrotor;
using System.IO;
using Cyrotor.IO;
using Cyrotor.Unity.Game.Orders;

public class OrderAllocateEncounterDroppableTo : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderAllocateEncounterDroppableTo");

	#endregion

	#region Constructor

	public OrderAllocateEncounterDroppableTo(GameEntityGUID encounterGuid)
	{
		this.EncounterGuid = encounterGuid;
	}

	#endregion

	#region Properties

	[Flow(Order.Control.Game)]
	public GameEntityGUID EncounterGuid { get; set; }
	
    public int[] EmpireIndexes { get; set; }

	public IDroppable[][] DroppableByEmpireIndex { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderAllocateEncounterDroppableTo.AuthenticationPath;
		}
	}

	#endregion

	#region Methods

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((UInt64)this.EncounterGuid);

        // A null array is written as a zero count, so Unpack returns an empty array rather than
        // null; for indexes {2, 5} the stream holds 2, 2, 5.
        if (this.EmpireIndexes != null)
		{
            writer.Write(this.EmpireIndexes.Length);
            for (int i = 0; i < this.EmpireIndexes.Length; i++)
            {
                writer.Write(this.EmpireIndexes[i]);
            }
        }
		else
		{
			writer.Write(0);
		}

		if (this.DroppableByEmpireIndex != null)
		{
			writer.Write(this.DroppableByEmpireIndex.Length);
			for (int i = 0; i < this.DroppableByEmpireIndex.Length; i++)
			{
				// A null row is also written as a zero count. The type name goes before each
				// element so the reader knows which class to create.
				if (this.DroppableByEmpireIndex[i] != null)
				{
					writer.Write(this.DroppableByEmpireIndex[i].Length);
					for (int j = 0; j < this.DroppableByEmpireIndex[i].Length; j++)
					{
						writer.Write(this.DroppableByEmpireIndex[i][j].GetType().FullName);
						this.DroppableByEmpireIndex[i][j].Serialize(writer);
					}
				}
				else
				{
					writer.Write(0);
				}
			}
		}
		else
		{
			writer.Write(0);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGuid = (GameEntityGUID) reader.ReadUInt64();

        int length = reader.ReadInt32();
        this.EmpireIndexes = new int[length];
        for(int i = 0; i < this.EmpireIndexes.Length; i++)
        {
            this.EmpireIndexes[i] = reader.ReadInt32();
        }

		int empireCount = reader.ReadInt32();
		this.DroppableByEmpireIndex = new IDroppable[empireCount][];

        for (int i = 0; i < this.DroppableByEmpireIndex.Length; i++)
		{
			int droppableCount = reader.ReadInt32();
			this.DroppableByEmpireIndex[i] = new IDroppable[droppableCount];

			for (int j = 0; j < this.DroppableByEmpireIndex[i].Length; j++)
			{
				string typeName = reader.ReadString();
				Type type = null;
				try
				{
					// Type.GetType with a name that is not assembly-qualified searches only the
					// calling assembly and mscorlib. Only types implementing IDroppable are built,
					// and the true flag allows a non-public parameterless constructor.
					type = Type.GetType(typeName);
					if (type != null && typeof(IDroppable).IsAssignableFrom(type))
					{
						IDroppable droppable = Activator.CreateInstance(type, true) as IDroppable;
						if (droppable != null)
						{
							droppable.Deserialize(reader);
							this.DroppableByEmpireIndex[i][j] = droppable;
						}
					}
				}
				catch (Exception exception)
				{
					Diagnostics.Log(exception.Message);
					throw;
				}
			}
		}
	}
	#endregion
}
