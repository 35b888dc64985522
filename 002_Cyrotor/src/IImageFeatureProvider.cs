/*
 * Looks up a Texture2D by a size key, returning the texture through an out parameter and reporting
 * the result as a bool.
 */
using Cyrotor;
using UnityEngine;

public interface IImageFeatureProvider
{
	bool TryGetTextureFromIcon(StaticString size, out Texture2D texture);
}
