/*
 * Describes a request, for the empire given at construction, to move one construction inside a
 * city to a new position index. Pack writes the two GUIDs and the index after the base order data,
 * and Unpack reads them back in exactly that order, so any new field has to be added to both
 * methods at the same position.
 */
using System.IO;

namespace Cyrotor.Unity.Game.Orders
{
	public class OrderMoveConstruction : global::Order
	{
		public static StaticString AuthenticationPath = new StaticString("DepartmentOfIndustry/OrderMoveConstruction");

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public GameEntityGUID ContextGUID { get; private set; }

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

		public override StaticString Path
		{
			get
			{
				return OrderMoveConstruction.AuthenticationPath;
			}
		}

		[Flow(Order.Control.ServerModifiableClientReadable)]
		public int WantedPositionIndex { get; set; }

		/// <summary>
		/// The city GUID becomes ContextGUID, and none of the three values is checked here.
		/// </summary>
		public OrderMoveConstruction(int empireIndex, GameEntityGUID cityGUID, GameEntityGUID constructionGUID, int wantedPositionIndex) : base(empireIndex)
		{
			this.ContextGUID = cityGUID;
			this.ConstructionGameEntityGUID = constructionGUID;
			this.WantedPositionIndex = wantedPositionIndex;
		}

		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.ContextGUID);
			writer.Write(this.ConstructionGameEntityGUID);
			writer.Write(this.WantedPositionIndex);
		}

		public override string ToString()
		{
			return base.ToString() + string.Format(", city guid: {0:X8}, constructible element guid: {1:X8}, wanted position index: {2}", this.ContextGUID, this.ConstructionGameEntityGUID, this.WantedPositionIndex);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.ContextGUID = reader.ReadUInt64();
			this.ConstructionGameEntityGUID = reader.ReadUInt64();
			this.WantedPositionIndex = reader.ReadInt32();
		}
	}
}
