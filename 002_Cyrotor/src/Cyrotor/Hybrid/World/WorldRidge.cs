/*
 * Stores a ridge as an ordered array of positions and round-trips it through a binary stream as an
 * Int32 count followed by an Int32 row and Int32 column for each position.
 */
namespace Cyrotor.Hybrid.World
{
	using Cyrotor;
	using Cyrotor.IO;
	using System.IO;

	public class WorldRidge : IBinarySerializable
	{
		public WorldPosition[] RidgePositions
		{
			get;
			private set;
		}

		public WorldRidge()
		{
			// Starts empty rather than null, so Serialize on a fresh ridge writes just a zero
			// count.
			this.RidgePositions = new WorldPosition[0];
		}

		public void Deserialize(BinaryReader reader)
		{
			int length = reader.ReadInt32();
			this.RidgePositions = new WorldPosition[length];
			for (int i = 0; i < length; i++)
			{
				int row = reader.ReadInt32();
				int column = reader.ReadInt32();
				this.RidgePositions[i] = new WorldPosition(row, column);
			}
		}

		public void Serialize(BinaryWriter writer)
		{
			writer.Write(this.RidgePositions.Length);
			for (int i = 0; i < this.RidgePositions.Length; i++)
			{
				int row = this.RidgePositions[i].Row;
				int column = this.RidgePositions[i].Column;
				writer.Write(row);
				writer.Write(column);
			}
		}
	}
}
