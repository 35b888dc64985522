/*
 * Builds four per-hex lookup textures that the world shaders sample, and keeps them current while
 * the game renders. The sources are visibility, battle zones, winter protection, detection, water,
 * terraform and terrain type. Load creates one LookupTextureHandler per texture, each holding a
 * CPU color buffer, a Texture2D and one or two render textures, and sizes the per-patch
 * bookkeeping arrays. Each PostDraw eases the hex-grid and FIDS shader values and rebuilds every
 * color buffer through GenerateTextureFromMap when a dirty flag or update request is set. It then
 * stamps changed patches with a refresh date, runs the registered patch handlers, and uploads and
 * blits every handler. Add/Remove calls made before Load land in pending lists that Load replays
 * once the per-hex counter arrays exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Graphics.Camera;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui.Tooltip;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Video;
using Hx.Geometry;
using UnityEngine;
using Vector4 = UnityEngine.Vector4;

/// <summary>
/// Registers itself as IVisibilityRendererService in BindServices. Load must run before any texture
/// work, and Unload undoes every subscription and global shader binding that Load and BindServices
/// made.
/// </summary>
public class VisibilityRenderer : WorldViewTechniqueAncillary, IService, IVisibilityRendererService
{
    /// <summary>
    /// Owns one point-filtered RGBA32 Texture2D with one texel per hex, published under
    /// textureShaderName, plus an optional render texture that is refreshed by a material blit of
    /// that texture. The expected call order is: constructor, AddARenderLookupRenderTexture once,
    /// then repeated writes to ColorBuffer, MarkAsDirty and Update, and finally Unload, optionally
    /// followed by Reload.
    /// </summary>
    public class LookupTextureHandler
    {
        /// <summary>
        /// A 2x2 white texture shared by every handler and created by the first constructor. Unload
        /// binds it to the global shader names so shaders still find a texture after the real ones
        /// are destroyed.
        /// </summary>
        private static Texture2D whiteTexture;
        
        private int textureWidth;

        private int textureHeight;

        private int renderTextureWidth;

        private int renderTextureHeight;

        private Texture2D texture;

        /// <summary>
        /// Holds width*height pixels in the layout the outer class produces with GetPixelIndex. The
        /// caller fills it through ColorBuffer, and Apply copies the whole array to the texture.
        /// </summary>
        private Color32[] colorBuffer;

        private RenderTexture renderTexture0;

        private RenderTexture renderTexture1;

        /// <summary>
        /// Takes only the values 0 and 1. With double buffering it names the render texture written
        /// last, so the RenderTexture property returns that one; before the first blit it returns
        /// renderTexture0.
        /// </summary>
        private int renderTextureIndex;

        private bool doubleBufferRenderTexture;

        private Material updateRenderTextureMaterial;

        /// <summary>
        /// Set by MarkAsDirty and cleared only by Apply, so an upload skipped during device loss is
        /// retried on a later Update.
        /// </summary>
        private bool dirty;

        /// <summary>
        /// True only when updateRenderTextureMaterial is a per-handler copy. Unload destroys the
        /// material only in that case, because a material returned by Resources.Load is a shared
        /// asset.
        /// </summary>
        private bool materialIsCopied;

        private bool loaded;

        private string textureShaderName = string.Empty;

        /// <summary>
        /// Stays empty until AddARenderLookupRenderTexture sets it. Reload uses its length to
        /// decide whether render textures must be rebuilt.
        /// </summary>
        private string renderTextureShaderName = string.Empty;

        private string updateRenderTextureMaterialName = string.Empty;

        /// <summary>
        /// The texture is created and bound globally right away, so shaders can sample the name
        /// before any render texture is added. The name must be non-empty and both sizes positive.
        /// </summary>
        public LookupTextureHandler(string textureShaderName, int width, int height)
        {
            Diagnostics.Assert(textureShaderName.Length > 0);
            Diagnostics.Assert(width > 0);
            Diagnostics.Assert(height > 0);
            this.textureShaderName = textureShaderName;
            textureWidth = width;
            textureHeight = height;
            loaded = true;
            CreateTexture();
            // The shared white texture is built only once; later handlers reuse it.
            if (whiteTexture == null)
            {
                whiteTexture = new Texture2D(2, 2);
                for (int i = 0; i < whiteTexture.width; i++)
                {
                    for (int j = 0; j < whiteTexture.height; j++)
                    {
                        whiteTexture.SetPixel(i, j, Color.white);
                    }
                }
                whiteTexture.Apply();
            }
        }

        public Color32[] ColorBuffer
        {
            get
            {
                return colorBuffer;
            }
        }

        public int TextureWidth
        {
            get
            {
                return textureWidth;
            }
        }

        public int TextureHeight
        {
            get
            {
                return textureHeight;
            }
        }

        public bool Loaded
        {
            get
            {
                return loaded;
            }
        }

        public Texture Texture
        {
            get
            {
                return texture;
            }
        }

        /// <summary>
        /// Holds the render texture last written by a double-buffered blit, or renderTexture0 in
        /// single-buffer mode.
        /// </summary>
        public Texture RenderTexture
        {
            get
            {
                return renderTextureIndex != 0 ? renderTexture1 : renderTexture0;
            }
        }

        public Material UpdateRenderTextureMaterial
        {
            get
            {
                return updateRenderTextureMaterial;
            }
        }

        /// <summary>
        /// Callable only once per handler, as the asserts require both render textures to be null.
        /// The parameters are stored so that Reload can rebuild the render textures after Unload.
        /// Returns false when renderTexture0, or renderTexture1 in double-buffer mode, could not be
        /// created in any format.
        /// </summary>
        public bool AddARenderLookupRenderTexture(string renderTextureShaderName, int width, int height, string materialName, bool doubleBufferRenderTexture)
        {
            Diagnostics.Assert(renderTexture0 == null);
            Diagnostics.Assert(renderTexture1 == null);
            Diagnostics.Assert(renderTextureShaderName.Length > 0);
            Diagnostics.Assert(materialName.Length > 0);
            Diagnostics.Assert(width > 0);
            Diagnostics.Assert(height > 0);
            renderTextureWidth = width;
            renderTextureHeight = height;
            this.renderTextureShaderName = renderTextureShaderName;
            updateRenderTextureMaterialName = materialName;
            this.doubleBufferRenderTexture = doubleBufferRenderTexture;
            return CreateRenderTexture();
        }

        public void MarkAsDirty()
        {
            dirty = true;
        }

        /// <summary>
        /// Re-uploads the whole buffer regardless of how many texels changed, then clears the dirty
        /// flag.
        /// </summary>
        public void Apply()
        {
            texture.SetPixels32(colorBuffer);
            texture.Apply();
            dirty = false;
        }

        /// <summary>
        /// Requires loaded. The CPU upload happens only while the device is present and the OS is
        /// not suspended; otherwise dirty stays set and the upload waits for a later call. Render
        /// textures are then checked, recreated if lost, and refreshed by a blit when doBlit is
        /// true.
        /// </summary>
        public void Update(IVideoStateService videoStateService, bool doBlit)
        {
            Diagnostics.Assert(loaded);
            if (dirty && !videoStateService.DeviceLost && !videoStateService.OsIsSuspended)
            {
                Apply();
            }
            if (renderTexture0 != null)
            {
                // IsCreated returns false after the GPU contents were lost. Device loss is
                // reported and the texture is recreated, so the blit below still has a valid
                // target.
                if (!renderTexture0.IsCreated())
                {
                    if (videoStateService != null)
                    {
                        videoStateService.OnDeviceLostDetected();
                    }
                    renderTexture0.Create();
                }
                if ((renderTexture1 != null) && !renderTexture1.IsCreated())
                {
                    if (videoStateService != null)
                    {
                        videoStateService.OnDeviceLostDetected();
                    }
                    renderTexture1.Create();
                }
                if (doBlit)
                {
                    Diagnostics.Assert(renderTexture0 != null);
                    if (doubleBufferRenderTexture)
                    {
                        Diagnostics.Assert(renderTexture1 != null);
                        // Writes the buffer that shaders are not currently reading, publishes it
                        // globally, then flips the index. From index 0 it writes renderTexture1
                        // and sets the index to 1; on the next call it writes renderTexture0 and
                        // sets the index back to 0.
                        RenderTexture dst = renderTextureIndex != 0 ? renderTexture0 : renderTexture1;
                        Graphics.Blit(texture, dst, updateRenderTextureMaterial);
                        Shader.SetGlobalTexture(renderTextureShaderName, dst);
                        renderTextureIndex = 1 - renderTextureIndex;
                    }
                    else
                    {
                        // In single-buffer mode renderTexture0 stays bound under the global name
                        // set in CreateRenderTexture, so no rebinding is needed here.
                        Graphics.Blit(texture, renderTexture0, updateRenderTextureMaterial);
                    }
                }
            }
        }

        /// <summary>
        /// Each global name is rebound to the white texture before its texture is destroyed, so no
        /// shader keeps a destroyed texture. The render-texture name is rebound only when
        /// renderTexture0 exists. Settings such as the shader names and sizes are kept for Reload.
        /// </summary>
        public void Unload()
        {
            Shader.SetGlobalTexture(textureShaderName, whiteTexture);
            UnityEngine.Object.DestroyImmediate(texture, true);
            texture = null;
            colorBuffer = null;
            if (renderTexture0 != null)
            {
                renderTexture0.Release();
                Shader.SetGlobalTexture(renderTextureShaderName, whiteTexture);
                UnityEngine.Object.DestroyImmediate(renderTexture0, true);
                renderTexture0 = null;
            }
            if (renderTexture1 != null)
            {
                renderTexture1.Release();
                UnityEngine.Object.DestroyImmediate(renderTexture1, true);
                renderTexture1 = null;
            }
            if (materialIsCopied == true)
            {
                UnityEngine.Object.DestroyImmediate(updateRenderTextureMaterial, true);
                updateRenderTextureMaterial = null;
            }
            loaded = false;
        }

        /// <summary>
        /// Must follow Unload. The new texture starts filled with zeros, so the caller has to
        /// refill ColorBuffer and mark the handler dirty to restore its previous contents. Render
        /// textures are rebuilt only if AddARenderLookupRenderTexture was called before.
        /// </summary>
        public void Reload()
        {
            Diagnostics.Assert(!loaded);
            CreateTexture();
            if (renderTextureShaderName.Length > 0)
            {
                CreateRenderTexture();
            }
            loaded = true;
        }

        /// <summary>
        /// An unsupported format is only logged, and creation is still attempted. On failure the
        /// texture is released and null is returned, so the caller can retry with another format.
        /// On success the new texture is cleared with a blit of the black texture through BlackMat.
        /// </summary>
        private static RenderTexture CreateARenderTextureIFP(int renderTextureWidth, int renderTextureHeight, RenderTextureFormat renderTextureFormat, string renderTextureName)
        {
            if (!SystemInfo.SupportsRenderTextureFormat(renderTextureFormat))
            {
                Diagnostics.LogError("A render texture creation of format {0} has been asked but Unity tells that this format is not supported", new object[] { renderTextureFormat });
            }
            RenderTexture renderTexture = new RenderTexture(renderTextureWidth, renderTextureHeight, 0, renderTextureFormat);
            renderTexture.filterMode = FilterMode.Bilinear;
            renderTexture.useMipMap = false;
            renderTexture.generateMips = false;
            // Repeat wrapping lets bilinear filtering blend across the map edges.
            renderTexture.wrapMode = TextureWrapMode.Repeat;
            renderTexture.antiAliasing = 1;
            renderTexture.name = renderTextureName;
            renderTexture.Create();
            if (!renderTexture.IsCreated())
            {
                Diagnostics.LogError("Unable to create render texture {0} with size {1}x{2} and format {3}", new object[]
                {
                    renderTextureName,
                    renderTextureWidth,
                    renderTextureHeight,
                    renderTextureFormat
                });
                renderTexture.Release();
                UnityEngine.Object.DestroyImmediate(renderTexture, true);
                renderTexture = null;
            }
            else
            {
                // BlackMat is loaded from Resources; if it is missing, the clear is skipped and
                // the contents stay as created.
                Material material = Resources.Load("Materials/Environment/BlackMat") as Material;
                Diagnostics.Assert(material != null);
                if (material != null)
                {
                    Graphics.Blit(Texture2D.blackTexture, renderTexture, material);
                }
            }
            return renderTexture;
        }
        /// <summary>
        /// Requires that no texture exists. It allocates the texture and a zero-filled buffer,
        /// uploads them, and binds the texture globally. Point filtering keeps each hex reading
        /// only its own texel.
        /// </summary>
        private void CreateTexture()
        {
            Diagnostics.Assert(texture == null);
            Color32 color = new Color32(0, 0, 0, 0);
            texture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBA32, false);
            colorBuffer = new Color32[textureWidth * textureHeight];
            for (int i = 0; i < colorBuffer.Length; i++)
            {
                colorBuffer[i] = color;
            }
            texture.SetPixels32(colorBuffer);
            texture.name = "tex_" + textureShaderName;
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.Apply();
            Shader.SetGlobalTexture(textureShaderName, texture);
        }
        /// <summary>
        /// Tries ARGB32 first and falls back to the Default format for each render texture. The
        /// result is true only when every needed texture exists. On success renderTexture0 is bound
        /// globally and the update material is loaded from Resources.
        /// </summary>
        private bool CreateRenderTexture()
        {
            Diagnostics.Assert(renderTexture0 == null);
            Diagnostics.Assert(renderTexture1 == null);
            string renderTexture0Name = "rt0_" + renderTextureShaderName;
            renderTexture0 = CreateARenderTextureIFP(renderTextureWidth, renderTextureHeight, RenderTextureFormat.ARGB32, renderTexture0Name);
            if (renderTexture0 == null)
            {
                renderTexture0 = CreateARenderTextureIFP(renderTextureWidth, renderTextureHeight, RenderTextureFormat.Default, renderTexture0Name);
            }
            bool created = renderTexture0 != null;
            if (doubleBufferRenderTexture)
            {
                string renderTexture1Name = "rt1_" + renderTextureShaderName;
                renderTexture1 = CreateARenderTextureIFP(renderTextureWidth, renderTextureHeight, RenderTextureFormat.ARGB32, renderTexture1Name);
                if (renderTexture1 == null)
                {
                    renderTexture1 = CreateARenderTextureIFP(renderTextureWidth, renderTextureHeight, RenderTextureFormat.Default, renderTexture1Name);
                }
                created &= (renderTexture1 != null);
            }
            if (created)
            {
                Shader.SetGlobalTexture(renderTextureShaderName, renderTexture0);
                updateRenderTextureMaterial = (Resources.Load(updateRenderTextureMaterialName, typeof(Material)) as Material);
                Diagnostics.Assert(updateRenderTextureMaterial != null);
            }
            // When the preference is set, the handler works on its own copy of the material, and
            // materialIsCopied makes Unload destroy that copy.
            if (GameManager.Preferences.GameGraphicSettings.UseCopyOfMaterialThatCouldBeChanged)
            {
                updateRenderTextureMaterial = new Material(updateRenderTextureMaterial);
                materialIsCopied = true;
            }
            return created;
        }
    }

    /// <summary>
    /// Number of tiles per atlas row, used to flatten a 2D tile index: tile (X 3, Y 2) becomes
    /// 2*8+3 = 19.
    /// </summary>
    private const int TerrainTileAtlasWidth = 8;

    /// <summary>
    /// Global shader names under which the four CPU lookup textures are bound.
    /// </summary>
    private const string FirstLookupTextureName = "_FirstHexaTextureLookup";

    private const string SecondLookupTextureName = "_SecondHexaTextureLookup";

    private const string ThirdLookupTextureName = "_ThirdHexaTextureLookup";

    private const string FourthLookupTextureName = "_FourthHexaTextureLookup";

    /// <summary>
    /// The names below pair each render texture's global shader name with the Resources path of the
    /// material used to blit its CPU texture into it.
    /// </summary>
    private const string FilteredFirstLookupTextureUpdateMaterialName = "Materials/Environment/FirstLookupTextureUpdateMat";

    private const string FilteredFirstLookupTextureName = "_FilteredFirstHexaTexture";

    private const string AnimatedSecondLookupRenderTextureName = "_AnimatedSecondHexaTexture";

    private const string AnimatedSecondLookupRenderTextureUpdateMaterialName = "Materials/Environment/SecondLookupTextureUpdateMat";

    private const string ThirdLookupRenderTextureName = "_ThirdHexaTexture";

    private const string ThirdLookupRenderTextureUpdateMaterialName = "Materials/Environment/ThirdLookupTextureUpdateMat";

    private const string FourthLookupRenderTextureName = "_FourthHexaTexture";

    private const string FourthLookupRenderTextureUpdateMaterialName = "Materials/Environment/FourthLookupTextureUpdateMat";

    /// <summary>
    /// The active player's empire. Visibility queries, detection bits, the territorial test and the
    /// faction color all use it. GenerateTextureFromMap reads its Bits, so it must be set before
    /// the first generation.
    /// </summary>
    private Empire empireToDisplay;

    /// <summary>
    /// Set by winter, battle and FIDS changes, by visibility refreshes for empireToDisplay, by fog
    /// toggles and by player changes. PostDraw consumes it to rebuild the lookup textures.
    /// </summary>
    private bool textureLookupMapDirty;

    /// <summary>
    /// Set only through RequestRendererUpdate after Load. PostDraw clears it after rebuilding.
    /// </summary>
    private bool rendererUpdateRequested;

    private LookupTextureHandler firstLookupTextureHandler;

    private LookupTextureHandler secondLookupTextureHandler;

    private LookupTextureHandler thirdLookupTextureHandler;

    private LookupTextureHandler fourthLookupTextureHandler;

    private bool globalShaderValuesBound;

    /// <summary>
    /// Maps a world terrain type value to its flattened atlas tile index. It is filled once during
    /// Load; a second fill would hit Dictionary.Add with duplicate keys.
    /// </summary>
    private Dictionary<byte, byte> terrainAtlasIndexByType = new Dictionary<byte, byte>();

    /// <summary>
    /// Per-hex counters indexed row*worldColumnCount+column. A hex counts as protected while its
    /// counter is above zero, so overlapping sources stack. The array stays null until Load, and
    /// calls made before then are queued.
    /// </summary>
    private int[] winterProtection;

    /// <summary>
    /// Add calls received before Load allocates the counters. Removes before Load cancel matching
    /// entries here.
    /// </summary>
    private List<WorldPosition> pendingWinterProtection;

    private int[] battleZoneHex;

    private List<WorldPosition> pendingBattleZoneHex;

    /// <summary>
    /// Sum of every fidsEnhanceVisibilityHex counter. Any positive value drives the y component of
    /// _FidsVisibilityStatus toward 1.
    /// </summary>
    private int fidsEnhanceVisibilityHexCount;

    private int[] fidsEnhanceVisibilityHex;

    private List<WorldPosition> pendingFidsEnhanceVisibilityHex;

    private Cyrotor.Utilities.Maps.GridMap<short> regionsMap;

    private int worldColumnCount;

    private int hexaRowPerPatch;

    private int worldRowCount;

    private int hexaColumnPerPatch;

    /// <summary>
    /// Patch columns, used as the row stride of every per-patch array (exploredPatch, the
    /// change-date arrays and the handler lists).
    /// </summary>
    private int exploredPatchWidth;

    private int exploredPatchHeight;

    /// <summary>
    /// True for a patch when at least one of its hexes is explored in the last generation, or for
    /// every patch while fog of war is off.
    /// </summary>
    private bool[] exploredPatch;

    private Layer layer2DView;

    private Layer layer2DViewEmpire;

    /// <summary>
    /// Each entry holds the refreshDate of the last generation that saw a visibility or battle
    /// change in the patch. PatchEploredByCurrentPlayer compares it with a caller's date, and
    /// NotifyPatchVisibilityChanged compares it with the current date.
    /// </summary>
    private int[] lastPatchVisibilityChangedDate;

    private int[] lastPatchExplorationChangedDate;

    private int[] lastPatchBattleChangedDate;

    private int[] lastPatchTerrainTypeChangedDate;

    /// <summary>
    /// One handler list per patch, invoked when that patch's visibility stamp matches the refresh
    /// date that was just produced.
    /// </summary>
    private List<Action>[] patchVisibilityEventHandlers;

    /// <summary>
    /// Fog-of-war setting seen at the last PostDraw. A difference from the current preference
    /// forces a rebuild.
    /// </summary>
    private bool lastPostDrawEnableFogOfWar;

    [Ancillary]
    private IVisibilityService visibilityService;

    private IVideoStateService videoStateService;

    private IWorldPositionningService worldPositionningService;

    private IGameService gameService;

    private IEventService eventService;

    private WorldController worldController;

    private WorldRenderer worldRenderer;

    /// <summary>
    /// Current _HexaGridStatus value, eased toward 0, 1 or 1.3 by 0.1 per PostDraw.
    /// </summary>
    private float hexaGridVisibilityStatus;

    /// <summary>
    /// x follows the "display FIDS everywhere" preference and y follows whether any FIDS
    /// enhance-visibility hex exists. Each is eased within 0..1.
    /// </summary>
    private Vector4 fidsVisibilityStatus;

    /// <summary>
    /// Incremented at the start of each completed generation. It starts at 0, so any stamp written
    /// by the first pass is 1 or more.
    /// </summary>
    private int refreshDate;

    private bool loaded;

    /// <summary>
    /// Only requests a rebuild; RequestRendererUpdate ignores the request until Load has finished.
    /// </summary>
    private void OnEventEmpireWorldTerraformed(EventEmpireWorldTerraformed e)
    {
        RequestRendererUpdate();
    }

    /// <summary>
    /// The game-complete handler runs immediately when a game already exists; otherwise it is
    /// deferred through the event. The pending lists are created here, so Add/Remove calls between
    /// binding and Load are queued instead of failing.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);

        if (this.WorldViewTechnique == null)
        {
            throw new InvalidOperationException("Invalid null technique.");
        }

        this.worldController = this.WorldViewTechnique.WorldController;
        this.gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(this.gameService != null);
        this.eventService = Services.GetService<IEventService>();
        Diagnostics.Assert(this.eventService != null);
        this.SetLastError(0, "Waiting for game creation completion...");
        if (this.gameService.Game != null)
        {
            this.GameService_CreateGameComplete(this, new CreateGameCompleteEventArgs(gameService.Game, null, false));
        }
        else
        {
            this.gameService.CreateGameComplete += this.GameService_CreateGameComplete;
        }
        serviceContainer.AddService<IVisibilityRendererService>(this);
        pendingWinterProtection = new List<WorldPosition>();
        pendingBattleZoneHex = new List<WorldPosition>();
        pendingFidsEnhanceVisibilityHex = new List<WorldPosition>();

    }

    /// <summary>
    /// The order of steps matters. The handlers and per-patch arrays must exist before the first
    /// UpdateVisibilityRenderer, and the per-hex counter arrays must exist before the pending
    /// replay. Events are subscribed and loaded is set only at the very end.
    /// </summary>
    public override IEnumerator Load()
    {
        yield return base.Load();
        videoStateService = Services.GetService<IVideoStateService>();
        Diagnostics.Assert(videoStateService != null);
        worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        Diagnostics.Assert(worldPositionningService != null);
        WorldParameters worldParameters = this.worldController.World.WorldParameters;
        worldColumnCount = worldParameters.Columns;
        worldRowCount = worldParameters.Rows;
        // The CPU lookup textures get one texel per hex, world columns by world rows.
        firstLookupTextureHandler = new LookupTextureHandler(FirstLookupTextureName, worldColumnCount, worldRowCount);
        secondLookupTextureHandler = new LookupTextureHandler(SecondLookupTextureName, worldColumnCount, worldRowCount);
        thirdLookupTextureHandler = new LookupTextureHandler(ThirdLookupTextureName, worldColumnCount, worldRowCount);
        fourthLookupTextureHandler = new LookupTextureHandler(FourthLookupTextureName, worldColumnCount, worldRowCount);
        // Determine RenderTexture power of 2 width and height (to enhance filtering)
        Int2 filteredFirstLookupTextureSize = GetLookupRenderTextureSize(worldColumnCount, worldRowCount, 2048, 256, 5);
        // The animated second texture uses a 64 minimum and only one pixel per hex; the other
        // three start at 256 and aim for five pixels per hex, all capped at 2048.
        Int2 animatedSecondLookupRenderTextureSize = GetLookupRenderTextureSize(worldColumnCount, worldRowCount, 2048, 64, 1);
        Int2 thirdLookupRenderTextureSize = GetLookupRenderTextureSize(worldColumnCount, worldRowCount, 2048, 256, 5);
        Int2 fourthLookupRenderTextureSize = GetLookupRenderTextureSize(worldColumnCount, worldRowCount, 2048, 256, 5);
        // Double buffering is only used on Direct3D devices other than Direct3D 9
        bool usingDirect3D9 = SystemInfo.graphicsDeviceVersion.StartsWith("Direct3D 9");
        bool usingOpengGL = !SystemInfo.graphicsDeviceVersion.StartsWith("Direct3D");
        // The same double-buffering decision applies to all four handlers.
        bool shouldDoubleBuffer = !usingDirect3D9 && !usingOpengGL;
        Diagnostics.Log("Using double buffering for LookupTexture update : {0}", shouldDoubleBuffer);

        // Create render textures
        bool firstLookupTextureHandlerRTSuccess = firstLookupTextureHandler.AddARenderLookupRenderTexture(FilteredFirstLookupTextureName, filteredFirstLookupTextureSize.X, filteredFirstLookupTextureSize.Y, FilteredFirstLookupTextureUpdateMaterialName, shouldDoubleBuffer);
        bool secondLookupTextureHandlerRTSuccess = secondLookupTextureHandler.AddARenderLookupRenderTexture(AnimatedSecondLookupRenderTextureName, animatedSecondLookupRenderTextureSize.X, animatedSecondLookupRenderTextureSize.Y, AnimatedSecondLookupRenderTextureUpdateMaterialName, shouldDoubleBuffer);
        bool thirdLookupTextureHandlerRTSuccess = thirdLookupTextureHandler.AddARenderLookupRenderTexture(ThirdLookupRenderTextureName, thirdLookupRenderTextureSize.X, thirdLookupRenderTextureSize.Y, ThirdLookupRenderTextureUpdateMaterialName, shouldDoubleBuffer);
        bool fourthLookupTextureHandlerRTSuccess = fourthLookupTextureHandler.AddARenderLookupRenderTexture(FourthLookupRenderTextureName, fourthLookupRenderTextureSize.X, fourthLookupRenderTextureSize.Y, FourthLookupRenderTextureUpdateMaterialName, shouldDoubleBuffer);
        // A failure is only logged; Load goes on with whatever textures were created.
        if (!firstLookupTextureHandlerRTSuccess || !secondLookupTextureHandlerRTSuccess || !thirdLookupTextureHandlerRTSuccess || !fourthLookupTextureHandlerRTSuccess)
        {
            Diagnostics.LogError("Something wrong happened while creating the needed render texture for VisibilityRenderer");
        }

        regionsMap = this.worldController.World.Atlas.GetMap(WorldAtlas.Maps.Regions) as Cyrotor.Utilities.Maps.GridMap<short>;
        Diagnostics.Assert(this.regionsMap != null);
        hexaRowPerPatch = this.worldController.HexaRowPerPatch;
        hexaColumnPerPatch = this.worldController.HexaColumnPerPatch;
        exploredPatchWidth = this.worldController.PatchColumnCount;
        exploredPatchHeight = this.worldController.PatchRowCount;
        // The patch counts come from worldController, and every per-patch array uses patchColumn +
        // patchRow * exploredPatchWidth.
        exploredPatch = new bool[exploredPatchWidth * exploredPatchHeight];
        lastPatchVisibilityChangedDate = new int[exploredPatchWidth * exploredPatchHeight];
        lastPatchExplorationChangedDate = new int[exploredPatchWidth * exploredPatchHeight];
        lastPatchBattleChangedDate = new int[exploredPatchWidth * exploredPatchHeight];
        lastPatchTerrainTypeChangedDate = new int[exploredPatchWidth * exploredPatchHeight];
        patchVisibilityEventHandlers = new List<Action>[exploredPatchWidth * exploredPatchHeight];
        for (int i = 0; i < patchVisibilityEventHandlers.Length; i++)
        {
            patchVisibilityEventHandlers[i] = new List<Action>();
        }
        // Records the fog preference at load, so PostDraw only rebuilds after the setting actually
        // changes.
        lastPostDrawEnableFogOfWar = GameManager.Preferences.GameplayGraphicOptions.EnableFogOfWar;

        // Get the game 2D layers
        ILayerService layerService = this.WorldViewTechnique.GetService<ILayerService>();
        Diagnostics.Assert(layerService != null);
        layer2DView = layerService.GetLayer<Layer>("View2D");
        Diagnostics.Assert(layer2DView != null);
        layer2DViewEmpire = layerService.GetLayer<Layer>("View2DEmpire");
        Diagnostics.Assert(this.layer2DViewEmpire != null);

        // Winter Protection
        winterProtection = new int[this.worldRowCount * this.worldColumnCount];
        for (int i = 0; i < winterProtection.Length; i++)
        {
            winterProtection[i] = 0;
        }

        // Battle Zone
        this.battleZoneHex = new int[this.worldRowCount * worldColumnCount];
        for (int i = 0; i < this.battleZoneHex.Length; i++)
        {
            this.battleZoneHex[i] = 0;
        }

        // Fids Enhance Visibility
        this.fidsEnhanceVisibilityHex = new int[this.worldRowCount * worldColumnCount];
        for (int i = 0; i < this.fidsEnhanceVisibilityHex.Length; i++)
        {
            this.fidsEnhanceVisibilityHex[i] = 0;
        }

        // The terrain atlas map must be filled before the first GenerateTextureFromMap call after
        // load.
        this.LoadAtlasIndexesFromTerrainMappings();

        // Intialize rendering
        UpdateHexaGridVisibilityStatus(true);
        UpdateFidsVisibilityStatus(true);
        // First full generation, upload preparation and patch notification, before any frame is
        // drawn.
        UpdateVisibilityRenderer();
        
        // Listen for the renderer's post draw
        worldRenderer = worldController.GetComponent<WorldRenderer>();
        // From here on, every rendered frame drives updates through PostDraw.
        worldRenderer.PostDraw += PostDraw;

        // Process things that we couldn't do before load
        foreach (WorldPosition pos in pendingWinterProtection)
        {
            AddWinterProtection(pos);
        }
        pendingWinterProtection.Clear();
        foreach (WorldPosition pos in pendingBattleZoneHex)
        {
            AddBattleZoneHex(pos);
        }
        pendingBattleZoneHex.Clear();
        foreach (WorldPosition pos in pendingFidsEnhanceVisibilityHex)
        {
            AddFidsEnhanceVisibilityHex(pos);
        }
        pendingFidsEnhanceVisibilityHex.Clear();
        
        // Set us as loaded
        eventService.EventRaise += EventService_EventRaise;
        loaded = true;
    }

    /// <summary>
    /// Return the layer mask that should be displayed for the current player view
    /// </summary>
    /// <returns></returns>
    public ulong GetLayerMaskWithCurrentPlayerView()
    {
        bool layer2DVisible = (layer2DView == null || layer2DView.Opacity < 1.0f);
        bool layer3DVisible = (layer2DView != null && layer2DView.Opacity > 0.0f && layer2DViewEmpire.Opacity < 1.0f);
        bool layer3DEmpire = (layer2DViewEmpire != null && layer2DViewEmpire.Opacity > 0.0f);

        ulong layer2DVisibleMask = 0UL;
        ulong layer3DVisibleMask = 0UL;
        ulong layer3DEmpireVisibleMask = 0UL;
        layer2DVisibleMask = (!layer2DVisible ? 0UL : ~0x40UL);
        layer3DVisibleMask = (!layer3DVisible ? 0UL : ~0x1202003028UL);
        layer3DEmpireVisibleMask = (!layer3DEmpire ? 0UL : ~0x12029FB0E8UL);


        ulong allViewMask = layer2DVisibleMask | layer3DVisibleMask | layer3DEmpireVisibleMask;

        // if FIDS are disabled remove bit 25
        ulong antiFidsMask = ~(1UL << 25);
        bool enableFids = this.fidsVisibilityStatus.x > 0.0f || this.fidsVisibilityStatus.y > 0.0f;
        ulong fidsMask = enableFids ? ulong.MaxValue : antiFidsMask;
            
        ulong fullMask = (ulong.MaxValue & allViewMask & fidsMask);
        return fullMask;           
    }
    
    /// <summary>
    /// Is explored the patch of the current player
    /// </summary>
    /// <returns></returns>
    public void PatchEploredByCurrentPlayer(int patchColumn, int patchRow, int fromDate, ref bool explored, ref bool explorationChanged, ref bool visibilityChanged, ref bool battleChanged, ref bool terrainTypeChanged)
    {
        explored =
            exploredPatch != null &&
            exploredPatch[patchColumn + patchRow * exploredPatchWidth];
        explorationChanged =
            lastPatchExplorationChangedDate != null &&
            lastPatchExplorationChangedDate[patchColumn + patchRow * exploredPatchWidth] > fromDate;
        battleChanged =
            lastPatchBattleChangedDate != null &&
            lastPatchBattleChangedDate[patchColumn + patchRow * exploredPatchWidth] > fromDate;
        visibilityChanged =
            lastPatchVisibilityChangedDate != null &&
            lastPatchVisibilityChangedDate[patchColumn + patchRow * exploredPatchWidth] > fromDate;
        terrainTypeChanged =
            lastPatchTerrainTypeChangedDate != null &&
            lastPatchTerrainTypeChangedDate[patchColumn + patchRow * exploredPatchWidth] > fromDate;
    }

    /// <summary>
    /// Callers can keep this value and pass it as fromDate later to learn which patches changed
    /// since then.
    /// </summary>
    public int GetCurrentRefreshDate()
    {
        return refreshDate;
    }

    /// <summary>
    /// Both outputs are false until the visibility service is known and Load has set the world
    /// size. With fog of war off, every position counts as explored. The battle flag comes from the
    /// local counters, which are indexed modulo the world size.
    /// </summary>
    public void PositionInfoForCurrentPlayer(WorldPosition position, ref bool explored, ref bool inBattleZone)
    {
        if (visibilityService != null &&
            worldColumnCount > 0)
        {
            Diagnostics.Assert(battleZoneHex != null);
            
            if (!GameManager.Preferences.GameplayGraphicOptions.EnableFogOfWar)
            {
                explored = true;
            }
            else
            {
                explored = visibilityService.IsWorldPositionExploredFor(position, empireToDisplay);
            }
            
            int index = (position.Column % worldColumnCount) + (position.Row % worldRowCount) * worldColumnCount;
            inBattleZone = (battleZoneHex[index] > 0);
        }
        else
        {
            explored = false;
            inBattleZone = false;
        }
    }

    /// <summary>
    /// The patch is found by integer division of the hex coordinates. The same action can be added
    /// more than once and then runs once per registration. Load must have run, since the handler
    /// lists do not exist before it.
    /// </summary>
    public void RegisterPatchVisibilityChangedEventHandler(WorldPosition position, Action action)
    {
        if (position.IsValid == false)
        {
            throw new ArgumentException("Position must be valid.", "position");
        }
        if (action == null)
        {
            throw new ArgumentNullException("action");
        }

        int patchRow = position.Row / hexaRowPerPatch;
        int patchColumn = position.Column / hexaColumnPerPatch;
        int patchIndex = patchColumn + patchRow * exploredPatchWidth;

        Diagnostics.Assert(patchVisibilityEventHandlers != null &&
                           patchVisibilityEventHandlers[patchIndex] != null);
        patchVisibilityEventHandlers[patchIndex].Add(action);
    }

    /// <summary>
    /// Each call adds one to the hex counter, and only the dirty flag is set; the texture changes
    /// on the next PostDraw. Before Load the position is queued instead.
    /// </summary>
    public void AddWinterProtection(WorldPosition position)
    {
        if(winterProtection == null)
        {
            pendingWinterProtection.Add(position);
            return;
        }
        Diagnostics.Assert(position.IsValid);
        Diagnostics.Assert(position.Column >= 0);
        Diagnostics.Assert(position.Column < worldColumnCount);
        Diagnostics.Assert(position.Row >= 0);
        Diagnostics.Assert(position.Row < worldRowCount);
        Diagnostics.Assert(winterProtection != null);
        int index = (position.Column % worldColumnCount) + (position.Row % worldRowCount) * worldColumnCount;
        winterProtection[index] = winterProtection[index] + 1;
        textureLookupMapDirty = true;
    }

    /// <summary>
    /// Before Load this cancels one queued entry equal to position by moving the last entry into
    /// its slot, so queue order is not preserved; with no match it does nothing. After Load the
    /// counter must be positive and is decremented.
    /// </summary>
    public void RemoveWinterProtection(WorldPosition position)
    {
        if(winterProtection == null)
        {
            for(int i = 0; i < pendingWinterProtection.Count; ++i)
            {
                if(pendingWinterProtection[i] == position)
                {
                    pendingWinterProtection[i] = pendingWinterProtection[pendingWinterProtection.Count - 1];
                    pendingWinterProtection.RemoveAt(pendingWinterProtection.Count - 1);
                    break;
                }
            }
            return;
        }
        Diagnostics.Assert(position.Column >= 0);
        Diagnostics.Assert(position.Column < worldColumnCount);
        Diagnostics.Assert(position.Row >= 0);
        Diagnostics.Assert(position.Row < worldRowCount);
        Diagnostics.Assert(winterProtection != null);
        int index = (position.Column % worldColumnCount) + (position.Row % worldRowCount) * worldColumnCount;
        Diagnostics.Assert(winterProtection[index] > 0);
        winterProtection[index] = winterProtection[index] - 1;
        textureLookupMapDirty = true;
    }

    /// <summary>
    /// Same counting scheme as winter protection: a hex stays a battle zone until every Add has
    /// been matched by a Remove.
    /// </summary>
    public void AddBattleZoneHex(WorldPosition position)
    {
        if (battleZoneHex == null)
        {
            pendingBattleZoneHex.Add(position);
            return;
        }
        Diagnostics.Assert(position.IsValid);
        Diagnostics.Assert(position.Column >= 0);
        Diagnostics.Assert(position.Column < worldColumnCount);
        Diagnostics.Assert(position.Row >= 0);
        Diagnostics.Assert(position.Row < worldRowCount);
        Diagnostics.Assert(battleZoneHex != null);
        int index = (position.Column % worldColumnCount) + (position.Row % worldRowCount) * worldColumnCount;
        battleZoneHex[index] = battleZoneHex[index] + 1;
        textureLookupMapDirty = true;
    }
    
    /// <summary>
    /// Before Load, one matching queued entry is swap-removed; after Load the counter must be
    /// positive before it is decremented.
    /// </summary>
    public void RemoveBattleZoneHex(WorldPosition position)
    {
        if (battleZoneHex == null)
        {
            for (int i = 0; i < pendingBattleZoneHex.Count; ++i)
            {
                if (pendingBattleZoneHex[i] == position)
                {
                    pendingBattleZoneHex[i] = pendingBattleZoneHex[pendingBattleZoneHex.Count - 1];
                    pendingBattleZoneHex.RemoveAt(pendingBattleZoneHex.Count - 1);
                    break;
                }
            }
            return;
        }
        Diagnostics.Assert(position.Column >= 0);
        Diagnostics.Assert(position.Column < worldColumnCount);
        Diagnostics.Assert(position.Row >= 0);
        Diagnostics.Assert(position.Row < worldRowCount);
        Diagnostics.Assert(battleZoneHex != null);
        int index = (position.Column % worldColumnCount) + (position.Row % worldRowCount) * worldColumnCount;
        Diagnostics.Assert(battleZoneHex[index] > 0);
        battleZoneHex[index] = battleZoneHex[index] - 1;
        textureLookupMapDirty = true;
    }

    /// <summary>
    /// Besides the per-hex counter, the total count moves too, which eases the FIDS y shader
    /// component toward 1 while any hex is counted.
    /// </summary>
    public void AddFidsEnhanceVisibilityHex(WorldPosition position)
    {
        if (fidsEnhanceVisibilityHex == null)
        {
            pendingFidsEnhanceVisibilityHex.Add(position);
            return;
        }
        Diagnostics.Assert(position.IsValid);
        Diagnostics.Assert(position.Column >= 0);
        Diagnostics.Assert(position.Column < worldColumnCount);
        Diagnostics.Assert(position.Row >= 0);
        Diagnostics.Assert(position.Row < worldRowCount);
        Diagnostics.Assert(battleZoneHex != null);
        int index = (position.Column % worldColumnCount) + (position.Row % worldRowCount) * worldColumnCount;
        fidsEnhanceVisibilityHex[index] = fidsEnhanceVisibilityHex[index] + 1;
        fidsEnhanceVisibilityHexCount++;
        textureLookupMapDirty = true;
    }

    /// <summary>
    /// Decrements both the hex counter and the total. Once the total reaches zero, the FIDS y
    /// component eases back toward 0 over the following frames.
    /// </summary>
    public void RemoveFidsEnhanceVisibilityHex(WorldPosition position)
    {
        if (battleZoneHex == null)
        {
            for (int i = 0; i < pendingFidsEnhanceVisibilityHex.Count; ++i)
            {
                if (pendingFidsEnhanceVisibilityHex[i] == position)
                {
                    pendingFidsEnhanceVisibilityHex[i] = pendingFidsEnhanceVisibilityHex[pendingFidsEnhanceVisibilityHex.Count - 1];
                    pendingFidsEnhanceVisibilityHex.RemoveAt(pendingFidsEnhanceVisibilityHex.Count - 1);
                    break;
                }
            }
            return;
        }
        Diagnostics.Assert(position.Column >= 0);
        Diagnostics.Assert(position.Column < worldColumnCount);
        Diagnostics.Assert(position.Row >= 0);
        Diagnostics.Assert(position.Row < worldRowCount);
        Diagnostics.Assert(battleZoneHex != null);
        int index = (position.Column % worldColumnCount) + (position.Row % worldRowCount) * worldColumnCount;
        Diagnostics.Assert(fidsEnhanceVisibilityHex[index] > 0);
        Diagnostics.Assert(fidsEnhanceVisibilityHexCount > 0);
        fidsEnhanceVisibilityHex[index] = fidsEnhanceVisibilityHex[index] - 1;
        fidsEnhanceVisibilityHexCount--;
        textureLookupMapDirty = true;
    }

    /// <summary>
    /// Ignored before Load finishes and after Unload begins, because loaded is false then.
    /// </summary>
    public void RequestRendererUpdate()
    {
        if (loaded == false)
        {
            return;
        }
        rendererUpdateRequested = true;
    }

    /// <summary>
    /// loaded is cleared first so update requests stop at once. Keywords are restored, each handler
    /// rebinds its global names to white before releasing GPU resources, and every subscription
    /// made in BindServices, Load and the game-complete handler is removed.
    /// </summary>
    public override void Unload()
    {
        loaded = false;
        base.Unload();

        eventService.EventRaise -= EventService_EventRaise;

        UnbindTexturesAndKeyWords();

        if (firstLookupTextureHandler != null)
        {
            firstLookupTextureHandler.Unload();
            firstLookupTextureHandler = null;
        }

        if (secondLookupTextureHandler != null)
        {
            secondLookupTextureHandler.Unload();
            secondLookupTextureHandler = null;
        }

        if (thirdLookupTextureHandler != null)
        {
            thirdLookupTextureHandler.Unload();
            thirdLookupTextureHandler = null;
        }

        if (fourthLookupTextureHandler != null)
        {
            fourthLookupTextureHandler.Unload();
            fourthLookupTextureHandler = null;
        }

        IGameService gameService = Services.GetService<IGameService>();
        if (gameService != null)
        {
            gameService.CreateGameComplete -= GameService_CreateGameComplete;
        }
        if (gameService != null && gameService.Game != null)
        {
            IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
            playerControllerRepositoryService.ActivePlayerControllerChange -= this.PlayerControllerRepository_ActivePlayerControllerChange;
        }

        if (worldRenderer != null)
        {
            worldRenderer.PostDraw -= PostDraw;
            worldRenderer = null;
        }

        if (visibilityService != null)
        {
            visibilityService.VisibilityRefreshed -= VisibilityService_VisibilityRefreshed;
            visibilityService = null;
            videoStateService = null;
        }
        worldController = null;
        empireToDisplay = null;
        
    }

    public void UnregisterPatchVisibilityChangedEventHandler(WorldPosition position, Action action)
    {
        if (position.IsValid == false)
        {
            throw new ArgumentException("Position must be valid.", "position");
        }
        if (action == null)
        {
            throw new ArgumentNullException("action");
        }

        int patchRow = position.Row / hexaRowPerPatch;
        int patchColumn = position.Column / hexaColumnPerPatch;
        int patchIndex = patchColumn + patchRow * exploredPatchWidth;

        Diagnostics.Assert(patchVisibilityEventHandlers != null &&
                           patchVisibilityEventHandlers[patchIndex] != null);
        patchVisibilityEventHandlers[patchIndex].Remove(action);
    }
    
    /// <summary>
    /// Return the size of the lookup render texture that should be used
    /// </summary>
    /// <param name="worldWidth"> The width of the worldmap</param>
    /// <param name="worldHeight"> The height of the worldmap</param>
    /// <param name="maxSize"> The maximum size of RenderTexture that is supported</param>
    /// <param name="minSize"> We will never create a RenderTexture below this size</param>
    /// <param name="pixelPerHexa"> The needed number of pixel per Hexagone</param>
    /// <returns>The size of the renderTexture</returns>
    protected Int2 GetLookupRenderTextureSize(int worldWidth, int worldHeight, int maxSize, int minSize, int pixelPerHexa)
    {
        Int2 maxResolution = new Int2(maxSize, maxSize);
        Int2 minResolution = new Int2(minSize, minSize);
        Int2 resolution = minResolution;
        while (resolution.X < worldWidth * pixelPerHexa && resolution.X < maxResolution.X)
        {
            resolution.X *= 2;
        }

        while (resolution.Y < worldHeight * pixelPerHexa && resolution.Y < maxResolution.Y)
        {
            resolution.Y *= 2;
        }

        return resolution;
    }
    
    /// <summary>
    /// The flag makes the keyword switch happen once until UnbindTexturesAndKeyWords resets it,
    /// even though this runs every frame.
    /// </summary>
    protected void BindTexturesAndKeyWords()
    {
        if (globalShaderValuesBound == false)
        {
            globalShaderValuesBound = true;
            Shader.DisableKeyword("DEFAULT_RENDERER");
            Shader.EnableKeyword("INGAME_RENDERER");
        }
    }

    /// <summary>
    /// Runs unconditionally and restores the default keyword state, so a later Bind switches the
    /// keywords again.
    /// </summary>
    protected void UnbindTexturesAndKeyWords()
    {
        Shader.EnableKeyword("DEFAULT_RENDERER");
        Shader.DisableKeyword("INGAME_RENDERER");
        globalShaderValuesBound = false;
    }

    /// <summary>
    /// The per-frame order is: keywords, easing of the shader values, fog-change check, buffer
    /// rebuild and patch notification, then upload and blit per handler. Blits run only after the
    /// color buffers for this frame are final.
    /// </summary>
    protected void PostDraw(object sender, UnityEngine.Camera camera, bool inAScreenShotFrame)
    {
        BindTexturesAndKeyWords();

        UpdateHexaGridVisibilityStatus(false);
        UpdateFidsVisibilityStatus(false);

        if (lastPostDrawEnableFogOfWar != GameManager.Preferences.GameplayGraphicOptions.EnableFogOfWar)
        {
            textureLookupMapDirty = true;
            lastPostDrawEnableFogOfWar = GameManager.Preferences.GameplayGraphicOptions.EnableFogOfWar;
        }
        if (textureLookupMapDirty || rendererUpdateRequested)
        {
            UpdateVisibilityRenderer();
            rendererUpdateRequested = false;
        }

        // Blits are skipped during a loading screen or the intro video, while the CPU upload
        // inside Update still happens when a handler is dirty.
        bool doBlit = !LoadingScreen.LoadingInProgress && !GameClientState_IntroductionVideo.VideoInProgress;
        firstLookupTextureHandler.Update(videoStateService, doBlit);
        secondLookupTextureHandler.Update(videoStateService, doBlit);
        thirdLookupTextureHandler.Update(videoStateService, doBlit);
        fourthLookupTextureHandler.Update(videoStateService, doBlit);

        // With fog off, every patch is reported explored each frame, whatever the last generation
        // stored.
        if(!GameManager.Preferences.GameplayGraphicOptions.EnableFogOfWar)
        {
            FillExploratedPatch(true);
        }
    }
    
    
    /// <summary>
    /// Shifts each row left by row/2 columns, wrapping within the row, so every second row moves
    /// one texel further. Example with 10 columns: hex (column 0, row 5) gives (10+0-2)%10 = 8,
    /// plus 50, which is texel 58; hex (column 1, row 3) gives 0, plus 30, which is texel 30.
    /// </summary>
    private static int GetPixelIndex(int column, int row, int columnCount, int rowCount)
    {
        Diagnostics.Assert(column >= 0);
        Diagnostics.Assert(row >= 0);
        Diagnostics.Assert(column < columnCount);
        Diagnostics.Assert(row < rowCount);
        return ((columnCount + column - (row / 2)) % columnCount) + (row * columnCount);
    }

    /// <summary>
    /// Only terraform events are handled; every other raised event is ignored.
    /// </summary>
    private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
    {
        if (e.RaisedEvent is EventEmpireWorldTerraformed)
        {
            OnEventEmpireWorldTerraformed(e.RaisedEvent as EventEmpireWorldTerraformed);
        }
    }

    /// <summary>
    /// Runs either directly from BindServices or from the CreateGameComplete event. It subscribes
    /// to active-player changes, sets the empire and its shader color when a player is already
    /// active, and hooks visibility refreshes. The error state is set to code 1 when the visibility
    /// service is missing and to 0 otherwise.
    /// </summary>
    private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
    {
        IPlayerControllerRepositoryService playerControllerRepositoryService = e.Game.Services.GetService<IPlayerControllerRepositoryService>();
        playerControllerRepositoryService.ActivePlayerControllerChange += this.PlayerControllerRepository_ActivePlayerControllerChange;
        if (playerControllerRepositoryService.ActivePlayerController != null)
        {
            this.empireToDisplay = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
            UpdateGlobalShaderParameterEmpireToDisplayColor();
        }
        this.visibilityService = e.Game.Services.GetService<IVisibilityService>();
        if (this.visibilityService == null)
        {
            this.SetLastError(1, "Can't retrieve the visibility service.");
        }
        else
        {
            this.visibilityService.VisibilityRefreshed += VisibilityService_VisibilityRefreshed;
            this.SetLastError(0, "Ready.");
        }
    }

    /// <summary>
    /// Writes the same value into every patch of the exploredPatch grid.
    /// </summary>
    private void FillExploratedPatch(bool value)
    {
        for (int patchRow = 0; patchRow < exploredPatchHeight; patchRow++)
        {
            for (int patchColumn = 0; patchColumn < exploredPatchWidth; patchColumn++)
            {
                exploredPatch[patchColumn + patchRow * exploredPatchWidth] = value;
            }
        }
    }

    /// <summary>
    /// Rebuilds all four color buffers from the current world maps in one pass over every hex.
    /// Patch stamps are set along the way, and the handlers are marked dirty at the end. Without a
    /// world it returns before refreshDate changes, so no patch gets a new stamp.
    /// </summary>
    private void GenerateTextureFromMap()
    {
        if ((worldController == null) ||
            (worldController.World == null))
        {
            return;
        }

        refreshDate++;

        FillExploratedPatch(false);

        Diagnostics.Assert(lastPatchVisibilityChangedDate != null);
        Diagnostics.Assert(lastPatchExplorationChangedDate != null);
        Diagnostics.Assert(lastPatchBattleChangedDate != null);
        Diagnostics.Assert(lastPatchTerrainTypeChangedDate != null);

        Cyrotor.Utilities.Maps.GridMap<byte> terrainAnomaly = this.worldController.WorldAtlas.GetMap(WorldAtlas.Maps.Anomalies) as Cyrotor.Utilities.Maps.GridMap<byte>;
        Cyrotor.Utilities.Maps.GridMap<short> publicDetection = this.worldController.World.Atlas.GetMap(WorldAtlas.Maps.PublicDetection) as Cyrotor.Utilities.Maps.GridMap<short>;
        Cyrotor.Utilities.Maps.GridMap<short> privateDetection = this.worldController.World.Atlas.GetMap(WorldAtlas.Maps.PrivateDetection) as Cyrotor.Utilities.Maps.GridMap<short>;
        Cyrotor.Utilities.Maps.GridMap<byte> waterState = this.worldController.World.Atlas.GetMap(WorldAtlas.Maps.WaterState) as Cyrotor.Utilities.Maps.GridMap<byte>;
        Cyrotor.Utilities.Maps.GridMap<byte> terraformState = this.worldController.World.Atlas.GetMap(WorldAtlas.Maps.TerraformState) as Cyrotor.Utilities.Maps.GridMap<byte>;
        // Cast to short to match the short detection maps, so only the low 16 empire bits take
        // part in the detection test.
        short empireBits = (short)this.empireToDisplay.Bits;
        bool enableFogOfWar = GameManager.Preferences.GameplayGraphicOptions.EnableFogOfWar;

        Color32[] firstColorBuffer = firstLookupTextureHandler.ColorBuffer;
        Color32[] secondColorBuffer = secondLookupTextureHandler.ColorBuffer;
        Color32[] thirdColorBuffer = thirdLookupTextureHandler.ColorBuffer;
        Color32[] fourthColorBuffer = fourthLookupTextureHandler.ColorBuffer;
        for (int row = 0; row < worldRowCount; row++)
        {
            int patchRow = row / hexaRowPerPatch;
            for (int column = 0; column < worldColumnCount; column++)
            {
                WorldPosition worldPosition = new WorldPosition(row, column);
                int patchColumn = column / hexaColumnPerPatch;
                int patchIndex = patchColumn + patchRow * exploredPatchWidth;
                // Despite their names, the first flag is true when the hex is not visible, and the
                // second is true when it is not explored, both only while fog is on. With fog off,
                // both are false, so every hex becomes fully lit below.
                bool explored = visibilityService.IsWorldPositionVisibleFor(worldPosition, this.empireToDisplay) == false && enableFogOfWar;
                bool exploredOld = visibilityService.IsWorldPositionExploredFor(worldPosition, empireToDisplay) == false && enableFogOfWar;

                // A patch is marked as soon as any of its hexes is explored or fog is off;
                // FillExploratedPatch(false) above cleared all patches first.
                exploredPatch[patchIndex] = exploredPatch[patchIndex] || !exploredOld;

                bool battleArea = battleZoneHex[row * worldColumnCount + column] > 0;

                // New visuals for anomalies
                bool isThereAtAnomaly = terrainAnomaly.GetValue(row, column) > 0;

                bool isRessourceProtectedFromWinter = winterProtection[row * worldColumnCount + column] > 0;

                short region = this.regionsMap.GetValue(row, column);
                int pixelIndex = GetPixelIndex(column, row, worldColumnCount, worldRowCount);
                Color32 firstOld = firstColorBuffer[pixelIndex];
                // Red 0 in the old texel meant not explored, which matches the second flag being
                // true, so an exploration stamp is written only when that state flips.
                bool firstOldExplored = firstOld.r == 0;
                bool firstOldBattleArea = firstOld.g != 0;
                // Red is 255 when visible or fog is off, 127 when explored but not visible, and 0
                // when unexplored. Alpha is the region index clamped at 255, so region 300 is
                // stored as 255.
                Color32 first = new Color32()
                {
                    r = (byte)(!explored ? 255 : !exploredOld ? 127 : 0),                                           // Visibility
                    g = (byte)(!battleArea ? 0 : 255),                                                              // Battle zone
                    b = (byte)(!isThereAtAnomaly && !isRessourceProtectedFromWinter ? 0 : 255),                         // Ressource
                    a = (byte)Math.Min(255, (int)region)                                                                 // Region
                };
                firstColorBuffer[pixelIndex] = first;
                // A change in red or green counts as a visibility change, so battle-zone changes
                // also trigger the patch visibility handlers.
                if (first.r != firstOld.r || first.g != firstOld.g)
                {
                    this.lastPatchVisibilityChangedDate[patchIndex] = this.refreshDate;
                }
                if (firstOldExplored != exploredOld)
                {
                    this.lastPatchExplorationChangedDate[patchIndex] = this.refreshDate;
                }
                if (firstOldBattleArea != battleArea)
                {
                    this.lastPatchBattleChangedDate[patchIndex] = this.refreshDate;
                }

                // The hex is territorial when the region's neighbourhood empire bits share a bit
                // with the displayed empire.
                bool territorial = (worldController.World.Regions[region].EmpireBitsForNeighbourhood & this.empireToDisplay.Bits) != 0;
                byte waterStateValue = 0;
                if (waterState != null)
                {
                    // Only two raw values are translated: 75 becomes 255 and 50 becomes 128. Every
                    // other value, or a missing map, leaves 0.
                    byte waterStateDisneyValue = waterState.Data[row * worldColumnCount + column];
                    if (waterStateDisneyValue == 75)
                    {
                        waterStateValue = 255;
                    }
                    if (waterStateDisneyValue == 50)
                    {
                        waterStateValue = 128;
                    }
                }

                bool fidsEnhanceVisibility = (fidsEnhanceVisibilityHex[row * worldColumnCount + column] > 0);

                // The detection flag uses bit 128 of alpha. It is set when the empire bit appears
                // in either the public or the private detection map.
                byte detected = 0;
                short publicDetectionValue = (publicDetection == null ? (short)0 : publicDetection.GetValue(row, column));
                short privateDetectionValue = (privateDetection == null ? (short)0 : privateDetection.GetValue(row, column));
                bool empireHasDetected = (publicDetectionValue & empireBits) != 0 || ((privateDetectionValue & empireBits) != 0);
                if (empireHasDetected)
                {
                    detected |= 128;
                }

                Color32 second = new Color32
                {
                    r = (byte)(!territorial ? 0 : 255),
                    g = waterStateValue,
                    b = (byte)(!fidsEnhanceVisibility ? 0 : 255),
                    a = detected
                };
                secondColorBuffer[pixelIndex] = second;

                // Raw terraform states 0, 1 and 2 become 0, 128 and 255; any other value leaves 0.
                byte terraformStateValue = 0;
                if (terraformState != null)
                {
                    byte terraformStateDisneyValue = terraformState.Data[row * worldColumnCount + column];
                    switch (terraformStateDisneyValue)
                    {
                        case 0:
                            {
                                terraformStateValue = 0;
                                break;
                            }
                        case 1:
                            {
                                terraformStateValue = 128;
                                break;
                            }
                        case 2:
                            {
                                terraformStateValue = 255;
                                break;
                            }
                    }
                }

                // A terrain type without an atlas entry gets index 0, because TryGetValue sets the
                // out value to default on a miss.
                byte terrainType = worldController.World.TerrainMap.GetValue(worldPosition);
                byte terrainTypeValue = 0;
                terrainAtlasIndexByType.TryGetValue(terrainType, out terrainTypeValue);
                Color32 thirdOld = thirdColorBuffer[pixelIndex];
                Color32 third = new Color32();
                third.r = terraformStateValue;
                third.g = terrainTypeValue;
                Color32 fourth = new Color32();

                // Five named terrain types each set one channel: LavaPlains sets blue of the third
                // buffer, and the other four take one channel each of the fourth buffer. Any other
                // type leaves those channels at 0.
                StaticString terrainTypeName = worldPositionningService.GetTerrainTypeMappingName(terrainType);
                if (!StaticString.IsNullOrEmpty(terrainTypeName))
                {
                    switch (terrainTypeName)
                    {
                        case "LavaPlains":
                            third.b = 255;
                            break;
                        case "ScorchedPrairie":
                            fourth.r = 255;
                            break;
                        case "CharredForest":
                            fourth.g = 255;
                            break;
                        case "LavaSwirls":
                            fourth.b = 255;
                            break;
                        case "AshPrairie":
                            fourth.a = 255;
                            break;
                    }
                }
                thirdColorBuffer[pixelIndex] = third;
                fourthColorBuffer[pixelIndex] = fourth;
                // Only a change of atlas index stamps the terrain date; a terraform-state change
                // alone does not.
                if (third.g != thirdOld.g)
                {
                    this.lastPatchTerrainTypeChangedDate[patchIndex] = this.refreshDate;
                }
            }
        }

        // Add an alpha to the first pixel of each line of the second buffer
        for (int row = 0; row < worldRowCount; row++)
        {
            int firstPixelIndex = GetPixelIndex(0, row, worldColumnCount, worldRowCount);

            Color32 color_second = secondColorBuffer[firstPixelIndex];
            color_second.a = 255;
            secondColorBuffer[firstPixelIndex] = color_second;
        }

        // Only flags the buffers; the GPU upload happens in each handler's Update during PostDraw,
        // when the device is available.
        firstLookupTextureHandler.MarkAsDirty();
        secondLookupTextureHandler.MarkAsDirty();
        thirdLookupTextureHandler.MarkAsDirty();
        fourthLookupTextureHandler.MarkAsDirty();
    }

    /// <summary>
    /// Only mappings whose name exists in the world's terrain table get an entry. The 2D tile index
    /// is flattened with TerrainTileAtlasWidth and stored as a byte, so usable indices run from 0
    /// to 255.
    /// </summary>
    private void LoadAtlasIndexesFromTerrainMappings()
    {
        IDatabase<TerrainTypeMapping> terrainTypeMappingDatabase = Databases.GetDatabase<TerrainTypeMapping>(false);
        Diagnostics.Assert(terrainTypeMappingDatabase != null);
        foreach (TerrainTypeMapping terrain in terrainTypeMappingDatabase.GetValues())
        {
            short terrainTypeIndex = 0;
            if (this.worldController.World.TerrainTypeValuesByName.TryGetValue(terrain.Name, out terrainTypeIndex))
            {
                byte aIndex = (byte)(terrain.TileAtlasIndex.Y * TerrainTileAtlasWidth + terrain.TileAtlasIndex.X);
                this.terrainAtlasIndexByType.Add((byte)terrainTypeIndex, aIndex);
            }
        }
    }

    /// <summary>
    /// Notification has to follow generation, because handlers are selected by comparing patch
    /// stamps with the refreshDate that generation just incremented.
    /// </summary>
    private void UpdateVisibilityRenderer()
    {
        BindTexturesAndKeyWords();
        GenerateTextureFromMap();
        textureLookupMapDirty = false;

        NotifyPatchVisibilityChanged();
    }

    /// <summary>
    /// The target is the larger of the grid factor (0 or 1) and the placement factor (0 or 1.3).
    /// Unless applied immediately, the value moves at most 0.1 per call: from 0 toward 1.3 it reads
    /// 0.1, 0.2 and so on, landing exactly on 1.3 after 13 frames, after which the shader is no
    /// longer set.
    /// </summary>
    private void UpdateHexaGridVisibilityStatus(bool applyImmediatly)
    {
        bool displayHexaWhatever = GameManager.Preferences.GameplayGraphicOptions.DisplayFidsEverywhere || GameManager.Preferences.GameplayGraphicOptions.DisplayHexaGridForPlacementCursor;
        float displayHexaGridFactor = !GameManager.Preferences.GameplayGraphicOptions.DisplayHexaGrid ? 0.0f : 1.0f;
        float displayHexaWhateverFactor = !displayHexaWhatever ? 0.0f : 1.3f;
        float hexaGridStatusShouldBe = Math.Max(displayHexaGridFactor, displayHexaWhateverFactor);

        bool changed = false;
        if (applyImmediatly == true)
        {
            hexaGridVisibilityStatus = hexaGridStatusShouldBe;
            changed = true;
        }
        else
        {
            float currentHexaGridStatus = hexaGridVisibilityStatus;
            const float delta = 0.1f;
            float currentHexaGridStatusPlusDelta = currentHexaGridStatus + delta;
            float currentHexaGridStatusMinusDelta = currentHexaGridStatus - delta;
            float newHexaGridStatus = Math.Min(currentHexaGridStatusPlusDelta, Math.Max(currentHexaGridStatusMinusDelta, hexaGridStatusShouldBe));
            changed = hexaGridVisibilityStatus != newHexaGridStatus;
            hexaGridVisibilityStatus = newHexaGridStatus;
        }
        if (changed == true)
        {
            Shader.SetGlobalFloat("_HexaGridStatus", hexaGridVisibilityStatus);
        }
    }

    /// <summary>
    /// Both components move toward 0 or 1 by at most 0.1 per call and are clamped to 0..1, so each
    /// reaches its target exactly after about ten frames. The global vector is sent only when a
    /// component actually changed.
    /// </summary>
    private void UpdateFidsVisibilityStatus(bool applyImmediatly)
    {
        bool changed = false;
        bool adjacency = GameManager.Preferences.GameplayGraphicOptions.DisplayFidsEverywhere;
        float adjacencyFactor = !adjacency ? 0.0f : 1.0f;
        float enhanceVisibity = fidsEnhanceVisibilityHexCount <= 0 ? 0.0f : 1.0f;
        if (applyImmediatly == true)
        {
            this.fidsVisibilityStatus.x = adjacencyFactor;
            this.fidsVisibilityStatus.y = enhanceVisibity;
            changed = true;
        }
        else
        {
            float currentADJStatus = this.fidsVisibilityStatus.x;
            float currentEVHStatus = this.fidsVisibilityStatus.y;
            const float delta = 0.1f;
            float currentADJStatusPlusDelta = Math.Min(1.0f, currentADJStatus + delta);
            float currentADJStatusMinusDelta = Math.Max(0.0f, currentADJStatus - delta);
            float currentEVHStatusPlusDelta = Math.Min(1.0f, currentEVHStatus + delta);
            float currentEVHStatusMinusDelta = Math.Max(0.0f, currentEVHStatus - delta);
            float newADJStatus = Math.Min(currentADJStatusPlusDelta, Math.Max(currentADJStatusMinusDelta, adjacencyFactor));
            float newEVHStatus = Math.Min(currentEVHStatusPlusDelta, Math.Max(currentEVHStatusMinusDelta, enhanceVisibity));
            changed = this.fidsVisibilityStatus.x != newADJStatus || this.fidsVisibilityStatus.y != newEVHStatus;
            this.fidsVisibilityStatus.x = newADJStatus;
            this.fidsVisibilityStatus.y = newEVHStatus;
        }
        if (changed == true)
        {
            Shader.SetGlobalVector("_FidsVisibilityStatus", fidsVisibilityStatus);
        }
    }

    /// <summary>
    /// Falls back to grey when no empire is displayed yet.
    /// </summary>
    private void UpdateGlobalShaderParameterEmpireToDisplayColor()
    {
        Color empireColor = (this.empireToDisplay == null ? Color.grey : this.empireToDisplay.Color);
        Shader.SetGlobalColor("_PlayerFactionColor", empireColor);
    }

    private void NotifyPatchVisibilityChanged()
    {
        int hexaRowPerPatch = this.hexaRowPerPatch;
        int hexaColumnPerPatch = this.hexaColumnPerPatch;
        WorldParameters worldParameters = worldController.World.WorldParameters;
        // Rounded up so any partial patch at the right or bottom edge is included.
        int patchColumnCount = (worldParameters.Columns + hexaColumnPerPatch - 1) / hexaColumnPerPatch;
        int patchRowCount = (worldParameters.Rows + hexaRowPerPatch - 1) / hexaRowPerPatch;

        Diagnostics.Assert(lastPatchVisibilityChangedDate != null &&
                           patchVisibilityEventHandlers != null);
        for (int patchRow = 0; patchRow < patchRowCount; patchRow++)
        {
            for (int patchColumn = 0; patchColumn < patchColumnCount; patchColumn++)
            {
                int patchIndex = patchColumn + patchRow * exploredPatchWidth;
                // Patches not stamped with the current refresh date are skipped. Handlers therefore
                // run only for patches whose visibility stamp was set in this pass.
                if (lastPatchVisibilityChangedDate[patchIndex] != refreshDate)
                {
                    continue;
                }

                List<Action> handlers = patchVisibilityEventHandlers[patchIndex];
                Diagnostics.Assert(handlers != null);
                // Handlers run synchronously during PostDraw, in registration order.
                for (int i = 0; i < handlers.Count; i++)
                {
                    Diagnostics.Assert(handlers[i] != null);
                    handlers[i]();
                }
            }
        }
    }

    /// <summary>
    /// Refreshes for any other empire are ignored, since the textures show only the displayed
    /// empire.
    /// </summary>
    private void VisibilityService_VisibilityRefreshed(object sender, VisibilityRefreshedEventArgs args)
    {
        if (this.empireToDisplay != args.Empire)
        {
            return;
        }
        textureLookupMapDirty = true;
    }

    /// <summary>
    /// The services are looked up again at call time. When the active controller becomes null, the
    /// previous empire is kept; a rebuild is requested either way.
    /// </summary>
    private void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs eventArgs)
    {
        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService.ActivePlayerController != null)
        {
            empireToDisplay = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
            UpdateGlobalShaderParameterEmpireToDisplayColor();
            Diagnostics.LogWarning("Empire setted for FOW rendering changed.");
        }
        else
        {
            Diagnostics.LogWarning("Empire setted for FOW rendering is null.");
        }
        this.textureLookupMapDirty = true;
    }
}
