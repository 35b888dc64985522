/*
 * Extends the resource transfer with infiltration data, storing the infiltrated city in the
 * inherited ContextGUID so the base Pack and Unpack already carry it. The
 * IOrderByInfiltrationExtension helper writes the extra infiltration fields after the base fields,
 * and Unpack reads them from that same position.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using System.Xml.XPath;

public class OrderTransferResourcesByInfiltration : OrderTransferResources, IOrderByInfiltration
{
	/// <summary>
	/// Alias for ContextGUID; setting either one changes the other.
	/// </summary>
	public GameEntityGUID InfiltratedCityGUID
	{
		get
		{
			return base.ContextGUID;
		}
		set
		{
			base.ContextGUID = value;
		}
	}

	public string InfiltrationActionName { get; set; }

	public ConstructionCost[] InfiltrationCosts { get; set; }

	public DepartmentOfIntelligence.AntiSpyResult AntiSpyResult { get; set; }

	public float AntiSpyParameter { get; set; }

	public OrderTransferResourcesByInfiltration(int empireIndex, string resourceName, float amount, GameEntityGUID spiedCityGuid, string infiltrationActionName) : base(empireIndex, resourceName, amount, (ulong)spiedCityGuid)
	{
		this.InfiltrationActionName = infiltrationActionName;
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
