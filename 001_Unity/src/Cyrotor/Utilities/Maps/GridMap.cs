namespace Cyrotor.Utilities.Maps
{
	using System;
	using System.IO;

	/// <summary>
	/// A grid of values over the world, Height rows of Width columns, stored row by row: the value
	/// of (row, column) is Data[row * Width + column].
	/// </summary>
	public class GridMap<T> : IMap
	{
		public GridMap()
		{
			this.Data = new T[0];
		}

		public GridMap(StaticString id) : this(id, 0, 0, null)
		{
		}

		/// <summary>
		/// A map of the given size, holding data if given or default values. The data is either
		/// Width * Height values, row by row (T[]), or a grid of Height rows of Width columns (T[,],
		/// indexed [row, column]), which is copied.
		/// </summary>
		public GridMap(StaticString id, int width, int height, Array data)
		{
			if (width < 0 || height < 0)
			{
				throw new ArgumentOutOfRangeException((width < 0) ? "width" : "height");
			}

			this.ID = id;
			this.Width = width;
			this.Height = height;
			if (data == null)
			{
				this.Data = new T[width * height];
			}
			else if (data is T[] values)
			{
				if (values.Length != width * height)
				{
					throw new ArgumentException("The data must hold width * height values.", "data");
				}

				this.Data = values;
			}
			else if (data is T[,] grid)
			{
				if (grid.GetLength(0) != height || grid.GetLength(1) != width)
				{
					throw new ArgumentException("The grid must hold height rows of width columns.", "data");
				}

				this.Data = new T[width * height];
				for (int row = 0; row < height; row++)
				{
					for (int column = 0; column < width; column++)
					{
						this.Data[row * width + column] = grid[row, column];
					}
				}
			}
			else
			{
				throw new ArgumentException("The data must be a T[] or a T[,].", "data");
			}
		}

		public StaticString ID { get; set; }

		public int Version { get; protected set; }

		public int Width { get; protected set; }

		public int Height { get; protected set; }

		public T[] Data { get; protected set; }

		public T GetValue(int row, int column)
		{
			return this.Data[row * this.Width + column];
		}

		public void SetValue(int row, int column, T value)
		{
			this.Data[row * this.Width + column] = value;
			this.Version++;
		}

		/// <summary>
		/// The value of the cell at the world position (its row and column).
		/// </summary>
		public T GetValue(WorldPosition worldPosition)
		{
			return this.GetValue(worldPosition.Row, worldPosition.Column);
		}

		public void SetValue(WorldPosition worldPosition, T value)
		{
			this.SetValue(worldPosition.Row, worldPosition.Column, value);
		}

		public bool Contains(int row, int column)
		{
			return row >= 0 && column >= 0 && row < this.Height && column < this.Width;
		}

		public virtual void Deserialize(BinaryReader reader)
		{
			int width = reader.ReadInt32();
			int height = reader.ReadInt32();
			T[] data = new T[width * height];
			for (int index = 0; index < data.Length; index++)
			{
				data[index] = BinaryValue.Read<T>(reader);
			}

			this.Width = width;
			this.Height = height;
			this.Data = data;
			this.Version++;
		}

		public virtual void Serialize(BinaryWriter writer)
		{
			writer.Write(this.Width);
			writer.Write(this.Height);
			for (int index = 0; index < this.Data.Length; index++)
			{
				BinaryValue.Write<T>(writer, this.Data[index]);
			}
		}
	}
}
