/*
 * Shows an in-game window that lists unit body definitions whose army prefab can be loaded, shows
 * which registered shader properties each of their materials has, and exports a chosen body as a
 * COLLADA (.dae) file with PNG textures into the temporary folder. Start runs as a coroutine. It
 * parses the shader property list from the registry, loads each prefab, records per-material
 * property indices, and only then publishes the cache array that OnGUI reads. OnGUIProfiler draws
 * the list and the detail pane, and calls ExportCollada on request behind a static legal notice
 * that has to be accepted once when its text file exists. ExportCollada reports its outcome
 * through the selected entry's LastResult, where a leading '-' marks a failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Cyrotor;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Utilities;
using UnityEngine;
using Path = Cyrotor.Unity.Framework.Path;

using Debug = Cyrotor.Diagnostics;

/// <summary>
/// Holds the loading state in cache, which stays null until Start finishes, the selected entry in
/// Target, and the parsed shader property table. The legal notice state is static, so every
/// instance of this window shares it.
/// </summary>
public class UnitBodyInspectorWindow : MonoBehaviour
{
    /// <summary>
    /// Registry keys read by the window. ShaderProperties names the entry whose value lists shader
    /// property names, each optionally followed by ':' and a description.
    /// </summary>
    public static class Registers
    {
        public static StaticString ShaderProperties = new StaticString("Miscellaneous/UnitBodyInspectorWindow/ShaderProperties");
    }

    /// <summary>
    /// One entry per unit body definition whose prefab loaded. Start builds it once; afterwards
    /// only LastResult changes, and ExportCollada overwrites it on every export attempt.
    /// </summary>
    private class UnitBodyCache
    {
        public UnitBodyDefinition UnitBodyDefinition { get; set; }
        /// <summary>
        /// Last export outcome, shown under the export button. Text starting with '-' is a failure,
        /// drawn in yellow without that prefix; anything else is a success, drawn in green with an
        /// open-folder button. Null or empty shows nothing.
        /// </summary>
        public string LastResult;
        /// <summary>
        /// One item per material slot of every skinned mesh renderer in the prefab, in renderer
        /// order and then slot order. A material used by two renderers therefore appears twice.
        /// </summary>
        public List<MaterialProperty> MaterialProperties = new List<MaterialProperty>();

        public struct MaterialProperty
        {
            public Material Material;
            /// <summary>
            /// Indices into the window's ShaderProperties array of the properties this material
            /// has, in ascending order, and empty when it has none. They are only meaningful
            /// against the array built in the same Start run.
            /// </summary>
            public int[] ShaderPropertiesIndices;

            public MaterialProperty(Material material, int[] shaderPropertiesIndices)
            {
                this.Material = material;
                this.ShaderPropertiesIndices = shaderPropertiesIndices;
            }
        }
    }

    /// <summary>
    /// One registry item split at its first ':'. Name is the string passed to Material.HasProperty,
    /// and Description is only displayed.
    /// </summary>
    private struct ShaderProperty
    {
        public string Name;
        public string Description;
    }

    /// <summary>
    /// Static, so acknowledgement, scroll position and loaded text outlive any single window and
    /// are shared by all of them for the rest of the process.
    /// </summary>
    private static class LegalNotice
    {
        /// <summary>
        /// Set by the accept button, or directly when the notice file is missing or cannot be read.
        /// Once true, every later export runs without showing the notice.
        /// </summary>
        public static bool Acknowledged = false;
        public static Vector2 ScrollViewPosition = Vector2.zero;
        /// <summary>
        /// Non-empty text switches the whole window body to the notice panel. Cancel sets it back
        /// to null, which leaves the panel without acknowledging.
        /// </summary>
        public static string Text = null;
    }


    /// <summary>
    /// Null while Start is still building it, which OnGUIProfiler shows as a waiting message. After
    /// that it is an array, possibly empty.
    /// </summary>
    private UnitBodyCache[] cache;
    /// <summary>
    /// Window rectangle in screen pixels. GUILayout.Window returns the moved or resized rect on
    /// each OnGUI call, so the result has to be stored back here or dragging would be lost.
    /// </summary>
    private Rect clientRect = new Rect(10f, 10f, 790f, 590f);
    private Vector2 scrollViewPosition = Vector2.zero;


    /// <summary>
    /// Optional overlay object found by name in Awake. Its visibility follows this component's
    /// enabled state, and its position tracks the window rect.
    /// </summary>
    private AgeTransform AgeInteraction { get; set; }

    /// <summary>
    /// Parsed from the registry in Start. It stays null when the registry value is missing or
    /// empty.
    /// </summary>
    private ShaderProperty[] ShaderProperties { get; set; }

    /// <summary>
    /// Entry picked from the list on the left. The detail pane, the export button and the legal
    /// notice accept button all act on it.
    /// </summary>
    private UnitBodyCache Target { get; set; }


    protected virtual void Awake()
    {
        // GameObject.Find matches an active object by exact name. When none matches,
        // AgeInteraction stays null, and every later use of it is guarded by a null check.
        GameObject debugInput = GameObject.Find("06-AIDebugInputGrab");
        if (debugInput != null)
        {
            this.AgeInteraction = debugInput.GetComponent<AgeTransform>();
        }
    }

    protected virtual void OnEnable()
    {
        // The overlay is shown while the window is enabled and hidden again in OnDisable and
        // OnDestroy.
        if (this.AgeInteraction != null)
        {
            this.AgeInteraction.Visible = true;
        }
    }

    protected virtual void OnDestroy()
    {
        if (this.AgeInteraction != null)
        {
            this.AgeInteraction.Visible = false;
            // Dropping the reference after hiding means no later callback of this component
            // touches the overlay.
            this.AgeInteraction = null;
        }
    }

    protected virtual void OnDisable()
    {
        if (this.AgeInteraction != null)
        {
            this.AgeInteraction.Visible = false;
        }
    }

    protected virtual void OnGUI()
    {
        // Window id 0 identifies this window among the GUI windows drawn in the frame.
        // OnGUIProfiler draws its content, and the returned rect carries any drag done through
        // GUI.DragWindow.
        clientRect = GUILayout.Window(0, clientRect, OnGUIProfiler, string.Empty, GUI.skin.window, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
        // OnGUI runs for layout, input and repaint events alike. Checking for Repaint sets the
        // manager's MouseCovered flag only once per frame, and only while the pointer is inside
        // the window.
        if (clientRect.Contains(Event.current.mousePosition))
        {
            if (Event.current.type == EventType.Repaint)
            {
                AgeManager.Instance.MouseCovered = true;
            }
        }

        // Copying the rect on each Layout event keeps the overlay in step with the window as it is
        // dragged.
        if (Event.current.type == EventType.Layout)
        {
            if (this.AgeInteraction != null)
            {
                this.AgeInteraction.Position = clientRect;
            }
        }
    }

    /// <summary>
    /// Window content callback. It draws the title bar, then one of four bodies: the legal notice,
    /// the list with its detail pane, the empty-cache message, or the loading message. It ends with
    /// DragWindow so the window can be moved.
    /// </summary>
    protected virtual void OnGUIProfiler(int id)
    {
        GUILayout.BeginHorizontal(GUI.skin.box);
        GUILayout.Label("[Unit Body Inspector]", new GUILayoutOption[0]);
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("close", new GUILayoutOption[0]))
        {
            // Destroying the GameObject runs OnDisable and OnDestroy, which hide the overlay and
            // release it.
            GameObject.Destroy(this.gameObject);
        }
        GUILayout.EndHorizontal();

        // The notice panel replaces the rest of the window and returns early, so no list is drawn
        // until the notice is accepted or cancelled. Text is only filled by the export button
        // below.
        if (!LegalNotice.Acknowledged && !string.IsNullOrEmpty(LegalNotice.Text))
        {
            GUI.color = Color.yellow;
            GUILayout.Label("Legal Notice,");
            GUILayout.Label("Please read and accept to proceed.");
            GUI.color = Color.white;

            // The scroll position is kept in the static class, so it survives from frame to frame
            // and across windows.
            LegalNotice.ScrollViewPosition = GUILayout.BeginScrollView(LegalNotice.ScrollViewPosition, GUI.skin.box, new GUILayoutOption[] { GUILayout.ExpandWidth(true) });
            GUILayout.BeginVertical();
            GUILayout.Label(LegalNotice.Text);

            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.FlexibleSpace();
            bool cancel = GUILayout.Button("cancel");
            if (cancel)
            {
                // Clearing the text hides the panel without setting Acknowledged. The next export
                // press therefore reads the file again and shows the notice again.
                LegalNotice.Text = null;
            }

            bool accept = GUILayout.Button("accept");
            if (accept)
            {
                // Accepting also carries out the pending export, on whichever entry is currently
                // selected.
                LegalNotice.Acknowledged = true;
                if (this.Target != null && this.Target.UnitBodyDefinition != null)
                {
                    this.ExportCollada(this.Target.UnitBodyDefinition, this.Target);
                }
            }
            // The layout groups close in the reverse order they were opened, as GUILayout
            // requires, before the early return skips the rest of the body.
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.EndScrollView();
            return;
        }

        if (this.cache != null)
        {
            if (this.cache.Length > 0)
            {
                GUILayout.BeginHorizontal();
                this.scrollViewPosition = GUILayout.BeginScrollView(this.scrollViewPosition, GUI.skin.box, new GUILayoutOption[] { GUILayout.Width(320f) });
                for (int i = 0; i < this.cache.Length; i++)
                {
                    // Each definition name is drawn as a button styled like a text field. Clicking
                    // one makes its entry the Target.
                    if (GUILayout.Button(this.cache[i].UnitBodyDefinition.Name, GUI.skin.textField))
                    {
                        this.Target = this.cache[i];
                    }
                }
                GUILayout.EndScrollView();

                GUILayout.BeginVertical(GUI.skin.box, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
                if (this.Target != null)
                {
                    // Drawn as a button only for its look; the click result is ignored.
                    GUILayout.Button(this.Target.UnitBodyDefinition.Name, GUI.skin.textField);
                    if (this.Target.MaterialProperties != null && this.Target.MaterialProperties.Count > 0)
                    {
                        //
                        // Rendering the material properties.
                        //
                        foreach (UnitBodyCache.MaterialProperty materialProperty in this.Target.MaterialProperties)
                        {
                            GUILayout.Label("Material: " + materialProperty.Material.name);
                            // For each registered shader property found on this material, draws
                            // its name in a 192-pixel column and its description, indented by 32
                            // pixels.
                            for (int i = 0; i < materialProperty.ShaderPropertiesIndices.Length; i++)
                            {
                                GUILayout.BeginHorizontal();
                                GUILayout.Space(32);
                                // The indices were computed in Start against this same
                                // ShaderProperties array and are always below its length, so the
                                // lookup stays in range.
                                GUILayout.Label(this.ShaderProperties[materialProperty.ShaderPropertiesIndices[i]].Name, GUILayout.Width(192f));
                                GUILayout.Label(this.ShaderProperties[materialProperty.ShaderPropertiesIndices[i]].Description);
                                GUILayout.EndHorizontal();
                            }
                        }
                    }

                    GUILayout.BeginVertical(GUI.skin.box);
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("Export to .dae format (COLLADA).");
                    GUILayout.FlexibleSpace();

                    bool export = GUILayout.Button("export");
                    if (export)
                    {
                        // On the first press in the process, the notice file is looked up under
                        // the framework's full path. If it exists and reads, its text brings up
                        // the notice panel on the next frame, and the export waits for accept.
                        if (!LegalNotice.Acknowledged)
                        {
                            string path = Cyrotor.Unity.Framework.Path.FullPath;
                            path = System.IO.Path.Combine(path, "Public/Documents/Legal/Notice.txt");
                            if (System.IO.File.Exists(path))
                            {
                                try
                                {
                                    LegalNotice.Text = System.IO.File.ReadAllText(path);
                                }
                                catch
                                {
                                    // A notice file that exists but cannot be read counts as
                                    // acknowledged, so export is not blocked.
                                    LegalNotice.Acknowledged = true;
                                }
                            }
                            else
                            {
                                // No notice file means there is nothing to accept.
                                LegalNotice.Acknowledged = true;
                            }
                        }

                        // This is still false here only when the notice text was just loaded. In
                        // that case the export happens later from the accept button instead.
                        if (LegalNotice.Acknowledged)
                        {
                            this.ExportCollada(this.Target.UnitBodyDefinition, this.Target);
                        }
                    }
                    GUILayout.EndHorizontal();
                    if (!string.IsNullOrEmpty(this.Target.LastResult))
                    {
                        // A leading '-' is the failure marker that ExportCollada writes.
                        // Substring(1) strips it before display.
                        if (this.Target.LastResult.StartsWith("-"))
                        {
                            GUI.color = Color.yellow;
                            GUILayout.Label(this.Target.LastResult.Substring(1));
                            GUI.color = Color.white;
                        }
                        else
                        {
                            GUI.color = Color.green;
                            GUILayout.Label(this.Target.LastResult);
                            GUI.color = Color.white;
                            bool open = GUILayout.Button("open folder");
                            if (open)
                            {
                                // Passing a directory to Process.Start asks the operating system
                                // shell to open it. This is the temp directory where ExportCollada
                                // writes every file.
                                System.Diagnostics.Process.Start(Cyrotor.Unity.Framework.Application.TempDirectory);
                            }
                        }
                    }

                    GUILayout.EndVertical();
                }
                else
                {
                    GUILayout.Label("Please select a unit body definition from the list on the left.");
                }
                GUILayout.EndVertical();

                GUILayout.EndHorizontal();
            }
            else
            {
                GUILayout.Label("The cache is empty.");
            }
        }
        else
        {
            // Cycles from 0 to 9 dots about once a second. For example, at Time.time 2.35 the
            // product is 23.5, which truncates to 23, and 23 % 10 gives 3 dots.
            int dotCount = (int)(Time.time * 10f) % 10;
            GUILayout.Label("The cache is being constructed, please wait" + new string('.', dotCount));
        }

        // Called last in the window function so the controls above get their events first. With no
        // argument, the whole window area not taken by a control can be used to drag it.
        GUI.DragWindow();
    }

    /// <summary>
    /// Coroutine started by Unity. Yielding after each kept definition spreads the prefab loads
    /// over several frames, so OnGUI can keep drawing the waiting message meanwhile.
    /// </summary>
    protected IEnumerator Start()
    {
        string registry = Cyrotor.Unity.Framework.Application.Registry.GetValue(Registers.ShaderProperties);
        if (!string.IsNullOrEmpty(registry))
        {
            // RemoveEmptyEntries drops blanks left by repeated separators. For example, an item
            // "Color:Base tint" gives Name "Color" and Description "Base tint", while "Gloss"
            // gives Name "Gloss" and an empty Description.
            string[] shaderProperties = registry.Split(Cyrotor.String.Separators, System.StringSplitOptions.RemoveEmptyEntries);
            if (shaderProperties != null)
            {
                this.ShaderProperties = new ShaderProperty[shaderProperties.Length];
                for (int i = 0; i < shaderProperties.Length; i++)
                {
                    // Only the first ':' splits the item, so a description may itself contain
                    // colons.
                    int npos = shaderProperties[i].IndexOf(':');
                    if (npos != -1)
                    {
                        this.ShaderProperties[i].Name = shaderProperties[i].Substring(0, npos);
                        this.ShaderProperties[i].Description = shaderProperties[i].Substring(npos + 1);
                    }
                    else
                    {
                        this.ShaderProperties[i].Name = shaderProperties[i];
                        this.ShaderProperties[i].Description = string.Empty;
                    }
                }
            }
        }

        // When no database is returned, cache is never assigned, and the window keeps showing the
        // waiting message.
        var unitBodyDefinitions = Cyrotor.Unity.Framework.Databases.GetDatabase<UnitBodyDefinition>(false);

        if (unitBodyDefinitions != null)
        {
            List<UnitBodyCache> temporaryCache = new List<UnitBodyCache>();
            List<int> indices = new List<int>();

            foreach (var unitBodyDefinition in unitBodyDefinitions)
            {
                // The prefab path is derived from the definition name; ExportCollada builds the
                // same path. Definitions with no matching resource are left out of the list.
                string prefabName = string.Format("Prefabs/Armies/{0}", unitBodyDefinition.Name);
                UnityEngine.GameObject prefab = Resources.Load(prefabName) as UnityEngine.GameObject;
                if (prefab != null)
                {
                    UnitBodyCache unitBodyCache = new UnitBodyCache()
                    {
                        UnitBodyDefinition = unitBodyDefinition
                    };

                    // With no shader properties parsed, every loaded definition is skipped before
                    // it is added, along with its yield. The cache then ends up empty and the
                    // window shows the empty-cache message.
                    if (this.ShaderProperties == null || this.ShaderProperties.Length == 0)
                    {
                        continue;
                    }

                    // Passing true also includes inactive children, so hidden parts of the prefab
                    // are listed too.
                    SkinnedMeshRenderer[] skinnedMeshRenderers = prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                    if (skinnedMeshRenderers != null)
                    {
                        foreach (SkinnedMeshRenderer renderer in skinnedMeshRenderers)
                        {
                            foreach (Material material in renderer.sharedMaterials)
                            {
                                // A single list is reused across materials. Clearing it before
                                // each material and copying it with ToArray afterwards keeps each
                                // material's index array separate.
                                indices.Clear();

                                for (int i = 0; i < this.ShaderProperties.Length; i++)
                                {
                                    if (material.HasProperty(this.ShaderProperties[i].Name))
                                    {
                                        indices.Add(i);
                                    }
                                }

                                // Added even when no property matched, so every material slot
                                // still appears in the detail pane under its name.
                                unitBodyCache.MaterialProperties.Add(new UnitBodyCache.MaterialProperty(material, indices.ToArray()));
                            }
                        }
                    }

                    temporaryCache.Add(unitBodyCache);

                    yield return null; // gives us a chance to draw something
                }
            }

            // Publishing the array only at the end keeps OnGUI from ever seeing a half-built list.
            this.cache = temporaryCache.ToArray();
        }

        // Frees loaded assets that nothing references any more once the scan is done.
        Resources.UnloadUnusedAssets();
        yield break;
    }

    /// <summary>
    /// Writes &lt;TempDirectory&gt;/&lt;definition name&gt;.dae, a PNG for each main texture and
    /// normal map beside it, and a copy of the legal notice, then sets unitBodyCache.LastResult.
    /// The prefab is loaded again by name rather than taken from the cache. Exceptions from the
    /// file and XML work are caught, logged as a warning, and turned into a '-' result.
    /// </summary>
    private void ExportCollada(UnitBodyDefinition unitBodyDefinition, UnitBodyCache unitBodyCache)
    {
        string prefabName = string.Format("Prefabs/Armies/{0}", unitBodyDefinition.Name);
        // A prefab that no longer loads by name leads to the failure message in the final else.
        UnityEngine.GameObject prefab = Resources.Load(prefabName) as UnityEngine.GameObject;
        if (prefab != null)
        {
            SkinnedMeshRenderer[] skinnedMeshRenderers = prefab.GetComponentsInChildren<UnityEngine.SkinnedMeshRenderer>(true);
            if (skinnedMeshRenderers != null)
            {
                try
                {
                    string path = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.TempDirectory, unitBodyDefinition.Name);
                    path = System.IO.Path.ChangeExtension(path, ".dae");
                    // Creates or truncates the .dae file. Everything below writes into this stream
                    // through the XmlWriter.
                    using (System.IO.Stream stream = System.IO.File.Create(path))
                    {
                        // UTF-8 with an XML declaration, two-space indentation and CRLF line ends.
                        // NewLineHandling.Replace also converts line breaks inside text content to
                        // CRLF.
                        XmlWriterSettings settings = new XmlWriterSettings()
                        {
                            Encoding = System.Text.Encoding.UTF8,
                            Indent = true,
                            IndentChars = "  ",
                            NewLineChars = "\r\n",
                            NewLineHandling = NewLineHandling.Replace,
                            OmitXmlDeclaration = false
                        };

                        // One builder is reused for every float and index list. Each section
                        // resets it by setting Length to 0.
                        StringBuilder builder = new StringBuilder();
                        using (XmlWriter writer = XmlTextWriter.Create(stream, settings))
                        {
                            // The sections are written in a fixed order: asset, images, materials,
                            // effects, geometries, scene, visual scenes, nodes. Elements refer to
                            // each other through ids built from renderer and texture names, so
                            // changing any id suffix means changing every reference to it as well.
                            writer.WriteStartDocument();
                            writer.WriteStartElement("COLLADA", "http://www.collada.org/2005/11/COLLADASchema");
                            writer.WriteAttributeString("version", "1.4.1");
                            writer.WriteStartElement("asset");
                            writer.WriteStartElement("contributor");
                            // The contributor block holds a fixed authoring-tool text.
                            writer.WriteElementString("authoring_tool", "Exported by Endless Legend for modding purposes.");
                            writer.WriteEndElement();
                            // Local time, formatted with the current culture's default date and
                            // time format.
                            writer.WriteElementString("created", System.DateTime.Now.ToString());
                            writer.WriteStartElement("unit");
                            // Declares one unit as one meter and Z as the up axis. The coordinates
                            // written below are Unity's values as given, with no axis conversion.
                            writer.WriteAttributeString("meter", "1.00");
                            writer.WriteAttributeString("name", "meters");
                            writer.WriteEndElement();
                            writer.WriteElementString("up_axis", "Z_UP");
                            writer.WriteEndElement();

                            // Holds the renderer's _BumpMap while images are written. The effects
                            // section reassigns it per renderer.
                            Texture legacyNormalMap = null;

                            //
                            // Embeds all the textures.
                            //
                            writer.WriteStartElement("library_images");
                            // Only each renderer's first shared material is used, through
                            // sharedMaterial. A renderer whose material has no main texture writes
                            // no image, not even for its normal map.
                            foreach (UnityEngine.SkinnedMeshRenderer renderer in skinnedMeshRenderers)
                            {
                                if (renderer.sharedMaterial.mainTexture != null)
                                {
                                    int textureWidth = renderer.sharedMaterial.mainTexture.width;
                                    int textureHeight = renderer.sharedMaterial.mainTexture.height;

                                    // Halves both sides until the larger one is at most 1024,
                                    // which keeps the aspect ratio. For example, 4096x2048 goes to
                                    // 2048x1024 and then 1024x512.
                                    int maximumTextureSize = textureWidth <= textureHeight ? textureHeight : textureWidth;
                                    while (maximumTextureSize > 1024)
                                    {
                                        maximumTextureSize = maximumTextureSize >> 1;
                                        textureWidth = textureWidth >> 1;
                                        textureHeight = textureHeight >> 1;
                                    }

                                    RenderTexture temporaryRenderTexture = null;
                                    Texture2D temporaryTexture2D = null;

                                    try
                                    {
                                        // GetTemporary hands out a pooled render texture that has
                                        // to be returned with ReleaseTemporary. The finally block
                                        // does that even when the copy fails.
                                        temporaryRenderTexture = RenderTexture.GetTemporary(textureWidth, textureHeight);
                                        // Blitting lets textures that cannot be read on the CPU be
                                        // copied. The GPU draws into the render texture, Blit
                                        // leaves it as the active target, and ReadPixels then
                                        // copies that target into a readable ARGB32 texture.
                                        Graphics.Blit(renderer.sharedMaterial.mainTexture, temporaryRenderTexture);
                                        temporaryTexture2D = new Texture2D(textureWidth, textureHeight, TextureFormat.ARGB32, false);
                                        temporaryTexture2D.ReadPixels(new Rect(0, 0, textureWidth, textureHeight), 0, 0);

                                        byte[] pngEncoded = temporaryTexture2D.EncodeToPNG();

                                        // The PNG is written beside the .dae and named after the
                                        // texture. init_from gets only the file name, so the .dae
                                        // refers to it by a relative path.
                                        string png = System.IO.Path.GetDirectoryName(path);
                                        png = System.IO.Path.Combine(png, renderer.sharedMaterial.mainTexture.name);
                                        png = System.IO.Path.ChangeExtension(png, ".png");
                                        System.IO.File.WriteAllBytes(png, pngEncoded);

                                        writer.WriteStartElement("image");
                                        writer.WriteAttributeString("id", renderer.sharedMaterial.mainTexture.name);
                                        writer.WriteAttributeString("name", renderer.sharedMaterial.mainTexture.name);
                                        string name = System.IO.Path.GetFileName(png);
                                        writer.WriteElementString("init_from", name);
                                        writer.WriteEndElement();
                                    }
                                    catch
                                    {
                                    }
                                    finally
                                    {
                                        // Any exception in the copy above is caught without a
                                        // message, so the texture just lacks its PNG and image
                                        // element. The render texture is still released here.
                                        if (temporaryRenderTexture != null)
                                        {
                                            RenderTexture.ReleaseTemporary(temporaryRenderTexture);
                                            temporaryRenderTexture = null;
                                        }

                                        temporaryTexture2D = null;
                                    }

                                    try
                                    {
                                        // A second temporary texture with the main texture's size,
                                        // possibly halved, receives the normal map. The normal map
                                        // PNG therefore has the main texture's dimensions rather
                                        // than its own.
                                        temporaryRenderTexture = RenderTexture.GetTemporary(textureWidth, textureHeight);
                                        legacyNormalMap = renderer.sharedMaterial.GetTexture("_BumpMap");
                                        if (legacyNormalMap != null)
                                        {
                                            Material blitMaterial = null;

                                            // Shaders/Blit_BumpMap is loaded from Resources for
                                            // each renderer. When it loads, the normal map is
                                            // drawn through a material built from it; otherwise it
                                            // is copied as is.
                                            Shader blitShader = UnityEngine.Resources.Load<UnityEngine.Shader>("Shaders/Blit_BumpMap");
                                            if (blitShader != null)
                                            {
                                                blitMaterial = new UnityEngine.Material(blitShader);
                                            }

                                            if (blitMaterial != null)
                                            {
                                                Graphics.Blit(legacyNormalMap, temporaryRenderTexture, blitMaterial);
                                            }
                                            else
                                            {
                                                Graphics.Blit(legacyNormalMap, temporaryRenderTexture);
                                            }

                                            // RGB24 has no alpha channel, so the normal map PNG is
                                            // written without one.
                                            temporaryTexture2D = new Texture2D(textureWidth, textureHeight, TextureFormat.RGB24, false);
                                            temporaryTexture2D.ReadPixels(new Rect(0, 0, textureWidth, textureHeight), 0, 0);

                                            byte[] pngEncoded = temporaryTexture2D.EncodeToPNG();

                                            string png = System.IO.Path.GetDirectoryName(path);
                                            png = System.IO.Path.Combine(png, legacyNormalMap.name);
                                            png = System.IO.Path.ChangeExtension(png, ".png");
                                            System.IO.File.WriteAllBytes(png, pngEncoded);

                                            writer.WriteStartElement("image");
                                            writer.WriteAttributeString("id", legacyNormalMap.name);
                                            writer.WriteAttributeString("name", legacyNormalMap.name);
                                            string name = System.IO.Path.GetFileName(png);
                                            writer.WriteElementString("init_from", name);
                                            writer.WriteEndElement();
                                        }
                                    }
                                    catch
                                    {
                                        // Skips to the next renderer when the normal map copy
                                        // fails. The finally block below still runs first and
                                        // releases the render texture.
                                        continue;
                                    }
                                    finally
                                    {
                                        if (temporaryRenderTexture != null)
                                        {
                                            RenderTexture.ReleaseTemporary(temporaryRenderTexture);
                                            temporaryRenderTexture = null;
                                        }

                                        temporaryTexture2D = null;
                                    }
                                }
                            }
                            writer.WriteEndElement();

                            //
                            // Writes the material identifier for the scene.
                            //
                            writer.WriteStartElement("library_materials");
                            // Each renderer gets a material id built from its name. Its
                            // instance_effect points at the effect written next, whose id is the
                            // same string plus '-effect'.
                            foreach (UnityEngine.SkinnedMeshRenderer renderer in skinnedMeshRenderers)
                            {
                                writer.WriteStartElement("material");
                                writer.WriteAttributeString("id", renderer.name + "-sharedmaterial");
                                writer.WriteAttributeString("name", renderer.name + "-sharedmaterial");
                                writer.WriteStartElement("instance_effect");
                                writer.WriteAttributeString("url", "#" + renderer.name + "-sharedmaterial" + "-effect");
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();

                            //
                            // Writes the texture for the engine material properties.
                            //
                            writer.WriteStartElement("library_effects");
                            foreach (UnityEngine.SkinnedMeshRenderer renderer in skinnedMeshRenderers)
                            {
                                writer.WriteStartElement("effect");
                                writer.WriteAttributeString("id", renderer.name + "-sharedmaterial" + "-effect");
                                // Recomputed here, and only when a main texture exists. This
                                // matches the image loop, which writes normal map images only in
                                // that case.
                                legacyNormalMap = renderer.sharedMaterial.mainTexture != null ? renderer.sharedMaterial.GetTexture("_BumpMap") : null;
                                writer.WriteStartElement("profile_COMMON");
                                // Each texture gets a surface param whose init_from names the
                                // image id, and a sampler param whose source is that surface sid.
                                // The texture elements in the technique below refer to the sampler
                                // sid.
                                if (renderer.sharedMaterial.mainTexture != null)
                                {
                                    writer.WriteStartElement("newparam");
                                    writer.WriteAttributeString("sid", renderer.sharedMaterial.mainTexture.name + "-surface");
                                    writer.WriteStartElement("surface");
                                    writer.WriteAttributeString("type", "2D");
                                    writer.WriteElementString("init_from", renderer.sharedMaterial.mainTexture.name);
                                    writer.WriteEndElement();
                                    writer.WriteEndElement();
                                    writer.WriteStartElement("newparam");
                                    writer.WriteAttributeString("sid", renderer.sharedMaterial.mainTexture.name + "-sampler");
                                    writer.WriteStartElement("sampler2D");
                                    writer.WriteElementString("source", renderer.sharedMaterial.mainTexture.name + "-surface");
                                    writer.WriteElementString("wrap_s", "WRAP");
                                    writer.WriteElementString("wrap_t", "WRAP");
                                    writer.WriteElementString("minfilter", "LINEAR");
                                    writer.WriteElementString("magfilter", "LINEAR");
                                    writer.WriteEndElement();
                                    writer.WriteEndElement();
                                }

                                if (legacyNormalMap != null)
                                {
                                    writer.WriteStartElement("newparam");
                                    writer.WriteAttributeString("sid", legacyNormalMap.name + "-surface");
                                    writer.WriteStartElement("surface");
                                    writer.WriteAttributeString("type", "2D");
                                    writer.WriteElementString("init_from", legacyNormalMap.name);
                                    writer.WriteEndElement();
                                    writer.WriteEndElement();
                                    writer.WriteStartElement("newparam");
                                    writer.WriteAttributeString("sid", legacyNormalMap.name + "-sampler");
                                    writer.WriteStartElement("sampler2D");
                                    writer.WriteElementString("source", legacyNormalMap.name + "-surface");
                                    writer.WriteEndElement();
                                    writer.WriteEndElement();
                                }

                                writer.WriteStartElement("technique");
                                writer.WriteAttributeString("sid", "COMMON");
                                writer.WriteStartElement("lambert");
                                writer.WriteStartElement("diffuse");
                                // Without a main texture, the diffuse channel is a fixed color
                                // instead of a texture.
                                if (renderer.sharedMaterial.mainTexture != null)
                                {
                                    writer.WriteStartElement("texture");
                                    writer.WriteAttributeString("texture", renderer.sharedMaterial.mainTexture.name + "-sampler");
                                    // UVSET0 is a symbol, not a set index. bind_vertex_input in
                                    // library_nodes binds it to TEXCOORD set 0.
                                    writer.WriteAttributeString("texcoord", "UVSET0");
                                    writer.WriteEndElement();
                                }
                                else
                                {
                                    writer.WriteElementString("color", "0.1686275 0.1686275 0.1686275 1");
                                }
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                if (legacyNormalMap != null)
                                {
                                    // The common lambert element has no bump input, so the normal
                                    // map goes into an extra technique under the FCOLLADA profile.
                                    writer.WriteStartElement("extra");
                                    writer.WriteStartElement("technique");
                                    writer.WriteAttributeString("profile", "FCOLLADA");
                                    writer.WriteStartElement("bump");
                                    writer.WriteStartElement("texture");
                                    writer.WriteAttributeString("texture", legacyNormalMap.name + "-sampler");
                                    writer.WriteAttributeString("texcoord", "UVSET0");
                                    writer.WriteEndElement();
                                    writer.WriteEndElement();
                                    writer.WriteEndElement();
                                    writer.WriteEndElement();
                                }
                                // These three closings end the technique, profile_COMMON and
                                // effect elements.
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();

                            //
                            // Writes a geometry for each renderer belonging to the corresponding character model prefab.
                            //
                            writer.WriteStartElement("library_geometries");
                            foreach (UnityEngine.SkinnedMeshRenderer renderer in skinnedMeshRenderers)
                            {
                                writer.WriteStartElement("geometry");
                                writer.WriteAttributeString("id", renderer.name + "-mesh");
                                writer.WriteAttributeString("name", renderer.name);
                                writer.WriteStartElement("mesh");

                                UnityEngine.Mesh mesh = new UnityEngine.Mesh();
                                // BakeMesh stores the skinned mesh, as currently deformed by its
                                // bones, in a new Mesh. The export therefore holds a static
                                // snapshot of the prefab's current pose, not a rig.
                                renderer.BakeMesh(mesh);

                                writer.WriteStartElement("source");
                                writer.WriteAttributeString("id", renderer.name + "-mesh-positions");
                                writer.WriteStartElement("float_array");
                                writer.WriteAttributeString("id", renderer.name + "-mesh-positions-array");
                                // The count is the total number of floats, three per vertex. For
                                // example, 100 vertices give 300.
                                writer.WriteAttributeString("count", (mesh.vertexCount * 3).ToString()); // X, Y, Z
                                builder.Length = 0;
                                // Each vertex is written as "x y z". After each write the builder
                                // is left holding a single space, so the next write starts with
                                // it; (1,2,3) and (4,5,6) become "1 2 3 4 5 6". Invariant culture
                                // keeps '.' as the decimal mark.
                                for (int i = 0; i < mesh.vertexCount; i++)
                                {
                                    builder.Append(mesh.vertices[i].x.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    builder.Append(' ');
                                    builder.Append(mesh.vertices[i].y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    builder.Append(' ');
                                    builder.Append(mesh.vertices[i].z.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    writer.WriteString(builder.ToString()); // XYZ
                                    builder.Length = 0;
                                    builder.Append(' ');
                                }
                                writer.WriteEndElement();
                                writer.WriteStartElement("technique_common");
                                writer.WriteStartElement("accessor");
                                writer.WriteAttributeString("source", renderer.name + "-mesh-positions-array");
                                // The accessor count is in elements, not floats: vertexCount
                                // elements with stride 3.
                                writer.WriteAttributeString("count", mesh.vertexCount.ToString());
                                writer.WriteAttributeString("stride", "3");
                                writer.WriteStartElement("param");
                                writer.WriteAttributeString("name", "X");
                                writer.WriteAttributeString("type", "float");
                                writer.WriteEndElement();
                                writer.WriteStartElement("param");
                                writer.WriteAttributeString("name", "Y");
                                writer.WriteAttributeString("type", "float");
                                writer.WriteEndElement();
                                writer.WriteStartElement("param");
                                writer.WriteAttributeString("name", "Z");
                                writer.WriteAttributeString("type", "float");
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();

                                // Normals use the same layout as positions, one normal per vertex
                                // in vertex order.
                                writer.WriteStartElement("source");
                                writer.WriteAttributeString("id", renderer.name + "-mesh-normals");
                                writer.WriteStartElement("float_array");
                                writer.WriteAttributeString("id", renderer.name + "-mesh-normals-array");
                                writer.WriteAttributeString("count", (mesh.vertexCount * 3).ToString());
                                builder.Length = 0;
                                for (int i = 0; i < mesh.vertexCount; i++)
                                {
                                    builder.Append(mesh.normals[i].x.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    builder.Append(' ');
                                    builder.Append(mesh.normals[i].y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    builder.Append(' ');
                                    builder.Append(mesh.normals[i].z.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    writer.WriteString(builder.ToString());
                                    builder.Length = 0;
                                    builder.Append(' ');
                                }
                                writer.WriteEndElement();
                                writer.WriteStartElement("technique_common");
                                writer.WriteStartElement("accessor");
                                writer.WriteAttributeString("source", renderer.name + "-mesh-normals-array");
                                writer.WriteAttributeString("count", mesh.vertexCount.ToString());
                                writer.WriteAttributeString("stride", "3");
                                writer.WriteStartElement("param");
                                writer.WriteAttributeString("name", "X");
                                writer.WriteAttributeString("type", "float");
                                writer.WriteEndElement();
                                writer.WriteStartElement("param");
                                writer.WriteAttributeString("name", "Y");
                                writer.WriteAttributeString("type", "float");
                                writer.WriteEndElement();
                                writer.WriteStartElement("param");
                                writer.WriteAttributeString("name", "Z");
                                writer.WriteAttributeString("type", "float");
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();

                                writer.WriteStartElement("source");
                                writer.WriteAttributeString("id", renderer.name + "-mesh-uvs");
                                writer.WriteStartElement("float_array");
                                writer.WriteAttributeString("id", renderer.name + "-mesh-uvs-array");
                                // Two floats per vertex. For example, 100 vertices give 200.
                                writer.WriteAttributeString("count", (mesh.vertexCount * 2).ToString());
                                builder.Length = 0;
                                for (int i = 0; i < mesh.vertexCount; i++)
                                {
                                    builder.Append(mesh.uv[i].x.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    builder.Append(' ');
                                    builder.Append(mesh.uv[i].y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    writer.WriteString(builder.ToString());
                                    builder.Length = 0;
                                    builder.Append(' ');
                                }
                                writer.WriteEndElement();
                                writer.WriteStartElement("technique_common");
                                writer.WriteStartElement("accessor");
                                writer.WriteAttributeString("source", renderer.name + "-mesh-uvs-array");
                                writer.WriteAttributeString("count", mesh.vertexCount.ToString());
                                writer.WriteAttributeString("stride", "2");
                                writer.WriteStartElement("param");
                                writer.WriteAttributeString("name", "S"); // u
                                writer.WriteAttributeString("type", "float");
                                writer.WriteEndElement();
                                writer.WriteStartElement("param");
                                writer.WriteAttributeString("name", "T"); // v
                                writer.WriteAttributeString("type", "float");
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();

                                // The vertices element groups positions and normals under one id,
                                // which the triangles input VERTEX refers to.
                                writer.WriteStartElement("vertices");
                                writer.WriteAttributeString("id", renderer.name + "-mesh-vertices");
                                writer.WriteStartElement("input");
                                writer.WriteAttributeString("semantic", "POSITION");
                                writer.WriteAttributeString("source", "#" + renderer.name + "-mesh-positions");
                                writer.WriteEndElement();
                                writer.WriteStartElement("input");
                                writer.WriteAttributeString("semantic", "NORMAL");
                                writer.WriteAttributeString("source", "#" + renderer.name + "-mesh-normals");
                                writer.WriteEndElement();
                                writer.WriteEndElement();

                                writer.WriteStartElement("triangles");
                                // The triangle count is the index count divided by 3; for example,
                                // 36 indices give 12. Every input uses offset 0, so each index in
                                // p selects the position, normal and uv of the same vertex at
                                // once.
                                writer.WriteAttributeString("count", (mesh.triangles.Length / 3).ToString());
                                // This symbol has to equal the instance_material symbol written in
                                // library_nodes for the material to be bound to these triangles.
                                writer.WriteAttributeString("material", renderer.sharedMaterial.name);
                                writer.WriteStartElement("input");
                                writer.WriteAttributeString("semantic", "VERTEX");
                                writer.WriteAttributeString("source", "#" + renderer.name + "-mesh-vertices");
                                writer.WriteAttributeString("offset", "0");
                                writer.WriteEndElement();
                                writer.WriteStartElement("input");
                                writer.WriteAttributeString("semantic", "NORMAL");
                                writer.WriteAttributeString("source", "#" + renderer.name + "-mesh-normals");
                                writer.WriteAttributeString("offset", "0");
                                writer.WriteEndElement();
                                writer.WriteStartElement("input");
                                writer.WriteAttributeString("semantic", "TEXCOORD");
                                writer.WriteAttributeString("source", "#" + renderer.name + "-mesh-uvs");
                                writer.WriteAttributeString("offset", "0");
                                writer.WriteAttributeString("set", "0");
                                writer.WriteEndElement();
                                writer.WriteStartElement("p");
                                builder.Length = 0;
                                // Indices are written separated by single spaces, with no leading
                                // space. mesh.triangles holds the indices of all submeshes in
                                // sequence.
                                for (int i = 0; i < mesh.triangles.Length; i++)
                                {
                                    if (i != 0)
                                    {
                                        builder.Append(' ');
                                    }

                                    builder.Append(mesh.triangles[i].ToString());
                                }

                                writer.WriteString(builder.ToString());
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();

                            //
                            // Writes the scene.
                            //
                            writer.WriteStartElement("scene");
                            // The scene instantiates the visual scene with id Root, which is
                            // written next.
                            writer.WriteStartElement("instance_visual_scene");
                            writer.WriteAttributeString("url", "#Root");
                            writer.WriteEndElement();
                            writer.WriteEndElement();

                            //
                            // Writes the scene visuals.
                            //
                            writer.WriteStartElement("library_visual_scenes");
                            writer.WriteStartElement("visual_scene");
                            writer.WriteAttributeString("id", "Root");
                            // Each renderer gets a root node with an identity matrix. It instances
                            // the renderer's node from library_nodes through the '-node' id.
                            foreach (UnityEngine.SkinnedMeshRenderer renderer in skinnedMeshRenderers)
                            {
                                writer.WriteStartElement("node");
                                writer.WriteAttributeString("id", renderer.name + "-rootnode");
                                writer.WriteAttributeString("name", renderer.name + "-rootnode");
                                writer.WriteElementString("matrix", "1 0 0 0 0 1 0 0 0 0 1 0 0 0 0 1");
                                writer.WriteStartElement("instance_node");
                                writer.WriteAttributeString("url", "#" + renderer.name + "-node");
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                            writer.WriteEndElement();

                            //
                            // Writes the nodes to be displayed in the scene.
                            //
                            writer.WriteStartElement("library_nodes");
                            // Each library node instances the renderer's geometry and binds the
                            // material symbol to the renderer's material id, with UVSET0 mapped to
                            // texture coordinate set 0.
                            foreach (UnityEngine.SkinnedMeshRenderer renderer in skinnedMeshRenderers)
                            {
                                writer.WriteStartElement("node");
                                writer.WriteAttributeString("id", renderer.name + "-node");
                                writer.WriteAttributeString("name", renderer.name + "-node");
                                writer.WriteStartElement("instance_geometry");
                                writer.WriteAttributeString("url", "#" + renderer.name + "-mesh");
                                writer.WriteStartElement("bind_material");
                                writer.WriteStartElement("technique_common");
                                writer.WriteStartElement("instance_material");
                                writer.WriteAttributeString("symbol", renderer.sharedMaterial.name);
                                writer.WriteAttributeString("target", "#" + renderer.name + "-sharedmaterial");
                                writer.WriteStartElement("bind_vertex_input");
                                writer.WriteAttributeString("semantic", "UVSET0");
                                writer.WriteAttributeString("input_semantic", "TEXCOORD");
                                writer.WriteAttributeString("input_set", "0");
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                            writer.WriteEndElement();

                            //
                            // Ends the COLLADA file.
                            //
                            writer.WriteEndDocument();
                        }

                        // Reached only after the XmlWriter has been disposed and flushed; the file
                        // stream closes at the end of this using block. The success text names
                        // only the .dae file.
                        string fileName = System.IO.Path.GetFileName(path);
                        unitBodyCache.LastResult = "File(s) have been successfuly exported to the temporary files folder:\n" + fileName;
                    }

                    //
                    // Copies the legal notice next to the exported files.
                    //
                    {
                        // Copied after the .dae stream is closed, from the same notice file the
                        // export button reads. ChangeExtension turns "Name.dae" into
                        // "Name.Legal.txt", and any earlier copy is overwritten.
                        string path2 = Cyrotor.Unity.Framework.Path.FullPath;
                        path2 = System.IO.Path.Combine(path2, "Public/Documents/Legal/Notice.txt");
                        if (System.IO.File.Exists(path2))
                        {
                            string legal = System.IO.Path.ChangeExtension(path, ".Legal.txt");
                            System.IO.File.Copy(path2, legal, true);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // The full exception text goes to the diagnostics log. The '-' prefix makes
                    // OnGUIProfiler show the message as a failure.
                    Cyrotor.Diagnostics.LogWarning("Exception caught: " + ex.ToString());
                    unitBodyCache.LastResult = string.Format("-Failed to export the files; an exception has been raised ('{0}'), see the diagnostics file for more details.", ex.Message);
                }
            }
        }
        else
        {
            // Set when the prefab cannot be loaded by its name.
            unitBodyCache.LastResult = "-Failed to load the resource.";
        }
    }
}
