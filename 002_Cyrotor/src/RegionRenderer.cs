/*
 * Maintains two small per-region lookup textures, one with owner colors (plus fortress occupant
 * colors) and one with highlight flags, and publishes them to shaders as the global textures
 * _RegionColorAndNeutralMap and _RegionHighLightMap. Load builds the CPU textures, the render
 * textures and the two update materials, then hooks PostDraw on the WorldRenderer. After each
 * world draw, UpdateRegionRenderer rewrites every texel from the world's regions and the
 * registered fortresses, uploads them, and blits them through the update materials into the render
 * textures. The update materials read the currently bound render texture as _PreviousTex. On some
 * graphics APIs two render textures alternate so the blit never targets the texture it reads.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Video;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RegionRenderer : WorldViewTechniqueAncillary, IService
{

	private const string RegionColorAndNeutralTextureName = "_RegionColorAndNeutralMap";
	private const string RegionHighLightTextureName = "_RegionHighLightMap";
	private const string PreviousTextureName = "_PreviousTex";
	private const string RegionColorAndNeutralUpdateMaterialName = "Materials/Environment/RegionColorAndNeutralUpdateMat";
	private const string RegionHighLightUpdateMaterialName = "Materials/Environment/RegionHighlightUpdateMat";
	/// <summary>
	/// Pixel index of the first fortress slot in the color lookup texture; GetFortressPixelIndex
	/// and the fortress loop use the same value, 257, written out.
	/// </summary>
	private const int BaseFortressPixelIndex = 257;
	


	/// <summary>
	/// Static, so one 2x2 white texture is shared by every instance; it is created on the first
	/// Load and bound in place of the region textures whenever they are unbound.
	/// </summary>
	private static Texture2D whiteTexture;
	/// <summary>
	/// CPU-side lookup textures written with SetPixel each update; they are the blit sources for
	/// the render textures below.
	/// </summary>
	private Texture2D regionColorAndNeutralLookupTexture;
	private Texture2D regionHighLightLookupTexture;
	/// <summary>
	/// The *0 render textures always exist after Load; the *1 render textures are created only when
	/// double buffering is on and otherwise stay null.
	/// </summary>
	private RenderTexture regionColorAndNeutralRenderTexture0;
	private RenderTexture regionColorAndNeutralRenderTexture1;
	private RenderTexture regionHighLightRenderTexture0;
	private RenderTexture regionHighLightRenderTexture1;
	private bool useRenderTextureDoubleBuffering;
	/// <summary>
	/// 0 means the *0 render textures are the ones currently bound to shaders, 1 means the *1 ones;
	/// the blit writes to the other buffer.
	/// </summary>
	private int renderTextureDoubleBufferIndex;
	private WorldController worldController;
	/// <summary>
	/// Lets BindTextures and UnbindTexturesAndKeyWords skip redundant global texture assignments;
	/// clearing it forces the next BindTextures to rebind.
	/// </summary>
	private bool shaderTextureBound;
	private Material regionColorAndNeutralUpdateMaterial;
	private Material regionHighLightUpdateMaterial;
	/// <summary>
	/// The map gives each fortress a stable pixel index, and the list keeps insertion order so
	/// entry i sits at pixel 257 + i.
	/// </summary>
	private Dictionary<Fortress, int> fortressToColorIndex = new Dictionary<Fortress, int>();
	private List<Fortress> fortress = new List<Fortress>();
	private bool loaded;
	private IVideoStateService videoStateService;
	/// <summary>
	/// Region index compared against each region in the update to set the blue channel of the
	/// highlight texture; it starts at -1.
	/// </summary>
	private int fidsHighlightRegionIndex = -1;


	[NonSerialized]
	public int ShowTextureCurrentStatus;

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		// Base services are bound first; the world controller is then taken from the technique, so
		// the technique must already be set.
		yield return base.BindServices(serviceContainer);
		if (WorldViewTechnique == null)
		{
			throw new InvalidOperationException("Invalid null technique.");
		}
		worldController = WorldViewTechnique.WorldController;
		serviceContainer.AddService(this);
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		videoStateService = Services.GetService<IVideoStateService>();
		Diagnostics.Assert(videoStateService != null);
		if (whiteTexture == null)
		{
			// Filled with white pixel by pixel and uploaded with Apply before it is ever bound.
			whiteTexture = new Texture2D(2, 2);
			for (int widthIndex = 0; widthIndex < whiteTexture.width; widthIndex++)
			{
				for (int heightIndex = 0; heightIndex < whiteTexture.height; heightIndex++)
				{
					whiteTexture.SetPixel(widthIndex, heightIndex, Color.white);
				}
			}
			whiteTexture.Apply();
		}
		// 16 x 32 gives 512 texels; regions take the low indices and fortresses start at 257, so y
		// = index / 16 must stay below 32, which the fortress loop asserts.
		int regionsWidth = 16;
		int regionsHeight = 32;
		this.regionColorAndNeutralLookupTexture = CreateRegionTexture(regionsWidth, regionsHeight);
		this.regionHighLightLookupTexture = CreateRegionTexture(regionsWidth, regionsHeight);
		// The version string decides the buffering mode: "Direct3D 9..." and any non-Direct3D API
		// use one render texture each, while other "Direct3D..." versions get the alternating
		// pair.
		bool usingDirect3D9 = SystemInfo.graphicsDeviceVersion.StartsWith("Direct3D 9");
		bool usingOpengGL = !SystemInfo.graphicsDeviceVersion.StartsWith("Direct3D");
		this.useRenderTextureDoubleBuffering = (!usingDirect3D9 && !usingOpengGL);
		this.regionColorAndNeutralRenderTexture0 = CreateRegionRenderTexture(regionsWidth, regionsHeight);
		this.regionHighLightRenderTexture0 = CreateRegionRenderTexture(regionsWidth, regionsHeight);
		if (this.useRenderTextureDoubleBuffering)
		{
			this.regionColorAndNeutralRenderTexture1 = CreateRegionRenderTexture(regionsWidth, regionsHeight);
			this.regionHighLightRenderTexture1 = CreateRegionRenderTexture(regionsWidth, regionsHeight);
		}
		this.regionColorAndNeutralUpdateMaterial = (Resources.Load("Materials/Environment/RegionColorAndNeutralUpdateMat", typeof(Material)) as Material);
		Diagnostics.Assert(this.regionColorAndNeutralUpdateMaterial != null);
		this.regionHighLightUpdateMaterial = (Resources.Load("Materials/Environment/RegionHighlightUpdateMat", typeof(Material)) as Material);
		Diagnostics.Assert(this.regionHighLightUpdateMaterial != null);
		// With this setting each material is cloned, so the SetTexture calls below change only
		// this instance's copy and not the shared asset.
		if (GameManager.Preferences.GameGraphicSettings.UseCopyOfMaterialThatCouldBeChanged)
		{
			this.regionColorAndNeutralUpdateMaterial = new Material(this.regionColorAndNeutralUpdateMaterial);
			this.regionHighLightUpdateMaterial = new Material(this.regionHighLightUpdateMaterial);
		}
		// Each update material samples its lookup texture as _MainTex during the blit.
		this.regionColorAndNeutralUpdateMaterial.SetTexture("_MainTex", this.regionColorAndNeutralLookupTexture);
		this.regionHighLightUpdateMaterial.SetTexture("_MainTex", this.regionHighLightLookupTexture);
		// Fills the lookup textures once so they hold current region data before the first
		// PostDraw runs.
		UpdateRegionAndFortressTexture();
		WorldRenderer worldRenderer = worldController.GetComponent<WorldRenderer>();
		// From here on every world draw triggers UpdateRegionRenderer; Unload removes this
		// handler.
		worldRenderer.PostDraw += this.PostDraw;
		this.loaded = true;
	}

	public override void Unload()
	{
		// Cleared first so the renderer is marked unloaded before any teardown starts.
		this.loaded = false;
		base.Unload();
		if (this.worldController != null)
		{
			WorldRenderer worldRenderer = this.worldController.GetComponent<WorldRenderer>();
			if (worldRenderer != null)
			{
				worldRenderer.PostDraw -= this.PostDraw;

			}
			this.worldController = null;
		}
		// Shader globals and _PreviousTex are switched to the white texture before the textures
		// below are destroyed, so nothing keeps referencing a destroyed texture.
		this.UnbindTexturesAndKeyWords();
		if (this.regionColorAndNeutralLookupTexture != null)
		{
			UnityEngine.Object.DestroyImmediate(this.regionColorAndNeutralLookupTexture, true);
			this.regionColorAndNeutralLookupTexture = null;
		}
		if (this.regionHighLightLookupTexture != null)
		{
			UnityEngine.Object.DestroyImmediate(this.regionHighLightLookupTexture, true);
			this.regionHighLightLookupTexture = null;
		}
		if (this.regionColorAndNeutralRenderTexture0 != null)
		{
			UnityEngine.Object.DestroyImmediate(this.regionColorAndNeutralRenderTexture0, true);
			this.regionColorAndNeutralRenderTexture0 = null;
		}
		if (this.regionColorAndNeutralRenderTexture1 != null)
		{
			UnityEngine.Object.DestroyImmediate(this.regionColorAndNeutralRenderTexture1, true);
			this.regionColorAndNeutralRenderTexture1 = null;
		}
		if (this.regionHighLightRenderTexture0 != null)
		{
			UnityEngine.Object.DestroyImmediate(this.regionHighLightRenderTexture0, true);
			this.regionHighLightRenderTexture0 = null;
		}
		if (this.regionHighLightRenderTexture1 != null)
		{
			UnityEngine.Object.DestroyImmediate(this.regionHighLightRenderTexture1, true);
			this.regionHighLightRenderTexture1 = null;
		}
		this.videoStateService = null;
	}

	public void SetFidsHighlightRegion(int regionIndex)
    {
        this.fidsHighlightRegionIndex = regionIndex;
    }

	/// <summary>
	/// Lazily assigns pixel slots. The first fortress asked for gets 257, the next new one 258, and
	/// so on; asking again for a known fortress returns its stored index without adding anything.
	/// </summary>
	public int GetFortressPixelIndex(Fortress fortress)
	{
		int pixelIndex = -1;
		if (!this.fortressToColorIndex.TryGetValue(fortress, out pixelIndex))
		{
			pixelIndex = 257 + this.fortress.Count;
			this.fortressToColorIndex.Add(fortress, pixelIndex);
			this.fortress.Add(fortress);
		}
		return pixelIndex;
	}

	protected void BindTextures()
	{
		if (!this.shaderTextureBound)
		{
			Diagnostics.Assert(this.regionColorAndNeutralRenderTexture0 != null);
			Diagnostics.Assert(this.regionHighLightRenderTexture0 != null);
			// Picks the buffer named by renderTextureDoubleBufferIndex; without double buffering
			// the index stays 0, so the *0 textures are used.
			RenderTexture regionColorAndNeutralRenderTexture = (this.renderTextureDoubleBufferIndex != 0) ? this.regionColorAndNeutralRenderTexture1 : this.regionColorAndNeutralRenderTexture0;
			RenderTexture regionHighLightRenderTexture = (this.renderTextureDoubleBufferIndex != 0) ? this.regionHighLightRenderTexture1 : this.regionHighLightRenderTexture0;
			Diagnostics.Assert(regionColorAndNeutralRenderTexture != null);
			Diagnostics.Assert(regionHighLightRenderTexture != null);
			

			Shader.SetGlobalTexture("_RegionColorAndNeutralMap", regionColorAndNeutralRenderTexture);
			Shader.SetGlobalTexture("_RegionHighLightMap", regionHighLightRenderTexture);
			
			
			// The same texture that shaders display is given to the update material as
			// _PreviousTex, so the next blit can read the last result.
			this.regionColorAndNeutralUpdateMaterial.SetTexture("_PreviousTex", regionColorAndNeutralRenderTexture);
			this.regionHighLightUpdateMaterial.SetTexture("_PreviousTex", regionHighLightRenderTexture);
			this.shaderTextureBound = true;
		}
	}

	protected void UnbindTexturesAndKeyWords()
	{
		if (this.shaderTextureBound)
		{
			Shader.SetGlobalTexture("_RegionColorAndNeutralMap", RegionRenderer.whiteTexture);
			Shader.SetGlobalTexture("_RegionHighLightMap", RegionRenderer.whiteTexture);



			// Both update materials get the white texture as _PreviousTex as well, matching the
			// white global maps.
			this.regionColorAndNeutralUpdateMaterial.SetTexture("_PreviousTex", RegionRenderer.whiteTexture);
			this.regionHighLightUpdateMaterial.SetTexture("_PreviousTex", RegionRenderer.whiteTexture);
			this.shaderTextureBound = false;
		}
	}

	protected void PostDraw(object sender, Camera camera, bool inAScreenShotFrame)
	{
		this.UpdateRegionRenderer();
	}

	/// <summary>
	/// Returns without writing while there is no world. Otherwise it rewrites one texel per region
	/// in both lookup textures, then one texel per registered fortress in the color texture, and
	/// uploads both with Apply.
	/// </summary>
	private void UpdateRegionAndFortressTexture()
	{
        if (this.worldController == null || this.worldController.World == null)
		{
			return;
		}
		int width = this.regionColorAndNeutralLookupTexture.width;
		int height = this.regionColorAndNeutralLookupTexture.height;
		Diagnostics.Assert(width == this.regionHighLightLookupTexture.width);
		Diagnostics.Assert(height == this.regionHighLightLookupTexture.height);
		Region[] regions = this.worldController.World.Regions;
        foreach (Region region in regions)
		{
			// Row-major placement at width 16: region index 37 lands at column 5, row 2.
			int colIndex = region.Index % width;
			int rowIndex = region.Index / width;
			bool highLight = region == WorldCursor.HighlightedRegion;
			bool ocean = region.IsOcean;
			// Default is transparent black for unowned regions; an owner's empire color replaces
			// it with alpha forced to 1.
			Color black = Color.black;
			Color highLightColor = Color.black;
			black.a = 0f;
			highLightColor.a = 0f;
			if (region.Owner != null)
			{
				Empire owner = region.Owner;
				black = owner.Color;
				Diagnostics.Assert(black.r > 0f || black.g > 0f || black.b > 0f);
				black.a = 1f;
			}
			// Highlight channels: alpha is set when the cursor is on this region, red marks ocean,
			// green is 1 for every region, and blue marks the region set by
			// SetFidsHighlightRegion.
			highLightColor.a = ((!highLight) ? 0f : 1f);
			highLightColor.r = ((!ocean) ? 0f : 1f);
			highLightColor.g = 1f;
			highLightColor.b = (this.fidsHighlightRegionIndex != region.Index) ? 0 : 1;
			this.regionColorAndNeutralLookupTexture.SetPixel(colIndex, rowIndex, black);
			this.regionHighLightLookupTexture.SetPixel(colIndex, rowIndex, highLightColor);
		}
		int fortressCount = this.fortress.Count;
		for (int i = 0; i < fortressCount; i++)
		{
			Fortress f = this.fortress[i];
			// Pixel 257 maps to x = 257 % 16 = 1, y = 257 / 16 = 16; fortress 10 uses pixel 267,
			// at x = 11, y = 16.
			int pixelIndex = 257 + i;
			int x = pixelIndex % width;
			int y = pixelIndex / width;
			Diagnostics.Assert(y < height);
			Color color = Color.black;
			color.a = 0f;
			// A fortress with no occupant stays transparent black; otherwise it takes the
			// occupant's color with alpha 1.
			if (f.Occupant != null)
			{
				Empire occupant = f.Occupant;
				color = occupant.Color;
				Diagnostics.Assert(color.r > 0f || color.g > 0f || color.b > 0f);
				color.a = 1f;
			}
			this.regionColorAndNeutralLookupTexture.SetPixel(x, y, color);
		}
		// Apply uploads the SetPixel changes to the GPU; the blits that follow read the uploaded
		// data.
		this.regionColorAndNeutralLookupTexture.Apply();
		this.regionHighLightLookupTexture.Apply();
    }

	/// <summary>
	/// First recreates any render texture whose contents were lost. If one had to be recreated, the
	/// video state service is told about a lost device and nothing is drawn this frame.
	/// </summary>
	private void UpdateRegionRenderer()
	{
		bool textureRecreated = false;
		if (!this.regionColorAndNeutralRenderTexture0.IsCreated())
		{
			this.regionColorAndNeutralRenderTexture0.Create();
			textureRecreated = true;
		}
		if (this.regionColorAndNeutralRenderTexture1 != null && !this.regionColorAndNeutralRenderTexture1.IsCreated())
		{
			this.regionColorAndNeutralRenderTexture1.Create();
			textureRecreated = true;
		}
		if (!this.regionHighLightRenderTexture0.IsCreated())
		{
			this.regionHighLightRenderTexture0.Create();
			textureRecreated = true;
		}
		if (this.regionHighLightRenderTexture1 != null && !this.regionHighLightRenderTexture1.IsCreated())
		{
			this.regionHighLightRenderTexture1.Create();
			textureRecreated = true;
		}
		if (textureRecreated && this.videoStateService != null)
		{
			this.videoStateService.OnDeviceLostDetected();
		}
		// Drawing also waits while the device is lost or the OS is suspended; otherwise bind,
		// refill the lookup textures, then blit.
		if (!textureRecreated && !this.videoStateService.DeviceLost && !this.videoStateService.OsIsSuspended)
		{
			this.BindTextures();
			this.UpdateRegionAndFortressTexture();
			if (this.useRenderTextureDoubleBuffering)
			{
				// Targets the buffer that is not bound: with index 0 the blit writes the *1
				// textures while the update materials read the *0 textures as _PreviousTex.
				RenderTexture regionColorAndNeutralRenderTexture = (this.renderTextureDoubleBufferIndex != 0) ? this.regionColorAndNeutralRenderTexture0 : this.regionColorAndNeutralRenderTexture1;
				RenderTexture regionHighLightRenderTexture = (this.renderTextureDoubleBufferIndex != 0) ? this.regionHighLightRenderTexture0 : this.regionHighLightRenderTexture1;
				Graphics.Blit(this.regionColorAndNeutralLookupTexture, regionColorAndNeutralRenderTexture, this.regionColorAndNeutralUpdateMaterial);
				Graphics.Blit(this.regionHighLightLookupTexture, regionHighLightRenderTexture, this.regionHighLightUpdateMaterial);
				// The index is flipped and the bound flag cleared, so BindTextures rebinds and
				// shaders see the buffer just written.
				this.renderTextureDoubleBufferIndex = 1 - this.renderTextureDoubleBufferIndex;
				this.shaderTextureBound = false;
				this.BindTextures();
			}
			else
			{
				// Single-buffer mode writes straight into the *0 textures, which are also bound as
				// _PreviousTex.
				Graphics.Blit(this.regionColorAndNeutralLookupTexture, this.regionColorAndNeutralRenderTexture0, this.regionColorAndNeutralUpdateMaterial);
				Graphics.Blit(this.regionHighLightLookupTexture, this.regionHighLightRenderTexture0, this.regionHighLightUpdateMaterial);
			}
		}
	}

	private Texture2D CreateRegionTexture(int width, int height)
	{
		// RGBA32 without mipmaps, cleared to transparent black and uploaded before it is returned.
		Texture2D texture2D = new Texture2D(width, height, TextureFormat.RGBA32, false);
		Diagnostics.Assert(texture2D.width == width);
		Diagnostics.Assert(texture2D.height == height);
		Color black = Color.black;
		black.a = 0f;
		for (int i = 0; i < texture2D.width; i++)
		{
			for (int j = 0; j < texture2D.height; j++)
			{
				texture2D.SetPixel(i, j, black);
			}
		}
		// Point filtering makes each lookup return one region's texel unblended with its
		// neighbors.
		texture2D.filterMode = FilterMode.Point;
		texture2D.wrapMode = TextureWrapMode.Repeat;
		texture2D.Apply();
		return texture2D;
	}

	private RenderTexture CreateRegionRenderTexture(int width, int height)
	{
		RenderTextureFormat rtFormat = RenderTextureFormat.ARGB32;
		// Depth 0 means no depth buffer is allocated; the texture is created right away so
		// UpdateRegionRenderer's IsCreated check starts out true.
		RenderTexture renderTexture = new RenderTexture(width, height, 0, rtFormat);
		Diagnostics.Assert(renderTexture.width == width);
		Diagnostics.Assert(renderTexture.height == height);
		renderTexture.filterMode = FilterMode.Point;
		renderTexture.wrapMode = TextureWrapMode.Repeat;
		renderTexture.generateMips = false;
		renderTexture.useMipMap = false;
		renderTexture.Create();
		return renderTexture;
	}
}
