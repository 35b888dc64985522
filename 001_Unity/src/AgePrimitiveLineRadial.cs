/*
 * Draws one spoke as a single quad between the polar points at MinRadius and MaxRadius, widened by
 * Thickness on each side. When CheckMaterialSwitch returns no mesh, RenderLineRadialGL draws the
 * spoke instead.
 */
using UnityEngine;

/// <summary>
/// A spoke of the transform's ellipse at Angle (degrees, 0 up, clockwise), from MinRadius to
/// MaxRadius (fractions of the half-size), Thickness pixels on each side.
/// </summary>
[ExecuteInEditMode]
public class AgePrimitiveLineRadial : AgePrimitive
{
	public Texture2D Image;
	public float Angle;
	public float MinRadius;
	public float MaxRadius = 1f;
	public float Thickness = 1f;

	public override void Render(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
	{
		if (this.Image == null)
		{
			return;
		}

		AgeMeshBuilder meshBuilder = renderInfo.MeshBuilder;
		this.AgeMesh = meshBuilder.CheckMaterialSwitch(meshBuilder.RegisterDynamicTexture(this.Image), this);
		Rect uv = Rect.MinMaxRect(0f, 0f, 1f, 1f);
		if (this.AgeMesh == null)
		{
			meshBuilder.RenderLineRadialGL(renderInfo, this.Angle, this.MinRadius, this.MaxRadius, this.Thickness, this.TintColor, alpha, z, uv, this.Image.width, this.Image.height);
			return;
		}

		if (this.AgeMesh.DirtyFlags == 0)
		{
			return;
		}

		Vector2 start = AgePrimitive.PolarPoint(renderInfo, this.Angle, this.MinRadius);
		Vector2 end = AgePrimitive.PolarPoint(renderInfo, this.Angle, this.MaxRadius);
		// 90 minus Angle turns the 0-up clockwise angle into the usual counter-clockwise one. side
		// is the unit vector at a right angle to (cos, sin) of that angle, so Angle 0 gives
		// (-Thickness, 0).
		float radians = (90f - this.Angle) * Mathf.Deg2Rad;
		Vector2 side = new Vector2(-Mathf.Sin(radians), Mathf.Cos(radians)) * this.Thickness;
		Color color = this.TintColor;
		color.a *= alpha;
		// u runs from MinRadius to MaxRadius, and v runs across the spoke's width.
		this.RenderQuad(renderInfo, new Vector2[] { start + side, end + side, end - side, start - side }, new Vector2[] { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 0f) }, -z, color);
	}
}
