/*
 * Round-trip tests that pack game orders into a memory stream through the base Order type, unpack
 * them into a second instance, and compare the values. The stream is rewound between the two
 * calls. Each test also checks that unpacking read exactly the bytes that packing wrote.
 * PackAndUnpack does the same round trip for any order type without needing its constructor
 * arguments.
 */
using System.IO;
using Xunit;

namespace Cyrotor.Tests
{
	public class OrderTests
	{
		[Fact]
		public void BoosterThroughArmyComesBackWholeThroughTheFrameworkPackAndUnpack()
		{
			// Two declarations with different names and durations, so the test can tell their
			// order after unpacking.
			OrderBuyoutAndActivateBoosterThroughArmy sent = new OrderBuyoutAndActivateBoosterThroughArmy(3, 5, (GameEntityGUID)77UL, new OrderBuyoutAndActivateBooster.BoosterDeclaration[]
			{
				new OrderBuyoutAndActivateBooster.BoosterDeclaration("BoosterFortify", 0),
				new OrderBuyoutAndActivateBooster.BoosterDeclaration("BoosterFood", 4)
			});
			sent.TicketNumber = 12UL;
			sent.ArmyGUID = (GameEntityGUID)99UL;
			sent.ArmyActionName = "ArmyActionFortify";
			sent.NumberOfActionPointsToSpend = 1.5f;
			sent.ArmyActionCooldownDuration = 2f;
			sent.IgnoreCost = true;

			MemoryStream stream = new MemoryStream();
			((Cyrotor.Unity.Game.Orders.Order)sent).Pack(new BinaryWriter(stream));
			stream.Position = 0;
			// The receiver starts with zero indices, a zero GUID and no declarations, so every
			// asserted value has to come from the stream.
			OrderBuyoutAndActivateBoosterThroughArmy received = new OrderBuyoutAndActivateBoosterThroughArmy(0, 0, GameEntityGUID.Zero, new OrderBuyoutAndActivateBooster.BoosterDeclaration[0]);
			((Cyrotor.Unity.Game.Orders.Order)received).Unpack(new BinaryReader(stream));

			// If Position equals Length, Unpack read neither more nor less than Pack wrote.
			Assert.Equal(stream.Length, stream.Position);
			Assert.Equal(12UL, received.TicketNumber);
			Assert.Equal(3, received.EmpireIndex);
			Assert.Equal(5, received.TargetEmpireIndex);
			Assert.Equal(77UL, received.TargetGUID);
			Assert.Equal((GameEntityGUID)99UL, received.ArmyGUID);
			Assert.Equal("ArmyActionFortify", received.ArmyActionName.ToString());
			Assert.Equal(1.5f, received.NumberOfActionPointsToSpend);
			Assert.Equal(2f, received.ArmyActionCooldownDuration);
			Assert.True(received.IgnoreCost);
			Assert.Equal(2, received.BoosterDeclarations.Length);
			Assert.Equal("BoosterFortify", received.BoosterDefinitionName.ToString());
			Assert.Equal("BoosterFood", received.BoosterDeclarations[1].BoosterDefinitionName.ToString());
			Assert.Equal(4, received.BoosterDeclarations[1].Duration);
		}

		[Fact]
		public void CostsAndFlagsOfOrdersComeBackThroughPackAndUnpack()
		{
			CustomConstructionCost custom = new CustomConstructionCost { XmlSerializableResourceName = "EmpireMoney", XmlSerializableInterperterValue = "2", InstantOnCompletion = true };
			CurveCustomConstructionCost curve = new CurveCustomConstructionCost { XmlSerializableResourceName = "EmpireMoney", XmlSerializableInterperterValue = "2", CurveReference = "Curve", Ceil = false };
			OrderConvertVillage convert = new OrderConvertVillage(1, (GameEntityGUID)5UL, WorldPosition.Invalid);
			// Three different cost types in one array; the cast on the second element throws
			// unless each element comes back as its own type.
			convert.ConvertionCost = new IConstructionCost[] { custom, curve, new ConstructionCost("EmpireMoney", 3f, false, true) };
			OrderConvertVillage convertReceived = OrderTests.PackAndUnpack(convert);
			Assert.True(convertReceived.ConvertionCost[0].InstantOnCompletion);
			Assert.False(((CurveCustomConstructionCost)convertReceived.ConvertionCost[1]).Ceil);
			Assert.True(convertReceived.ConvertionCost[2].InstantOnCompletion);

			Assert.True(OrderTests.PackAndUnpack(new OrderSpawnArmy(1, new WorldPosition(2, 3), 0, false, true, true, false, "UnitDesign")).HaveActionPointOnSpawn);
			Assert.Equal(2, OrderTests.PackAndUnpack(new OrderRazePointOfInterest(2, (GameEntityGUID)5UL, (GameEntityGUID)6UL)).EmpireIndex);
		}

		private static T PackAndUnpack<T>(T sent) where T : Cyrotor.Unity.Game.Orders.Order
		{
			MemoryStream stream = new MemoryStream();
			sent.Pack(new BinaryWriter(stream));
			stream.Position = 0;
			// Creates the instance without running any constructor, so all fields start at their
			// defaults and only Unpack can fill them.
			T received = (T)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(T));
			received.Unpack(new BinaryReader(stream));
			// This check runs for every order passed through the helper, not only the one in the
			// first test.
			Assert.Equal(stream.Length, stream.Position);
			return received;
		}
	}
}
