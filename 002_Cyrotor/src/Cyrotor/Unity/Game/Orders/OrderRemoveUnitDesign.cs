/*
 * Asks to remove a unit design, identified by its model number and model revision. Both are copied
 * from the design at construction and sent as two unsigned 32-bit values after the base order
 * data.
 */
using System;
using System.IO;

namespace Cyrotor.Unity.Game.Orders
{
	public class OrderRemoveUnitDesign : global::Order
	{
		public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderRemoveUnitDesign");

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public uint UnitDesignModel { get; private set; }

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public uint UnitDesignModelRevision { get; private set; }

		public override StaticString Path
		{
			get
			{
				return OrderRemoveUnitDesign.AuthenticationPath;
			}
		}

		/// <summary>
		/// Only the model pair is kept, not the design object, and a null design throws
		/// ArgumentNullException.
		/// </summary>
		public OrderRemoveUnitDesign(int empireIndex, UnitDesign unitDesign) : base(empireIndex)
		{
			if (unitDesign == null)
			{
				throw new ArgumentNullException("unitDesign");
			}
			this.UnitDesignModel = unitDesign.Model;
			this.UnitDesignModelRevision = unitDesign.ModelRevision;
		}

		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.UnitDesignModel);
			writer.Write(this.UnitDesignModelRevision);
		}

		public override string ToString()
		{
			// For example, empire 2 removing model 7 revision 3 appends ", empire: 2, unit design
			// model: 7, unit design revision: 3." after the base text.
			return base.ToString() + string.Format(", empire: {0}, unit design model: {1}, unit design revision: {2}.", this.EmpireIndex, this.UnitDesignModel, this.UnitDesignModelRevision);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.UnitDesignModel = reader.ReadUInt32();
			this.UnitDesignModelRevision = reader.ReadUInt32();
		}
	}
}
