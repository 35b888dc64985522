/*
 * Shows a camera's output inside the UI by rendering that camera into a RenderTexture sized to the
 * primitive's AgeTransform and drawing the texture as a single quad. OnVisible and
 * OnPositionRecomputed create or resize the texture while the primitive is visible. Hiding the
 * primitive destroys the texture and releases it from the mesh builder it was registered with.
 * During play, Render registers the texture with the current mesh builder and refills the quad's
 * color, uv, vertex and index lists, but only for the parts the mesh flags as dirty. SetCamera
 * expects the viewport to be hidden and its texture already cleaned.
 */
using System;
using UnityEngine;
using Cyrotor;

/// <summary>
/// A Primitive that display something using another camera using render-to-texture.
/// </summary>
[RequireComponent(typeof(Camera))]
public class AgePrimitiveViewport : AgePrimitive
{
	// Properties:
	// ----------

	public Camera ViewportCamera { get; private set; }
	
	public RenderTexture RenderTexture
	{
		get
		{
			return renderTexture;
		}
	}
	
	public bool DisableAntialiasing;

	// Private Attributes:
	// ------------------

	private RenderTexture renderTexture = null;
	private int usedAntialiasing = 0;

	private bool visible = false;

	// The mesh builder in which the render texture is registered, so it can be released from it when the render texture is cleaned.
	private AgeMeshBuilder ageMeshBuilderWhereRenderTextureIsRegistered;

	// Public Methods:
	// --------------

	private static int createdRenderTextureIndex = 0;	// For debuging an RT.
	
	/// <summary>
	/// The base always gets false, whatever forceUpdate is. The texture is touched only while a
	/// camera exists and the primitive is visible, and is rebuilt only when its size or
	/// antialiasing differs.
	/// </summary>
	public override void OnPositionRecomputed(bool forceUpdate = false)
	{
		base.OnPositionRecomputed(false);

		if (ViewportCamera != null && visible)
		{
			UpdateOrCreateRenderTexture();
			Diagnostics.Assert(RenderTexture != null);
			Diagnostics.Assert(RenderTexture.width == AgeTransform.Width);
			Diagnostics.Assert(RenderTexture.height == AgeTransform.Height);
			Diagnostics.Assert(usedAntialiasing == this.GetWantedAntialiasing());
			Diagnostics.Assert(ViewportCamera.targetTexture == RenderTexture);
			// The camera's aspect must match the texture's width/height ratio within 0.01;
			// UpdateOrCreateRenderTexture keeps this true by calling ResetAspect after assigning
			// the target.
			Diagnostics.Assert(Math.Abs(ViewportCamera.aspect - ((float)RenderTexture.width / RenderTexture.height)) < 0.01f,
				string.Format("ViewportCamera.aspect = {0}, w({1})/h({2} = {3}", 
					ViewportCamera.aspect, RenderTexture.width, RenderTexture.height, ((float)RenderTexture.width / RenderTexture.height)));
		}
	}

	public override void OnVisible(bool visible)
	{
		// Stored first, because OnPositionRecomputed reads this flag to decide whether to create
		// or resize the texture.
		this.visible = visible;

		base.OnVisible(visible);

		if(ViewportCamera != null)
		{
			ViewportCamera.enabled = this.visible;
		}

		if (!this.visible)
		{
			// Hiding frees the texture right away; it is created again the next time the primitive
			// is shown.
			CleanRenderTarget();
		}
		else
		{
			UpdateOrCreateRenderTexture();
			Diagnostics.Assert(RenderTexture != null);
			Diagnostics.Assert(RenderTexture.width == AgeTransform.Width);
			Diagnostics.Assert(RenderTexture.height == AgeTransform.Height);
			Diagnostics.Assert(usedAntialiasing == this.GetWantedAntialiasing());
			Diagnostics.Assert(ViewportCamera.targetTexture == RenderTexture);
			Diagnostics.Assert(Math.Abs(ViewportCamera.aspect - ((float)RenderTexture.width / RenderTexture.height)) < 0.01f,
				string.Format("ViewportCamera.aspect = {0}, w({1})/h({2} = {3}", 
					ViewportCamera.aspect, RenderTexture.width, RenderTexture.height, ((float)RenderTexture.width / RenderTexture.height)));
		}
	}

