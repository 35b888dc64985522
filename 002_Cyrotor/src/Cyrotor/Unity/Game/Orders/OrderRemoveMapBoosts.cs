/*
 * Carries no data of its own: the order is identified only by its Path, and Pack and Unpack pass
 * straight through to the base order.
 */
using System.IO;

namespace Cyrotor.Unity.Game.Orders
{
	public class OrderRemoveMapBoosts : Order
	{
		public static StaticString AuthenticationPath = new StaticString("GameServer/OrderRemoveMapBoosts");

		public override StaticString Path
		{
			get
			{
				return OrderRemoveMapBoosts.AuthenticationPath;
			}
		}

		public OrderRemoveMapBoosts()
		{
		}

		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
		}
	}
}
