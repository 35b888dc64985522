using System.IO;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Xunit;

namespace Cyrotor.Tests
{
	public class SimulationTests
	{
		[Fact]
		public void PropertyIsComputedFromDescriptorsAndRecomputedWhenOneIsRemoved()
		{
			SimulationDescriptor city = Read(
				"<SimulationDescriptor Name='ClassCity' Type='Class'>" +
				"<SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='Food' BaseValue='10'/></SimulationPropertyDescriptors>" +
				"<SimulationModifierDescriptors><SimulationModifierDescriptor TargetProperty='Food' Operation='Addition' Value='5' Path='ClassCity'/></SimulationModifierDescriptors>" +
				"</SimulationDescriptor>");
			SimulationDescriptor bonus = Read(
				"<SimulationDescriptor Name='CityFoodBonus' Type='Bonus'>" +
				"<SimulationModifierDescriptors><SimulationModifierDescriptor TargetProperty='Food' Operation='Multiplication' Value='2' Path='ClassCity'/></SimulationModifierDescriptors>" +
				"</SimulationDescriptor>");
			SimulationObject simulationObject = new SimulationObject("City");
			simulationObject.AddDescriptor(city);
			simulationObject.AddDescriptor(bonus);
			simulationObject.Refresh();

			// The addition comes first, as the descriptors give it: (10 + 5) * 2.
			Assert.Equal(30f, simulationObject.GetPropertyValue("Food"));
			Assert.True(simulationObject.Tags.Contains("CityFoodBonus"));

			Assert.True(simulationObject.RemoveDescriptor(bonus));
			simulationObject.Refresh();
			Assert.Equal(15f, simulationObject.GetPropertyValue("Food"));
			Assert.False(simulationObject.Tags.Contains("CityFoodBonus"));
		}

		[Fact]
		public void AChangeAfterAPropertyRemovedBeforeItStillReachesTheParent()
		{
			// Read in this order, the city's properties sort as area, granary stock, gold.
			SimulationDescriptor cityClass = Read("<SimulationDescriptor Name='ClassCity' Type='Class'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='AreaOfRemoval' BaseValue='1'/></SimulationPropertyDescriptors></SimulationDescriptor>");
			SimulationDescriptor granary = Read("<SimulationDescriptor Name='CityGranaryOfRemoval' Type='Bonus'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='GranaryStockOfRemoval' BaseValue='1'/></SimulationPropertyDescriptors></SimulationDescriptor>");
			SimulationDescriptor treasury = Read("<SimulationDescriptor Name='CityTreasuryOfRemoval' Type='Bonus'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='GoldOfRemoval' BaseValue='5'/></SimulationPropertyDescriptors></SimulationDescriptor>");
			SimulationObject empire = new SimulationObject("Empire");
			empire.AddDescriptor(Read("<SimulationDescriptor Name='ClassEmpire' Type='Class'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='GoldOfRemoval' Composition='Sum'/></SimulationPropertyDescriptors></SimulationDescriptor>"));
			SimulationObject city = new SimulationObject("City");
			city.AddDescriptor(cityClass);
			city.AddDescriptor(granary);
			city.AddDescriptor(treasury);
			empire.AddChild(city);
			empire.Refresh();
			Assert.Equal(5f, empire.GetPropertyValue("GoldOfRemoval"));

			// The granary goes, then the city's gold changes: the gold is still refreshed into the empire's.
			Assert.True(city.RemoveDescriptor(granary));
			city.SetPropertyBaseValue("GoldOfRemoval", 8f);
			empire.Refresh();
			Assert.Equal(8f, empire.GetPropertyValue("GoldOfRemoval"));
		}

		[Fact]
		public void LowerPriorityComesFirstAndForceEndsItsGroup()
		{
			SimulationObject simulationObject = new SimulationObject("City");
			simulationObject.AddDescriptor(Read(
				"<SimulationDescriptor Name='ClassCity' Type='Class'>" +
				"<SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='Food' BaseValue='10'/></SimulationPropertyDescriptors>" +
				"<SimulationModifierDescriptors>" +
				"<SimulationModifierDescriptor TargetProperty='Food' Operation='Force' Value='100' Priority='1' Path='ClassCity'/>" +
				"<SimulationModifierDescriptor TargetProperty='Food' Operation='Addition' Value='1' Priority='1' Path='ClassCity'/>" +
				"<SimulationModifierDescriptor TargetProperty='Food' Operation='Percent' Value='0.5' Priority='0' Path='ClassCity'/>" +
				"<SimulationModifierDescriptor TargetProperty='Food' Operation='Percent' Value='0.5' Priority='3' Path='ClassCity'/>" +
				"</SimulationModifierDescriptors></SimulationDescriptor>"));
			simulationObject.Refresh();

			// 10 + 50% = 15; forced to 100, the addition of its group skipped; + 50% of 100.
			Assert.Equal(150f, simulationObject.GetPropertyValue("Food"));
		}

		[Fact]
		public void ModifierReadsAnotherPropertyComputedBeforeIt()
		{
			SimulationObject simulationObject = new SimulationObject("City");
			simulationObject.AddDescriptor(Read(
				"<SimulationDescriptor Name='ClassCity' Type='Class'>" +
				"<SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='Food'/><SimulationPropertyDescriptor Name='Population' BaseValue='1'/></SimulationPropertyDescriptors>" +
				"<SimulationModifierDescriptors>" +
				"<SimulationModifierDescriptor TargetProperty='Food' Operation='Addition' Value='$(Population)' Path='ClassCity'/>" +
				"<SimulationModifierDescriptor TargetProperty='Population' Operation='Addition' Value='3' Path='ClassCity'/>" +
				"</SimulationModifierDescriptors></SimulationDescriptor>"));
			simulationObject.Refresh();
			Assert.Equal(4f, simulationObject.GetPropertyValue("Food"));

			simulationObject.SetPropertyBaseValue("Population", 2f);
			simulationObject.Refresh();
			Assert.Equal(5f, simulationObject.GetPropertyValue("Food"));
		}

