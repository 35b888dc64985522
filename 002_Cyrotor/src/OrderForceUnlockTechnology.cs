/*
 * Carries one technology name for an empire. The constructor refuses a missing name, Pack writes
 * the name as a string after the base fields, and Unpack wraps the string it reads in a new
 * StaticString.
 */
using System;
using System.IO;
using Cyrotor;

/// <summary>
/// Unlocks a technology without research or cost (a quest reward).
/// </summary>
public class OrderForceUnlockTechnology : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfScience/OrderForceUnlockTechnology");

	public OrderForceUnlockTechnology(int empireIndex, StaticString technologyDefinitionName)
		: base(empireIndex)
	{
		// Null names and empty names are both refused here, each with ArgumentNullException.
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
			return OrderForceUnlockTechnology.AuthenticationPath;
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
		// This path builds the name directly and does not repeat the constructor's check.
		this.TechnologyDefinitionName = new StaticString(reader.ReadString());
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", technology: {0}", this.TechnologyDefinitionName);
	}
}
