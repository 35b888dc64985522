/*
 * Carries a request to queue one technology's research, named by its definition, plus a
 * construction GUID filled in after the client sends it. Pack writes the name and then the GUID,
 * and Unpack reads them back in that same order.
 */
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
		// Rejecting a null or empty name here means a constructed order never reaches Pack with a
		// null name, where ToString is called on it.
		if (StaticString.IsNullOrEmpty(technologyDefinitionName))
		{
			throw new ArgumentNullException("technologyDefinitionName");
		}

		this.TechnologyDefinitionName = technologyDefinitionName;
	}

	[Flow(Order.Control.Write)]
	public StaticString TechnologyDefinitionName { get; private set; }

	/// <summary>
	/// The GUID the server gives the research's construction, the same on every client.
	/// </summary>
	[Flow(Order.Control.ClientNotModifiable)]
	public GameEntityGUID ConstructionGameEntityGUID { get; set; }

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
		// The GUID goes after the name. Unpack reads them in this order.
		writer.Write((ulong)this.ConstructionGameEntityGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TechnologyDefinitionName = new StaticString(reader.ReadString());
		this.ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", technology: {0}", this.TechnologyDefinitionName);
	}
}
