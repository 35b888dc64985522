/*
 * Asks to remove one hero, identified by its GUID, for the given empire. The GUID is the only data
 * Pack adds to the base order and the only value Unpack reads back.
 */
using System.IO;

namespace Cyrotor.Unity.Game.Orders
{
	public class OrderRemoveHero : global::Order
	{
		public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderRemoveHero");

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public GameEntityGUID HeroGUID { get; set; }

		public override StaticString Path
		{
			get
			{
				return OrderRemoveHero.AuthenticationPath;
			}
		}

		public OrderRemoveHero(int empireIndex, GameEntityGUID heroGuid) : base(empireIndex)
		{
			this.HeroGUID = heroGuid;
		}

		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.HeroGUID);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.HeroGUID = reader.ReadUInt64();
		}
	}
}
