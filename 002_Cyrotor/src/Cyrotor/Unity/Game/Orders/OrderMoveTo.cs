/*
 * Packs an army movement request: the army GUID, start and end cells, optional intermediate cells,
 * per-unit movement cost ratios, flags for siege, defence, infiltration and pillage, a cancel flag
 * and an estimated arrival time. It can be built from a bare empire index, from an army plus its
 * move-to instruction, or from a go-to instruction that already names the army. Pack and Unpack
 * share one fixed field order. Both arrays are sent as an Int32 count followed by their elements,
 * and a missing array is sent as a count of zero.
 */
using System;
using System.IO;

namespace Cyrotor.Unity.Game.Orders
{
	public class OrderMoveTo : global::Order
	{
		public static StaticString AuthenticationPath = new StaticString("DepartmentOfTransportation/OrderMoveTo");

		public bool BreakSiege { get; set; }

		public bool BreakInfiltration { get; set; }

		public bool BreakPillage { get; set; }

		public bool Canceled { get; set; }

		public float[] MovementCostRatioPerUnit { get; set; }

		public double EstimatedTimeOfArrival { get; set; }

		public WorldPosition From { get; set; }

		public GameEntityGUID GameEntityGUID { get; private set; }

		public WorldPosition[] IntermediatesPositions { get; set; }

		[Flow(Order.Control.ClientNotModifiable)]
		public bool InvalidateWorldPath { get; set; }

		public bool IsBesiegingCity { get; set; }

		public bool IsDefendingCity { get; set; }

		public override StaticString Path
		{
			get
			{
				return OrderMoveTo.AuthenticationPath;
			}
		}

		public WorldPosition To { get; set; }

		public bool WasBesiegingCity { get; set; }

		public bool WasDefendingCity { get; set; }

		public OrderMoveTo(int empireIndex) : base(empireIndex)
		{
		}

		/// <summary>
		/// Copies the army GUID and the instruction's endpoints and arrival time, while
		/// intermediate positions and all flags are left at their defaults.
		/// </summary>
		public OrderMoveTo(int empireIndex, Army army, ArmyMoveToInstruction armyMoveToInstruction) : base(empireIndex)
		{
			if (army == null)
			{
				throw new ArgumentNullException("army");
			}
			if (armyMoveToInstruction == null)
			{
				throw new ArgumentNullException("armyMoveToInstruction");
			}
			this.GameEntityGUID = army.GUID;
			this.From = armyMoveToInstruction.From;
			this.To = armyMoveToInstruction.To;
			this.EstimatedTimeOfArrival = armyMoveToInstruction.EstimatedTimeOfArrival;
		}

