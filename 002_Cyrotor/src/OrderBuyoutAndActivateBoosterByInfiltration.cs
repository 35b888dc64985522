using System.Collections.Generic;
using System.IO;
using Cyrotor;

/// <summary>
/// Boosters bought out and activated by a spy's infiltration action. They apply to the infiltrated
/// city, or to the spy's own empire when ActivateOnInstigator is set. The shared infiltration fields
/// follow the booster fields.
/// </summary>
public class OrderBuyoutAndActivateBoosterByInfiltration : OrderBuyoutAndActivateBooster, IOrderByInfiltration
{
	public static new StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderBuyoutAndActivateBoosterByInfiltration");

	public OrderBuyoutAndActivateBoosterByInfiltration(int empireIndex, string infiltrationActionName, GameEntityGUID infiltratedCityGuid, BoosterDeclaration[] boosterDeclarations)
		: base(empireIndex, boosterDeclarations)
	{
		// Pack writes the name as it stands, so it is never left null.
		this.InfiltrationActionName = infiltrationActionName ?? string.Empty;
		this.InfiltratedCityGUID = infiltratedCityGuid;
	}

	[Flow(Order.Control.Write)]
	public bool ActivateOnInstigator { get; set; }

	[Flow(Order.Control.Write)]
	public GameEntityGUID InfiltratedCityGUID { get; set; }

	[Flow(Order.Control.Write)]
	public string InfiltrationActionName { get; set; }

	[Flow(Order.Control.Read)]
	public ConstructionCost[] InfiltrationCosts { get; set; }

	[Flow(Order.Control.Read)]
	public DepartmentOfIntelligence.AntiSpyResult AntiSpyResult { get; set; }

	[Flow(Order.Control.Read)]
	public float AntiSpyParameter { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderBuyoutAndActivateBoosterByInfiltration.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ActivateOnInstigator);
		IOrderByInfiltrationExtension.Pack(this, writer);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ActivateOnInstigator = reader.ReadBoolean();
		IOrderByInfiltrationExtension.Unpack(this, reader);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", infiltrated city guid: {0:X8}, action: {1}, on instigator: {2}", this.InfiltratedCityGUID, this.InfiltrationActionName, this.ActivateOnInstigator);
	}

	/// <summary>
	/// One declaration for each booster the action references, all with the action's duration.
	/// </summary>
	protected static BoosterDeclaration[] GetBoosterDeclarations(IInfiltrationActionWithBooster infiltrationAction)
	{
		List<BoosterDeclaration> boosterDeclarations = new List<BoosterDeclaration>();
		if (infiltrationAction.BoosterReferences != null)
		{
			for (int index = 0; index < infiltrationAction.BoosterReferences.Length; index++)
			{
				boosterDeclarations.Add(new BoosterDeclaration(infiltrationAction.BoosterReferences[index].Name, infiltrationAction.Duration));
			}
		}
		return boosterDeclarations.ToArray();
	}
}
