/*
 * Carries a request to shift an amount of population in a city from one named property to another,
 * together with the final values of both properties. Pack writes the base data, then the city
 * GUID, the amount, both property names as strings and both final values. Unpack reads them back
 * in that same order, so the two methods must change together.
 */
using System.IO;

namespace Cyrotor.Unity.Game.Orders
{
	public class OrderMovePopulation : global::Order
	{
		public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderMovePopulation");

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public int MovedAmount { get; set; }

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public GameEntityGUID CityGUID { get; set; }

		[Flow(Order.Control.ClientNotModifiable)]
		public int FinalFromValue { get; set; }

		[Flow(Order.Control.ClientNotModifiable)]
		public int FinalToValue { get; set; }

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public StaticString FromPropertyName { get; set; }

		public override StaticString Path
		{
			get
			{
				return OrderMovePopulation.AuthenticationPath;
			}
		}

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public StaticString ToPropertyName { get; set; }

		/// <summary>
		/// FinalFromValue and FinalToValue are left at zero here, and they are packed as zero
		/// unless they are assigned later.
		/// </summary>
		public OrderMovePopulation(int empireIndex, GameEntityGUID cityGUID, StaticString from, StaticString to, int amount) : base(empireIndex)
		{
			this.CityGUID = cityGUID;
			this.FromPropertyName = from;
			this.ToPropertyName = to;
			this.MovedAmount = amount;
		}

		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.CityGUID);
			writer.Write(this.MovedAmount);
			writer.Write(this.FromPropertyName.ToString());
			writer.Write(this.ToPropertyName.ToString());
			writer.Write(this.FinalFromValue);
			writer.Write(this.FinalToValue);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.CityGUID = reader.ReadUInt64();
			this.MovedAmount = reader.ReadInt32();
			// The string read here is assigned straight to the StaticString property, mirroring
			// the ToString call in Pack.
			this.FromPropertyName = reader.ReadString();
			this.ToPropertyName = reader.ReadString();
			this.FinalFromValue = reader.ReadInt32();
			this.FinalToValue = reader.ReadInt32();
		}
	}
}
