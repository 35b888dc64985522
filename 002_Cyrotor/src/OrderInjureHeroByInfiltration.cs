/*
 * Injures a hero through an infiltrated city and adds the city GUID, action name, costs and
 * anti-spy result and parameter that IOrderByInfiltration requires. It reports its own path
 * through a separately named static field, which leaves the base order's path unchanged. Pack and
 * Unpack first handle the hero GUID through the base class and then hand the infiltration fields
 * to IOrderByInfiltrationExtension, so both sides must run in that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderInjureHeroByInfiltration : OrderInjureHero, IOrderByInfiltration
{
	public static StaticString AuthenticationPathInfiltration = new StaticString("DepartmentOfEducation/OrderInjureHeroByInfiltration");

	public override StaticString Path
	{
		get
		{
			return OrderInjureHeroByInfiltration.AuthenticationPathInfiltration;
		}
	}

	public GameEntityGUID InfiltratedCityGUID { get; set; }

	public string InfiltrationActionName { get; set; }

	public ConstructionCost[] InfiltrationCosts { get; set; }

	public DepartmentOfIntelligence.AntiSpyResult AntiSpyResult { get; set; }

	public float AntiSpyParameter { get; set; }

	public OrderInjureHeroByInfiltration(int empireIndex, GameEntityGUID heroGuid, GameEntityGUID cityGuid, string actionName) : base(empireIndex, heroGuid)
	{
		this.InfiltratedCityGUID = cityGuid;
		this.InfiltrationActionName = actionName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		IOrderByInfiltrationExtension.Pack(this, writer);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		IOrderByInfiltrationExtension.Unpack(this, reader);
	}
}
