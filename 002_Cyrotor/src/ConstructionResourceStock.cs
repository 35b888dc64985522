/*
 * Pairs a resource property name with a float stock amount and writes both to a binary stream.
 * When a context is given and the name resolves to a ResourceDefinition, the constructor replaces
 * the name with the one that definition returns for that context.
 */
using System.IO;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Simulation;
public class ConstructionResourceStock : IBinarySerializable
{
	public StaticString PropertyName { get; set; }

	public float Stock { get; set; }

	public ConstructionResourceStock(StaticString propertyName, SimulationObject context)
	{
		this.PropertyName = propertyName;
		if (context != null)
		{
			ResourceDefinition resourceDefinition = ResourceDefinition.GetResourceDefinition(propertyName);
			if (resourceDefinition != null)
			{
				this.PropertyName = resourceDefinition.GetName(context);
			}
		}
	}

	public void Deserialize(BinaryReader reader)
	{
		this.PropertyName = reader.ReadString();
		this.Stock = reader.ReadSingle();
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(this.PropertyName.ToString());
		writer.Write(this.Stock);
	}
}
