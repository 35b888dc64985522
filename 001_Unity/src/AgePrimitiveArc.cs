/*
 * Draws an arc band as quads, one per segment, each spanning one angle step and the ring between
 * an inner and an outer radius derived from Thickness. When CheckMaterialSwitch returns no mesh,
 * RenderArcGL draws the arc instead, and a mesh with no dirty flags gets no new quads.
 */
using UnityEngine;

/// <summary>
/// An arc band of the transform's ellipse around Radius (a fraction of the half-size), Thickness
/// pixels inside and outside it, from MinAngle to MaxAngle (degrees, 0 up, clockwise).
/// </summary>
[ExecuteInEditMode]
public class AgePrimitiveArc : AgePrimitive
{
	public Texture2D Image;
	public float MinAngle;
	public float MaxAngle = 360f;
	public float Radius = 1f;
	public float Thickness = 1f;
	public int SegmentsPerRevolution = 64;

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
			meshBuilder.RenderArcGL(renderInfo, this.MinAngle, this.MaxAngle, this.Radius, this.Thickness, this.SegmentsPerRevolution, this.TintColor, alpha, z, uv);
			return;
		}

		if (this.AgeMesh.DirtyFlags == 0)
		{
			return;
		}

		// Equal angles mean a full turn of SegmentsPerRevolution segments. Otherwise the count
		// follows the swept angle, plus one: 0 to 90 degrees at 64 a revolution gives 1 + 16 = 17
		// segments of about 5.29 degrees.
		float maxAngle = (this.MinAngle == this.MaxAngle) ? this.MinAngle + 360f : this.MaxAngle;
		int segments = (this.MinAngle == this.MaxAngle) ? this.SegmentsPerRevolution : 1 + (int)(this.SegmentsPerRevolution * (maxAngle - this.MinAngle) / 360f);
		float step = (maxAngle - this.MinAngle) / segments;
		Rect position = renderInfo.RenderPosition;
		// Half-sizes are kept at 1 or more so an empty rectangle never divides by zero. Thickness
		// is divided by the smaller one: a 200 by 100 rectangle with Radius 1 and Thickness 2
		// gives radii 0.96 and 1.04.
		float halfWidth = Mathf.Max(1f, 0.5f * position.width);
		float halfHeight = Mathf.Max(1f, 0.5f * position.height);
		float inner = this.Radius - this.Thickness / Mathf.Min(halfWidth, halfHeight);
		float outer = this.Radius + this.Thickness / Mathf.Min(halfWidth, halfHeight);
		Color color = this.TintColor;
		color.a *= alpha;
		Vector2[] points = new Vector2[4];
		Vector2[] uvs = new Vector2[4];
		for (int index = 0; index < segments; index++)
		{
			float from = this.MinAngle + index * step;
			float to = from + step;
			points[0] = AgePrimitive.PolarPoint(renderInfo, from, inner);
			points[1] = AgePrimitive.PolarPoint(renderInfo, from, outer);
			points[2] = AgePrimitive.PolarPoint(renderInfo, to, outer);
			points[3] = AgePrimitive.PolarPoint(renderInfo, to, inner);
			// u runs from 0 to 1 along the whole arc, over all segments, and v runs from the inner
			// radius (0) to the outer one (1).
			uvs[0] = new Vector2((float)index / segments, 0f);
			uvs[1] = new Vector2((float)index / segments, 1f);
			uvs[2] = new Vector2((float)(index + 1) / segments, 1f);
			uvs[3] = new Vector2((float)(index + 1) / segments, 0f);
			this.RenderQuad(renderInfo, points, uvs, -z, color);
		}
	}
}
