/*
 * Converts hexagon-grid positions between world coordinates and a local frame anchored at an
 * origin tile and turned to one of six orientations. The constructor stores Origin and
 * Orientation, then runs the origin through InternalWorldToLocal to get offset. WorldToLocal
 * applies the per-orientation formula and subtracts that offset, so the origin itself maps to
 * (0,0); LocalToWorld adds the offset back and then applies the matching inverse formula. Several
 * formulas shift by one depending on the parity of Origin.Column. The attached test methods check
 * round trips, hand-built 3x3 answer tables for each orientation, and single neighbour steps.
 */
using Cyrotor.Test;

/// <summary>
/// Once the constructor runs, Origin, Orientation and offset do not change: both properties have
/// private setters, and offset is written only in the constructor.
/// </summary>
public struct WorldTransform
{
	/// <summary>
	/// Chaining to this() sets every field to its default first, so the auto-properties can be
	/// assigned inside the struct constructor.
	/// </summary>
	public WorldTransform(WorldPosition origin, WorldOrientation orientation) : this()
	{
		Origin = new WorldPosition(origin);
		Orientation = orientation;
		// This must come after both assignments above, because InternalWorldToLocal reads
		// Orientation and Origin.Column. Computed any earlier, offset would come from default
		// values.
		offset = InternalWorldToLocal(origin);
	}

	/// <summary>
	/// Brute-force round-trip check on a 40x30 grid: for every orientation and every tile used as
	/// origin, every tile must come back unchanged after WorldToLocal followed by LocalToWorld.
	/// </summary>
	[UnitTestMethod("Hexagons", UnitTestMethodAttribute.Scope.Test)]
	public static void UnitTest_WorldTransformBijection(UnitTestResult unitTestResult)
	{
		unitTestResult.Start();

		WorldParameters sampleWorldParameters = new WorldParameters(40, 30);
		// The rect is given by the corners (Rows-1, 0) and (0, Columns-1), so it covers the whole
		// sample grid.
		WorldRect zone = new WorldRect(new WorldPosition(sampleWorldParameters.Rows - 1, 0), new WorldPosition(0, sampleWorldParameters.Columns - 1), sampleWorldParameters);
		var positions = zone.GetWorldPositions(sampleWorldParameters);
		// Indices 0 to 5 are cast straight to WorldOrientation to cover the six directions.
		for (int index = 0; index < 6; index++)
		{
			foreach (WorldPosition position in positions)
			{
				WorldOrientation orientation = (WorldOrientation)index;
				var transform = new WorldTransform(position, orientation);

				foreach (WorldPosition source in positions)
				{
					WorldPosition transformed =  transform.WorldToLocal(source);
					WorldPosition transformedBack  =  transform.LocalToWorld(transformed);

					// The test stops at the first failing position, so only one mismatch is
					// reported per run.
					if (source != transformedBack)
					{
						unitTestResult.Fail("Transform function are not bijective.");
						return;
					}
				}
			}
		}

		unitTestResult.Success();
	}


	/// <summary>
	/// Checks East: the formula is the identity, so the result is just the position minus the
	/// origin. Position (0,0) with origin (1,1) gives (-1,-1).
	/// </summary>
	[UnitTestMethod("Hexagons", UnitTestMethodAttribute.Scope.Test)]
	public static void UnitTest_TransformEast(UnitTestResult unitTestResult)
	{
		unitTestResult.Start();
		WorldParameters sampleWorldParameters = new WorldParameters(3, 3);
		WorldRect zone = new WorldRect(new WorldPosition(sampleWorldParameters.Rows - 1, 0), new WorldPosition(0, sampleWorldParameters.Columns - 1), sampleWorldParameters);
		var positions = zone.GetWorldPositions(sampleWorldParameters);

		WorldPosition origin = new WorldPosition(1, 1);
		// The table is indexed [world row, world column] and holds the expected local position.
		// The loop below reads it with positions from the 3x3 zone, so every index stays within 0
		// to 2.
		WorldPosition[,] answer = new WorldPosition[3, 3];
		answer[0, 0] = new WorldPosition(-1,-1);
		answer[0, 1] = new WorldPosition(-1, 0);
		answer[0, 2] = new WorldPosition(-1, 1);
		answer[1, 0] = new WorldPosition(0, -1);
		answer[1, 1] = new WorldPosition(0, 0);
		answer[1, 2] = new WorldPosition(0, 1);
		answer[2, 0] = new WorldPosition(1, -1);
		answer[2, 1] = new WorldPosition(1, 0);
		answer[2, 2] = new WorldPosition(1, 1);

		var transform = new WorldTransform(origin, WorldOrientation.East);
		foreach (WorldPosition position in positions)
		{
			WorldPosition transformed = transform.WorldToLocal(position);
			if (answer[position.Row, position.Column] != transformed)
			{
				unitTestResult.Fail("Transform SouthWest hasn't the expected behavior on position: {0}, expected {1}, found {2}.", position, answer[position.Row, position.Column], transformed);
				return;
			}
		}

		unitTestResult.Success();
	}

