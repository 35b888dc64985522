// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Graphics and GL, the
// drawing calls. No graphics card is here: meshes, textures and shader passes draw nothing. What needs no shader is
// done: a Blit without material copies the pixels, a render target is made active, GL.Clear clears it.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest)
		{
			if (!Object.IsNull(dest) && !Object.IsNull(source))
			{
				dest.CopyPixelsFrom(source);
			}
		}

		/// <summary>Would run the material's shader over the source into dest: no shader runs here, dest is left as it is.</summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			Blit(source, dest, mat, -1);
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
		{
			if (Object.IsNull(mat))
			{
				Blit(source, dest);
			}
		}

		public static void Blit(Texture source, Material mat)
		{
		}

		public static void Blit(Texture source, Material mat, int pass)
		{
		}

		public static void SetRenderTarget(RenderTexture rt)
		{
			RenderTexture.active = rt;
		}

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) { }
		public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
		public static void DrawTexture(Rect screenRect, Texture texture) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat, int pass) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Material mat) { }
	}

	public static class GL
	{
		public const int TRIANGLES = 4;
		public const int TRIANGLE_STRIP = 5;
		public const int QUADS = 7;
		public const int LINES = 1;
		public const int LINE_STRIP = 2;

		private static readonly Stack<Matrix4x4> matrices = new Stack<Matrix4x4>();

		/// <summary>The model-view matrix that GL calls draw with (kept and given back).</summary>
		public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

		public static bool sRGBWrite { get; set; }

		public static bool invertCulling { get; set; }

		public static void PushMatrix()
		{
			matrices.Push(modelview);
		}

		public static void PopMatrix()
		{
			if (matrices.Count > 0)
			{
				modelview = matrices.Pop();
			}
		}

		public static void LoadIdentity()
		{
			modelview = Matrix4x4.identity;
		}

		public static void LoadPixelMatrix()
		{
			modelview = Matrix4x4.identity;
		}

		public static void LoadPixelMatrix(float left, float right, float bottom, float top)
		{
			modelview = Matrix4x4.identity;
		}

		public static void LoadOrtho()
		{
			modelview = Matrix4x4.identity;
		}

		public static void MultMatrix(Matrix4x4 m)
		{
			modelview = modelview * m;
		}

		public static void Viewport(Rect pixelRect) { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
		public static void Color(Color c) { }
		public static void TexCoord(Vector3 v) { }
		public static void TexCoord2(float x, float y) { }
		public static void MultiTexCoord(int unit, Vector3 v) { }
		public static void MultiTexCoord2(int unit, float x, float y) { }
		public static void Flush() { }
		public static void IssuePluginEvent(int eventID) { }

		/// <summary>Clears the active render texture to the color (the screen holds nothing here).</summary>
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
			Clear(clearDepth, clearColor, backgroundColor, 1f);
		}

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
		{
			RenderTexture target = RenderTexture.active;
			if (clearColor && !Object.IsNull(target))
			{
				target.Fill(backgroundColor);
			}
		}
	}
}
