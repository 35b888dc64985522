/*
 * Holds a river's id, its ordered tile positions and its type name, and round-trips them through a
 * binary stream. Serialize writes the id and positions in the same Int32 layout a ridge uses, then
 * the dlc19VersionCode marker and the type name. Deserialize reads in the same order but also
 * accepts data that stops after the positions, falling back to NormalRiverTypeName.
 */
namespace Cyrotor.Hybrid.World
{
	using Cyrotor;
	using Cyrotor.IO;
	using System.IO;

	public class WorldRiver : IBinarySerializable
	{
		public static readonly StaticString NormalRiverTypeName = new StaticString("NormalRiver");

		public static readonly StaticString LavaRiverTypeName = new StaticString("LavaRiver");

		private const uint dlc19VersionCode = 665660u;

		public short Id
		{
			get;
			private set;
		}

		public WorldPosition[] RiverPositions
		{
			get;
			private set;
		}

		public StaticString RiverTypeName
		{
			get;
			set;
		}

		public WorldRiver()
		{
			this.Id = -1;
			this.RiverPositions = new WorldPosition[0];
			this.RiverTypeName = WorldRiver.NormalRiverTypeName;
		}

		public void Deserialize(BinaryReader reader)
		{
			this.Id = (short)reader.ReadInt32();
			int positionCount = reader.ReadInt32();
			this.RiverPositions = new WorldPosition[positionCount];
			for (int i = 0; i < positionCount; i++)
			{
				int row = reader.ReadInt32();
				int column = reader.ReadInt32();
				this.RiverPositions[i] = new WorldPosition(row, column);
			}
			// The offset before the optional marker is saved so the catch can rewind if reading
			// the marker or the name fails, such as at the end of the stream.
			long position = reader.BaseStream.Position;
			try
			{
				uint versionCode = reader.ReadUInt32();
				if (versionCode == dlc19VersionCode)
				{
					this.RiverTypeName = (StaticString)reader.ReadString();
				}
				else
				{
					// Not the marker: step back over the four bytes just read so whatever reads
					// next sees them untouched.
					reader.BaseStream.Position -= 4L;
					this.RiverTypeName = WorldRiver.NormalRiverTypeName;
				}
			}
			catch
			{
				reader.BaseStream.Position = position;
				this.RiverTypeName = WorldRiver.NormalRiverTypeName;
			}
		}

		public void Serialize(BinaryWriter writer)
		{
			writer.Write((int)this.Id);
			writer.Write(this.RiverPositions.Length);
			for (int i = 0; i < this.RiverPositions.Length; i++)
			{
				int row = this.RiverPositions[i].Row;
				int column = this.RiverPositions[i].Column;
				writer.Write(row);
				writer.Write(column);
			}
			writer.Write(dlc19VersionCode);
			writer.Write((string)this.RiverTypeName);
		}
	}
}