	/// <summary>
	/// Worked case: origin (1,1) has an odd column, so evenColumnOffsetNE is 0. The origin maps to
	/// row 1/2-1 = -1 and column 2/2+(1+0+0)/2 = 1, giving offset (-1,1). Position (0,0) maps to
	/// (0,0), and minus the offset that is (1,-1), as in answer[0,0].
	/// </summary>
	[UnitTestMethod("Hexagons", UnitTestMethodAttribute.Scope.Test)]
	public static void UnitTest_TransformNorthEast(UnitTestResult unitTestResult)
	{
		unitTestResult.Start();
		WorldParameters sampleWorldParameters = new WorldParameters(3, 3);
		WorldRect zone = new WorldRect(new WorldPosition(sampleWorldParameters.Rows - 1, 0), new WorldPosition(0, sampleWorldParameters.Columns - 1), sampleWorldParameters);
		var positions = zone.GetWorldPositions(sampleWorldParameters);

		WorldPosition origin = new WorldPosition(1, 1);
		WorldPosition[,] answer = new WorldPosition[3, 3];
		answer[0, 0] = new WorldPosition(1, -1);
		answer[0, 1] = new WorldPosition(0, -1);
		answer[0, 2] = new WorldPosition(-1, 0);
		answer[1, 0] = new WorldPosition(1, 0);
		answer[1, 1] = new WorldPosition(0, 0);
		answer[1, 2] = new WorldPosition(-1, 1);
		answer[2, 0] = new WorldPosition(2, 0);
		answer[2, 1] = new WorldPosition(1, 1);
		answer[2, 2] = new WorldPosition(0, 1);

		var transform = new WorldTransform(origin, WorldOrientation.NorthEast);
		foreach (WorldPosition position in positions)
		{
			WorldPosition transformed = transform.WorldToLocal(position);
			if (answer[position.Row, position.Column] != transformed)
			{
				unitTestResult.Fail("Transform SouthWest hasn't the expected behavior on position: {0}, expected {1}, found {2}.", position, answer[position.Row, position.Column], transformed);
				return;
			}
		}

		unitTestResult.Success();
	}

	/// <summary>
	/// Same layout as the other orientation tests, with the expected local positions for NorthWest
	/// around origin (1,1).
	/// </summary>
	[UnitTestMethod("Hexagons", UnitTestMethodAttribute.Scope.Test)]
	public static void UnitTest_TransformNorthWest(UnitTestResult unitTestResult)
	{
		unitTestResult.Start();
		WorldParameters sampleWorldParameters = new WorldParameters(3, 3);
		WorldRect zone = new WorldRect(new WorldPosition(sampleWorldParameters.Rows - 1, 0), new WorldPosition(0, sampleWorldParameters.Columns - 1), sampleWorldParameters);
		var positions = zone.GetWorldPositions(sampleWorldParameters);

		WorldPosition origin = new WorldPosition(1, 1);
		WorldPosition[,] answer = new WorldPosition[3, 3];
		answer[0, 0] = new WorldPosition(2, 0);
		answer[0, 1] = new WorldPosition(1, 0);
		answer[0, 2] = new WorldPosition(0, -1);
		answer[1, 0] = new WorldPosition(1, 1);
		answer[1, 1] = new WorldPosition(0, 0);
		answer[1, 2] = new WorldPosition(-1, 0);
		answer[2, 0] = new WorldPosition(1, 2);
		answer[2, 1] = new WorldPosition(0, 1);
		answer[2, 2] = new WorldPosition(-1, 1);

		var transform = new WorldTransform(origin, WorldOrientation.NorthWest);
		foreach (WorldPosition position in positions)
		{
			WorldPosition transformed = transform.WorldToLocal(position);
			if (answer[position.Row, position.Column] != transformed)
			{
				unitTestResult.Fail("Transform SouthWest hasn't the expected behavior on position: {0}, expected {1}, found {2}.", position, answer[position.Row, position.Column], transformed);
				return;
			}
		}

		unitTestResult.Success();
	}

