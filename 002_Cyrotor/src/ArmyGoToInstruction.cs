using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// An army's journey along a path, held by the department of transportation of its empire: the
/// army goes leg after leg (a leg ends at the path's next control point, the end of a turn's
/// move), each leg being a move-to instruction with its arrival time. Subclasses act when a leg
/// starts or the move stops (attack, merge, colonize... once at the destination).
/// </summary>
public class ArmyGoToInstruction : IXmlSerializable
{
	/// <summary>
	/// The time an army takes to cross a tile, in seconds of game time.
	/// </summary>
	public static double SecondsPerTile = 0.25;

	private Army army;

	private int pathIndex;

	public ArmyGoToInstruction(GameEntityGUID armyGuid)
	{
		this.ArmyGUID = armyGuid;
	}

	protected ArmyGoToInstruction()
	{
	}

	public GameEntityGUID ArmyGUID { get; private set; }

	public WorldPath WorldPath { get; private set; }

	/// <summary>
	/// The leg under way; null while the army stands.
	/// </summary>
	public ArmyMoveToInstruction ArmyMoveToInstruction { get; private set; }

	public bool IsMoving
	{
		get
		{
			return this.ArmyMoveToInstruction != null;
		}
	}

	public bool IsMoveCancelled { get; private set; }

	/// <summary>
	/// The path is walked to its end.
	/// </summary>
	public bool IsFinished
	{
		get
		{
			return this.WorldPath == null || this.WorldPath.WorldPositions == null || this.pathIndex >= this.WorldPath.WorldPositions.Length - 1;
		}
	}

	/// <summary>
	/// The army, found in the game's entities.
	/// </summary>
	public Army Army
	{
		get
		{
			if (this.army == null || this.army.GUID != this.ArmyGUID)
			{
				this.army = null;
				IGameService gameService = Services.GetService<IGameService>();
				if (gameService != null && gameService.Game != null)
				{
					IGameEntityRepositoryService repository = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
					Army found;
					if (repository != null && repository.TryGetValue<Army>(this.ArmyGUID, out found))
					{
						this.army = found;
					}
				}
			}
			return this.army;
		}
	}

	public global::Empire Empire
	{
		get
		{
			return (this.Army != null) ? this.Army.Empire : null;
		}
	}

	/// <summary>
	/// Sets the path to walk, from its start.
	/// </summary>
	public void Reset(WorldPath worldPath)
	{
		this.WorldPath = worldPath;
		this.pathIndex = 0;
		this.ArmyMoveToInstruction = null;
		this.IsMoveCancelled = false;
	}

	/// <summary>
	/// Starts the next leg: from the army's position to the path's next control point (or its end),
	/// arriving after the tiles crossed; false when there is nothing left to walk, or when the army
	/// has spent its movement (its next leg waits for the turn that gives it back).
	/// </summary>
	public bool StartNextLeg(double time)
	{
		if (this.IsMoving || this.IsMoveCancelled || this.IsFinished || (this.Army != null && this.Army.GetPropertyValue(SimulationProperties.MovementRatio) <= 0f))
		{
			return false;
		}
		WorldPosition[] positions = this.WorldPath.WorldPositions;
		if (this.Army != null)
		{
			int current = Array.IndexOf(positions, this.Army.WorldPosition);
			if (current >= 0)
			{
				this.pathIndex = current;
			}
		}
		int end = positions.Length - 1;
		if (this.WorldPath.ControlPoints != null)
		{
			for (int index = 0; index < this.WorldPath.ControlPoints.Length; index++)
			{
				if (this.WorldPath.ControlPoints[index] > this.pathIndex)
				{
					end = Math.Min(end, this.WorldPath.ControlPoints[index]);
					break;
				}
			}
		}
		List<WorldPosition> intermediates = new List<WorldPosition>();
		for (int index = this.pathIndex + 1; index < end; index++)
		{
			intermediates.Add(positions[index]);
		}
		this.ArmyMoveToInstruction = new ArmyMoveToInstruction
		{
			From = positions[this.pathIndex],
			To = positions[end],
			IntermediatesPositions = intermediates.ToArray(),
			EstimatedTimeOfArrival = time + (end - this.pathIndex) * ArmyGoToInstruction.SecondsPerTile
		};
		this.OnStartMoving();
		return true;
	}

	/// <summary>
	/// Ends the leg under way when its arrival time is reached; the army is then at its end, and
	/// stops when the path is walked. True when the leg ended.
	/// </summary>
	public bool CompleteLeg(double time)
	{
		if (!this.IsMoving || time < this.ArmyMoveToInstruction.EstimatedTimeOfArrival)
		{
			return false;
		}
		int index = Array.IndexOf(this.WorldPath.WorldPositions, this.ArmyMoveToInstruction.To, this.pathIndex);
		this.pathIndex = (index >= 0) ? index : this.WorldPath.WorldPositions.Length - 1;
		this.ArmyMoveToInstruction = null;
		if (this.IsFinished)
		{
			this.OnStopMoving();
		}
		return true;
	}

	/// <summary>
	/// Stops the journey where the army stands; silent skips what the instruction does on
	/// stopping.
	/// </summary>
	public void Cancel(bool silent)
	{
		bool wasCancelled = this.IsMoveCancelled;
		this.IsMoveCancelled = true;
		this.ArmyMoveToInstruction = null;
		if (!silent && !wasCancelled)
		{
			this.OnStopMoving();
		}
	}

	public virtual void ReadXml(XmlReader reader)
	{
		this.ArmyGUID = reader.GetAttribute<ulong>("ArmyGUID");
		this.pathIndex = reader.GetAttribute<int>("PathIndex");
		this.IsMoveCancelled = reader.GetAttribute<bool>("IsMoveCancelled");
		reader.ReadStartElement();
		if (reader.IsStartElement("WorldPath"))
		{
			WorldPath worldPath = new WorldPath();
			reader.ReadElementSerializable<WorldPath>("WorldPath", ref worldPath);
			this.WorldPath = worldPath;
		}
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("ArmyGUID", (ulong)this.ArmyGUID);
		writer.WriteAttributeString<int>("PathIndex", this.pathIndex);
		writer.WriteAttributeString<bool>("IsMoveCancelled", this.IsMoveCancelled);
		if (this.WorldPath != null)
		{
			WorldPath worldPath = this.WorldPath;
			writer.WriteElementSerializable<WorldPath>("WorldPath", ref worldPath);
		}
	}

	/// <summary>
	/// Called when a leg starts.
	/// </summary>
	protected virtual void OnStartMoving()
	{
	}

	/// <summary>
	/// Called when the army stops: the path walked, or the journey cancelled.
	/// </summary>
	protected virtual void OnStopMoving()
	{
	}
}
