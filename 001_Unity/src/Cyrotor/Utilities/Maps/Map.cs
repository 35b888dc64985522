/*
 * Holds a table of values under an ID, in one array that the constructors and SetData never leave
 * null. Setting through the indexer, SetData and Deserialize each raise Version, and reading does
 * not. Serialize writes an Int32 count, then each value through BinaryValue, and Deserialize reads
 * them back in the same order.
 */
namespace Cyrotor.Utilities.Maps
{
	using System.IO;

	/// <summary>
	/// A table of an Atlas: its values in an array, by index.
	/// </summary>
	public class Map<T> : IMap
	{
		public Map()
		{
			this.Data = new T[0];
		}

		public Map(StaticString id) : this(id, new T[0])
		{
		}

		public Map(StaticString id, T[] data)
		{
			this.ID = id;
			this.Data = data ?? new T[0];
		}

		public StaticString ID { get; set; }

		public int Version { get; protected set; }

		public T[] Data { get; protected set; }

		public int Count
		{
			get
			{
				return this.Data.Length;
			}
		}

		public T this[int index]
		{
			get
			{
				return this.Data[index];
			}

			set
			{
				this.Data[index] = value;
				this.Version++;
			}
		}

		public void SetData(T[] data)
		{
			this.Data = data ?? new T[0];
			this.Version++;
		}

		public virtual void Deserialize(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			// A negative count throws here, before Data is replaced.
			T[] data = new T[count];
			for (int index = 0; index < count; index++)
			{
				data[index] = BinaryValue.Read<T>(reader);
			}

			this.Data = data;
			this.Version++;
		}

		public virtual void Serialize(BinaryWriter writer)
		{
			writer.Write(this.Data.Length);
			for (int index = 0; index < this.Data.Length; index++)
			{
				BinaryValue.Write<T>(writer, this.Data[index]);
			}
		}
	}
}
