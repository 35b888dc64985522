/*
 * Builds, packs and unpacks an infiltration order that buys and activates boosters and carries one
 * extra value, the instant damage. The name, the city and the boosters go to the base order. This
 * class only appends InstantDamagePercent after the base fields in Pack and reads it back at the
 * same point in Unpack.
 */
using System;
using System.IO;
using Cyrotor;

/// <summary>
/// A spy's action on an infiltrated city that damages its fortification at once, by
/// InstantDamagePercent, and activates the action's boosters on the city.
/// </summary>
public class OrderDamageFortificationByInfiltration : OrderBuyoutAndActivateBoosterByInfiltration
{
	public static new StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderDamageFortificationByInfiltration");

	public OrderDamageFortificationByInfiltration(int empireIndex, GameEntityGUID infiltratedCityGuid, InfiltrationActionOnCity_DamageFortification infiltrationAction)
		: base(empireIndex, OrderDamageFortificationByInfiltration.GetName(infiltrationAction), infiltratedCityGuid, OrderBuyoutAndActivateBoosterByInfiltration.GetBoosterDeclarations(infiltrationAction))
	{
		// GetName is the first base argument evaluated that uses the action, and it throws
		// ArgumentNullException for a null one. Neither GetBoosterDeclarations nor this line ever
		// receives a null action.
		this.InstantDamagePercent = infiltrationAction.InstantDamagePercent;
	}

	[Flow(Order.Control.Write)]
	public float InstantDamagePercent { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderDamageFortificationByInfiltration.AuthenticationPath;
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
		// The value is printed as it is stored, followed by a percent sign, with no scaling.
		return base.ToString() + string.Format(", instant damage: {0}%", this.InstantDamagePercent);
	}

	private static string GetName(InfiltrationActionOnCity_DamageFortification infiltrationAction)
	{
		if (infiltrationAction == null)
		{
			throw new ArgumentNullException("infiltrationAction");
		}

		return infiltrationAction.Name;
	}
}
