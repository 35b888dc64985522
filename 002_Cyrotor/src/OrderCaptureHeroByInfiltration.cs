/*
 * Asks to capture a hero through an infiltration action in a city; the constructor sets only the
 * city id and the action name.
 */
using Cyrotor;

public class OrderCaptureHeroByInfiltration : Order, IOrderByInfiltration
{
	public OrderCaptureHeroByInfiltration(int empireIndex, GameEntityGUID cityGuid, string infiltrationActionName) : base (empireIndex)
	{
		InfiltratedCityGUID = cityGuid;
		InfiltrationActionName = infiltrationActionName;
	}

	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderCaptureHeroByInfiltration";

	public GameEntityGUID InfiltratedCityGUID { get; set; }
	public string InfiltrationActionName { get; set; }
	public ConstructionCost[] InfiltrationCosts { get; set; }
	public DepartmentOfIntelligence.AntiSpyResult AntiSpyResult { get; set; }
	public float AntiSpyParameter { get; set; }

	public override StaticString Path
	{
		get { return AuthenticationPath; }
	}

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		// Every field after the base payload goes through the shared infiltration extension's Pack
		// and Unpack, so their layout is defined there and the two calls must stay paired.
		IOrderByInfiltrationExtension.Pack(this, writer);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		IOrderByInfiltrationExtension.Unpack(this, reader);
	}
}
