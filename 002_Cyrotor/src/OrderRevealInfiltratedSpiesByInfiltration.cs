/*
 * Describes an infiltration order that reveals spies in an infiltrated city. It carries the action
 * name, city GUID, spy count and damage, and the hero GUIDs are filled in later. Pack writes the
 * base fields first, then the infiltration fields through IOrderByInfiltrationExtension, then
 * damage, count and the count-prefixed hero GUIDs. Unpack follows that exact sequence.
 * AntiSpyResult and AntiSpyParameter are not written by this class's own code.
 */
using System.IO;
using Cyrotor;

public class OrderRevealInfiltratedSpiesByInfiltration : Order, IOrderByInfiltration
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfIntelligence/OrderRevealInfiltratedSpiesByInfiltration");

	[Flow(Order.Control.Read)]
	public GameEntityGUID InfiltratedCityGUID { get; set; }

	[Flow(Order.Control.Write)]
	public GameEntityGUID[] InfiltratedHeroGUIDs { get; set; }

	[Flow(Order.Control.Read)]
	public string InfiltrationActionName { get; set; }

	[Flow(Order.Control.Feedback)]
	public ConstructionCost[] InfiltrationCosts { get; set; }

	public DepartmentOfIntelligence.AntiSpyResult AntiSpyResult { get; set; }

	public float AntiSpyParameter { get; set; }

	[Flow(Order.Control.Read)]
	public int NumberOfSpiesToReveal { get; set; }

	public float Damage { get; set; }

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// InfiltratedHeroGUIDs is not set here and stays null until it is assigned or unpacked.
	/// </summary>
	public OrderRevealInfiltratedSpiesByInfiltration(int empireIndex, string infiltrationActionName, GameEntityGUID infiltratedCityGUID, int numberOfSpiesToReveal, float damage)
		: base(empireIndex)
	{
		InfiltrationActionName = infiltrationActionName;
		InfiltratedCityGUID = infiltratedCityGUID;
		NumberOfSpiesToReveal = numberOfSpiesToReveal;
		Damage = damage;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The shared infiltration fields go right after the base fields, and Unpack reads them at
		// the same point, so the two calls must stay aligned.
		IOrderByInfiltrationExtension.Pack(this, writer);
		writer.Write(Damage);
		writer.Write(NumberOfSpiesToReveal);
		// A null array and an empty array both pack as count 0.
		if (InfiltratedHeroGUIDs != null)
		{
			writer.Write(InfiltratedHeroGUIDs.Length);
			for (int i = 0; i < InfiltratedHeroGUIDs.Length; i++)
			{
				writer.Write((ulong)InfiltratedHeroGUIDs[i]);
			}
		}
		else
		{
			writer.Write(0);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		IOrderByInfiltrationExtension.Unpack(this, reader);
		Damage = reader.ReadSingle();
		NumberOfSpiesToReveal = reader.ReadInt32();
		int infiltratedHeroCount = reader.ReadInt32();
		// A zero or negative count leaves the array null. For example, an empty array packed on
		// one side arrives as null on the other.
		if (infiltratedHeroCount > 0)
		{
			InfiltratedHeroGUIDs = new GameEntityGUID[infiltratedHeroCount];
			for (int i = 0; i < infiltratedHeroCount; i++)
			{
				InfiltratedHeroGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
			}
		}
		else
		{
			InfiltratedHeroGUIDs = null;
		}
	}
}