	/// <summary>
	/// Worked case: West negates the row and gives column -c-(r%2). The origin (1,1) becomes offset
	/// (-1,-2), so position (0,0) becomes (0,0)-(-1,-2) = (1,2).
	/// </summary>
	[UnitTestMethod("Hexagons", UnitTestMethodAttribute.Scope.Test)]
	public static void UnitTest_TransformWest(UnitTestResult unitTestResult)
	{
		unitTestResult.Start();
		WorldParameters sampleWorldParameters = new WorldParameters(3, 3);
		WorldRect zone = new WorldRect(new WorldPosition(sampleWorldParameters.Rows - 1, 0), new WorldPosition(0, sampleWorldParameters.Columns - 1), sampleWorldParameters);
		var positions = zone.GetWorldPositions(sampleWorldParameters);

		WorldPosition origin = new WorldPosition(1, 1);
		WorldPosition[,] answer = new WorldPosition[3, 3];
		answer[0, 0] = new WorldPosition(1, 2);
		answer[0, 1] = new WorldPosition(1, 1);
		answer[0, 2] = new WorldPosition(1, 0);
		answer[1, 0] = new WorldPosition(0, 1);
		answer[1, 1] = new WorldPosition(0, 0);
		answer[1, 2] = new WorldPosition(0, -1);
		answer[2, 0] = new WorldPosition(-1, 2);
		answer[2, 1] = new WorldPosition(-1, 1);
		answer[2, 2] = new WorldPosition(-1, 0);

		var transform = new WorldTransform(origin, WorldOrientation.West);
		foreach (WorldPosition position in positions)
		{
			WorldPosition transformed = transform.WorldToLocal(position);
			if (answer[position.Row, position.Column] != transformed)
			{
				unitTestResult.Fail("Transform SouthWest hasn't the expected behavior on position: {0}, expected {1}, found {2}.", position, answer[position.Row, position.Column], transformed);
				return;
			}
		}

		unitTestResult.Success();
	}

	/// <summary>
	/// SouthWest uses evenColumnOffsetSW, which is 1 for an odd origin column, so with origin
	/// column 1 its formulas carry the +1 shift.
	/// </summary>
	[UnitTestMethod("Hexagons", UnitTestMethodAttribute.Scope.Test)]
	public static void UnitTest_TransformSouthWest(UnitTestResult unitTestResult)
	{
		unitTestResult.Start();
		WorldParameters sampleWorldParameters = new WorldParameters(3, 3);
		WorldRect zone = new WorldRect(new WorldPosition(sampleWorldParameters.Rows - 1, 0), new WorldPosition(0, sampleWorldParameters.Columns - 1), sampleWorldParameters);
		var positions = zone.GetWorldPositions(sampleWorldParameters);

		WorldPosition origin = new WorldPosition(1, 1);
		WorldPosition[,] answer = new WorldPosition[3, 3];
		answer[0, 0] = new WorldPosition(-1, 2);
		answer[0, 1] = new WorldPosition(0, 1);
		answer[0, 2] = new WorldPosition(1, 1);
		answer[1, 0] = new WorldPosition(-1, 1);
		answer[1, 1] = new WorldPosition(0, 0);
		answer[1, 2] = new WorldPosition(1, 0);
		answer[2, 0] = new WorldPosition(-2, 0);
		answer[2, 1] = new WorldPosition(-1, 0);
		answer[2, 2] = new WorldPosition(0, -1);

		var transform = new WorldTransform(origin, WorldOrientation.SouthWest);
		foreach (WorldPosition position in positions)
		{
			WorldPosition transformed = transform.WorldToLocal(position);
			if (answer[position.Row, position.Column] != transformed)
			{
				unitTestResult.Fail("Transform SouthWest hasn't the expected behavior on position: {0}, expected {1}, found {2}.", position, answer[position.Row, position.Column], transformed);
				return;
			}
		}

		unitTestResult.Success();
	}

