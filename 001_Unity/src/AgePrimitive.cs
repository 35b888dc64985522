using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of what the GUI draws (text, images, sectors...): each frame the AgeManager asks the
/// primitives of the shown elements to put their geometry into the mesh the mesh builder gives
/// them, in GL space (y up from the bottom of the render area).
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(AgeTransform))]
public class AgePrimitive : MonoBehaviour
{
	public Color TintColor = Color.white;

	/// <summary>
	/// A material of its own to draw with, instead of the mesh builder's dynamic one.
	/// </summary>
	public Material Material;

	private AgeTransform ageTransform;

	/// <summary>
	/// The mesh this primitive was last drawn into.
	/// </summary>
	public AgeMesh AgeMesh { get; protected set; }

	public AgeTransform AgeTransform
	{
		get
		{
			if (this.ageTransform == null)
			{
				this.ageTransform = this.GetComponent<AgeTransform>();
			}

			return this.ageTransform;
		}
	}

	/// <summary>
	/// The transform moved or was resized: the geometry is built again.
	/// </summary>
	public virtual void OnPositionRecomputed(bool forceUpdate = false)
	{
		if (this.AgeMesh != null)
		{
			this.AgeMesh.MarkDirtyVertex();
		}
	}

	/// <summary>
	/// The element was shown or hidden.
	/// </summary>
	public virtual void OnVisible(bool visible)
	{
		if (this.AgeMesh != null)
		{
			this.AgeMesh.MarkDirtyStructure();
		}
	}

