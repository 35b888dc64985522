/*
 * Asks for one prisoner unit, named by its GUID, to be released. Pack and Unpack send only that
 * GUID after the base order data.
 */
using System.IO;

namespace Cyrotor.Unity.Game.Orders
{
	public class OrderReleasePrisoner : global::Order
	{
		public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderReleasePrisoner");

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public GameEntityGUID UnitGuid { get; set; }

		public override StaticString Path
		{
			get
			{
				return OrderReleasePrisoner.AuthenticationPath;
			}
		}

		/// <summary>
		/// The prisoner GUID is stored as UnitGuid without any check.
		/// </summary>
		public OrderReleasePrisoner(int empireIndex, GameEntityGUID prisonerGuid) : base(empireIndex)
		{
			this.UnitGuid = prisonerGuid;
		}

		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.UnitGuid);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.UnitGuid = reader.ReadUInt64();
		}
	}
}