	/// <summary>
	/// SouthEast test. Like SouthWest, its parity shift is active here because origin column 1 is
	/// odd.
	/// </summary>
	[UnitTestMethod("Hexagons", UnitTestMethodAttribute.Scope.Test)]
	public static void UnitTest_TransformSouthEast(UnitTestResult unitTestResult)
	{
		unitTestResult.Start();
		WorldParameters sampleWorldParameters = new WorldParameters(3, 3);
		WorldRect zone = new WorldRect(new WorldPosition(sampleWorldParameters.Rows - 1, 0), new WorldPosition(0, sampleWorldParameters.Columns - 1), sampleWorldParameters);
		var positions = zone.GetWorldPositions(sampleWorldParameters);

		WorldPosition origin = new WorldPosition(1, 1);
		WorldPosition[,] answer = new WorldPosition[3, 3];
		answer[0, 0] = new WorldPosition(-2, 0);
		answer[0, 1] = new WorldPosition(-1, 1);
		answer[0, 2] = new WorldPosition(0, 1);
		answer[1, 0] = new WorldPosition(-1, 0);
		answer[1, 1] = new WorldPosition(0, 0);
		answer[1, 2] = new WorldPosition(1, 1);
		answer[2, 0] = new WorldPosition(-1, -1);
		answer[2, 1] = new WorldPosition(0, -1);
		answer[2, 2] = new WorldPosition(1, 0);

		var transform = new WorldTransform(origin, WorldOrientation.SouthEast);
		foreach (WorldPosition position in positions)
		{
			WorldPosition transformed = transform.WorldToLocal(position);
			if (answer[position.Row, position.Column] != transformed)
			{
				unitTestResult.Fail("Transform SouthWest hasn't the expected behavior on position: {0}, expected {1}, found {2}.", position, answer[position.Row, position.Column], transformed);
				return;
			}
		}
		
		unitTestResult.Success();
	}

	/// <summary>
	/// From (0,0), one step in each direction must land on the hand-listed neighbour. A step in
	/// orientation.Rotate(3) must then lead back to (0,0).
	/// </summary>
	[UnitTestMethod("Hexagons", UnitTestMethodAttribute.Scope.Test)]
	public static void UnitTest_GetNeighbourTile(UnitTestResult unitTestResult)
	{
		unitTestResult.Start();
		WorldPosition origin = WorldPosition.Invalid;
		for (int orientationIndex = 0; orientationIndex < 6; orientationIndex++)
		{
			WorldOrientation orientation = (WorldOrientation)orientationIndex;
			// The test relies on a three-step rotation giving the direction that leads back to the
			// start tile.
			WorldOrientation rotatedOrientation = orientation.Rotate(3);
			WorldPosition start = WorldPosition.Zero;
			WorldPosition positionAt1After = WorldPosition.GetNeighbourTile(start, orientation);

			// Expected neighbours of (0,0) in (row, column) form: East (0,1), West (0,-1),
			// NorthEast (1,0), NorthWest (1,-1), SouthEast (-1,0) and SouthWest (-1,-1).
			switch (orientation)
			{
				case WorldOrientation.East:
					origin = new WorldPosition(0, 1);
					break;
				case WorldOrientation.West:
					origin = new WorldPosition(0, -1);
					break;
				case WorldOrientation.NorthEast:
					origin = new WorldPosition(1, 0);
					break;
				case WorldOrientation.SouthWest:
					origin = new WorldPosition(-1, -1);
					break;
				case WorldOrientation.NorthWest:
					origin = new WorldPosition(1, -1);
					break;
				case WorldOrientation.SouthEast:
					origin = new WorldPosition(-1, 0);
					break;
			}

			if (positionAt1After != origin)
			{
				WorldPosition positionNotedAt1After = WorldPosition.GetNeighbourTile(start, orientation);
				unitTestResult.Fail("Moving From {0} in direction {1} gave {2} instead of {3}", start, orientation, positionAt1After, origin);
				return;
			}

			// The return step starts from the neighbour actually reached, so it tests
			// GetNeighbourTile from a row-1 or row -1 tile as well as from row 0.
			WorldPosition positionAt2After = WorldPosition.GetNeighbourTile(positionAt1After, rotatedOrientation);
			if (start != positionAt2After)
			{
				WorldPosition positionNotedAt2After = WorldPosition.GetNeighbourTile(positionAt1After, rotatedOrientation);
				unitTestResult.Fail("Moving From {0} in direction {1} gave {2}. then in direction {3} gave {4} instead of {0}", start, orientation, positionAt1After, rotatedOrientation, positionAt2After);
				return;
			}
		}

		unitTestResult.Success();
	}

