/*
 * Holds one contender's deployment: an area, a battle zone, the cell assigned to each unit and the
 * reinforcement points. Backward and Forward compact units along each row of the area. They slide
 * a unit one column into a gap only when the pathfinding service finds a path inside the area.
 * Pack and Unpack write and read the same fields in the same order as a binary stream, so a change
 * to one must be made to the other. Services are fetched in the constructor, which asserts that a
 * game is running.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class Deployment
{
	/// <summary>
	/// Fetched once here. Backward and Forward use it to check that a unit can reach its new cell.
	/// </summary>
	private IPathfindingService pathFindingService;
	/// <summary>
	/// Resolves each UnitDeployment GUID. An entry that does not resolve to a Unit is never moved.
	/// </summary>
	private IGameEntityRepositoryService gameEntityRepositoryService;

	public Deployment()
	{
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		Diagnostics.Assert(gameService.Game != null);
		this.pathFindingService = gameService.Game.Services.GetService<IPathfindingService>();
		Diagnostics.Assert(this.pathFindingService != null);
		this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(this.gameEntityRepositoryService != null);
	}

	// Properties
	public DeploymentArea DeploymentArea { get; set; }
	public BattleZone BattleZone { get; set; }
	/// <summary>
	/// Cells are matched by a linear FirstOrDefault scan, so if two entries share a cell only the
	/// first is considered.
	/// </summary>
	public UnitDeployment[] UnitDeployment { get; set; }
	public WorldPosition[] ReinforcementPoints { get; set; }

	// Methods
	public void Backward()
	{
		// Each row is compacted on its own, and columnShift restarts at 0 for every row.
		for (int i = this.DeploymentArea.MinRow; i <= this.DeploymentArea.MaxRow; i++)
		{
			// columnShift is 1 only right after an empty cell, so a unit moves at most one column per
			// call.
			int columnShift = 0;
			for (int j = this.DeploymentArea.MinColumn; j <= this.DeploymentArea.MaxColumn; j++)
			{
				WorldPosition position = this.DeploymentArea.RelativePositionToWorldPosition(new WorldPosition(i, j));
				// The lookup uses current positions, so a unit already moved in this pass is found
				// at its new cell, not its old one.
				UnitDeployment deployment = this.UnitDeployment.FirstOrDefault((UnitDeployment match) => match.WorldPosition.Equals(position));
				if (deployment != null)
				{
					Unit unit = this.gameEntityRepositoryService[deployment.UnitGUID] as Unit;
					if (unit == null)
					{
						// An unresolved entry acts as a blocker, so the next unit in the row stays
						// put.
						columnShift = 0;
						continue;
					}
					// After a successful move columnShift stays 1, so the whole run behind a gap
					// slides. Example: with column 0 empty, A at 1 and B at 2, A moves to 0 and B
					// moves into column 1, which A just left.
					WorldPosition worldPosition = this.DeploymentArea.RelativePositionToWorldPosition(new WorldPosition(i, j - columnShift));
					// The search is confined to the deployment area and ignores armies, fog of
					// war, sieges and similar blockers. Only a null result stops the move.
					PathfindingResult pathfindingResult = this.pathFindingService.FindPath(unit, deployment.WorldPosition, worldPosition, PathfindingManager.RequestMode.Default, new PathfindingWorldContext(this.DeploymentArea, null), PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges, null);
					if (pathfindingResult == null)
					{
						// The unit keeps its cell, so the next unit must not target that cell.
						columnShift = 0;
					}
					else
					{
						// Only the stored cell of the entry changes here.
						deployment.WorldPosition = worldPosition;
					}
				}
				else
				{
					columnShift = 1;
				}
			}
		}
	}

	/// <summary>
	/// Mirror of Backward. Columns are scanned from MaxColumn down, so units slide toward higher
	/// columns.
	/// </summary>
	public void Forward()
	{
		for (int i = this.DeploymentArea.MinRow; i <= this.DeploymentArea.MaxRow; i++)
		{
			int columnShift = 0;
			for (int j = this.DeploymentArea.MaxColumn; j >= this.DeploymentArea.MinColumn; j--)
			{
				WorldPosition position = this.DeploymentArea.RelativePositionToWorldPosition(new WorldPosition(i, j));
				UnitDeployment deployment = this.UnitDeployment.FirstOrDefault((UnitDeployment match) => match.WorldPosition.Equals(position));
				if (deployment != null)
				{
					Unit unit = this.gameEntityRepositoryService[deployment.UnitGUID] as Unit;
					if (unit == null)
					{
						columnShift = 0;
						continue;
					}
					// Example: a gap at j+1 moves the unit at j there; with columnShift 0 the target is
					// its own cell.
					WorldPosition worldPosition = this.DeploymentArea.RelativePositionToWorldPosition(new WorldPosition(i, j + columnShift));
					PathfindingResult pathfindingResult = this.pathFindingService.FindPath(unit, deployment.WorldPosition, worldPosition, PathfindingManager.RequestMode.Default, new PathfindingWorldContext(this.DeploymentArea, null), PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges, null);
					if (pathfindingResult == null)
					{
						columnShift = 0;
					}
					else
					{
						deployment.WorldPosition = worldPosition;
					}
				}
				else
				{
					columnShift = 1;
				}
			}
		}
	}

	/// <summary>
	/// Layout: a bool for has-area. If set, the center row and column follow, then Forward as
	/// Int32, then the area's and the battle zone's own data. Next comes an Int32 unit count with a
	/// ulong GUID, row and column per unit, then an Int32 reinforcement count with a row and column
	/// per point.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		bool hasDeploymentArea = this.DeploymentArea != null;
		writer.Write(hasDeploymentArea);
		if (hasDeploymentArea)
		{
			writer.Write(this.DeploymentArea.Center.Row);
			writer.Write(this.DeploymentArea.Center.Column);
			writer.Write((int)this.DeploymentArea.Forward);
			this.DeploymentArea.Pack(writer);
			// BattleZone is written only together with the area, so it must be non-null whenever
			// DeploymentArea is.
			this.BattleZone.Pack(writer);
		}

		// A null array is written as count 0, so after Unpack it comes back as an empty array, not
		// null.
		writer.Write(this.UnitDeployment == null ? 0 : this.UnitDeployment.Length);
		if (this.UnitDeployment != null)
		{
			for (int i = 0; i < this.UnitDeployment.Length; i++)
			{
				writer.Write((ulong)this.UnitDeployment[i].UnitGUID);
				writer.Write(this.UnitDeployment[i].WorldPosition.Row);
				writer.Write(this.UnitDeployment[i].WorldPosition.Column);
			}
		}

		writer.Write(this.ReinforcementPoints == null ? 0 : this.ReinforcementPoints.Length);
		if (this.ReinforcementPoints != null)
		{
			for (int j = 0; j < this.ReinforcementPoints.Length; j++)
			{
				writer.Write(this.ReinforcementPoints[j].Row);
				writer.Write(this.ReinforcementPoints[j].Column);
			}
		}
	}

	public void Unpack(BinaryReader reader)
	{
		short row = 0;
		short column = 0;
		// When false, DeploymentArea and BattleZone keep whatever values this object already held.
		bool hasDeploymentArea = reader.ReadBoolean();
		if (hasDeploymentArea)
		{
			row = reader.ReadInt16();
			column = reader.ReadInt16();
			WorldPosition worldPosition = new WorldPosition(row, column);
			WorldOrientation orientation = (WorldOrientation)reader.ReadInt32();
			IGameService gameService = Services.GetService<IGameService>();
			IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
			WorldParameters worldParameters = worldPositionningService.World.WorldParameters;
			// The area is rebuilt from its center and orientation before its own Unpack reads the
			// rest of its data, in the order Pack wrote it.
			this.DeploymentArea = new DeploymentArea(worldPosition, orientation, worldParameters);
			this.DeploymentArea.Unpack(reader);
			// The zone's center and forward are taken from the area header, then its own packed
			// data is read.
			this.BattleZone = new BattleZone_Deployment(null, worldParameters);
			this.BattleZone.CenterWorldPosition = worldPosition;
			this.BattleZone.Forward = orientation;
			this.BattleZone.Unpack(reader);
		}

		int count = reader.ReadInt32();
		// Without this check, a negative count would silently give an empty list.
		if (count < 0)
		{
			throw new InvalidDataException("Invalid unit deployment count.");
		}

		List<UnitDeployment> unitDeployments = new List<UnitDeployment>();
		for (int i = 0; i < count; i++)
		{
			GameEntityGUID unitGUID = (GameEntityGUID)reader.ReadUInt64();
			row = reader.ReadInt16();
			column = reader.ReadInt16();
			unitDeployments.Add(new UnitDeployment(unitGUID, new WorldPosition(row, column)));
		}

		this.UnitDeployment = unitDeployments.ToArray();

		count = reader.ReadInt32();
		if (count < 0)
		{
			throw new InvalidDataException("Invalid reinforcement point count.");
		}

		List<WorldPosition> reinforcementPoints = new List<WorldPosition>();
		for (int j = 0; j < count; j++)
		{
			row = reader.ReadInt16();
			column = reader.ReadInt16();
			reinforcementPoints.Add(new WorldPosition(row, column));
		}

		this.ReinforcementPoints = reinforcementPoints.ToArray();
	}
}
