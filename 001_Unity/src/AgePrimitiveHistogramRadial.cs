using UnityEngine;

/// <summary>
/// A radial chart: one spoke a value, spread evenly over a turn from StartAngle, each value a
/// radius (a fraction of the half-size); the area they enclose is filled.
/// </summary>
[ExecuteInEditMode]
public class AgePrimitiveHistogramRadial : AgePrimitive
{
	public Texture2D Image;
	public float StartAngle;
	public float[] Values;

	public override void Render(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
	{
		if (this.Image == null || this.Values == null || this.Values.Length <= 2)
		{
			return;
		}

		AgeMeshBuilder meshBuilder = renderInfo.MeshBuilder;
		this.AgeMesh = meshBuilder.CheckMaterialSwitch(meshBuilder.RegisterDynamicTexture(this.Image), this);
		Rect uv = Rect.MinMaxRect(0f, 0f, 1f, 1f);
		if (this.AgeMesh == null)
		{
			meshBuilder.RenderRadialHistogramGL(renderInfo, this.StartAngle, this.Values, this.TintColor, alpha, z, uv);
			return;
		}

		if (this.AgeMesh.DirtyFlags == 0)
		{
			return;
		}

		float step = 360f / this.Values.Length;
		Vector2 center = AgePrimitive.PolarPoint(renderInfo, 0f, 0f);
		Color color = this.TintColor;
		color.a *= alpha;
		for (int index = 0; index < this.Values.Length; index++)
		{
			float next = this.Values[(index + 1) % this.Values.Length];
			Vector2 start = AgePrimitive.PolarPoint(renderInfo, this.StartAngle + index * step, this.Values[index]);
			Vector2 end = AgePrimitive.PolarPoint(renderInfo, this.StartAngle + (index + 1) * step, next);
			// A wedge is a quad whose first and last corners are both the centre.
			this.RenderQuad(renderInfo, new Vector2[] { center, start, end, center }, new Vector2[] { new Vector2(0.5f, 0.5f), new Vector2(0.5f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 0.5f) }, -z, color);
		}
	}
}
