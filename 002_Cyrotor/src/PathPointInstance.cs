/*
 * Wraps one pooled path marker object together with its type, its control-point variation and the
 * material that gets tinted per path state. Representation is null while the marker is free, and
 * is set to the path representation that is currently using it.
 */
using UnityEngine;
using Cyrotor;

public class PathPointInstance
{
	public enum PathPointType
	{
		MovementPoint,
		WorldPosition,
		ControlPoint,
		TransitionFromWaterToGround,
		TransitionFromGroundToWater
	}

	public PathPointInstance(PathPointType type, GameObject gameObject, int variationIndex = 0)
	{
		this.Type = type;
		this.GameObject = gameObject;
		this.VariationIndex = variationIndex;

		// Material ends up taken from the last child MeshRenderer that has a material. Reading
		// .material gives that renderer its own instance, so tinting one marker does not recolor
		// others built from the same prefab.
		MeshRenderer[] meshRenderers = this.GameObject.GetComponentsInChildren<MeshRenderer>();
		if (meshRenderers != null)
		{
			for (int index = 0; index < meshRenderers.Length; index++)
			{
				MeshRenderer meshRenderer = meshRenderers[index];
				if (meshRenderer == null)
				{
					continue;
				}

				Material material = meshRenderer.material;
				if (material == null)
				{
					continue;
				}

				this.Material = material;
			}
		}

		Diagnostics.Assert(this.Material != null);
	}


	public PathPointType Type { get; private set; }
	public GameObject GameObject { get; private set; }
	public Material Material { get; private set; }
	public DefaultWorldPathRepresentation Representation;
	public int VariationIndex { get; private set; }
}
