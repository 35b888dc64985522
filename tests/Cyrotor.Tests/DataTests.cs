/*
 * Checks that database files load. One test writes a small technology datatable to the temp folder
 * and reads back its costs and prerequisite. The other loads an empty datatable into a database of
 * every non-generic class that implements IDatatableElement, and collects the types whose LoadFile
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using Xunit;

namespace Cyrotor.Tests
{
	public class DataTests
	{
		[Fact]
		public void DatabaseFileReadsAConstructibleWithItsCostsAndPrerequisites()
		{
			string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DataTests.TechnologyDefinition.xml");
			// The file gives a fixed cost of 12 Production and an EmpirePoint cost written as the
			// formula 2 * 3.
			File.WriteAllText(file, "<Datatable><TechnologyDefinition Name=\"DataTestsTechnology\">"
				+ "<Cost ResourceName=\"Production\">12</Cost><CustomCost ResourceName=\"EmpirePoint\">2 * 3</CustomCost>"
				+ "<TechnologyPrerequisite>DataTestsOtherTechnology</TechnologyPrerequisite>"
				+ "</TechnologyDefinition></Datatable>");
			Assert.True(Databases.LoadDatabase(typeof(TechnologyDefinition), file));

			TechnologyDefinition technology = Databases.GetDatabase<TechnologyDefinition>(false).GetValue("DataTestsTechnology");
			IConstructionCost[] costs = technology.Costs;
			Assert.Equal(new[] { "Production", "EmpirePoint" }, costs.Select(cost => (string)cost.ResourceName));
			// Costs keep their file order, and GetValue evaluates the formula, so 2 * 3 gives 6.
			Assert.Equal(new[] { 12f, 6f }, costs.Select(cost => cost.GetValue()));
			Assert.Equal("DataTestsOtherTechnology", (string)Assert.IsType<TechnologyPrerequisite>(Assert.Single(technology.Prerequisites)).SimulationDescriptorReference);
		}

		[Fact]
		public void EveryDatatableElementTypeReadsADatabaseFile()
		{
			string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DataTests.Empty.xml");
			File.WriteAllText(file, "<Datatable />");
			List<string> refused = new List<string>();
			foreach (Type type in typeof(IDatatableElement).Assembly.GetTypes())
			{
				// The strategic network is built by the AI from its definition, never read from data.
				if (type.IsClass && !type.ContainsGenericParameters && typeof(IDatatableElement).IsAssignableFrom(type) && type != typeof(StrategicNetwork))
				{
					// Database<T> is made for each type through reflection and used through
					// IDatabaseControl, so no type has to be named in the test.
					IDatabaseControl database = (IDatabaseControl)Activator.CreateInstance(typeof(Database<>).MakeGenericType(type));
					if (!database.LoadFile(file))
					{
						refused.Add(type.FullName);
					}
				}
			}

			// If this fails, the refused type names are shown in the failure message.
			Assert.Empty(refused);
		}
	}
}
