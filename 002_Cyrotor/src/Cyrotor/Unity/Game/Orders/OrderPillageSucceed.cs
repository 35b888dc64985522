/*
 * Reports a successful pillage by an army on a point of interest, and carries the resulting
 * droppables, whose concrete types vary. Each droppable is written as its type's full name
 * followed by its own serialized data. Unpack rebuilds each one by resolving that name, creating
 * an instance and letting it deserialize itself from the same reader.
 */
using Cyrotor.IO;
using System;
using System.IO;

namespace Cyrotor.Unity.Game.Orders
{
	public class OrderPillageSucceed : global::Order
	{
		public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderPillageSucceed");

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public StaticString ArmyActionName { get; set; }

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public GameEntityGUID ArmyGuid { get; set; }

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public GameEntityGUID PointOfInterestGuid { get; set; }

		public IDroppable[] Droppables { get; set; }

		public override StaticString Path
		{
			get
			{
				return OrderPillageSucceed.AuthenticationPath;
			}
		}

		/// <summary>
		/// ArmyActionName starts as StaticString.Empty, which lets Pack call ToString on it.
		/// Droppables stays null and is packed as a count of zero.
		/// </summary>
		public OrderPillageSucceed(int empireIndex, GameEntityGUID armyGuid, GameEntityGUID pointOfInterestGuid) : base(empireIndex)
		{
			this.ArmyGuid = armyGuid;
			this.PointOfInterestGuid = pointOfInterestGuid;
			this.ArmyActionName = StaticString.Empty;
		}

		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.ArmyGuid);
			writer.Write(this.PointOfInterestGuid);
			writer.Write(this.ArmyActionName.ToString());
			if (this.Droppables != null)
			{
				writer.Write(this.Droppables.Length);
				for (int i = 0; i < this.Droppables.Length; i++)
				{
					writer.Write(this.Droppables[i].GetType().FullName);
					this.Droppables[i].Serialize(writer);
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
			this.ArmyGuid = reader.ReadUInt64();
			this.PointOfInterestGuid = reader.ReadUInt64();
			this.ArmyActionName = reader.ReadString();
			int droppableCount = reader.ReadInt32();
			this.Droppables = new IDroppable[droppableCount];
			for (int i = 0; i < this.Droppables.Length; i++)
			{
				string typeName = reader.ReadString();
				try
				{
					Type type = Type.GetType(typeName);
					// A slot is filled only when the name resolves to a concrete type assignable
					// to IDroppable; otherwise that slot stays null.
					if (type != null && !type.IsAbstract && typeof(IDroppable).IsAssignableFrom(type))
					{
						// Passing true lets a non-public parameterless constructor be used as
						// well.
						IDroppable droppable = Activator.CreateInstance(type, true) as IDroppable;
						if (droppable != null)
						{
							droppable.Deserialize(reader);
							this.Droppables[i] = droppable;
						}
					}
				}
				catch (Exception ex)
				{
					// Any failure is logged with its message and rethrown, so the whole unpack
					// fails.
					Diagnostics.Log(ex.Message);
					throw;
				}
			}
		}
	}
}
