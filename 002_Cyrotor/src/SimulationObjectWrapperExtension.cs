/*
 * Adds or removes descriptors on the parent of a wrapper's simulation object, once for each
 * deported entry whose parent tags match the parent's tags. Apply adds the SimulationDescriptors
 * of each entry. Remove deletes by the names listed in SimulationDescriptorReferences, so the two
 * undo each other only while both lists name the same descriptors.
 */
using Cyrotor.Unity.Simulation;

public static class SimulationObjectWrapperExtension
{
	public static void ApplyDeportedDescriptor(this SimulationObjectWrapper wrapper, ParentSimulationDescriptorReference[] deportedDescriptors)
	{
		// With no parent nothing happens, and the array is not read at all.
		if (wrapper.SimulationObject.Parent != null)
		{
			for (int i = 0; i < deportedDescriptors.Length; i++)
			{
				// An entry whose tags do not match the parent is skipped as a whole.
				if (SimulationPath.ValidateTag(wrapper.SimulationObject.Parent.Tags, deportedDescriptors[i].ParentTags))
				{
					for (int j = 0; j < deportedDescriptors[i].SimulationDescriptors.Length; j++)
					{
						wrapper.SimulationObject.Parent.AddDescriptor(deportedDescriptors[i].SimulationDescriptors[j]);
					}
				}
			}
		}
	}

	public static void RemoveDeportedDescriptor(this SimulationObjectWrapper wrapper, ParentSimulationDescriptorReference[] deportedDescriptors)
	{
		if (wrapper.SimulationObject.Parent != null)
		{
			for (int i = 0; i < deportedDescriptors.Length; i++)
			{
				if (SimulationPath.ValidateTag(wrapper.SimulationObject.Parent.Tags, deportedDescriptors[i].ParentTags))
				{
					for (int j = 0; j < deportedDescriptors[i].SimulationDescriptorReferences.Length; j++)
					{
						wrapper.SimulationObject.Parent.RemoveDescriptorByName(deportedDescriptors[i].SimulationDescriptorReferences[j].Name);
					}
				}
			}
		}
	}
}