	public WorldPosition Origin { get; private set; }

	public WorldOrientation Orientation { get; private set; }

	/// <summary>
	/// Gets the result in two stages: first the rotation formula for Orientation, then a shift by
	/// offset so the origin lands on (0,0). The subtraction is plain component-wise arithmetic,
	/// with no wrap or clamp to the world size.
	/// </summary>
	public WorldPosition WorldToLocal(WorldPosition positionInWorldReference)
	{
		var basePosition = InternalWorldToLocal(positionInWorldReference);
		return new WorldPosition(basePosition.Row - offset.Row, basePosition.Column - offset.Column);
	}

	/// <summary>
	/// Exact reverse of WorldToLocal: the offset is added back before the inverse formula runs,
	/// because that formula expects the unshifted rotated coordinates.
	/// </summary>
	public WorldPosition LocalToWorld(WorldPosition positionInLocalReference)
	{
		WorldPosition positionWithOffset = new WorldPosition(positionInLocalReference.Row + offset.Row, positionInLocalReference.Column + offset.Column);
		return InternalLocalToWorld(positionWithOffset);
	}

	/// <summary>
	/// Goes through world coordinates, so the two transforms may have different origins and
	/// orientations.
	/// </summary>
	public WorldPosition LocalToOtherTransform(WorldPosition positionInLocalReference, WorldTransform otherTransform)
	{
		WorldPosition positionInWorldReference = LocalToWorld(positionInLocalReference);
		return otherTransform.WorldToLocal(positionInWorldReference);
	}

	public override string ToString()
	{
		return string.Format("Origin={0} Orientation={1}", Origin.ToString(), Orientation.ToString());
	}

	/// <summary>
	/// Rotation formulas that do not include the offset. C# integer division truncates toward zero,
	/// so terms such as Row/2 and (Row+1)/2 round differently for negative rows. The inverse below
	/// has to mirror that rounding.
	/// </summary>
	private WorldPosition InternalWorldToLocal(WorldPosition positionInWorldReference)
	{
		int resultRow = 0;
		int resultColumn = 0;

		switch (Orientation)
		{
			case WorldOrientation.East:
				resultRow = positionInWorldReference.Row;
				resultColumn = positionInWorldReference.Column;
				break;
			case WorldOrientation.NorthEast:
				// 1 when the origin column is even and 0 when it is odd; the two SouthWest and
				// SouthEast cases further down use the opposite parity rule.
				int evenColumnOffsetNE = Origin.Column % 2 != 0 ? 0 : 1;
				// Example at position (2,3) with an odd origin column: row = 1-3 = -2, and column
				// = 3/2 + (3+1+0)/2 = 1+2 = 3.
				resultRow = (positionInWorldReference.Row / 2) - positionInWorldReference.Column;
				resultColumn = ((positionInWorldReference.Row + 1) / 2) + ((positionInWorldReference.Column + (positionInWorldReference.Row / 2) + evenColumnOffsetNE) / 2);
				break;
			case WorldOrientation.NorthWest:
				int evenColumnOffsetNW = Origin.Column % 2 != 0 ? 0 : 1;
				resultRow = (-(positionInWorldReference.Row + 1) / 2) - positionInWorldReference.Column;
				resultColumn = positionInWorldReference.Row - ((positionInWorldReference.Column + ((positionInWorldReference.Row + 1) / 2)  - evenColumnOffsetNW) / 2);
				break;
			case WorldOrientation.West:
				resultRow = -positionInWorldReference.Row;
				// Row%2 keeps the sign of Row in C#, so an odd negative row yields -1 rather than
				// 1.
				resultColumn = -positionInWorldReference.Column - (positionInWorldReference.Row % 2);
				break;
			case WorldOrientation.SouthWest:
				int evenColumnOffsetSW = Origin.Column % 2 == 0 ? 0 : 1;
				resultRow = (positionInWorldReference.Row / -2) + positionInWorldReference.Column;
				resultColumn = -((positionInWorldReference.Row + 1) / 2) - ((positionInWorldReference.Column + ((positionInWorldReference.Row / 2)) + evenColumnOffsetSW) / 2);
				break;
			case WorldOrientation.SouthEast:
				int evenColumnOffsetSE = Origin.Column % 2 == 0 ? 0 : 1;
				resultRow = ((positionInWorldReference.Row + 1) / 2) + positionInWorldReference.Column;
				resultColumn = -positionInWorldReference.Row + ((positionInWorldReference.Column + (((positionInWorldReference.Row + 1) / 2) + evenColumnOffsetSE)) / 2);
				break;
			// Undefined gives (-1,-1) without error. WorldToLocal then subtracts offset from it,
			// so the returned value is not necessarily (-1,-1).
			case WorldOrientation.Undefined:
				return new WorldPosition(-1, -1);
		}
		return new WorldPosition(resultRow, resultColumn);
	}

