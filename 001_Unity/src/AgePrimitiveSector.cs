/*
 * Draws a ring sector as quads, one per angle segment, spanning MinRadius to MaxRadius. Texture
 * coordinates are unrolled along the arc (REGULAR) or taken from a disc centred on the texture
 * (DISC). When CheckMaterialSwitch returns no mesh, RenderTexturedSectorGL draws the sector
 * instead, and a mesh with no dirty flags gets no new quads.
 */
using UnityEngine;

/// <summary>
/// A ring sector of the transform's ellipse, from MinAngle to MaxAngle (degrees, 0 up, clockwise)
/// and MinRadius to MaxRadius (fractions of the half-size), textured with Image as MappingMode
/// says, in segments of SegmentsPerRevolution a turn. Equal angles draw the whole ring.
/// </summary>
[ExecuteInEditMode]
public class AgePrimitiveSector : AgePrimitive
{
	public Texture2D Image;
	public float MinAngle;
	public float MaxAngle = 360f;
	public float MinRadius;
	public float MaxRadius = 1f;
	public int SegmentsPerRevolution = 64;
	public AgeSectorMappingMode MappingMode = AgeSectorMappingMode.REGULAR;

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
			meshBuilder.RenderTexturedSectorGL(renderInfo, this.MinAngle, this.MaxAngle, this.MinRadius, this.MaxRadius, this.SegmentsPerRevolution, this.MappingMode, this.TintColor, alpha, z, uv);
			return;
		}

		if (this.AgeMesh.DirtyFlags == 0)
		{
			return;
		}

		// Equal angles draw a full turn of SegmentsPerRevolution segments. Otherwise the count is
		// 1 plus the share of a turn: 0 to 180 degrees at 64 a revolution gives 33 segments.
		float maxAngle = (this.MinAngle == this.MaxAngle) ? this.MinAngle + 360f : this.MaxAngle;
		int segments = (this.MinAngle == this.MaxAngle) ? this.SegmentsPerRevolution : 1 + (int)(this.SegmentsPerRevolution * (maxAngle - this.MinAngle) / 360f);
		float step = (maxAngle - this.MinAngle) / segments;
		Color color = this.TintColor;
		color.a *= alpha;
		Vector2[] points = new Vector2[4];
		Vector2[] uvs = new Vector2[4];
		for (int index = 0; index < segments; index++)
		{
			float from = this.MinAngle + index * step;
			float to = from + step;
			// A MinRadius of 0 puts both inner corners at the centre, so each quad becomes a
			// wedge.
			points[0] = AgePrimitive.PolarPoint(renderInfo, from, this.MinRadius);
			points[1] = AgePrimitive.PolarPoint(renderInfo, from, this.MaxRadius);
			points[2] = AgePrimitive.PolarPoint(renderInfo, to, this.MaxRadius);
			points[3] = AgePrimitive.PolarPoint(renderInfo, to, this.MinRadius);
			if (this.MappingMode == AgeSectorMappingMode.REGULAR)
			{
				// u spreads the texture once over all segments, and v goes from the inner radius
				// to the outer one.
				uvs[0] = new Vector2((float)index / segments, 0f);
				uvs[1] = new Vector2((float)index / segments, 1f);
				uvs[2] = new Vector2((float)(index + 1) / segments, 1f);
				uvs[3] = new Vector2((float)(index + 1) / segments, 0f);
			}
			else
			{
				uvs[0] = AgePrimitiveSector.DiscUv(from, this.MinRadius);
				uvs[1] = AgePrimitiveSector.DiscUv(from, this.MaxRadius);
				uvs[2] = AgePrimitiveSector.DiscUv(to, this.MaxRadius);
				uvs[3] = AgePrimitiveSector.DiscUv(to, this.MinRadius);
			}

			this.RenderQuad(renderInfo, points, uvs, -z, color);
		}
	}

	/// <summary>
	/// Maps an angle and a radius onto the texture as a disc: radius 1 reaches its edge, angle 0 is
	/// the top middle (0.5, 1), and angle 90 is the right middle (1, 0.5).
	/// </summary>
	private static Vector2 DiscUv(float angle, float radius)
	{
		float radians = (90f - angle) * Mathf.Deg2Rad;
		return new Vector2(0.5f + 0.5f * radius * Mathf.Cos(radians), 0.5f + 0.5f * radius * Mathf.Sin(radians));
	}
}
