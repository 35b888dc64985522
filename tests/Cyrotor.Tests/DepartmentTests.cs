using System.IO;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Xunit;

namespace Cyrotor.Tests
{
	public class DepartmentTests
	{
		/// <summary>
		/// A construction cost is multiplied by the context's "{Resource}CostMultiplier" when the
		/// context has one; other resources, and the cost asked without bonus, keep their value.
		/// </summary>
		[Fact]
		public void ProductionCostTakesTheContextsMultiplierOfItsResource()
		{
			SimulationObject city = new SimulationObject("City");
			city.AddDescriptor(DepartmentTests.Read(
				"<SimulationDescriptor Name='ClassCity' Type='Class'>" +
				"<SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='ProductionCostMultiplier' BaseValue='0.5'/></SimulationPropertyDescriptors>" +
				"</SimulationDescriptor>"));
			city.Refresh();
			ConstructionCost production = new ConstructionCost("Production", 120f, false, false);
			ConstructionCost money = new ConstructionCost("EmpireMoney", 40f, false, false);

			Assert.Equal(60f, DepartmentOfTheTreasury.GetProductionCostWithBonus(city, null, production));
			Assert.Equal(40f, DepartmentOfTheTreasury.GetProductionCostWithBonus(city, null, money));
			Assert.Equal(120f, DepartmentOfTheTreasury.GetProductionCostWithBonus(city, null, production, false));
		}

		/// <summary>
		/// Relations start unknown; a declared war makes the other empire an enemy (not a friend) and
		/// tells the listeners the former state; a silent peace makes it a friend without telling.
		/// An empire has no relation with itself.
		/// </summary>
		[Fact]
		public void WarMakesTheOtherEmpireAnEnemyAndPeaceAFriend()
		{
			IDatabase<DiplomaticRelationState> states = Databases.GetDatabase<DiplomaticRelationState>(true);
			foreach (StaticString name in new StaticString[] { DiplomaticRelationState.Names.Unknown, DiplomaticRelationState.Names.War, DiplomaticRelationState.Names.Peace })
			{
				if (!states.ContainsKey(name))
				{
					states.Add(new DiplomaticRelationState { XmlSerializableName = name });
				}
			}
			MajorEmpire first = new MajorEmpire("DepartmentTests#0", null, 0) { Index = 0 };
			MajorEmpire second = new MajorEmpire("DepartmentTests#1", null, 1) { Index = 1 };
			DepartmentOfForeignAffairs diplomacy = new DepartmentOfForeignAffairs(first);
			DiplomaticRelationStateChangeEventArgs raised = null;
			diplomacy.DiplomaticRelationStateChange += (object sender, DiplomaticRelationStateChangeEventArgs e) => raised = e;

			Assert.Null(diplomacy.GetDiplomaticRelation(first));
			Assert.Equal(DiplomaticRelationState.Names.Unknown, diplomacy.GetDiplomaticRelation(second).State.Name);
			Assert.False(diplomacy.IsInWarWithSomeone());

			diplomacy.SetDiplomaticRelationState(second, DiplomaticRelationState.Names.War);
			Assert.True(diplomacy.IsAtWarWith(second));
			Assert.True(diplomacy.IsEnnemy(second));
			Assert.True(diplomacy.IsInWarWithSomeone());
			Assert.False(diplomacy.IsFriend(second));
			Assert.Same(second, raised.EmpireWithWhichTheStatusChange);
			Assert.Equal(DiplomaticRelationState.Names.Unknown, raised.PreviousDiplomaticRelationState.Name);

			diplomacy.SetDiplomaticRelationState(second, DiplomaticRelationState.Names.Peace, false);
			Assert.True(diplomacy.IsFriend(second));
			Assert.False(diplomacy.IsEnnemy(second));
			Assert.Equal(DiplomaticRelationState.Names.War, raised.DiplomaticRelationState.Name);
		}

		private static SimulationDescriptor Read(string xml)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(SimulationDescriptor));
			using (StringReader reader = new StringReader(xml))
			{
				return (SimulationDescriptor)serializer.Deserialize(reader);
			}
		}
	}
}