	public override void Render(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
	{
		AgeMeshBuilder meshBuilder = renderInfo.MeshBuilder;

		if (renderTexture != null)
		{
			// QualitySettings.antiAliasing can be changed at runtime, so a mismatch here rebuilds
			// the texture even when the size has not changed.
			if (usedAntialiasing != this.GetWantedAntialiasing())
			{
				UpdateOrCreateRenderTexture();
			}

			// Outside play mode nothing is registered or drawn.
			if (Application.isPlaying)
			{
				// The texture is registered with one mesh builder at a time, because
				// CleanRenderTarget releases it only from the recorded one.
				Diagnostics.Assert(ageMeshBuilderWhereRenderTextureIsRegistered == null || meshBuilder == ageMeshBuilderWhereRenderTextureIsRegistered);

				AgeMesh = meshBuilder.CheckMaterialSwitch(meshBuilder.RegisterDynamicTexture(renderTexture), this);
				ageMeshBuilderWhereRenderTextureIsRegistered = meshBuilder;

				if (AgeMesh.DirtyFlags != 0)
				{
					// The uv rectangle covers the whole texture.
					Rect uv = Rect.MinMaxRect(0, 0, 1, 1);
					RenderViewport(renderInfo, alpha, -z, uv);
				}
			}
		}
	}

	/// <summary>
	/// Set the camera used for the viewport.
	/// </summary>
	public void SetCamera(Camera camera)
	{
		Diagnostics.Assert(!visible);                                   // Viewport should be hidden at this point or it could be a bug.
		Diagnostics.Assert(renderTexture == null);                      // Cleanup should have been done.

		// Disable previous camera.
		if (ViewportCamera != camera && ViewportCamera != null)
		{
			// Only the previous camera is disabled here; the new camera's enabled state is set
			// later by OnVisible.
			ViewportCamera.enabled = false;
		}

		ViewportCamera = camera;
	}
    
	#region MonoBehaviorMethods
	protected override void Awake()
	{
        base.Awake();

		// A camera set through SetCamera before Awake is kept. Otherwise the required Camera on
		// this object is used, disabled until the viewport becomes visible.
		if (ViewportCamera == null)
		{
			ViewportCamera = GetComponent<Camera>();
			ViewportCamera.enabled = false;
		}
	}
	#endregion
	
	// Private Methods:
	// ---------------
	
	protected void UpdateOrCreateRenderTexture()
	{
		Diagnostics.Assert(ViewportCamera != null);

		if (renderTexture != null)
		{
			// The RenderTexture will be re-created if the following conditions fail.
			if (usedAntialiasing == this.GetWantedAntialiasing() && renderTexture.width == AgeTransform.Width && renderTexture.height == AgeTransform.Height)
			{			
				// Size and antialiasing are unchanged, so the existing texture and its mesh
				// builder registration stay as they are.
				return;
			}

			// Resize or clean if already existing and the size changed. Release resources.
			CleanRenderTarget();
			Diagnostics.Assert(renderTexture == null);
		}

		// Recorded before creation so that Render can detect a later change in the wanted level.
		usedAntialiasing = GetWantedAntialiasing();
		// ARGB32 color with a 24-bit depth buffer, sized to the transform truncated to int.
		renderTexture = new RenderTexture((int)AgeTransform.Width, (int)AgeTransform.Height, 24, RenderTextureFormat.ARGB32);

		// The static counter gives every texture created by any instance a distinct name.
		renderTexture.name = string.Format("AgePrimitiveViewPort_{0}", createdRenderTextureIndex++);

		// A wanted value of 0 or 1 means no multisampling, so the texture's default is left
		// unchanged.
		if (usedAntialiasing > 1)
		{
			renderTexture.antiAliasing = usedAntialiasing;
		}

		// Allocates the GPU resource now rather than on first use.
		renderTexture.Create();

		ViewportCamera.targetTexture = renderTexture;

		// Restore default aspect settings so they follow the size of the target texture.
		ViewportCamera.ResetAspect();
	}

	private int GetWantedAntialiasing()
	{
		// Returns 1 (no multisampling) when disabled, otherwise the global quality setting, which
		// can be 0.
		return DisableAntialiasing ? 1 : QualitySettings.antiAliasing;
	}
    
    private void CleanRenderTarget()
	{
		if(renderTexture != null)
		{
			if(ViewportCamera != null)
			{
				// The target is detached before destruction so the camera does not keep rendering
				// into a destroyed texture.
				ViewportCamera.targetTexture = null;
			}

			// Release the render texture from the mesh builder it was registered in.
			if (ageMeshBuilderWhereRenderTextureIsRegistered != null)
			{
				ageMeshBuilderWhereRenderTextureIsRegistered.ReleaseDynamicTexture(renderTexture);
				ageMeshBuilderWhereRenderTextureIsRegistered = null;
			}

			// Passing true allows the object to be destroyed even if it is an asset.
			DestroyImmediate(renderTexture, true);

			// Mark it null so we know if we update& create on next display.
			renderTexture = null;
		}
	}

	private void RenderViewport(AgeRenderInfo renderInfo, float alpha, float z, Rect textureCoords)
	{
		float xMin = renderInfo.RenderPosition.xMin;
		float xMax = renderInfo.RenderPosition.xMax;
		float yMin = renderInfo.RenderPosition.yMin;
		float yMax = renderInfo.RenderPosition.yMax;

		// When the texture is narrower than the render rectangle, the quad is shrunk equally on
		// both sides so the texture stays centered at its native size. For example, a 300-pixel
		// texture in a 311-pixel rectangle gives an adjustment of 5, truncated from 5.5.
		if (renderTexture.width < renderInfo.RenderPosition.width)
		{
			var rtWidthAdjust = (int)((renderInfo.RenderPosition.width - renderTexture.width) * 0.5f);
			xMin += rtWidthAdjust;
			xMax -= rtWidthAdjust;
		}

		if (renderTexture.height < renderInfo.RenderPosition.height)
		{
			var rtHeightAdjust = (int)((renderInfo.RenderPosition.height - renderTexture.height) * 0.5f);
			yMin += rtHeightAdjust;
			yMax -= rtHeightAdjust;
		}

		// Y-invert the position.
		yMin = renderInfo.RenderArea.height + 1 - yMin;
		yMax = renderInfo.RenderArea.height + 1 - yMax;

		var vertexList = this.AgeMesh.VertexList;
		var colorList = this.AgeMesh.ColorList;
		var uvList = this.AgeMesh.UvList;
		var uv2List = this.AgeMesh.Uv2List;
		var quadList = this.AgeMesh.QuadList;

		// rendertexture is Y-Flipped.
		if ((this.AgeMesh.DirtyFlags & 4) != 0)
		{
			var color = TintColor;
			// The incoming alpha scales TintColor's own alpha rather than replacing it.
			color.a *= alpha;

			colorList.Add(color);
			colorList.Add(color);
			colorList.Add(color);
			colorList.Add(color);
		}

		if ((this.AgeMesh.DirtyFlags & 8) != 0)
		{
			Vector2 uv = Vector2.zero;
			uv.Set(textureCoords.xMin, textureCoords.yMin);
			uvList.Add(uv);
			uv.Set(textureCoords.xMin, textureCoords.yMax);
			uvList.Add(uv);
			uv.Set(textureCoords.xMax, textureCoords.yMax);
			uvList.Add(uv);
			uv.Set(textureCoords.xMax, textureCoords.yMin);
			uvList.Add(uv);
		}

		if ((this.AgeMesh.DirtyFlags & 2) != 0)
		{
			RenderVertex(renderInfo, vertexList, xMin, yMax, z);
			RenderVertex(renderInfo, vertexList, xMin, yMin, z);
			RenderVertex(renderInfo, vertexList, xMax, yMin, z);
			RenderVertex(renderInfo, vertexList, xMax, yMax, z);
		}

		if ((this.AgeMesh.DirtyFlags & 16) != 0)
		{
			RenderUv2(renderInfo, uv2List, xMin, yMax);
			RenderUv2(renderInfo, uv2List, xMin, yMin);
			RenderUv2(renderInfo, uv2List, xMax, yMin);
			RenderUv2(renderInfo, uv2List, xMax, yMax);
		}

		if ((this.AgeMesh.DirtyFlags & 1) != 0)
		{
			// The indices refer to the last four entries in the vertex list, which are the ones
			// written by the vertex block above when bit 2 is set.
			int index = vertexList.Count - 4;
			quadList.Add(index);
			quadList.Add(index + 1);
			quadList.Add(index + 2);
			quadList.Add(index + 3);
		}
	}
}