	/// <summary>
	/// Inverse of InternalWorldToLocal for each orientation, applied after offset has been added
	/// back. The round-trip test relies on each case exactly undoing the one above.
	/// </summary>
	private WorldPosition InternalLocalToWorld(WorldPosition positionInLocalReference)
	{
		int resultRow = 0;
		int resultColumn = 0;

		switch (Orientation)
		{
			case WorldOrientation.East:
				resultRow = positionInLocalReference.Row;
				resultColumn = positionInLocalReference.Column;
				break;
			case WorldOrientation.NorthEast:
				int evenColumnOffsetNE = Origin.Column % 2 != 0 ? 0 : 1;
				// The row formula branches on the sign of the local row, because division
				// truncating toward zero would otherwise round negative rows the wrong way.
				// Example with offset 0: local (0,0) gives (-1/-2)+0 = 0.
				if (positionInLocalReference.Row >= 0)
				{
					resultRow = ((-positionInLocalReference.Row - 1 + evenColumnOffsetNE) / -2) + positionInLocalReference.Column;
				}
				else
				{
					resultRow = ((-positionInLocalReference.Row + evenColumnOffsetNE) / -2) + positionInLocalReference.Column;
				}
				// The column is rebuilt from the world row just computed, so resultRow must be set
				// first.
				resultColumn = -positionInLocalReference.Row + (resultRow / 2);
				break;
			case WorldOrientation.NorthWest:
				int evenColumnOffsetNW = Origin.Column % 2 != 0 ? 0 : 1;
				resultRow = ((positionInLocalReference.Row + evenColumnOffsetNW) * -1 / 2) + positionInLocalReference.Column;
				resultColumn = -positionInLocalReference.Row - ((resultRow + 1) / 2);
				break;
			case WorldOrientation.West:
				resultRow = -positionInLocalReference.Row;
				// The parity term uses the recovered world row, matching the -(Row%2) term of the
				// forward West formula.
				resultColumn = -positionInLocalReference.Column - (resultRow % 2);
				break;
			case WorldOrientation.SouthWest:
				int evenColumnOffsetSW = Origin.Column % 2 == 0 ? 0 : 1;
				// Here the boundary is Row <= 0 rather than Row >= 0, because this case negates
				// the row in the opposite sense from NorthEast.
				if (positionInLocalReference.Row <= 0)
				{
					resultRow = ((-positionInLocalReference.Row + 1 - evenColumnOffsetSW) / 2) - positionInLocalReference.Column;
				}
				else
				{
					resultRow = ((-positionInLocalReference.Row - evenColumnOffsetSW) / 2) - positionInLocalReference.Column;
				}
				resultColumn = positionInLocalReference.Row + (resultRow / 2);
				break;
			case WorldOrientation.SouthEast:
				int evenColumnOffsetSE = Origin.Column % 2 == 0 ? 0 : 1;
				resultRow = ((positionInLocalReference.Row + evenColumnOffsetSE) / 2) - positionInLocalReference.Column;
				resultColumn = positionInLocalReference.Row - ((resultRow + 1) / 2);
				break;
			// Same (-1,-1) result as the forward case, but here it is returned directly to
			// LocalToWorld.
			case WorldOrientation.Undefined:
				return new WorldPosition(-1, -1);
		}
		return new WorldPosition(resultRow, resultColumn);
	}

	/// <summary>
	/// The origin's position after the rotation formula. It is subtracted in WorldToLocal and added
	/// in LocalToWorld; a WorldTransform created without the two-argument constructor has (0,0)
	/// here.
	/// </summary>
	private WorldPosition offset;
}
