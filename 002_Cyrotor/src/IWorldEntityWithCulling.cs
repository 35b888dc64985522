/*
 * A cullable entity with a Transform, a WorldPosition and a settable Visible flag, which prepares
 * itself for culling and reports the result as a bool.
 */
using UnityEngine;

public interface IWorldEntityWithCulling
{
	Transform Transform { get; }

	bool Visible { get; set; }

	WorldPosition WorldPosition { get; }

	bool PrepareForCulling();
}
