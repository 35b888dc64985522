namespace Cyrotor.Unity.Simulation
{
	using System;

	/// <summary>
	/// A descriptor as added to one object: the object (its context) and the descriptor.
	/// </summary>
	public class SimulationDescriptorHolder : IDisposable
	{
		public SimulationDescriptorHolder(SimulationObject context, SimulationDescriptor descriptor)
		{
			this.Context = context;
			this.Descriptor = descriptor;
		}

		public SimulationObject Context { get; private set; }

		public SimulationDescriptor Descriptor { get; private set; }

		public void Dispose()
		{
			this.Context = null;
			this.Descriptor = null;
		}
	}
}
