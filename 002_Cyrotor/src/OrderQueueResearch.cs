using System;
using System.IO;
using Cyrotor;

/// <summary>
/// Queues the research of a technology in the empire's research queue.
/// </summary>
public class OrderQueueResearch : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfScience/OrderQueueResearch");

	public OrderQueueResearch(int empireIndex, StaticString technologyDefinitionName)
		: base(empireIndex)
	{
		if (StaticString.IsNullOrEmpty(technologyDefinitionName))
		{
			throw new ArgumentNullException("technologyDefinitionName");
		}

		this.TechnologyDefinitionName = technologyDefinitionName;
	}

	[Flow(Order.Control.Write)]
	public StaticString TechnologyDefinitionName { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderQueueResearch.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.TechnologyDefinitionName.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TechnologyDefinitionName = new StaticString(reader.ReadString());
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", technology: {0}", this.TechnologyDefinitionName);
	}
}
