using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where the pawns of a unit stand on its tile: one slot for each pawn, laid out in ranks facing
/// the formation's orientation, the first rank being the front. Formations are shared: the same
/// orientation, pawn count and type always give the same instance, so two formations can be
/// compared by reference.
/// </summary>
public class WorldFormation
{
	/// <summary>
	/// Distance between two neighbouring pawns of a rank, and between two ranks.
	/// </summary>
	private const float Spacing = 0.4f;

	private static readonly Dictionary<int, WorldFormation> Formations = new Dictionary<int, WorldFormation>();

	private WorldFormation(WorldOrientation worldOrientation, int numberOfPawns, WorldFormationType type)
	{
		this.WorldOrientation = worldOrientation;
		this.Type = type;
		this.WorldFormationPositions = WorldFormation.ComputePositions(60f * (int)worldOrientation, numberOfPawns, type);
	}

	/// <summary>
	/// The layouts a unit takes: Normal on the move and at rest, Offense (a wide front rank, pushed
	/// forward) when attacking, Defense (a wide, tighter front rank, held back) when attacked.
	/// </summary>
	public enum WorldFormationType
	{
		Normal,
		Offense,
		Defense,
	}

	public WorldFormationType Type { get; private set; }

	public WorldFormationPosition[] WorldFormationPositions { get; private set; }

	public WorldOrientation WorldOrientation { get; private set; }

	/// <summary>
	/// Gets the formation of the given type for that many pawns, facing the given orientation (an
	/// undefined orientation faces East).
	/// </summary>
	public static WorldFormation GetFormation(WorldOrientation worldOrientation, int numberOfPawns, WorldFormationType type)
	{
		if (worldOrientation < WorldOrientation.East || worldOrientation >= WorldOrientation.Count)
		{
			worldOrientation = WorldOrientation.East;
		}

		numberOfPawns = Mathf.Max(0, numberOfPawns);
		int key = (numberOfPawns * 8 + (int)worldOrientation) * 4 + (int)type;
		lock (WorldFormation.Formations)
		{
			WorldFormation formation;
			if (!WorldFormation.Formations.TryGetValue(key, out formation))
			{
				formation = new WorldFormation(worldOrientation, numberOfPawns, type);
				WorldFormation.Formations.Add(key, formation);
			}

			return formation;
		}
	}

	/// <summary>
	/// Gets the same formation (type and slots) turned to face the given orientation; each slot keeps
	/// its index.
	/// </summary>
	public WorldFormation Rotate(WorldOrientation worldOrientation)
	{
		return WorldFormation.GetFormation(worldOrientation, this.WorldFormationPositions.Length, this.Type);
	}

	private static WorldFormationPosition[] ComputePositions(float facingAngle, int numberOfPawns, WorldFormationType type)
	{
		WorldFormationPosition[] positions = new WorldFormationPosition[numberOfPawns];
		if (numberOfPawns == 0)
		{
			return positions;
		}

		// Pawns per rank: the normal formation is a column of ranks of three (four above nine
		// pawns); the battle formations spread half of the pawns on the front rank.
		int rankWidth;
		float spacing = WorldFormation.Spacing;
		float forwardShift = 0f;
		switch (type)
		{
		case WorldFormationType.Offense:
			rankWidth = Mathf.Clamp((numberOfPawns + 1) / 2, 1, 5);
			forwardShift = 0.2f;
			break;

		case WorldFormationType.Defense:
			rankWidth = Mathf.Clamp((numberOfPawns + 1) / 2, 1, 5);
			forwardShift = -0.15f;
			spacing *= 0.85f;
			break;

		default:
			rankWidth = numberOfPawns > 9 ? 4 : Mathf.Min(3, numberOfPawns);
			break;
		}

		int rankCount = (numberOfPawns + rankWidth - 1) / rankWidth;
		int index = 0;
		for (int rank = 0; rank < rankCount; rank++)
		{
			int pawnsInRank = Mathf.Min(rankWidth, numberOfPawns - index);

			// Ranks are centred on the tile, the first one ahead.
			float forward = ((rankCount - 1) * 0.5f - rank) * spacing + forwardShift;
			for (int column = 0; column < pawnsInRank; column++)
			{
				// Positive lateral offsets lie on the left of the facing (counterclockwise).
				float lateral = ((pawnsInRank - 1) * 0.5f - column) * spacing;
				float radius = Mathf.Sqrt(forward * forward + lateral * lateral);
				float angle = facingAngle;
				if (radius > 0f)
				{
					angle += Mathf.Atan2(lateral, forward) * Mathf.Rad2Deg;
				}

				positions[index++] = new WorldFormationPosition(radius, angle, false, rank == 0);
			}
		}

		return positions;
	}
}
