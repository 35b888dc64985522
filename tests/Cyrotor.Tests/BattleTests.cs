/*
 * Tests battle geometry and targeting. Formations are fetched by orientation, unit count and type,
 * and slot positions are compared after projecting them onto the facing direction. A target bound
 * to a unit adds its targeters to that unit's list and takes them out again. The targeting test
 * builds units and a contender without running their constructors and sets Group and Contender
 * through reflection, so only the members the target touches hold values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	public class BattleTests
	{
		[Fact]
		public void FormationTurnsWithTheUnitAndKeepsItsFrontRankAhead()
		{
			WorldFormation east = WorldFormation.GetFormation(WorldOrientation.East, 5, WorldFormation.WorldFormationType.Normal);
			// Two orientation steps: the slot angles below differ by 120 degrees, so each step
			// turns the formation 60 degrees.
			WorldOrientation turned = WorldOrientation.East.Rotate(2);
			WorldFormation formation = east.Rotate(turned);

			// The same formation is shared, so the battle states can tell a change of formation by reference.
			Assert.Same(WorldFormation.GetFormation(turned, 5, WorldFormation.WorldFormationType.Normal), formation);
			Assert.Equal(5, formation.WorldFormationPositions.Length);
			Vector3 forward = turned.ToQuaternion() * Vector3.forward;
			// The least advanced front slot must still lie ahead of the most advanced rear slot
			// along the facing direction.
			float rearmostFront = formation.WorldFormationPositions.Where((WorldFormationPosition slot) => slot.IsFront).Min((WorldFormationPosition slot) => Vector3.Dot((Vector3)slot, forward));
			float foremostRear = formation.WorldFormationPositions.Where((WorldFormationPosition slot) => !slot.IsFront).Max((WorldFormationPosition slot) => Vector3.Dot((Vector3)slot, forward));
			Assert.True(rearmostFront > foremostRear);
			for (int index = 0; index < 5; index++)
			{
				Assert.Equal(120f, formation.WorldFormationPositions[index].AngleInDegrees - east.WorldFormationPositions[index].AngleInDegrees, 3);
			}
		}

		[Fact]
		public void AttackFormationWidensTheFrontRank()
		{
			WorldFormation normal = WorldFormation.GetFormation(WorldOrientation.SouthWest, 8, WorldFormation.WorldFormationType.Normal);
			WorldFormation offense = WorldFormation.GetFormation(WorldOrientation.SouthWest, 8, WorldFormation.WorldFormationType.Offense);

			Assert.NotSame(normal, offense);
			// For 8 units the normal formation has 3 front slots and the offense formation has 4.
			Assert.Equal(3, normal.WorldFormationPositions.Count((WorldFormationPosition slot) => slot.IsFront));
			Assert.Equal(4, offense.WorldFormationPositions.Count((WorldFormationPosition slot) => slot.IsFront));
		}

		[Fact]
		public void ATargetBoundToAUnitCountsAndTakesBackTheTargetersItGaveTheUnit()
		{
			// Constructors are skipped, so Targeters must be set by hand before AddTargeter adds
			// to it.
			BattleSimulationUnit unit = (BattleSimulationUnit)RuntimeHelpers.GetUninitializedObject(typeof(BattleSimulationUnit));
			unit.Targeters = new List<BattleSimulationUnit>();
			BattleSimulationUnit targeter = (BattleSimulationUnit)RuntimeHelpers.GetUninitializedObject(typeof(BattleSimulationUnit));
			BattleContender contender = (BattleContender)RuntimeHelpers.GetUninitializedObject(typeof(BattleContender));
			// The targeter belongs to group 1, the group the count is asked for below.
			typeof(BattleContender).GetProperty("Group").SetValue(contender, (byte)1);
			typeof(BattleSimulationUnit).GetProperty("Contender").SetValue(targeter, contender);
			BattleSimulationTarget target = new BattleSimulationTarget(WorldPosition.Invalid, unit);

			target.AddTargeter(targeter);
			Assert.Equal(1, target.GetTargetersCountByGroup(1));
			target.RemoveTargeter(targeter);
			Assert.Empty(unit.Targeters);
		}
	}
}