		/// <summary>
		/// Unlike the army overload, this one also takes the intermediate positions. It throws
		/// ArgumentException when the go-to instruction's inner move-to instruction is null.
		/// </summary>
		public OrderMoveTo(int empireIndex, ArmyGoToInstruction armyGoToInstruction) : base(empireIndex)
		{
			if (armyGoToInstruction == null)
			{
				throw new ArgumentNullException("armyGoToInstruction");
			}
			if (armyGoToInstruction.ArmyMoveToInstruction == null)
			{
				throw new ArgumentException("The move to instruction is null.");
			}
			this.GameEntityGUID = armyGoToInstruction.ArmyGUID;
			this.From = armyGoToInstruction.ArmyMoveToInstruction.From;
			this.To = armyGoToInstruction.ArmyMoveToInstruction.To;
			this.EstimatedTimeOfArrival = armyGoToInstruction.ArmyMoveToInstruction.EstimatedTimeOfArrival;
			this.IntermediatesPositions = armyGoToInstruction.ArmyMoveToInstruction.IntermediatesPositions;
		}

		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.GameEntityGUID);
			// A null ratio array is written as a count of zero with no elements after it.
			writer.Write((this.MovementCostRatioPerUnit != null) ? this.MovementCostRatioPerUnit.Length : 0);
			if (this.MovementCostRatioPerUnit != null)
			{
				for (int i = 0; i < this.MovementCostRatioPerUnit.Length; i++)
				{
					writer.Write(this.MovementCostRatioPerUnit[i]);
				}
			}
			writer.Write(this.BreakSiege);
			writer.Write(this.Canceled);
			writer.Write(this.InvalidateWorldPath);
			writer.Write(this.WasBesiegingCity);
			writer.Write(this.IsBesiegingCity);
			writer.Write(this.WasDefendingCity);
			writer.Write(this.IsDefendingCity);
			writer.Write(this.BreakInfiltration);
			writer.Write(this.BreakPillage);
			// Unpack reads each coordinate back with ReadInt16, so these writes must keep this
			// Row-then-Column order.
			writer.Write(this.From.Row);
			writer.Write(this.From.Column);
			writer.Write(this.To.Row);
			writer.Write(this.To.Column);
			if (this.IntermediatesPositions != null)
			{
				writer.Write(this.IntermediatesPositions.Length);
				for (int j = 0; j < this.IntermediatesPositions.Length; j++)
				{
					writer.Write(this.IntermediatesPositions[j].Row);
					writer.Write(this.IntermediatesPositions[j].Column);
				}
			}
			else
			{
				writer.Write(0);
			}
			writer.Write(this.EstimatedTimeOfArrival);
		}

		public override string ToString()
		{
			// Builds a comma-terminated list, so two positions A and B appear as "A,B,", and with
			// no positions the text stays empty.
			string text = string.Empty;
			if (this.IntermediatesPositions != null)
			{
				for (int i = 0; i < this.IntermediatesPositions.Length; i++)
				{
					text = text + this.IntermediatesPositions[i] + ",";
				}
			}
			return string.Concat(new object[]
			{
				base.ToString(),
				string.Format(", empire: {0}, guid: {1:X8}, from: {2}, to: {3}, until: {4} intermediate positions: {5}", new object[]
				{
					this.EmpireIndex,
					this.GameEntityGUID,
					this.From,
					this.To,
					this.EstimatedTimeOfArrival,
					text
				})
			});
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.GameEntityGUID = reader.ReadUInt64();
			// The array is allocated even when the count is zero, so a null array that was packed
			// comes back as an empty one.
			int movementCostRatioCount = reader.ReadInt32();
			this.MovementCostRatioPerUnit = new float[movementCostRatioCount];
			for (int i = 0; i < movementCostRatioCount; i++)
			{
				this.MovementCostRatioPerUnit[i] = reader.ReadSingle();
			}
			this.BreakSiege = reader.ReadBoolean();
			this.Canceled = reader.ReadBoolean();
			this.InvalidateWorldPath = reader.ReadBoolean();
			this.WasBesiegingCity = reader.ReadBoolean();
			this.IsBesiegingCity = reader.ReadBoolean();
			this.WasDefendingCity = reader.ReadBoolean();
			this.IsDefendingCity = reader.ReadBoolean();
			this.BreakInfiltration = reader.ReadBoolean();
			this.BreakPillage = reader.ReadBoolean();
			short row = reader.ReadInt16();
			short column = reader.ReadInt16();
			this.From = new WorldPosition(row, column);
			row = reader.ReadInt16();
			column = reader.ReadInt16();
			this.To = new WorldPosition(row, column);
			int intermediatePositionCount = reader.ReadInt32();
			// With a count of zero the property is not assigned and keeps its previous value,
			// which is null on an order built with the empire-index constructor.
			if (intermediatePositionCount > 0)
			{
				this.IntermediatesPositions = new WorldPosition[intermediatePositionCount];
				for (int j = 0; j < this.IntermediatesPositions.Length; j++)
				{
					row = reader.ReadInt16();
					column = reader.ReadInt16();
					this.IntermediatesPositions[j] = new WorldPosition(row, column);
				}
			}
			// The arrival time is the last field in the stream, matching the final write in Pack.
			this.EstimatedTimeOfArrival = reader.ReadDouble();
		}
	}
}
