/*
 * Describes an order for a round-up in an infiltrated city. It carries the city GUID and three
 * parallel per-hero arrays: GUIDs, anti-spy results and anti-spy parameters. Pack writes the city
 * GUID, a hero count, then one record per hero, and Unpack rebuilds all three arrays from those
 * records.
 */
using System.IO;
using Cyrotor;

public class OrderRoundUp : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfIntelligence/OrderRoundUp");

	public GameEntityGUID InfiltratedCityGUID { get; set; }

	[Flow(Order.Control.Write)]
	public GameEntityGUID[] HeroesGUIDs { get; set; }

	[Flow(Order.Control.Write)]
	public DepartmentOfIntelligence.AntiSpyResult[] AntiSpyResults { get; set; }

	public float[] AntiSpyParameters { get; set; }

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// Only the city GUID is set here, so all three arrays stay null until they are assigned or
	/// unpacked.
	/// </summary>
	public OrderRoundUp(int empireIndex, GameEntityGUID cityGuid)
		: base(empireIndex)
	{
		InfiltratedCityGUID = cityGuid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)InfiltratedCityGUID);
		// A null hero array logs an error and packs count 0. The other two arrays are then not
		// written at all.
		if (HeroesGUIDs == null)
		{
			Cyrotor.Diagnostics.LogError("GarrisonsGuids can't be null");
			writer.Write(0);
			return;
		}
		writer.Write(HeroesGUIDs.Length);
		// All three arrays are read at the same index, so AntiSpyResults and AntiSpyParameters
		// must be at least as long as HeroesGUIDs. Each record is a ulong, an int and a float,
		// which is 16 bytes. Two heroes therefore pack as a 4-byte count plus 32 bytes.
		for (int i = 0; i < HeroesGUIDs.Length; i++)
		{
			writer.Write((ulong)HeroesGUIDs[i]);
			writer.Write((int)AntiSpyResults[i]);
			writer.Write(AntiSpyParameters[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		InfiltratedCityGUID = (GameEntityGUID)reader.ReadUInt64();
		int heroCount = reader.ReadInt32();
		// A count of zero or less gives three empty arrays rather than nulls, so callers can index
		// them with the same length.
		if (heroCount <= 0)
		{
			HeroesGUIDs = new GameEntityGUID[0];
			AntiSpyResults = new DepartmentOfIntelligence.AntiSpyResult[0];
			AntiSpyParameters = new float[0];
			return;
		}
		HeroesGUIDs = new GameEntityGUID[heroCount];
		AntiSpyResults = new DepartmentOfIntelligence.AntiSpyResult[heroCount];
		AntiSpyParameters = new float[heroCount];
		for (int i = 0; i < heroCount; i++)
		{
			HeroesGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
			AntiSpyResults[i] = (DepartmentOfIntelligence.AntiSpyResult)reader.ReadInt32();
			AntiSpyParameters[i] = reader.ReadSingle();
		}
	}
}
