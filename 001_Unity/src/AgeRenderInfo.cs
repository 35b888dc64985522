using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a primitive needs to draw itself: its rectangle on screen, the whole render area, the
/// clipping rectangle it is cut to, the mesh builder that collects its geometry, and the
/// transforms (tilt, scale) of its ancestors when LocalMatrix is set.
/// </summary>
public class AgeRenderInfo
{
	/// <summary>
	/// The primitive's rectangle in GUI pixels, from the top left of the render area.
	/// </summary>
	public Rect RenderPosition;

	/// <summary>
	/// The whole area drawn into (the screen); GL space flips y against its height.
	/// </summary>
	public Rect RenderArea;

	public Rect Clip;

	public float InvClipWidth;

	public float InvClipHeight;

	public AgeMeshBuilder MeshBuilder;

	public bool LocalMatrix;

	public List<Matrix4x4> MatrixList = new List<Matrix4x4>();

	/// <summary>
	/// Cuts the clip to the given rectangle and keeps the inverses the mask coordinates use.
	/// </summary>
	public void SetClip(Rect clip)
	{
		this.Clip = clip;
		this.InvClipWidth = (clip.width != 0f) ? (1f / clip.width) : 0f;
		this.InvClipHeight = (clip.height != 0f) ? (1f / clip.height) : 0f;
	}
}
