/*
 * Carries a governor-poisoning infiltration order. The base order takes the action's name, the
 * city and the booster declarations. This class adds a single float, written right after the base
 * fields by Pack and read from the same place by Unpack.
 */
using System;
using System.IO;
using Cyrotor;

/// <summary>
/// A spy's action on an infiltrated city that poisons its governor, damaging him at once, by
/// InstantDamagePercent, and activates the action's boosters on the city.
/// </summary>
public class OrderDamageGovernorByInfiltration : OrderBuyoutAndActivateBoosterByInfiltration
{
	public static new StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderDamageGovernorByInfiltration");

	public OrderDamageGovernorByInfiltration(int empireIndex, GameEntityGUID infiltratedCityGuid, InfiltrationActionOnCity_PoisonGovernor infiltrationAction)
		: base(empireIndex, OrderDamageGovernorByInfiltration.GetName(infiltrationAction), infiltratedCityGuid, OrderBuyoutAndActivateBoosterByInfiltration.GetBoosterDeclarations(infiltrationAction))
	{
		// The null check in GetName runs while the base constructor's arguments are evaluated,
		// before GetBoosterDeclarations, so by the time this line runs the action is known to be
		// non-null.
		this.InstantDamagePercent = infiltrationAction.InstantDamagePercent;
	}

	[Flow(Order.Control.Write)]
	public float InstantDamagePercent { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderDamageGovernorByInfiltration.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.InstantDamagePercent);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.InstantDamagePercent = reader.ReadSingle();
	}

	public override string ToString()
	{
		// The stored value is shown with a percent sign added. It is not multiplied or rounded.
		return base.ToString() + string.Format(", instant damage: {0}%", this.InstantDamagePercent);
	}

	private static string GetName(InfiltrationActionOnCity_PoisonGovernor infiltrationAction)
	{
		if (infiltrationAction == null)
		{
			throw new ArgumentNullException("infiltrationAction");
		}

		return infiltrationAction.Name;
	}
}