	/// <summary>
	/// Puts the primitive's geometry into the mesh builder, at renderInfo.RenderPosition.
	/// </summary>
	public virtual void Render(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
	{
	}

	protected virtual void Awake()
	{
	}

	/// <summary>
	/// Adds a vertex, given in GL space, passed through the ancestors' matrices when the
	/// element is drawn with a local matrix.
	/// </summary>
	protected void RenderVertex(AgeRenderInfo renderInfo, List<Vector3> vertexList, float x, float y, float z)
	{
		Vector2 position = AgePrimitive.TransformPoint(renderInfo, x, y);
		vertexList.Add(new Vector3(position.x, position.y, z));
	}

	/// <summary>
	/// Adds the clip mask coordinates of a vertex given in GL space: the clip rectangle maps to
	/// the inner area of the mesh builder's clip image.
	/// </summary>
	protected void RenderUv2(AgeRenderInfo renderInfo, List<Vector2> uv2List, float x, float y)
	{
		Vector2 position = AgePrimitive.TransformPoint(renderInfo, x, y);
		float u = (position.x - renderInfo.Clip.x) * renderInfo.InvClipWidth * renderInfo.MeshBuilder.ClipTexSpan + renderInfo.MeshBuilder.ClipTexOffset;
		float v = (renderInfo.RenderArea.height + 1f - renderInfo.Clip.y - position.y) * renderInfo.InvClipHeight * renderInfo.MeshBuilder.ClipTexSpan + renderInfo.MeshBuilder.ClipTexOffset;
		uv2List.Add(new Vector2(u, v));
	}

	/// <summary>
	/// Adds one quad of four vertices (bottom left, top left, top right, bottom right in GL
	/// space) with its colour and uvs, filling only the lists the mesh has marked dirty.
	/// </summary>
	protected void RenderQuad(AgeRenderInfo renderInfo, float xMin, float yBottom, float xMax, float yTop, float z, Color color, Rect uv, bool flipV)
	{
		AgeMesh mesh = this.AgeMesh;
		int flags = mesh.DirtyFlags;
		if ((flags & AgeMesh.DirtyColor) != 0)
		{
			mesh.ColorList.Add(color);
			mesh.ColorList.Add(color);
			mesh.ColorList.Add(color);
			mesh.ColorList.Add(color);
		}

		if ((flags & AgeMesh.DirtyUv) != 0)
		{
			float vBottom = flipV ? uv.yMax : uv.yMin;
			float vTop = flipV ? uv.yMin : uv.yMax;
			mesh.UvList.Add(new Vector2(uv.xMin, vBottom));
			mesh.UvList.Add(new Vector2(uv.xMin, vTop));
			mesh.UvList.Add(new Vector2(uv.xMax, vTop));
			mesh.UvList.Add(new Vector2(uv.xMax, vBottom));
		}

		if ((flags & AgeMesh.DirtyVertex) != 0)
		{
			this.RenderVertex(renderInfo, mesh.VertexList, xMin, yBottom, z);
			this.RenderVertex(renderInfo, mesh.VertexList, xMin, yTop, z);
			this.RenderVertex(renderInfo, mesh.VertexList, xMax, yTop, z);
			this.RenderVertex(renderInfo, mesh.VertexList, xMax, yBottom, z);
		}

		if ((flags & AgeMesh.DirtyUv2) != 0)
		{
			this.RenderUv2(renderInfo, mesh.Uv2List, xMin, yBottom);
			this.RenderUv2(renderInfo, mesh.Uv2List, xMin, yTop);
			this.RenderUv2(renderInfo, mesh.Uv2List, xMax, yTop);
			this.RenderUv2(renderInfo, mesh.Uv2List, xMax, yBottom);
		}

		if ((flags & AgeMesh.DirtyStructure) != 0)
		{
			int index = mesh.VertexList.Count - 4;
			mesh.QuadList.Add(index);
			mesh.QuadList.Add(index + 1);
			mesh.QuadList.Add(index + 2);
			mesh.QuadList.Add(index + 3);
		}
	}

	/// <summary>
	/// Adds one quad of four vertices given in GL space, each with its uv.
	/// </summary>
	protected void RenderQuad(AgeRenderInfo renderInfo, Vector2[] points, Vector2[] uvs, float z, Color color)
	{
		AgeMesh mesh = this.AgeMesh;
		int flags = mesh.DirtyFlags;
		for (int index = 0; index < 4; index++)
		{
			if ((flags & AgeMesh.DirtyColor) != 0)
			{
				mesh.ColorList.Add(color);
			}

			if ((flags & AgeMesh.DirtyUv) != 0)
			{
				mesh.UvList.Add(uvs[index]);
			}

			if ((flags & AgeMesh.DirtyVertex) != 0)
			{
				this.RenderVertex(renderInfo, mesh.VertexList, points[index].x, points[index].y, z);
			}

			if ((flags & AgeMesh.DirtyUv2) != 0)
			{
				this.RenderUv2(renderInfo, mesh.Uv2List, points[index].x, points[index].y);
			}
		}

		if ((flags & AgeMesh.DirtyStructure) != 0)
		{
			int first = mesh.VertexList.Count - 4;
			mesh.QuadList.Add(first);
			mesh.QuadList.Add(first + 1);
			mesh.QuadList.Add(first + 2);
			mesh.QuadList.Add(first + 3);
		}
	}

	/// <summary>
	/// The point at an angle (degrees, 0 up, clockwise on screen) and a radius (a fraction of the
	/// half-size) of the render rectangle's ellipse, in GL space.
	/// </summary>
	protected static Vector2 PolarPoint(AgeRenderInfo renderInfo, float angle, float radius)
	{
		Rect position = renderInfo.RenderPosition;
		float radians = (90f - angle) * Mathf.Deg2Rad;
		float centerY = renderInfo.RenderArea.height + 1f - (position.y + 0.5f * position.height);
		return new Vector2(position.x + 0.5f * position.width + radius * 0.5f * position.width * Mathf.Cos(radians), centerY + radius * 0.5f * position.height * Mathf.Sin(radians));
	}

	/// <summary>
	/// Applies the ancestors' matrices, the last of the list first, as the GL path does.
	/// </summary>
	private static Vector2 TransformPoint(AgeRenderInfo renderInfo, float x, float y)
	{
		if (renderInfo.LocalMatrix)
		{
			for (int index = renderInfo.MatrixList.Count - 1; index >= 0; --index)
			{
				Matrix4x4 matrix = renderInfo.MatrixList[index];
				float transformedX = matrix[0, 0] * x + matrix[0, 1] * y + matrix[0, 2];
				float transformedY = matrix[1, 0] * x + matrix[1, 1] * y + matrix[1, 2];
				x = transformedX;
				y = transformedY;
			}
		}

		return new Vector2(x, y);
	}
}