		[Fact]
		public void PrerequisiteHoldsOnItsPathAndFailsOffIt()
		{
			SimulationObject empire = new SimulationObject("Empire");
			empire.AddDescriptor(Read("<SimulationDescriptor Name='ClassEmpire' Type='Class'/>"));
			SimulationObject city = new SimulationObject("City");
			city.AddDescriptor(Read("<SimulationDescriptor Name='ClassCity' Type='Class'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='Food' BaseValue='20'/></SimulationPropertyDescriptors></SimulationDescriptor>"));
			city.Refresh();
			PathPrerequisite underEmpire = new PathPrerequisite("../ClassEmpire", false);
			InterpreterPrerequisite fedAndFree = new InterpreterPrerequisite("$(Food) >= 15 && !$Path(../ClassEmpire)", false);

			Assert.True(new PathPrerequisite("ClassCity", false).Check(city));
			Assert.False(underEmpire.Check(city));
			Assert.True(new PathPrerequisite("../ClassEmpire", true).Check(city));
			Assert.True(fedAndFree.Check(city));

			empire.AddChild(city);
			Assert.True(underEmpire.Check(city));
			Assert.False(fedAndFree.Check(city));
		}

		[Fact]
		public void UpwardModifierReachesTheAncestorItsPathNames()
		{
			SimulationObject empire = new SimulationObject("Empire");
			empire.AddDescriptor(Read("<SimulationDescriptor Name='ClassEmpire' Type='Class'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='Food' BaseValue='10'/><SimulationPropertyDescriptor Name='Gold' BaseValue='10'/></SimulationPropertyDescriptors></SimulationDescriptor>"));
			SimulationObject city = new SimulationObject("City");
			city.AddDescriptor(Read("<SimulationDescriptor Name='ClassCity' Type='Class'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='Food' BaseValue='10'/><SimulationPropertyDescriptor Name='Gold' BaseValue='10'/></SimulationPropertyDescriptors></SimulationDescriptor>"));
			empire.AddChild(city);
			SimulationObject district = new SimulationObject("District");
			district.AddDescriptor(Read(
				"<SimulationDescriptor Name='ClassDistrict' Type='Class'>" +
				"<SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='Food' BaseValue='10'/><SimulationPropertyDescriptor Name='Gold' BaseValue='10'/></SimulationPropertyDescriptors>" +
				"<SimulationModifierDescriptors>" +
				"<SimulationModifierDescriptor TargetProperty='Food' Operation='Addition' Value='5' Path='../ClassCity'/>" +
				"<SimulationModifierDescriptor TargetProperty='Food' Operation='Addition' Value='1' Path='..'/>" +
				"<SimulationModifierDescriptor TargetProperty='Gold' Operation='Addition' Value='3' Path='../../ClassEmpire'/>" +
				"</SimulationModifierDescriptors></SimulationDescriptor>"));

			// The district gets its modifiers before it joins its city, as a built district does.
			city.AddChild(district);
			empire.Refresh();
			city.Refresh();
			district.Refresh();
			Assert.Equal(new[] { 10f, 16f, 10f }, new[] { empire.GetPropertyValue("Food"), city.GetPropertyValue("Food"), district.GetPropertyValue("Food") });
			Assert.Equal(new[] { 13f, 10f, 10f }, new[] { empire.GetPropertyValue("Gold"), city.GetPropertyValue("Gold"), district.GetPropertyValue("Gold") });

			// Leaving the city withdraws both.
			city.RemoveChild(district);
			empire.Refresh();
			city.Refresh();
			Assert.Equal(10f, city.GetPropertyValue("Food"));
			Assert.Equal(10f, empire.GetPropertyValue("Gold"));
		}

		[Fact]
		public void DisposingAnUnlinkedProxyLeavesTheParentsDescriptorToIt()
		{
			SimulationDescriptor bonus = Read("<SimulationDescriptor Name='CityDistrictFood' Type='Bonus'><SimulationModifierDescriptors><SimulationModifierDescriptor TargetProperty='Food' Operation='Addition' Value='2' Path='ClassCity/ClassDistrict'/></SimulationModifierDescriptors></SimulationDescriptor>");
			SimulationObject city = new SimulationObject("City");
			city.AddDescriptor(Read("<SimulationDescriptor Name='ClassCity' Type='Class'/>"));
			city.AddDescriptor(bonus);
			SimulationObject district = new SimulationObject("DistrictProxy") { ModifierForward = Cyrotor.Path.ModifierForwardType.ChildrenOnly };
			district.AddDescriptor(Read("<SimulationDescriptor Name='DistrictFood' Type='Bonus'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='Food' BaseValue='1'/></SimulationPropertyDescriptors></SimulationDescriptor>"));
			city.AddChild_ModifierForwardType_ChildrenOnly(district);

			// The proxy is used as the world position evaluator uses it: its descriptors replaced (its Food kept),
			// then unlinked and disposed. The city's bonus stays the city's.
			district.RemoveAllDescriptors_ModifierForwardType_ChildrenOnly();
			district.AddDescriptor(Read("<SimulationDescriptor Name='ClassDistrict' Type='Class'/>"));
			district.Refresh();
			Assert.Equal(2f, district.GetPropertyValue("Food"));
			city.RemoveChild_ModifierForwardType_ChildrenOnly(district);
			district.Dispose();
			Assert.True(city.RemoveDescriptor(bonus));
		}

		/// <summary>
		/// Reads a descriptor as the databases read their files.
		/// </summary>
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
