/*
 * Builds a decal Mesh over a WorldPatch from projection and UV settings, takes a custom color, and
 * can unload.
 */
using UnityEngine;
using Cyrotor;

public interface IDecalClipper
{
	void Unload();

	void SetCustomColor(Color customColor);

	Mesh Decal(WorldPatch worldPatch, float pushDistance, Matrix4x4 projectionMatrix, Vector2 uvTiling, Vector2 uvOffset, float maximumAngle, int pickMask, int options);
}
