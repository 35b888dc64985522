namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// A property name that a property's modifiers read, by its handle.
	/// </summary>
	public struct OperandReference
	{
		public int StaticStringHandle;

		public StaticString Name;

		public OperandReference(StaticString name)
		{
			this.Name = name;
			this.StaticStringHandle = name.Handle;
		}
	}
}
