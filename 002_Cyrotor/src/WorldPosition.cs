	/*
	 * Represents a tile on a row-offset hexagon grid as a pair of 16-bit row and column values,
	 * and holds the grid geometry built on it. Neighbour lookup and distance convert the stored
	 * offset coordinates to cube or axial form and back. GetValidPosition wraps the column on
	 * cyclic worlds and rejects out-of-bounds tiles, and the ring walks and GetNeighbours pass
	 * their raw results through it. Invalid, (-1,-1), is the sentinel produced on overflow and
	 * out-of-range input. The struct also serializes to binary and to XML attributes, and carries
	 * two unit tests.
	 */
	using Cyrotor;
	using Cyrotor.Extensions;
	using Cyrotor.IO;
	using Cyrotor.Test;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Game;
	using Cyrotor.Unity.Math;
	using Cyrotor.Xml;
	using Cyrotor.Xml.Serialization;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using UnityEngine;

	public struct WorldPosition : IXmlSerializable, IBinarySerializable, IEquatable<WorldPosition>
	{
		/// <summary>
		/// IsValid is false for this sentinel, and the int constructor and GetValidPosition return
		/// it on failure.
		/// </summary>
		public static WorldPosition Invalid = new WorldPosition(-1, -1);
		public static WorldPosition Zero = new WorldPosition(0, 0);

		public short Row;
		public short Column;

		// It's ugly and should be a const array of constant value
		public static int[][][] NeighborOffsets = new int[][][]
		{
			// 2 different tiles by parity index
			new int[][] {
				new int[] { 0, 1 },
				new int[] { 1, 0 },
				new int[] { 1, -1 },
				new int[] { 0, -1 },
				new int[] { -1, -1 },
				new int[] { -1, 0 }
			},
			new int[][] {
				new int[] { 0, 1 },
				new int[] { 1, 1 },
				new int[] { 1, 0 },
				new int[] { 0, -1 },
				new int[] { -1, 0 },
				new int[] { -1, 1 }
			}
		};

		public WorldPosition(WorldPosition position)
		{
			this.Row = position.Row;
			this.Column = position.Column;
		}

		/// <summary>
		/// Maps y to Row and x to Column. Convert.ToInt16 rounds a float to the nearest integer,
		/// with ties to even (2.5 → 2), and its OverflowException is not caught here, unlike in the
		/// int constructor.
		/// </summary>
		public WorldPosition(Vector2 position)
		{
			this.Row = Convert.ToInt16(position.y);
			this.Column = Convert.ToInt16(position.x);
		}

		/// <summary>
		/// Out-of-range input makes the whole position Invalid rather than clamping it, e.g.
		/// (40000, 3) → (-1,-1); the + and - operators depend on this.
		/// </summary>
		public WorldPosition(int row, int column)
		{
			try
			{
				this.Row = Convert.ToInt16(row);
				this.Column = Convert.ToInt16(column);
			}
			catch (OverflowException)
			{
				this.Row = -1;
				this.Column = -1;
			}
		}

		public WorldPosition(short row, short column)
		{
			this.Row = row;
			this.Column = column;
		}

		/// <summary>
		/// Checks only the lower bound: a position past the world's last row or column still reads
		/// as valid, so map bounds need GetValidPosition.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return this.Row >= 0 && this.Column >= 0;
			}
		}

		/// <summary>
		/// The column is shifted by a multiple of Columns larger than its magnitude before the
		/// modulo, so the result is never negative. With 50 columns, -1 gives (0+1)*50 = 50 and
		/// (-1+50) % 50 = 49, while 120 gives 3*50 = 150 and 270 % 50 = 20. Rows never wrap: a row
		/// at or past Rows, or any negative coordinate left over, yields Invalid.
		/// </summary>
		public static WorldPosition GetValidPosition(WorldPosition positionInWorldReference, WorldParameters worldParameters)
		{
			int tileWorldReferenceTileIndexX = (Math.Abs(positionInWorldReference.Column / worldParameters.Columns) + 1) * worldParameters.Columns;

			short worldPositionX = -1;
			if (worldParameters.IsCyclicWorld)
			{
				worldPositionX = (short)((positionInWorldReference.Column + tileWorldReferenceTileIndexX) % worldParameters.Columns);
			}
			else
			{
				// Without wrapping, a negative column passes this test unchanged and is caught by
				// the sign check below.
				worldPositionX = (positionInWorldReference.Column < worldParameters.Columns) ? positionInWorldReference.Column : (short)-1;
			}

			short worldPositionY = (positionInWorldReference.Row < worldParameters.Rows) ? positionInWorldReference.Row : (short)-1;

			if (worldPositionY < 0 || worldPositionX < 0)
			{
				return WorldPosition.Invalid;
			}

			return new WorldPosition(worldPositionY, worldPositionX);
		}

		/// <summary>
		/// Applies the same cyclic column wrap as GetValidPosition but no bounds check, so rows and
		/// non-cyclic columns come back unchanged and the result may still lie off the map.
		/// </summary>
		public static WorldPosition TryGetValidPosition(WorldPosition positionInWorldReference, WorldParameters worldParameters)
		{
			int tilesAmount = (Math.Abs(positionInWorldReference.Column / worldParameters.Columns) + 1) * worldParameters.Columns;
			short column = positionInWorldReference.Column;
			if (worldParameters.IsCyclicWorld)
			{
				column = (short)((positionInWorldReference.Column + tilesAmount) % worldParameters.Columns);
			}
			short row = positionInWorldReference.Row;
			return new WorldPosition(row, column);
		}

		/// <summary>
		/// Counts hex steps. The parameters are struct copies, so the column shift below never
		/// reaches the caller. On a cyclic world, when the columns are at least half the width
		/// apart, the larger one moves a world width left to measure the shorter way round: with 50
		/// columns, columns 1 and 48 become 1 and -2. The axial form is (Column - Row/2, Row).
		/// Example (0,0) to (1,1): both deltas are 1, so the distance is 2. Example (0,0) to (2,1):
		/// dx=2 and dy=0 have different signs, so the distance is max(2,0) = 2.
		/// </summary>
		public static int GetDistance(WorldPosition left, WorldPosition right, bool worldIsCyclic, short numberOfColumns)
		{
			if (worldIsCyclic &&
				Math.Abs(right.Column - left.Column) >= numberOfColumns / 2)
			{
				if (right.Column > left.Column)
				{
					right.Column -= numberOfColumns;
				}
				else
				{
					left.Column -= numberOfColumns;
				}
			}

			int leftY = left.Column - left.Row / 2;
			int leftX = left.Row;

			int rightY = right.Column - right.Row / 2;
			int rightX = right.Row;

			int deltaY = rightY - leftY;
			int deltaX = rightX - leftX;

			if (Math.Sign(deltaX) == Math.Sign(deltaY))
			{
				return Math.Abs(deltaX + deltaY);
			}
			else
			{
				return Math.Max(Math.Abs(deltaX), Math.Abs(deltaY));
			}
		}

		// This is a pointy-top oriented hex grid (the second hexagon on the picture of this file)
		// Remind the following : two positions +57.29578f and you get next direction. Or WorldOrientation
		// starts to face east, and goes up 6 orientations.
		// And this grid is already row offset. Each row is dislocated from the next one of halfTileWidth.
		public static WorldPosition GetNeighbourTile(WorldPosition positionInWorldReference, WorldOrientation direction, int distance = 1)
		{
			if (direction == WorldOrientation.Undefined)
			{
				throw new ArgumentException("direction", "Direction is undefined.");
			}

			if (distance < 0)
			{
				throw new ArgumentOutOfRangeException("distance");
			}

			// Distance zero returns the input as is, even when it lies off the map.
			if (distance == 0)
			{
				return positionInWorldReference;
			}

			// The row is negated, then the odd-row offset column becomes cube x through column -
			// (row - (row & 1)) / 2. Here row & 1 is 1 for odd negative rows too, so they round
			// down consistently, and z = -x - y keeps x + y + z = 0.
			int row = -positionInWorldReference.Row;
			int column = positionInWorldReference.Column;

			int x = column - ((row - (row & 1)) / 2);
			int y = row;
			int z = -x - y;

			// Each case moves two cube axes by distance in opposite directions, so the sum stays
			// zero and a larger distance walks a straight line. Any value not listed leaves the
			// position unchanged. From (0,0), East gives x=1, z=-1, which maps back to (0,1).
			// NorthEast gives x=1, y=-1, which maps back to row 1 and column 1 + (-1-1)/2 = 0,
			// i.e. (1,0).
			switch (direction)
			{
				case WorldOrientation.East: // x+, y-
					{
						z -= distance;
						x += distance;
						break;
					}
				case WorldOrientation.West: // x-, y+
					{
						z += distance;
						x -= distance;
						break;
					}
				case WorldOrientation.NorthEast: // y-, z+
					{
						x += distance;
						y -= distance;
						break;
					}
				case WorldOrientation.SouthWest: // y+, z-
					{
						x -= distance;
						y += distance;
						break;
					}
				case WorldOrientation.NorthWest: // x+, z- // Warning WorldOrientation is reverted from what you would imagine me say : North is typically "Up"
					{
						z += distance;
						y -= distance;
						break;
					}
				case WorldOrientation.SouthEast: // x-, z+ // Warning WorldOrientation is reverted from what you would imagine me say : South is typically "Down"
					{
						z -= distance;
						y += distance;
						break;
					}
			}

			// Inverts the earlier conversion and re-negates the row. The result is neither wrapped
			// nor bounds-checked, and it passes through the int constructor, so a short overflow
			// yields Invalid.
			int columnResult = x + ((y - (y & 1)) / 2);
			int rowResult = y;

			return new WorldPosition(-rowResult, columnResult);
		}

		/// <summary>
		/// Returns the six raw neighbours in opposite pairs (East, West, NorthEast, SouthWest,
		/// NorthWest, SouthEast), not in order around the hexagon, with no wrapping or bounds
		/// check.
		/// </summary>
		public static WorldPosition[] GetDirectNeighbourTiles(WorldPosition positionInWorldReference)
		{
			WorldPosition[] neighbourTiles = new WorldPosition[6];
			neighbourTiles[0] = WorldPosition.GetNeighbourTile(positionInWorldReference, WorldOrientation.East);
			neighbourTiles[1] = WorldPosition.GetNeighbourTile(positionInWorldReference, WorldOrientation.West);
			neighbourTiles[2] = WorldPosition.GetNeighbourTile(positionInWorldReference, WorldOrientation.NorthEast);
			neighbourTiles[3] = WorldPosition.GetNeighbourTile(positionInWorldReference, WorldOrientation.SouthWest);
			neighbourTiles[4] = WorldPosition.GetNeighbourTile(positionInWorldReference, WorldOrientation.NorthWest);
			neighbourTiles[5] = WorldPosition.GetNeighbourTile(positionInWorldReference, WorldOrientation.SouthEast);
			return neighbourTiles;
		}

		// Not the most optimized thing in world, but it avoids me to write a function named SetDistanceColumn() and will improves the readability
		public static Vector2 GetDirection(WorldPosition worldPosition, WorldPosition lookAtWorldPosition, bool worldIsCyclic, short numberOfColumns)
		{
			// On a cyclic world, the target column moves one world width when the column gap,
			// reduced modulo the width, exceeds half of it, so the vector points the shorter way
			// round. With 50 columns, going from column 2 to column 47 gives a gap of 45 > 25,
			// which puts the target at -3.
			if (worldIsCyclic)
			{
				int diff = lookAtWorldPosition.Column - worldPosition.Column;
				diff %= numberOfColumns;
				short halfColumnsnumber = (short)(numberOfColumns / 2);
				if (diff > halfColumnsnumber)
				{
					lookAtWorldPosition.Column = (short)(lookAtWorldPosition.Column - numberOfColumns);
				}
				else if (diff < -halfColumnsnumber)
				{
					lookAtWorldPosition.Column = (short)(lookAtWorldPosition.Column + numberOfColumns);
				}
			}

			// Computes the tile centre on unit hexagons: columns sit two apothems apart, rows one
			// side length apart, and odd rows shift right by one apothem. The target centre below
			// uses the same formula.
			Vector2 fromCenter = Vector2.zero;
			fromCenter.x = fromCenter.x + worldPosition.Column * Hexagon.One.Apothem * 2f + Hexagon.One.Apothem;
			fromCenter.y = fromCenter.y + worldPosition.Row * Hexagon.One.Side + Hexagon.One.Radius;

			if (worldPosition.Row % 2 != 0)
			{
				fromCenter.x += Hexagon.One.Apothem;
			}

			Vector2 toCenter = Vector2.zero;
			toCenter.x = toCenter.x + lookAtWorldPosition.Column * Hexagon.One.Apothem * 2f + Hexagon.One.Apothem;
			toCenter.y = toCenter.y + lookAtWorldPosition.Row * Hexagon.One.Side + Hexagon.One.Radius;

			if (lookAtWorldPosition.Row % 2 != 0)
			{
				toCenter.x += Hexagon.One.Apothem;
			}

			// Unity's normalized returns the zero vector when both positions share a centre.
			return (toCenter - fromCenter).normalized;
		}

		// 60° resolution (the doc takes a few seconds to explain that, don't worry)
		// I'm obliged to use that ugly cast here, but we know the *1 is always valid
		public static WorldOrientation GetOrientation(WorldPosition worldPosition, WorldPosition lookAtWorldPosition, bool worldIsCyclic, short numberOfColumns)
		{
			Vector2 direction = WorldPosition.GetDirection(worldPosition, lookAtWorldPosition, worldIsCyclic, numberOfColumns);
			int angleInDegree = Mathf.RoundToInt(direction.PositiveAngle() * Mathf.Rad2Deg);
			// Adding 30 centres each 60° sector on a direction, and % 6 folds the top sector back
			// to 0: 0° → 0, 29° → 0, 30° → 1, 90° → 2, 330° → 6 % 6 = 0.
			int orientationDegreeIndex = ((angleInDegree + 30) / 60) % 6;
			return (WorldOrientation)orientationDegreeIndex;
		}

		/// <summary>
		/// Takes no cyclic flag, unlike GetDirection, so two positions on either side of a wrap
		/// seam give the angle across the whole map. The radian result of Atan2 goes through
		/// Helper.GetPositiveAngle.
		/// </summary>
		public static float GetRealAngleBetween(WorldPosition referencePosition, WorldPosition position)
		{
			Vector2 referenceGeometryPosition = Hexagon.GetGeometryPosition(referencePosition.Row, referencePosition.Column);
			Vector2 geometryPosition = Hexagon.GetGeometryPosition(position.Row, position.Column);
			Vector2 offset = geometryPosition - referenceGeometryPosition;
			return Helper.GetPositiveAngle(Mathf.Atan2(offset.y, offset.x));
		}

		/// <summary>
		/// Lazily yields the ring exactly range steps away. The walk starts range steps SouthWest
		/// of the centre and follows six sides of range tiles, using NeighborOffsets indexed by row
		/// parity and side, which brings it back to the start. Each tile is wrapped or dropped by
		/// GetValidPosition, so fewer than 6 × range tiles can come out. As an iterator, the method
		/// runs its argument checks only when enumeration begins.
		/// </summary>
		public static IEnumerable<WorldPosition> ParseTilesAtRange(WorldPosition centerPosition, int range, WorldParameters worldParameters)
		{
			if (!centerPosition.IsValid)
			{
				throw new ArgumentOutOfRangeException("centerPosition", "The center position is an invalid position (" + centerPosition + ").");
			}

			// Range 0 would be the centre alone, which this walk cannot produce; ParseTilesInRange
			// covers that case.
			if (range < 1)
			{
				throw new ArgumentOutOfRangeException("range");
			}

			WorldPosition hexPos = WorldPosition.GetNeighbourTile(centerPosition, WorldOrientation.SouthWest, range);

			for (int direction = 0; direction < 6; direction++)
			{
				for (int indexSideTile = 0; indexSideTile < range; indexSideTile++)
				{
					WorldPosition tileWorldPosition = WorldPosition.GetValidPosition(hexPos, worldParameters);
					if (tileWorldPosition.IsValid)
					{
						yield return tileWorldPosition;
					}

					// The step depends on the parity of the row being left, since odd and even
					// rows sit half a tile apart. hexPos itself stays unwrapped, so the walk
					// continues past the map edge.
					int parity = hexPos.Row & 1;
					hexPos.Row += Convert.ToInt16(NeighborOffsets[parity][direction][0]);
					hexPos.Column += Convert.ToInt16(NeighborOffsets[parity][direction][1]);
				}
			}
		}

		/// <summary>
		/// Yields the centre first, then rings 1 to range in the same walk as ParseTilesAtRange, so
		/// nearer tiles come first; range 0 yields only the centre. For ring 1 around (0,0) the
		/// walk starts at (-1,-1), whose first tiles are off the map, so the first tile yielded
		/// after the centre is (0,1).
		/// </summary>
		public static IEnumerable<WorldPosition> ParseTilesInRange(WorldPosition centerPosition, int range, WorldParameters worldParameters)
		{
			if (!centerPosition.IsValid)
			{
				throw new ArgumentOutOfRangeException("centerPosition", "The center position is an invalid position (" + centerPosition + ").");
			}

			if (range < 0)
			{
				throw new ArgumentOutOfRangeException("range");
			}

			// center should always be returned
			yield return centerPosition;
			
			// The centre above skipped GetValidPosition and goes out exactly as passed; only ring
			// tiles are wrapped.
			for (int indexRange = 1; indexRange <= range; indexRange++)
			{
				WorldPosition hexPos = WorldPosition.GetNeighbourTile(centerPosition, WorldOrientation.SouthWest, indexRange);

				for (int direction = 0; direction < 6; direction++)
				{
					for (int indexSideTile = 0; indexSideTile < indexRange; indexSideTile++)
					{
						WorldPosition tileWorldPosition = WorldPosition.GetValidPosition(hexPos, worldParameters);
						if (tileWorldPosition.IsValid)
						{
							yield return tileWorldPosition;
						}

						int parity = hexPos.Row & 1;
						hexPos.Row += Convert.ToInt16(NeighborOffsets[parity][direction][0]);
						hexPos.Column += Convert.ToInt16(NeighborOffsets[parity][direction][1]);
					}
				}
			}
		}

		/// <summary>
		/// Unlike the iterators, this checks its arguments at call time, then leaves the tile set
		/// and its order to WorldCircle.
		/// </summary>
		public static WorldPosition[] GetTilesInRange(WorldPosition centerPosition, int range, WorldParameters worldParameters)
		{
			if (!centerPosition.IsValid)
			{
				throw new ArgumentOutOfRangeException("centerPosition", "The center position is an invalid position (" + centerPosition + ").");
			}

			if (range < 0)
			{
				throw new ArgumentOutOfRangeException("range");
			}

			WorldCircle worldCircle = new WorldCircle(centerPosition, range);
			return worldCircle.GetWorldPositions(worldParameters);
		}

		/// <summary>
		/// Next(n) returns 0 to n - 1, so for positive Rows and Columns the result lies inside the
		/// map.
		/// </summary>
		public static WorldPosition Random(System.Random random, WorldParameters worldParameters)
		{
			if (random == null)
			{
				throw new ArgumentNullException("random");
			}

			return new WorldPosition(random.Next(worldParameters.Rows), random.Next(worldParameters.Columns));
		}

		/// <summary>
		/// Reads two Int32 values and truncates them to short, mirroring Serialize; WorldRidge and
		/// WorldRiver write the same 8-byte layout inline.
		/// </summary>
		public void Deserialize(BinaryReader reader)
		{
			this.Row = (short)reader.ReadInt32();
			this.Column = (short)reader.ReadInt32();
		}

		public override bool Equals(object x)
		{
			if (object.ReferenceEquals(x, null))
			{
				return false;
			}

			// Uses an exact type test, so only a boxed WorldPosition can compare equal.
			if (x.GetType() == typeof(WorldPosition))
			{
				return this.Row == ((WorldPosition)x).Row && this.Column == ((WorldPosition)x).Column;
			}

			return false;
		}

		public bool Equals(WorldPosition other)
		{
			return this.Row == other.Row && this.Column == other.Column;
		}

		/// <summary>
		/// Packs Row into the high 16 bits and adds Column, e.g. (1,2) → 65536 + 2 = 65538, so
		/// non-negative positions never collide.
		/// </summary>
		public override int GetHashCode()
		{
			return ((uint)((this.Row << 16) + this.Column)).GetHashCode();
		}

		/// <summary>
		/// Casts the indices 0 to 5 to orientations, wraps each raw neighbour through
		/// GetValidPosition and drops the invalid ones. Edge tiles of a non-cyclic map therefore
		/// get fewer than six neighbours.
		/// </summary>
		public System.Collections.Generic.List<WorldPosition> GetNeighbours(WorldParameters worldParameters)
		{
			System.Collections.Generic.List<WorldPosition> neighbours = new System.Collections.Generic.List<WorldPosition>();
			for (int i = 0; i < 6; i++)
			{
				WorldPosition neighbour = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(this, (WorldOrientation)i), worldParameters);
				if (neighbour.IsValid)
				{
					neighbours.Add(neighbour);
				}
			}
			return neighbours;
		}

		public void Serialize(BinaryWriter writer)
		{
			writer.Write((int)this.Row);
			writer.Write((int)this.Column);
		}

		/// <summary>
		/// Maps the position into the transform's local frame and flattens it as Row + rowLength ×
		/// Column, e.g. local (2,3) with rowLength 7 gives 23. UnitTest_GetArrayIndex checks that
		/// the indices over an area are unique.
		/// </summary>
		public int GetArrayIndex(WorldTransform transform, int rowLength)
		{
			WorldPosition localPosition = transform.WorldToLocal(this);
			return localPosition.Row + rowLength * localPosition.Column;
		}

		/// <summary>
		/// Both attributes are read before ReadStartElement, because they belong to the start tag
		/// that call consumes.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			this.Row = reader.GetAttribute<short>("Row");
			this.Column = reader.GetAttribute<short>("Column");
			reader.ReadStartElement();
		}

		/// <summary>
		/// Writes only the two attributes; the enclosing element is up to the caller.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString<short>("Row", this.Row);
			writer.WriteAttributeString<short>("Column", this.Column);
		}

		public override string ToString()
		{
			return string.Format("({0},{1})", this.Row, this.Column);
		}

		public static bool operator ==(WorldPosition left, WorldPosition right)
		{
			return left.Row == right.Row && left.Column == right.Column;
		}

		public static bool operator !=(WorldPosition left, WorldPosition right)
		{
			return left.Row != right.Row || left.Column != right.Column;
		}

		/// <summary>
		/// Results go through the int constructor, so a component beyond the short range makes the
		/// whole result Invalid, e.g. (32767,0) + (1,0) → (-1,-1).
		/// </summary>
		public static WorldPosition operator +(WorldPosition position1, WorldPosition position2)
		{
			return new WorldPosition(position1.Row + position2.Row, position1.Column + position2.Column);
		}

		public static WorldPosition operator -(WorldPosition position1, WorldPosition position2)
		{
			return new WorldPosition(position1.Row - position2.Row, position1.Column - position2.Column);
		}

		/// <summary>
		/// Checks the tiles from ParseTilesInRange around (0,0) with range 2 against a fixed order.
		/// Ring 1 yields indices 1 to 4 because its row -1 tiles are dropped, and ring 2 yields 5
		/// to 11. The expected columns 49 and 48 assume the running game's world is cyclic with 50
		/// columns, so columns -1 and -2 wrap there.
		/// </summary>
		[UnitTestMethod("Hexagons", UnitTestMethodAttribute.Scope.InGame)]
		public static void UnitTest_ParseTilesInRange(UnitTestResult unitTestResult)
		{
			unitTestResult.Start();
			IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();

			if (gameService == null)
			{
				unitTestResult.Fail("Could not find IGameService");
				return;
			}

			Game game = gameService.Game as Game;

			if (game == null)
			{
				unitTestResult.Fail("Could not find Game");
				return;
			}

			IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();

			if (worldPositionningService == null)
			{
				unitTestResult.Fail("Could not find IWorldPositionningService");
				return;
			}

			// The switch increments index, so failure messages report a 1-based position. Any tile
			// past the twelfth is compared with the last expectation, (0,48), so extra output
			// fails the test.
			int index = 0;
			WorldPosition expectedTile = WorldPosition.Invalid;
			foreach (var currentTile in WorldPosition.ParseTilesInRange(WorldPosition.Zero, 2, worldPositionningService.World.WorldParameters))
			{
				switch (index++)
				{
					case 0:
					{
						expectedTile = new WorldPosition(0, 0);
						break;
					}
					case 1:
					{
						expectedTile = new WorldPosition(0, 1);
						break;
					}
					case 2:
					{
						expectedTile = new WorldPosition(1, 0);
						break;
					}
					case 3:
					{
						expectedTile = new WorldPosition(1, 49);
						break;
					}
					case 4:
					{
						expectedTile = new WorldPosition(0, 49);
						break;
					}
					case 5:
					{
						expectedTile = new WorldPosition(0, 2);
						break;
					}
					case 6:
					{
						expectedTile = new WorldPosition(1, 1);
						break;
					}
					case 7:
					{
						expectedTile = new WorldPosition(2, 1);
						break;
					}
					case 8:
					{
						expectedTile = new WorldPosition(2, 0);
						break;
					}
					case 9:
					{
						expectedTile = new WorldPosition(2, 49);
						break;
					}
					case 10:
					{
						expectedTile = new WorldPosition(1, 48);
						break;
					}
					case 11:
					{
						expectedTile = new WorldPosition(0, 48);
						break;
					}
				}

				if (!currentTile.IsValid)
				{
					unitTestResult.Fail("the {0}th position returned is invalid", index);
					return;
				}

				if (expectedTile != currentTile)
				{
					unitTestResult.Fail("the {0}th position returned is {1} instead of {2}", index, currentTile, expectedTile);
					return;
				}
			}
			unitTestResult.Success();
		}
		/// <summary>
		/// Initializes a DeploymentArea at (50,50) facing NorthEast with testedRows 5 and
		/// testedColumns 7, in WorldParameters(200, 200, false). The test fails if two valid
		/// positions map to the same GetArrayIndex value.
		/// </summary>
		[UnitTestMethod("Hexagons", UnitTestMethodAttribute.Scope.None)]
		public static void UnitTest_GetArrayIndex(UnitTestResult unitTestResult)
		{
			unitTestResult.Start();
			//arrange
			int testedColumns = 7;
			int testedRows = 5;
			WorldOrientation testedOrientation = WorldOrientation.NorthEast;

			List<int> indexList = new List<int>();

			WorldPosition testedReferenceTilePosition = new WorldPosition(50, 50);
			WorldTransform testedTransform = new WorldTransform(testedReferenceTilePosition, testedOrientation);
			DeploymentArea testedDeploymentArea= new DeploymentArea(testedReferenceTilePosition, testedOrientation,new WorldParameters(200, 200, false));
			testedDeploymentArea.Initialize(testedRows, testedColumns);

			//act
			foreach (WorldPosition position in testedDeploymentArea.GetWorldPositions())
			{
				if (position.IsValid)
				{
					int indexResult = position.GetArrayIndex(testedTransform, testedColumns);

					//assert : check doublons
					if (indexList.Contains(indexResult))
					{
						unitTestResult.Fail("indexes can't have doublon");
						return;
					}
					indexList.Add(indexResult);
				}
			}

			unitTestResult.Success();
			return;
		}
	}
