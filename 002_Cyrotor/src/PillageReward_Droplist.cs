/*
 * Grants a reward drawn from the droplist named in XML for the pillaging army's empire.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;

public class PillageReward_Droplist : PillageReward
{
	[XmlAttribute]
	public string DroplistName { get; set; }

	public override IDroppable ComputeReward(Army army, InterpreterContext context)
	{
		// Returns null when the droplist database or the named droplist is not found.
		IDatabase<Droplist> database = Databases.GetDatabase<Droplist>(false);
		if (database == null)
		{
			return null;
		}
		Droplist value;
		if (database.TryGetValue(this.DroplistName, out value))
		{
			return Droplist.GetReward(army.Empire, value);
		}
		return null;
	}
}
