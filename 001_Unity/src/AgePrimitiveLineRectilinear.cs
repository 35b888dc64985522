/*
 * Draws the rectangle's diagonal as one quad, 2 Thickness wide. The GL path takes the corners in
 * GUI pixels; the mesh path first flips their y against the render area's height.
 */
using UnityEngine;

/// <summary>
/// A straight line across the transform's rectangle, from its top left corner to its bottom right
/// corner, Thickness pixels on each side.
/// </summary>
[ExecuteInEditMode]
public class AgePrimitiveLineRectilinear : AgePrimitive
{
	public Texture2D Image;
	public float Thickness = 1f;

	public override void Render(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
	{
		if (this.Image == null)
		{
			return;
		}

		AgeMeshBuilder meshBuilder = renderInfo.MeshBuilder;
		this.AgeMesh = meshBuilder.CheckMaterialSwitch(meshBuilder.RegisterDynamicTexture(this.Image), this);
		Rect position = renderInfo.RenderPosition;
		Vector2 origin = new Vector2(position.xMin, position.yMin);
		Vector2 destination = new Vector2(position.xMax, position.yMax);
		Rect uv = Rect.MinMaxRect(0f, 0f, 1f, 1f);
		if (this.AgeMesh == null)
		{
			meshBuilder.RenderLineGL(renderInfo, z, origin, destination, this.Thickness, uv, this.TintColor, alpha);
			return;
		}

		if (this.AgeMesh.DirtyFlags == 0)
		{
			return;
		}

		// The flip comes before the side is computed, so side is at a right angle in the space the
		// quad is drawn in.
		origin.y = renderInfo.RenderArea.height + 1f - origin.y;
		destination.y = renderInfo.RenderArea.height + 1f - destination.y;
		// A rectangle of zero size leaves a zero vector after Normalize, and the quad collapses.
		Vector2 normal = destination - origin;
		normal.Normalize();
		Vector2 side = new Vector2(-normal.y, normal.x) * this.Thickness;
		Color color = this.TintColor;
		color.a *= alpha;
		this.RenderQuad(renderInfo, new Vector2[] { origin - side, origin + side, destination + side, destination - side }, new Vector2[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) }, -z, color);
	}
}
