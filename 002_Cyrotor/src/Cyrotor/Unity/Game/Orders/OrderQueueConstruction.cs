/*
 * Requests that a constructible element be queued in a context entity, optionally at a world
 * position and with a tag. While the order is being built, it reads the key-mapping service to
 * decide whether the item goes to the front of the queue. ConstructionGameEntityGUID starts at
 * zero and ResourceStocks starts null, and both travel with the order. Pack writes the GUIDs, the
 * element name, a count-prefixed list of resource stocks, the position, the tag and the
 * front-of-queue flag, and Unpack reads them back in that order.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using System.IO;

namespace Cyrotor.Unity.Game.Orders
{
	public class OrderQueueConstruction : global::Order
	{
		public static StaticString AuthenticationPath = new StaticString("DepartmentOfIndustry/OrderQueueConstruction");

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public bool InsertAtFirstPlace { get; set; }

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public StaticString Tag { get; private set; }

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public GameEntityGUID ContextGUID { get; private set; }

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public StaticString ConstructibleElementName { get; private set; }

		[Flow(Order.Control.ClientNotModifiable)]
		public GameEntityGUID ConstructionGameEntityGUID { get; set; }

		public override StaticString Path
		{
			get
			{
				return OrderQueueConstruction.AuthenticationPath;
			}
		}

		[Flow(Order.Control.ClientNotModifiable)]
		public ConstructionResourceStock[] ResourceStocks { get; set; }

		[Flow(Order.Control.ClientModifiableServerReadable)]
		public WorldPosition WorldPosition { get; private set; }

		/// <summary>
		/// A UnitDesign is queued under its FullName rather than its Name. InsertAtFirstPlace
		/// becomes true if either queue-on-top binding reports key-up at the moment the order is
		/// built, so the choice comes from live input and not from a parameter.
		/// </summary>
		public OrderQueueConstruction(int empireIndex, GameEntityGUID contextGUID, DepartmentOfIndustry.ConstructibleElement constructibleElement, StaticString tag) : base(empireIndex)
		{
			this.ContextGUID = contextGUID;
			this.ConstructionGameEntityGUID = GameEntityGUID.Zero;
			this.ConstructibleElementName = constructibleElement.Name;
			this.Tag = tag;
			this.InsertAtFirstPlace = false;
			if (constructibleElement is UnitDesign)
			{
				this.ConstructibleElementName = (constructibleElement as UnitDesign).FullName;
			}
			// The service must be registered, because its result is used right after the assert.
			IKeyMappingService service = global::Cyrotor.Unity.Framework.Services.GetService<IKeyMappingService>();
			Diagnostics.Assert(service != null);
			if (service.GetKeyUp(KeyAction.ControlBindingsQueueOnTop) || service.GetKeyUp(KeyAction.ControlBindingsQueueOnTopOfAll))
			{
				this.InsertAtFirstPlace = true;
			}
		}

		public OrderQueueConstruction(int empireIndex, GameEntityGUID contextGUID, DepartmentOfIndustry.ConstructibleElement constructibleElement, WorldPosition worldPosition) : this(empireIndex, contextGUID, constructibleElement, worldPosition, StaticString.Empty)
		{
		}

		/// <summary>
		/// Chains to the tag constructor, which already makes the key check, so repeating the check
		/// here can only set the flag to true and never clears it.
		/// </summary>
		public OrderQueueConstruction(int empireIndex, GameEntityGUID contextGUID, DepartmentOfIndustry.ConstructibleElement constructibleElement, WorldPosition worldPosition, StaticString tag) : this(empireIndex, contextGUID, constructibleElement, tag)
		{
			this.WorldPosition = worldPosition;
			IKeyMappingService service = global::Cyrotor.Unity.Framework.Services.GetService<IKeyMappingService>();
			Diagnostics.Assert(service != null);
			if (service.GetKeyUp(KeyAction.ControlBindingsQueueOnTop) || service.GetKeyUp(KeyAction.ControlBindingsQueueOnTopOfAll))
			{
				this.InsertAtFirstPlace = true;
			}
		}

		public override string ToString()
		{
			return base.ToString() + string.Format(", context guid: {0:X8}, constructible element guid: {1:X8}, constructible element name: {2}", this.ContextGUID, this.ConstructionGameEntityGUID, this.ConstructibleElementName);
		}

		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.ContextGUID);
			writer.Write(this.ConstructionGameEntityGUID);
			writer.Write(this.ConstructibleElementName);
			// A null stock array is sent as a count of zero, and Unpack then builds an empty
			// array.
			if (this.ResourceStocks == null)
			{
				writer.Write(0);
			}
			else
			{
				writer.Write(this.ResourceStocks.Length);
				for (int i = 0; i < this.ResourceStocks.Length; i++)
				{
					writer.Write(this.ResourceStocks[i].PropertyName);
					writer.Write(this.ResourceStocks[i].Stock);
				}
			}
			writer.Write(this.WorldPosition.Row);
			writer.Write(this.WorldPosition.Column);
			writer.Write(this.Tag);
			writer.Write(this.InsertAtFirstPlace);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.ContextGUID = reader.ReadUInt64();
			this.ConstructionGameEntityGUID = reader.ReadUInt64();
			this.ConstructibleElementName = reader.ReadString();
			int resourceStockCount = reader.ReadInt32();
			this.ResourceStocks = new ConstructionResourceStock[resourceStockCount];
			for (int i = 0; i < this.ResourceStocks.Length; i++)
			{
				// The property name is read as a constructor argument before the object
				// initializer reads Stock, which keeps the name-then-value order that Pack writes.
				this.ResourceStocks[i] = new ConstructionResourceStock(reader.ReadString(), null)
				{
					Stock = reader.ReadSingle()
				};
			}
			short row = reader.ReadInt16();
			short column = reader.ReadInt16();
			this.WorldPosition = new WorldPosition(row, column);
			this.Tag = new StaticString(reader.ReadString());
			this.InsertAtFirstPlace = reader.ReadBoolean();
		}
	}
}
