using System.IO;
using Cyrotor;

/// <summary>
/// Base of the orders that create a district built as a construction (a camp, ...). The department
/// keeps them pending until it creates the district; UpdateCadastralMap tells whether the new
/// district is to be connected to the city's cadastral map.
/// </summary>
public abstract class OrderCreateConstructibleDistrict : Order
{
	protected OrderCreateConstructibleDistrict(int empireIndex, bool updateCadastralMap)
		: base(empireIndex)
	{
		this.UpdateCadastralMap = updateCadastralMap;
	}

	[Flow(Order.Control.ReadOnly)]
	public bool UpdateCadastralMap { get; private set; }

	/// <summary>
	/// The flag comes right after the base fields; derived orders append theirs after it.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.UpdateCadastralMap);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.UpdateCadastralMap = reader.ReadBoolean();
	}
}
