/*
 * Carries a request to unlock one or more technologies through an infiltrated city, holding the
 * infiltration action, costs and anti-spy outcome that IOrderByInfiltration requires. Pack writes
 * the infiltration block before the base order fields, and Unpack reads in that same order, so the
 * two must be changed together. The technology names follow as a count and then one string each.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;
using System.Xml.XPath;

public class OrderUnlockTechnologyByInfiltration : Order, IOrderByInfiltration
{
	public static readonly StaticString AuthenticationPath = "DepartmentOfScience/OrderUnlockTechnologyByInfiltration";

	public StaticString[] TechnologyDefinitionNames { get; private set; }

	[Order.Flow(Order.Control.Changeable)]
	public GameEntityGUID InfiltratedCityGUID { get; set; }

	[Order.Flow(Order.Control.Changeable)]
	public string InfiltrationActionName { get; set; }

	[Order.Flow(Order.Control.Computed)]
	public ConstructionCost[] InfiltrationCosts { get; set; }

	public DepartmentOfIntelligence.AntiSpyResult AntiSpyResult { get; set; }

	public float AntiSpyParameter { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderUnlockTechnologyByInfiltration.AuthenticationPath;
		}
	}

	/// <summary>
	/// Rejects a null or empty technology name and wraps it in a one-element array;
	/// infiltrationActionName is stored without a check.
	/// </summary>
	public OrderUnlockTechnologyByInfiltration(int empireIndex, string infiltrationActionName, GameEntityGUID cityGuid, string technologyDefinitionName) : base(empireIndex)
	{
		if (string.IsNullOrEmpty(technologyDefinitionName))
		{
			throw new ArgumentNullException("technologyDefinitionName");
		}
		this.InfiltratedCityGUID = cityGuid;
		this.InfiltrationActionName = infiltrationActionName;
		this.TechnologyDefinitionNames = new StaticString[]
		{
			technologyDefinitionName
		};
	}

	/// <summary>
	/// Takes the names array as given and leaves InfiltrationActionName null; the array must be
	/// non-null before Pack reads its Length.
	/// </summary>
	public OrderUnlockTechnologyByInfiltration(int empireIndex, GameEntityGUID cityGuid, StaticString[] technologyDefinitionNames) : base(empireIndex)
	{
		this.InfiltratedCityGUID = cityGuid;
		this.TechnologyDefinitionNames = technologyDefinitionNames;
	}

	public override void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		// Infiltration data comes first on the wire; moving it after base.Pack without changing
		// Unpack would desynchronize the read.
		IOrderByInfiltrationExtension.Pack(this, writer);
		base.Pack(writer);
		writer.Write(this.TechnologyDefinitionNames.Length);
		for (int i = 0; i < this.TechnologyDefinitionNames.Length; i++)
		{
			writer.Write(this.TechnologyDefinitionNames[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		IOrderByInfiltrationExtension.Unpack(this, reader);
		base.Unpack(reader);
		// The minimum element size is 1 because each string written by BinaryWriter carries at
		// least a one-byte length prefix; a count of 4 therefore needs at least 4 bytes left.
		int technologyCount = OrderUnlockTechnologyByInfiltration.ReadCount(reader, 1);
		this.TechnologyDefinitionNames = new StaticString[technologyCount];
		for (int i = 0; i < technologyCount; i++)
		{
			// The string read here converts implicitly to StaticString on assignment.
			this.TechnologyDefinitionNames[i] = reader.ReadString();
		}
	}

	private static int ReadCount(BinaryReader reader, int minElementSize)
	{
		int count = reader.ReadInt32();
		if (count < 0)
		{
			throw new InvalidDataException("Negative element count.");
		}
		Stream stream = reader.BaseStream;
		if (stream.CanSeek && (long)count * minElementSize > stream.Length - stream.Position)
		{
			throw new InvalidDataException("Element count exceeds remaining data.");
		}
		return count;
	}
}
