/*
 * Turns UI primitives into textured quads. It draws them straight through Unity's GL immediate
 * mode outside play mode, or into a reused pool of AgeMesh batches in play mode. Init resets the
 * pass and the clip-mask constants. CheckMaterialSwitch runs before each primitive and, when the
 * material changes or RequestNewMesh was called, closes the current batch and opens the next.
 * EndMesh draws the batch and advances the index. The Render*GL methods flip y into bottom-up GL
 * space and emit every vertex through RenderVertexGL, which applies the matrix stack and writes
 * the clip-mask UV on texture unit 1.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cyrotor;
using UnityEngine;

/// <summary>
/// The collections are created in Awake, so Init and the rendering calls depend on Awake having run
/// before them.
/// </summary>
public class AgeMeshBuilder : MonoBehaviour
{
  /// <summary>
  /// Init reads this texture's width to set ClipTexOffset and ClipTexSpan, so it must be assigned
  /// before Init runs.
  /// </summary>
  public Texture2D ClipImage;
  /// <summary>
  /// Pixels trimmed from each side of ClipImage when clip positions are mapped into it; with a
  /// 64-pixel-wide image and a border of 1, ClipTexOffset is 1/64 = 0.015625 and ClipTexSpan is 1 -
  /// 2/64 = 0.96875.
  /// </summary>
  public float ClipImageBorderPixels = 1;

  /// <summary>
  /// Template cloned for each texture passed to RegisterDynamicTexture(Texture).
  /// </summary>
  public Material DynamicMaterialModel;

  /// <summary>
  /// High-water mark of meshes drawn in one pass; EndMesh raises it and nothing here lowers it.
  /// </summary>
  public int MaxRenderCount;
  /// <summary>
  /// Live count across both dynamic material caches; it rises only when a new material is created
  /// and falls only when one is actually destroyed.
  /// </summary>
  public int DynamicMaterialCount;
  public int MaxDynamicMaterialCount;

  /// <summary>
  /// When set, each pooled mesh records the primitives that asked for it during the current pass.
  /// </summary>
  public bool DebugMode;

  /// <summary>
  /// Set in Init; FetchUMask and FetchVMask scale a 0..1 clip position by ClipTexSpan and add
  /// ClipTexOffset, keeping the mask lookup inside ClipImage's border.
  /// </summary>
  public float ClipTexOffset;
  public float ClipTexSpan;

  /// <summary>
  /// Materials cloned from DynamicMaterialModel, one per texture; this class destroys them on
  /// release.
  /// </summary>
  Dictionary<Texture, Material> dynamicMaterials;
  /// <summary>
  /// Keyed by the texture and custom material together, so one texture used with two custom
  /// materials gets two separate entries.
  /// </summary>
  Dictionary<KeyValuePair<Texture, Material>, Material> dynamicCustomMaterials;
  /// <summary>
  /// Mesh pool reused from pass to pass and indexed by currentMeshNumber; entries are only removed
  /// by NotifyStructureChange.
  /// </summary>
  List<AgeMesh> meshList;

  /// <summary>
  /// Material last bound; CheckMaterialSwitch compares it with the incoming material to decide
  /// whether a batch must end.
  /// </summary>
  Material currentMaterial;
  public Material CurrentMaterial
  {
    get { return currentMaterial; }
  }

  /// <summary>
  /// Index of the pooled mesh being filled; Init sets it to -1 in play mode to mean that no mesh
  /// has been begun in this pass.
  /// </summary>
  int currentMeshNumber;
  /// <summary>
  /// Scratch outputs for font.GetCharInfo in RenderTextGL, kept as fields together with
  /// textureCoordinates and advance below.
  /// </summary>
  Vector2 offset;
  Vector2 dimension;
  Rect	textureCoordinates;
  float advance;
  /// <summary>
  /// Receives the 8-character color tag being examined in RenderTextGL.
  /// </summary>
  StringBuilder colorFormat = new StringBuilder(8);
  /// <summary>
  /// Receives the AgeUtils.CleanLine output, which is the text measured for horizontal alignment.
  /// </summary>
  StringBuilder cleanLine = new StringBuilder(512);

  /// <summary>
  /// Set by RequestNewMesh so that the next CheckMaterialSwitch starts a new batch even with an
  /// unchanged material; BeginMesh and Init clear it.
  /// </summary>
  bool newMeshRequested;

  /// <summary>
  /// Returns the pool list itself, so callers see later changes made by BeginMesh and
  /// NotifyStructureChange.
  /// </summary>
  public List<AgeMesh> MeshList
  {
    get { return meshList; }
    private set {}
  }

  /// <summary>
  /// Only used for direct rendering
  /// </summary>
  public void BeginGL(Material material)
  {
    // With a null material, the previously bound pass stays active.
    if (material != null)
    {
      currentMaterial = material;
      currentMaterial.SetPass(0);
    }

    // Opens a quad batch: each four consecutive RenderVertexGL calls form one quad until EndGL
    // closes it.
    GL.Begin(GL.QUADS);
  }

  /// <summary>
  /// Only used in play mode
  /// </summary>
  public void BeginMesh(Material material)
  {
    // Clears any pending request, since beginning this mesh already satisfies it.
    newMeshRequested = false;

    if (material != null)
    {
      currentMaterial = material;
      currentMaterial.SetPass(0);
    }

    // The index grows by one per EndMesh, so when meshes are begun in sequence it reaches at most
    // Count and a single Add fills the slot.
    if (currentMeshNumber >= meshList.Count)
    {
      if (meshList.Count == meshList.Capacity)
      {
        meshList.Capacity *= 2;
      }

      AgeMesh mesh = new AgeMesh();
      meshList.Add(mesh);
    }

    if (DebugMode)
    {
      // Emptied so the list holds only the primitives of this pass.
      meshList[currentMeshNumber].DebugPrimitivesList.Clear();
    }

    // A mesh with no dirty flags is not rebuilt; EndMesh draws its existing content again.
    if (meshList[currentMeshNumber].DirtyFlags != 0)
    {
      meshList[currentMeshNumber].BeginBuilding();
    }
  }

  /// <summary>
  /// Called before each primitive emits geometry. In play mode it returns the mesh that should
  /// receive the primitive; outside play mode it returns null because vertices go straight to GL.
  /// </summary>
  public AgeMesh CheckMaterialSwitch(Material material, AgePrimitive callingPrimitive = null)
  {
    // First call after Init in play mode: opens mesh 0. Assigning currentMaterial again, even to
    // null, makes the comparison below see no change, so the newly begun mesh is not closed at
    // once.
    if (Application.isPlaying && currentMeshNumber == -1)
    {
      currentMeshNumber = 0;
      BeginMesh(material);
      currentMaterial = material;
    }

    if (currentMaterial != null)
    {
      // For example, primitives using materials A, A, B fill mesh 0 with the two A primitives, and
      // then B ends it and begins mesh 1.
      if ((currentMaterial != material) || newMeshRequested)
      {
        if (Application.isPlaying)
        {
          EndMesh();
          BeginMesh(material);
        }
        else
        {
          EndGL();
          BeginGL(material);
        }
      }
    }
    else if (material != null)
    {
      // No material was bound yet, so this one is adopted without ending a batch.
      currentMaterial = material;
      currentMaterial.SetPass(0);
    }

    if (Application.isPlaying && DebugMode)
    {
      // Records the caller, which is null when the argument is omitted.
      meshList[currentMeshNumber].DebugPrimitivesList.Add(callingPrimitive);
    }

    // Play mode relies on the first branch having set currentMeshNumber to at least 0 before this
    // index is used.
    return Application.isPlaying ? meshList[currentMeshNumber] : null;
  }

  public void EndGL()
  {
    GL.End();
  }

  /// <summary>
  /// Finishes the current mesh only if it is dirty, draws it, and moves the index to the next pool
  /// slot.
  /// </summary>
  public void EndMesh()
  {
    // An index of -1 means nothing was begun since Init, so there is no mesh to close.
    if (Application.isPlaying && (currentMeshNumber == -1))
    {
      return;
    }

    if (meshList[currentMeshNumber].DirtyFlags != 0)
    {
      meshList[currentMeshNumber].EndBuilding();
    }

    // Every closed mesh is drawn, whether or not it was rebuilt.
    meshList[currentMeshNumber].Draw();
    ++currentMeshNumber;

    if (currentMeshNumber > MaxRenderCount)
    {
      MaxRenderCount = currentMeshNumber;
    }
  }

  public void RequestNewMesh()
  {
    newMeshRequested = true;
  }

  /// <summary>
  /// Resets state for a new pass. Outside play mode it creates the caches if they are null and
  /// destroys every dynamic material. In play mode it discards the pool when any mesh reports a
  /// structural change, and it rewinds the mesh index. Both modes then recompute the clip
  /// constants.
  /// </summary>
  public void Init()
  {
    if (!Application.isPlaying)
    {
      if (dynamicMaterials == null)
      {
        dynamicMaterials = new Dictionary<Texture, Material>();
      }

      if (dynamicCustomMaterials == null)
      {
        dynamicCustomMaterials = new Dictionary<KeyValuePair<Texture, Material>, Material>();
      }

      ReleaseAllDynamicTextures();
    }
    else
    {
      bool dataUnchanged = true;

      // One mesh flagged with DirtyStructure is enough to dispose the whole pool.
      for(int i = 0; i < meshList.Count; ++i)
      {
        if ((meshList[i].DirtyFlags & AgeMesh.DirtyStructure) != 0)
        {
          dataUnchanged = false;
          break;
        }
      }

      if (!dataUnchanged)
      {
        NotifyStructureChange();
      }

      // -1 lets the first CheckMaterialSwitch of the pass begin mesh 0.
      currentMeshNumber = -1;
      newMeshRequested = false;
    }

    // Divides by ClipImage.width, so ClipImage must be non-null with a nonzero width.
    ClipTexOffset = ClipImageBorderPixels / ClipImage.width;
    ClipTexSpan = 1f - (2f * ClipImageBorderPixels / ClipImage.width);
  }

  /// <summary>
  /// Disposes and removes every pooled mesh; later BeginMesh calls create fresh ones as the index
  /// reaches the end of the list.
  /// </summary>
  public void NotifyStructureChange()
  {
    if (meshList.Count > 0)
    {
      for(int i = 0; i < meshList.Count; ++i)
      {
        meshList[i].Dispose();
      }

      meshList.Clear();
    }
  }

  /// <summary>
  /// Returns the cached material for the texture, or clones DynamicMaterialModel, points its
  /// mainTexture at the texture and caches it. Repeated calls with the same texture return the same
  /// instance and leave DynamicMaterialCount unchanged. Free it with
  /// ReleaseDynamicTexture(Texture).
  /// </summary>
  public Material RegisterDynamicTexture(Texture texture)
  {
    Material material = null;

    if (!dynamicMaterials.TryGetValue(texture, out material))
    {
      material = new Material(DynamicMaterialModel);
      // Both the model name and the texture name go into the clone's name.
      material.name = string.Format("Dynamic_{0}_{1}", DynamicMaterialModel.name, texture.name);
      material.mainTexture = texture;
      dynamicMaterials.Add(texture, material);
      ++DynamicMaterialCount;
      if (DynamicMaterialCount > MaxDynamicMaterialCount)
      {
        MaxDynamicMaterialCount = DynamicMaterialCount;
      }
    }

    return material;
  }

  public Material RegisterDynamicTexture(Texture texture, Material customMaterial)
  {
    Diagnostics.Assert(customMaterial != null);
    Diagnostics.Assert(customMaterial != DynamicMaterialModel);

    Material material = null;
    // The pair is the lookup key, so the same pair always maps to the same generated material.
    KeyValuePair<Texture, Material> convert = new KeyValuePair<Texture, Material>(texture, customMaterial);

    if (!dynamicCustomMaterials.TryGetValue(convert, out material))
    {
      // Building from the shader and copying properties gives a separate material, so setting
      // mainTexture below leaves customMaterial unchanged.
      material = new Material(customMaterial.shader);
      material.CopyPropertiesFromMaterial(customMaterial);
      material.name = string.Format("Dynamic_{0}_{1}", customMaterial.name, texture.name);
      material.mainTexture = texture;
      dynamicCustomMaterials.Add(convert, material);
      ++DynamicMaterialCount;
      if (DynamicMaterialCount > MaxDynamicMaterialCount)
      {
        MaxDynamicMaterialCount = DynamicMaterialCount;
      }
    }

    return material;
  }

  /// <summary>
  /// Destroys and uncaches the material made for this texture. An unknown texture is a no-op and
  /// leaves the count unchanged.
  /// </summary>
  public void ReleaseDynamicTexture(Texture texture)
  {
    Material material = null;

    if (dynamicMaterials.TryGetValue(texture, out material))
    {
      // allowDestroyingAssets is true, so the material is destroyed even when it is an asset.
      GameObject.DestroyImmediate(material, true);
      material = null;
      dynamicMaterials.Remove(texture);
      --DynamicMaterialCount;
    }
  }

  /// <summary>
  /// Same as the single-texture release, but looks up the texture and custom material pair.
  /// </summary>
  public void ReleaseDynamicTexture(Texture texture, Material customMaterial)
  {
    Diagnostics.Assert(customMaterial != null);
    Diagnostics.Assert(customMaterial != DynamicMaterialModel);

    Material material = null;
    KeyValuePair<Texture, Material> convert = new KeyValuePair<Texture, Material>(texture, customMaterial);

    if (dynamicCustomMaterials.TryGetValue(convert, out material))
    {
      GameObject.DestroyImmediate(material, true);
      material = null;
      dynamicCustomMaterials.Remove(convert);
      --DynamicMaterialCount;
    }
  }

  /// <summary>
  /// Destroys every cached material in both dictionaries and zeroes the live count;
  /// MaxDynamicMaterialCount keeps its value.
  /// </summary>
  public void ReleaseAllDynamicTextures()
  {
    foreach(var convert in dynamicMaterials)
    {
      GameObject.DestroyImmediate(convert.Value, true);
    }

    // Cleared after the loop, because changing a Dictionary while enumerating it throws.
    dynamicMaterials.Clear();

    foreach(var convert in dynamicCustomMaterials)
    {
      GameObject.DestroyImmediate(convert.Value, true);
    }

    dynamicCustomMaterials.Clear();

    DynamicMaterialCount = 0;
  }

  /// <summary>
  /// Draws a nine-slice rectangle as nine quads: the corners keep the border's pixel size, while
  /// the edges and the center stretch. Border pixels become UV offsets by dividing by the texture
  /// size; with a 64-pixel-wide texture, UVs 0..1 and border.left 8, outerLeftTexCoord is 0.125.
  /// </summary>
  public void RenderSlicedTexturedRectangleGL(AgeRenderInfo renderInfo, Color tintColor, RectOffset border, float alpha, float z, Rect textureCoords, float textureWidth, float textureHeight)
  {
    float xMin = renderInfo.RenderPosition.xMin;
    float xMax = renderInfo.RenderPosition.xMax;
    float yMin = renderInfo.RenderPosition.yMin;
    float yMax = renderInfo.RenderPosition.yMax;
    float xMinTexCoord = textureCoords.xMin;
    float xMaxTexCoord = textureCoords.xMax;
    float yMaxTexCoord = textureCoords.yMax;
    float yMinTexCoord = textureCoords.yMin;
    float outerLeft = xMin + border.left;
    float outerRight = xMax - border.right;
    float outerTop = yMin + border.top;
    float outerBottom = yMax - border.bottom;
    float outerLeftTexCoord = xMinTexCoord + border.left / textureWidth;
    float outerRightTexCoord = xMaxTexCoord - border.right / textureWidth;
    // The top border is taken from yMax in UV space because V grows upward while layout y grows
    // downward.
    float outerTopTexCoord = yMaxTexCoord - border.top / textureHeight;
    float outerBottomTexCoord = yMinTexCoord + border.bottom / textureHeight;

    // Converts top-down layout y into bottom-up GL y as height + 1 - y; with a render area 600
    // high, y 10 becomes 591. The UVs were computed before this step, so they are unaffected.
    yMin = renderInfo.RenderArea.height + 1f - yMin;
    yMax = renderInfo.RenderArea.height + 1f - yMax;
    outerTop = renderInfo.RenderArea.height + 1f - outerTop;
    outerBottom = renderInfo.RenderArea.height + 1f - outerBottom;

    Color localColor = tintColor;
    localColor.a *= alpha;
    GL.Color(localColor);

    // The quads go row by row: the top row here, the middle row from the next group of four
    // onward, then the bottom row, each running left to right.
    RenderVertexGL(renderInfo, xMin, outerTop, z, xMinTexCoord, outerTopTexCoord);
    RenderVertexGL(renderInfo, xMin, yMin, z, xMinTexCoord, yMaxTexCoord);
    RenderVertexGL(renderInfo, outerLeft, yMin, z, outerLeftTexCoord, yMaxTexCoord);
    RenderVertexGL(renderInfo, outerLeft, outerTop, z, outerLeftTexCoord, outerTopTexCoord);

    RenderVertexGL(renderInfo, outerLeft, outerTop, z, outerLeftTexCoord, outerTopTexCoord);
    RenderVertexGL(renderInfo, outerLeft, yMin, z, outerLeftTexCoord, yMaxTexCoord);
    RenderVertexGL(renderInfo, outerRight, yMin, z, outerRightTexCoord, yMaxTexCoord);
    RenderVertexGL(renderInfo, outerRight, outerTop, z, outerRightTexCoord, outerTopTexCoord);

    RenderVertexGL(renderInfo, outerRight, outerTop, z, outerRightTexCoord, outerTopTexCoord);
    RenderVertexGL(renderInfo, outerRight, yMin, z, outerRightTexCoord, yMaxTexCoord);
    RenderVertexGL(renderInfo, xMax, yMin, z, xMaxTexCoord, yMaxTexCoord);
    RenderVertexGL(renderInfo, xMax, outerTop, z, xMaxTexCoord, outerTopTexCoord);

    RenderVertexGL(renderInfo, xMin, outerBottom, z, xMinTexCoord, outerBottomTexCoord);
    RenderVertexGL(renderInfo, xMin, outerTop, z, xMinTexCoord, outerTopTexCoord);
    RenderVertexGL(renderInfo, outerLeft, outerTop, z, outerLeftTexCoord, outerTopTexCoord);
    RenderVertexGL(renderInfo, outerLeft, outerBottom, z, outerLeftTexCoord, outerBottomTexCoord);

    RenderVertexGL(renderInfo, outerLeft, outerBottom, z, outerLeftTexCoord, outerBottomTexCoord);
    RenderVertexGL(renderInfo, outerLeft, outerTop, z, outerLeftTexCoord, outerTopTexCoord);
    RenderVertexGL(renderInfo, outerRight, outerTop, z, outerRightTexCoord, outerTopTexCoord);
    RenderVertexGL(renderInfo, outerRight, outerBottom, z, outerRightTexCoord, outerBottomTexCoord);

    RenderVertexGL(renderInfo, outerRight, outerBottom, z, outerRightTexCoord, outerBottomTexCoord);
    RenderVertexGL(renderInfo, outerRight, outerTop, z, outerRightTexCoord, outerTopTexCoord);
    RenderVertexGL(renderInfo, xMax, outerTop, z, xMaxTexCoord, outerTopTexCoord);
    RenderVertexGL(renderInfo, xMax, outerBottom, z, xMaxTexCoord, outerBottomTexCoord);

    RenderVertexGL(renderInfo, xMin, yMax, z, xMinTexCoord, yMinTexCoord);
    RenderVertexGL(renderInfo, xMin, outerBottom, z, xMinTexCoord, outerBottomTexCoord);
    RenderVertexGL(renderInfo, outerLeft, outerBottom, z, outerLeftTexCoord, outerBottomTexCoord);
    RenderVertexGL(renderInfo, outerLeft, yMax, z, outerLeftTexCoord, yMinTexCoord);

    RenderVertexGL(renderInfo, outerLeft, yMax, z, outerLeftTexCoord, yMinTexCoord);
    RenderVertexGL(renderInfo, outerLeft, outerBottom, z, outerLeftTexCoord, outerBottomTexCoord);
    RenderVertexGL(renderInfo, outerRight, outerBottom, z, outerRightTexCoord, outerBottomTexCoord);
    RenderVertexGL(renderInfo, outerRight, yMax, z, outerRightTexCoord, yMinTexCoord);

    RenderVertexGL(renderInfo, outerRight, yMax, z, outerRightTexCoord, yMinTexCoord);
    RenderVertexGL(renderInfo, outerRight, outerBottom, z, outerRightTexCoord, outerBottomTexCoord);
    RenderVertexGL(renderInfo, xMax, outerBottom, z, xMaxTexCoord, outerBottomTexCoord);
    RenderVertexGL(renderInfo, xMax, yMax, z, xMaxTexCoord, yMinTexCoord);
  }

  /// <summary>
  /// Draws one quad. CENTERED shrinks the rectangle to the texture's size on each axis where the
  /// texture is smaller, and never scales the texture up. PRESERVE_RATIO keeps the rectangle and
  /// crops the UVs so the visible part matches the rectangle's aspect ratio.
  /// </summary>
  public void RenderTexturedRectangleGL(AgeRenderInfo renderInfo, Color tintColor, AgeImageStretchMode stretchMode, float alpha, float z, Rect textureCoords, float textureWidth, float textureHeight, bool flipImage)
  {
    float xMin = renderInfo.RenderPosition.xMin;
    float xMax = renderInfo.RenderPosition.xMax;
    float yMin = renderInfo.RenderPosition.yMin;
    float yMax = renderInfo.RenderPosition.yMax;

    if (stretchMode == AgeImageStretchMode.CENTERED)
    {
      if (textureWidth < renderInfo.RenderPosition.width)
      {
        // The inset is truncated to whole pixels; a 101-wide area with a 60-wide texture gives
        // 20.5, cut to 20 per side, so the drawn width is 61.
        xMin += (int) ((renderInfo.RenderPosition.width - textureWidth) * 0.5f);
        xMax -= (int) ((renderInfo.RenderPosition.width - textureWidth) * 0.5f);
      }

      if (textureHeight < renderInfo.RenderPosition.height)
      {
        yMin += (int) ((renderInfo.RenderPosition.height - textureHeight) * 0.5f);
        yMax -= (int) ((renderInfo.RenderPosition.height - textureHeight) * 0.5f);
      }
    }
    else if (stretchMode == AgeImageStretchMode.PRESERVE_RATIO)
    {
      float renderRatio = 1f;

      // A zero height or zero texture height falls back to a ratio of 1 rather than dividing by
      // zero.
      if (renderInfo.RenderPosition.height != 0)
      {
        renderRatio = renderInfo.RenderPosition.width / renderInfo.RenderPosition.height;
      }

      float textureRatio = 1f;

      if (textureHeight != 0)
      {
        textureRatio = textureWidth / textureHeight;
      }

      // For a 200x100 area and a square texture, renderRatio 2 exceeds textureRatio 1, so uvCut =
      // 0.5 * 1 * (1 - 0.5) = 0.25 and V becomes 0.25..0.75: the middle half of the texture, shown
      // at 2:1.
      if (renderRatio > textureRatio)
      {
        float uvCut = 0.5f * (textureCoords.yMax - textureCoords.yMin) * (1f - (textureRatio / renderRatio));
        textureCoords.yMax -= uvCut;
        textureCoords.yMin += uvCut;
      }
      else
      {
        float uvCut = 0.5f * (textureCoords.xMax - textureCoords.xMin) * (1f - (renderRatio / textureRatio));
        textureCoords.xMax -= uvCut;
        textureCoords.xMin += uvCut;
      }
    }

    yMin = renderInfo.RenderArea.height + 1f - yMin;
    yMax = renderInfo.RenderArea.height + 1f - yMax;

    Color localColor = tintColor;
    localColor.a *= alpha;
    GL.Color(localColor);

    // The flipped variant swaps V between the top and bottom edges, mirroring the image
    // vertically.
    if (!flipImage)
    {
      RenderVertexGL(renderInfo, xMin, yMax, z, textureCoords.xMin, textureCoords.yMin);
      RenderVertexGL(renderInfo, xMin, yMin, z, textureCoords.xMin, textureCoords.yMax);
      RenderVertexGL(renderInfo, xMax, yMin, z, textureCoords.xMax, textureCoords.yMax);
      RenderVertexGL(renderInfo, xMax, yMax, z, textureCoords.xMax, textureCoords.yMin);
    }
    else
    {
      RenderVertexGL(renderInfo, xMin, yMax, z, textureCoords.xMin, textureCoords.yMax);
      RenderVertexGL(renderInfo, xMin, yMin, z, textureCoords.xMin, textureCoords.yMin);
      RenderVertexGL(renderInfo, xMax, yMin, z, textureCoords.xMax, textureCoords.yMin);
      RenderVertexGL(renderInfo, xMax, yMax, z, textureCoords.xMax, textureCoords.yMax);
    }
  }

  /// <summary>
  /// Draws a segment as one quad extending thickness on each side of the line. If origin equals
  /// destination, Unity's Normalize gives a zero vector and the quad collapses.
  /// </summary>
  public void RenderLineGL(AgeRenderInfo renderInfo, float z, Vector2 origin, Vector2 destination, float thickness, Rect textureCoords, Color localColor, float localAlpha)
  {
    // Both ends are flipped first, so the normal is computed in GL space.
    destination.y = renderInfo.RenderArea.height + 1f - destination.y;
    origin.y = renderInfo.RenderArea.height + 1f - origin.y;

    Color localColorBuffer;
    Vector2 normal = destination - origin;

    normal.Normalize();

    // Rotates the direction by 90 degrees, (x, y) to (-y, x), and scales it; a direction of (1, 0)
    // with thickness 2 gives (0, 2), a quad 4 units across.
    float tmp = normal.x;
    normal.x = -normal.y * thickness;
    normal.y = tmp * thickness;

    localColorBuffer = localColor;
    localColorBuffer.a *= localAlpha;
    GL.Color(localColorBuffer);

    RenderVertexGL(renderInfo, origin.x - normal.x, origin.y - normal.y, z, textureCoords.xMin, textureCoords.yMin);
    RenderVertexGL(renderInfo, origin.x + normal.x, origin.y + normal.y, z, textureCoords.xMin, textureCoords.yMax);
    RenderVertexGL(renderInfo, destination.x + normal.x, destination.y + normal.y, z, textureCoords.xMax, textureCoords.yMax);
    RenderVertexGL(renderInfo, destination.x - normal.x, destination.y - normal.y, z, textureCoords.xMax, textureCoords.yMin);
  }

  /// <summary>
  /// Draws a spoke from the rectangle's center between minRadius and maxRadius, given as fractions
  /// of the half-width and half-height, so the path is elliptical on non-square areas. The angle is
  /// in degrees: 0 points up and 90 points right, increasing clockwise on screen.
  /// </summary>
  public void RenderLineRadialGL(AgeRenderInfo renderInfo, float angle, float minRadius, float maxRadius, float thickness, Color tintColor, float alpha, float z, Rect textureCoords, float textureWidth, float textureHeight)
  {
    Vector2 origin;
    origin.x = renderInfo.RenderPosition.x + 0.5f * renderInfo.RenderPosition.width;
    origin.y = renderInfo.RenderPosition.y + 0.5f * renderInfo.RenderPosition.height;
    Vector2 minRenderDimension;
    minRenderDimension.x = minRadius * 0.5f * renderInfo.RenderPosition.width;
    minRenderDimension.y = minRadius * 0.5f * renderInfo.RenderPosition.height;
    Vector2 maxRenderDimension;
    maxRenderDimension.x = maxRadius * 0.5f * renderInfo.RenderPosition.width;
    maxRenderDimension.y = maxRadius * 0.5f * renderInfo.RenderPosition.height;

    origin.y = renderInfo.RenderArea.height + 1f - origin.y;

    Color localColor = tintColor;
    localColor.a *= alpha;
    GL.Color(localColor);

    // Pulls each UV edge one texel inward using 1/textureWidth on both axes; on a 128-wide texture
    // a 0..1 range becomes 0.0078125..0.9921875.
    float texelWidth = 1f / textureWidth;
    textureCoords.xMin += texelWidth;
    textureCoords.xMax -= texelWidth;
    textureCoords.yMin += texelWidth;
    textureCoords.yMax -= texelWidth;

    // 90 - angle converts the clockwise-from-top angle into the standard
    // counter-clockwise-from-right angle of the y-up GL space.
    angle = (float)(Math.PI / 180.0f) * (90 - angle);
    float cos = Mathf.Cos(angle);
    float sin = Mathf.Sin(angle);

    // (-sin, cos) is perpendicular to the spoke; thickness is applied in pixels while the radii
    // scale with the rectangle.
    float x = origin.x + minRenderDimension.x * cos - thickness * sin;
    float y = origin.y + minRenderDimension.y * sin + thickness * cos;
    RenderVertexGL(renderInfo, x, y, z, textureCoords.xMin, textureCoords.yMax);

    x = origin.x + maxRenderDimension.x * cos - thickness * sin;
    y = origin.y + maxRenderDimension.y * sin + thickness * cos;
    RenderVertexGL(renderInfo, x, y, z, textureCoords.xMax, textureCoords.yMax);

    x = origin.x + maxRenderDimension.x * cos + thickness * sin;
    y = origin.y + maxRenderDimension.y * sin - thickness * cos;
    RenderVertexGL(renderInfo, x, y, z, textureCoords.xMax, textureCoords.yMin);

    x = origin.x + minRenderDimension.x * cos + thickness * sin;
    y = origin.y + minRenderDimension.y * sin - thickness * cos;
    RenderVertexGL(renderInfo, x, y, z, textureCoords.xMin, textureCoords.yMin);
  }

  /// <summary>
  /// Draws a ring sector between minRadius and maxRadius, from minAngle to maxAngle, as one quad
  /// per segment. With different angles the count is 1 + segmentsPerRevolution * span / 360,
  /// truncated; 36 per revolution over 0..90 gives 1 + 9 = 10 segments of 9 degrees each.
  /// </summary>
  public void RenderTexturedSectorGL(AgeRenderInfo renderInfo, float minAngle, float maxAngle, float minRadius, float maxRadius, int segmentsPerRevolution, AgeSectorMappingMode mappingMode, Color tintColor, float alpha, float z, Rect textureCoords)
  {
    Vector2 origin;
    origin.x = renderInfo.RenderPosition.x + 0.5f * renderInfo.RenderPosition.width;
    origin.y = renderInfo.RenderPosition.y + 0.5f * renderInfo.RenderPosition.height;
    Vector2 minRenderDimension;
    minRenderDimension.x = minRadius * 0.5f * renderInfo.RenderPosition.width;
    minRenderDimension.y = minRadius * 0.5f * renderInfo.RenderPosition.height;
    Vector2 maxRenderDimension;
    maxRenderDimension.x = maxRadius * 0.5f * renderInfo.RenderPosition.width;
    maxRenderDimension.y = maxRadius * 0.5f * renderInfo.RenderPosition.height;

    bool reversed = (minAngle == maxAngle);

    int segments;
    if (reversed)
    {
      segments = segmentsPerRevolution;
    }
    else
    {
      segments = 1 + (int)(segmentsPerRevolution * (maxAngle - minAngle) / 360f);
    }

    Color localColor;
    float angleIter;
    float angleStep = (maxAngle - minAngle) / segments;

    origin.y = renderInfo.RenderArea.height + 1f - origin.y;

    localColor = tintColor;
    localColor.a *= alpha;
    GL.Color(localColor);

    for(int i = 0; i < segments; ++i)
    {
      // Angles use the same convention as RenderLineRadialGL: 0 degrees up, increasing clockwise.
      angleIter = (float)(Mathf.PI / 180f) * (90 - (minAngle + i * angleStep));
      float x = origin.x + minRenderDimension.x * Mathf.Cos(angleIter);
      float y = origin.y + minRenderDimension.y * Mathf.Sin(angleIter);
      float u;
      float v;
      // REGULAR spreads U along the angle and uses V for the inner versus outer edge. The other
      // mode samples the texture at the matching point of a disc centered in the UV rectangle,
      // scaled by the radius fraction.
      if (mappingMode == AgeSectorMappingMode.REGULAR)
      {
        u = textureCoords.xMin + textureCoords.width * i / segments;
        v = textureCoords.yMin;
      }
      else
      {
        u = 0.5f * (textureCoords.xMin + textureCoords.xMax) + minRadius * 0.5f * textureCoords.width * Mathf.Cos(angleIter);
        v = 0.5f * (textureCoords.yMin + textureCoords.yMax) + minRadius * 0.5f * textureCoords.height * Mathf.Sin(angleIter);
      }
      RenderVertexGL(renderInfo, x, y, z, u, v);

      x = origin.x + maxRenderDimension.x * Mathf.Cos(angleIter);
      y = origin.y + maxRenderDimension.y * Mathf.Sin(angleIter);
      if (mappingMode == AgeSectorMappingMode.REGULAR)
      {
        u = textureCoords.xMin + textureCoords.width * i / segments;
        v = textureCoords.yMax;
      }
      else
      {
        u = 0.5f * (textureCoords.xMin + textureCoords.xMax) + maxRadius * 0.5f * textureCoords.width * Mathf.Cos(angleIter);
        v = 0.5f * (textureCoords.yMin + textureCoords.yMax) + maxRadius * 0.5f * textureCoords.height * Mathf.Sin(angleIter);
      }
      RenderVertexGL(renderInfo, x, y, z, u, v);

      // The quad's second edge uses the next angle step; its outer vertex comes first and its
      // inner vertex next, closing the quad in winding order.
      angleIter = (float)(Mathf.PI / 180f) * (90 - (minAngle + (i + 1) * angleStep));
      x = origin.x + maxRenderDimension.x * Mathf.Cos(angleIter);
      y = origin.y + maxRenderDimension.y * Mathf.Sin(angleIter);
      if (mappingMode == AgeSectorMappingMode.REGULAR)
      {
        u = textureCoords.xMin + textureCoords.width * (i + 1) / segments;
        v = textureCoords.yMax;
      }
      else
      {
        u = 0.5f * (textureCoords.xMin + textureCoords.xMax) + maxRadius * 0.5f * textureCoords.width * Mathf.Cos(angleIter);
        v = 0.5f * (textureCoords.yMin + textureCoords.yMax) + maxRadius * 0.5f * textureCoords.height * Mathf.Sin(angleIter);
      }
      RenderVertexGL(renderInfo, x, y, z, u, v);

      angleIter = (float)(Mathf.PI / 180f) * (90 - (minAngle + (i + 1) * angleStep));
      x = origin.x + minRenderDimension.x * Mathf.Cos(angleIter);
      y = origin.y + minRenderDimension.y * Mathf.Sin(angleIter);
      if (mappingMode == AgeSectorMappingMode.REGULAR)
      {
        u = textureCoords.xMin + textureCoords.width * (i + 1) / segments;
        v = textureCoords.yMin;
      }
      else
      {
        u = 0.5f * (textureCoords.xMin + textureCoords.xMax) + minRadius * 0.5f * textureCoords.width * Mathf.Cos(angleIter);
        v = 0.5f * (textureCoords.yMin + textureCoords.yMax) + minRadius * 0.5f * textureCoords.height * Mathf.Sin(angleIter);
      }
      RenderVertexGL(renderInfo, x, y, z, u, v);
    }
  }

  /// <summary>
  /// Draws values as a connected line across the rectangle: value 0 sits at the bottom edge and
  /// value 1 at the top. Each segment is its own quad, with no joins, and fewer than two values
  /// draws nothing.
  /// </summary>
  public void RenderLinearHistogramGL(AgeRenderInfo renderInfo, float thickness, float[] values, Color tintColor, float alpha, float z, Rect textureCoords)
  {
    if ((values == null) || (values.Length <= 1))
    {
      return;
    }

    // Spacing between samples; a 300-wide area with 4 values gives 100 pixels.
    float step = renderInfo.RenderPosition.width / (values.Length - 1);

    Color localColor = tintColor;
    localColor.a *= alpha;
    GL.Color(localColor);

    for (int i = 0; i < values.Length - 1; ++i)
    {
      Vector2 origin;
      origin.x = renderInfo.RenderPosition.x + step * i;
      // Measured up from the rectangle's bottom; in a 100-high area at y 0, value 0 gives 100 and
      // value 1 gives 0, both before the flip.
      origin.y = renderInfo.RenderPosition.y + renderInfo.RenderPosition.height - values[i] * renderInfo.RenderPosition.height;
      origin.y = renderInfo.RenderArea.height + 1f - origin.y;
      Vector2 destination;
      destination.x = renderInfo.RenderPosition.x + step * (i + 1);
      destination.y = renderInfo.RenderPosition.y + renderInfo.RenderPosition.height - values[i + 1] * renderInfo.RenderPosition.height;
      destination.y = renderInfo.RenderArea.height + 1f - destination.y;
      Vector2 normal;

      normal = destination - origin;
      normal.Normalize();

      float tmp = normal.x;
      normal.x = -normal.y * thickness;
      normal.y = tmp * thickness;

      RenderVertexGL(renderInfo, origin.x - normal.x, origin.y - normal.y, z, textureCoords.xMin, textureCoords.yMin);
      RenderVertexGL(renderInfo, origin.x + normal.x, origin.y + normal.y, z, textureCoords.xMin, textureCoords.yMax);
      RenderVertexGL(renderInfo, destination.x + normal.x, destination.y + normal.y, z, textureCoords.xMax, textureCoords.yMax);
      RenderVertexGL(renderInfo, destination.x - normal.x, destination.y - normal.y, z, textureCoords.xMax, textureCoords.yMin);
    }
  }

  /// <summary>
  /// Draws a closed polar plot. Each value is a radius fraction at evenly spaced angles starting
  /// from startAngle, and each neighbouring pair forms a triangle with the center. Fewer than three
  /// values draws nothing.
  /// </summary>
  public void RenderRadialHistogramGL(AgeRenderInfo renderInfo, float startAngle, float[] values, Color tintColor, float alpha, float z, Rect textureCoords)
  {
    if ((values == null) || (values.Length <= 2))
    {
      return;
    }

    Vector2 origin;
    origin.x = renderInfo.RenderPosition.x + 0.5f * renderInfo.RenderPosition.width;
    origin.y = renderInfo.RenderPosition.y + 0.5f * renderInfo.RenderPosition.height;
    Color localColor;
    float angle;
    // Four values give 90 degrees between spokes.
    float angleStep = 360f / values.Length;

    origin.y = renderInfo.RenderArea.height + 1f - origin.y;

    localColor = tintColor;
    localColor.a *= alpha;
    GL.Color(localColor);

    for(int i = 0; i < values.Length; ++i)
    {
      Vector2 start;
      Vector2 end;
      float x;
      float y;

      start.x = values[i] * 0.5f * renderInfo.RenderPosition.width;
      start.y = values[i] * 0.5f * renderInfo.RenderPosition.height;

      // The modulo wraps the last spoke back to the first, closing the shape.
      end.x = values[(i + 1) % values.Length] * 0.5f * renderInfo.RenderPosition.width;
      end.y = values[(i + 1) % values.Length] * 0.5f * renderInfo.RenderPosition.height;

      angle = (float)(Math.PI / 180.0f) * (90 - (startAngle + i * angleStep));
      x = origin.x;
      y = origin.y;
      // The center maps to the middle of the UV rectangle, and spoke tips map outward in
      // proportion to their value.
      RenderVertexGL(renderInfo, x, y, z, 0.5f * (textureCoords.xMin + textureCoords.xMax), 0.5f * (textureCoords.yMin + textureCoords.yMax));

      x = origin.x + start.x * Mathf.Cos(angle);
      y = origin.y + start.y * Mathf.Sin(angle);
      RenderVertexGL(renderInfo, x, y, z, 0.5f * (textureCoords.xMin + textureCoords.xMax) + values[i] * 0.5f * textureCoords.width * Mathf.Cos(angle), 0.5f * (textureCoords.yMin + textureCoords.yMax) + values[i] * 0.5f * textureCoords.height * Mathf.Sin(angle));

      angle = (float)(Math.PI / 180.0f) * (90 - (startAngle + (i + 1) * angleStep));
      x = origin.x + end.x * Mathf.Cos(angle);
      y = origin.y + end.y * Mathf.Sin(angle);
      RenderVertexGL(renderInfo, x, y, z, 0.5f * (textureCoords.xMin + textureCoords.xMax) + values[(i + 1) % values.Length] * 0.5f * textureCoords.width * Mathf.Cos(angle), 0.5f * (textureCoords.yMin + textureCoords.yMax) + values[(i + 1) % values.Length] * 0.5f * textureCoords.height * Mathf.Sin(angle));

      // Repeating the center as the fourth vertex turns the quad into a triangle.
      x = origin.x;
      y = origin.y;
      RenderVertexGL(renderInfo, x, y, z, 0.5f * (textureCoords.xMin + textureCoords.xMax), 0.5f * (textureCoords.yMin + textureCoords.yMax));
    }
  }

  /// <summary>
  /// Draws an arc band with its center line at radius, as a fraction of the half-size, extending
  /// thickness pixels inward and outward. The segment count follows the same formula as
  /// RenderTexturedSectorGL.
  /// </summary>
  public void RenderArcGL(AgeRenderInfo renderInfo, float minAngle, float maxAngle, float radius, float thickness, int segmentsPerRevolution, Color tintColor, float alpha, float z, Rect textureCoords)
  {
    Vector2 origin;
    origin.x = renderInfo.RenderPosition.x + 0.5f * renderInfo.RenderPosition.width;
    origin.y = renderInfo.RenderPosition.y + 0.5f * renderInfo.RenderPosition.height;
    Vector2 minRenderDimension;
    // Thickness is subtracted in pixels on both axes, so the band keeps a constant pixel width on
    // elliptical arcs.
    minRenderDimension.x = radius * 0.5f * renderInfo.RenderPosition.width - thickness;
    minRenderDimension.y = radius * 0.5f * renderInfo.RenderPosition.height - thickness;
    Vector2 maxRenderDimension;
    maxRenderDimension.x = radius * 0.5f * renderInfo.RenderPosition.width + thickness;
    maxRenderDimension.y = radius * 0.5f * renderInfo.RenderPosition.height + thickness;

    bool reversed = (minAngle == maxAngle);

    int segments;
    if (reversed)
    {
      segments = segmentsPerRevolution;
    }
    else
    {
      segments = 1 + (int)(segmentsPerRevolution * (maxAngle - minAngle) / 360f);
    }

    Color localColor;
    float angleIter;
    float angleStep = (maxAngle - minAngle) / segments;

    origin.y = renderInfo.RenderArea.height + 1f - origin.y;

    localColor = tintColor;
    localColor.a *= alpha;
    GL.Color(localColor);

    float cos, sin, x, y, u, v;
    float fsegments = segments;
    float fstep = 1f / fsegments;
    // The loop counter is a float so U can be computed as i * fstep without casts.
    for(float i = 0; i < fsegments; ++i)
    {
      angleIter = (float)(Mathf.PI / 180f) * (90 - (minAngle + i * angleStep));
      cos = Mathf.Cos(angleIter);
      sin = Mathf.Sin(angleIter);
      x = origin.x + minRenderDimension.x * cos;
      y = origin.y + minRenderDimension.y * sin;
      // U runs from xMin to xMax along the arc, and V spans the band's thickness from the inner
      // edge at yMin to the outer edge at yMax.
      u = textureCoords.xMin + textureCoords.width * i * fstep;
      v = textureCoords.yMin;
      RenderVertexGL(renderInfo, x, y, z, u, v);

      x = origin.x + maxRenderDimension.x * cos;
      y = origin.y + maxRenderDimension.y * sin;
      v = textureCoords.yMax;
      RenderVertexGL(renderInfo, x, y, z, u, v);

      angleIter = (float)(Mathf.PI / 180f) * (90 - (minAngle + (i + 1) * angleStep));
      cos = Mathf.Cos(angleIter);
      sin = Mathf.Sin(angleIter);
      x = origin.x + maxRenderDimension.x * cos;
      y = origin.y + maxRenderDimension.y * sin;
      u = textureCoords.xMin + textureCoords.width * (i + 1) * fstep;
      v = textureCoords.yMax;
      RenderVertexGL(renderInfo, x, y, z, u, v);

      x = origin.x + minRenderDimension.x * cos;
      y = origin.y + minRenderDimension.y * sin;
      v = textureCoords.yMin;
      RenderVertexGL(renderInfo, x, y, z, u, v);
    }
  }

  /// <summary>
  /// Places the block of lines vertically according to the anchor, then places each line
  /// horizontally using its measured width. It walks the characters, applying color tags and
  /// backslash character codes, and emits a quad for each glyph the font resolves. When currentChar
  /// is at least 0, the last line is cut to currentChar + 1 slots and the final slot is drawn as
  /// cursorChar.
  /// </summary>
  public void RenderTextGL(AgeFont font, AgeRenderInfo renderInfo, Color textColor, AgeTextAnchor alignment, int currentChar, int numTextLines, List<string> textLines, char cursorChar, float alpha, float z, string controlName)
  {
    Color currentColor = textColor;
    bool overrideColor = false;
    Color overrideTextColor = textColor;
    // The block height used for vertical anchoring is numTextLines times LineHeight.
    float yOffset = numTextLines;

    float y = renderInfo.RenderPosition.y;
    // Upper anchors leave y at the top. Lower anchors push the block down; in a 100-high area with
    // 2 lines of LineHeight 20, y rises by 60.
    if ((alignment == AgeTextAnchor.LowerLeft) || (alignment == AgeTextAnchor.LowerCenter) || (alignment == AgeTextAnchor.LowerRight))
    {
      y += renderInfo.RenderPosition.height - yOffset * font.LineHeight;
    }
    else if ((alignment == AgeTextAnchor.MiddleLeft) || (alignment == AgeTextAnchor.MiddleCenter) || (alignment == AgeTextAnchor.MiddleRight))
    {
      y += renderInfo.RenderPosition.height * 0.5f - yOffset * font.LineHeight * 0.5f;
    }
    else if ((alignment == AgeTextAnchor.AscendMiddleLeft) || (alignment == AgeTextAnchor.AscendMiddleCenter) || (alignment == AgeTextAnchor.AscendMiddleRight))
    {
      // Centers using the font's Ascender for the first line and half a LineHeight for each later
      // line.
      y += renderInfo.RenderPosition.height * 0.5f - font.Ascender * 0.5f - (yOffset - 1) * font.LineHeight * 0.5f;
    }

    // Moves the start from the top of the first line by LineHeight - Descender - 1 before any
    // glyph offsets are added.
    y += font.LineHeight - font.Descender - 1;

    // Only a fractional y is changed; 12.4 becomes 12 and then 11, while an integer y stays as it
    // is.
    if (y != Mathf.Round(y))
    {
      y = Mathf.Round(y);
      // need this to fix positioning bugs, don't know why
      --y;
    }

    for(int i = 0; i < numTextLines; ++i)
    {
      float x = renderInfo.RenderPosition.x;
      AgeUtils.CleanLine(textLines[i], ref cleanLine);

      float lineWidth = font.ComputeTextWidth(cleanLine, false);
      if ((alignment == AgeTextAnchor.LowerRight) || (alignment == AgeTextAnchor.MiddleRight) || (alignment == AgeTextAnchor.AscendMiddleRight) || (alignment == AgeTextAnchor.UpperRight))
      {
        x += renderInfo.RenderPosition.width - lineWidth;
      }
      else if ((alignment == AgeTextAnchor.LowerCenter) || (alignment == AgeTextAnchor.MiddleCenter) || (alignment == AgeTextAnchor.AscendMiddleCenter) || (alignment == AgeTextAnchor.UpperCenter))
      {
        x += (renderInfo.RenderPosition.width - lineWidth) * 0.5f;
      }

      // Rounded so that glyph quads start on whole pixels.
      x = Mathf.Round(x);

      int currentLineLength;

      // An empty last line skips the cursor, because its slot count stays 0. Otherwise, with
      // currentChar 3, slots 0..2 hold text and slot 3 holds the cursor.
      if ((i == numTextLines - 1) && (currentChar >= 0 && textLines[i].Length > 0))
      {
        currentLineLength = currentChar + 1;
      }
      else
      {
        currentLineLength = textLines[i].Length;
      }

      for(int j = 0; j < currentLineLength; ++j)
      {
        char character;
        bool cursorSlot = currentChar >= 0 && i == numTextLines - 1 && j >= currentLineLength - 1;

        if (cursorSlot)
        {
          character = cursorChar;
        }
        else
        {
          // Reached when currentChar + 1 exceeds the line length; a warning is logged and a space
          // is used.
          if (j >= textLines[i].Length)
          {
            Diagnostics.LogWarning("Current length : " + currentLineLength + ", Current line " + i + " Invalid char fetched number " + j + " in line length " + textLines[i].Length + " = " + textLines[i]);
            character = ' ';
          }
          else
          {
            character = textLines[i][j];
          }

          // A tag is 8 characters that start and end with '#'. The loop consumes consecutive tags
          // and leaves character on the first character after them. A revert tag or an unparseable
          // tag stops the override color, and a parseable one starts it.
          while ((character == '#' && (j < textLines[i].Length - 8 + 1 && textLines[i][j + 8 - 1] == '#')))
          {
            colorFormat.Length = 0;
            colorFormat.Append(textLines[i], j, 8);

            // If the tag ends the line, character still holds '#' and the end-of-line check below
            // skips the slot.
            j += 8;

            if (j < textLines[i].Length)
            {
              character = textLines[i][j];
            }

            if (AgeUtils.IsColorFormatRevert(colorFormat))
            {
              overrideColor = false;
            }
            else if (AgeUtils.HexaKeyToColor(colorFormat, out overrideTextColor))
            {
              overrideColor = true;
            }
            else
            {
              overrideColor = false;
            }
          }
          // The text between this backslash and the next one is parsed by AgeUtils.ParseCharCode.
          // A nonzero result replaces the glyph and moves j onto the closing backslash, so the
          // loop's ++j continues after it. Two adjacent backslashes are not parsed and are drawn
          // as text.
          if (character == '\\')
          {
            int repeat = textLines[i].IndexOf('\\', j + 1);
            if (repeat != -1 && repeat > j + 1)
            {
              char c = AgeUtils.ParseCharCode(textLines[i], j, repeat);
              if (c > 0)
              {
                character = c;
                j = character > Byte.MaxValue ? j + (repeat - j) : j + (repeat - j);
              }
            }
          }
        }

        // Protects the nextChar lookup and skips slots past the line's end, which can be reached
        // after a tag. The cursor slot is always drawn.
        if (j >= textLines[i].Length && !cursorSlot) continue;

        // Passed to GetCharInfo along with character; it is '\0' at the end of the line.
        char nextChar = j + 1 < textLines[i].Length ? textLines[i][j + 1] : '\0';
        // Characters the font does not resolve draw nothing and do not advance x.
        if (font.GetCharInfo(character, nextChar, out dimension, out offset, out textureCoordinates, out advance))
        {
          float xMin = textureCoordinates.xMin;
          float xMax = textureCoordinates.xMax;
          float yMax = textureCoordinates.yMax;
          float yMin = textureCoordinates.yMin;
          float currentX = x + offset.x;
          // currentWidth holds the glyph's right edge x and currentHeight its bottom y, both in
          // layout space until flipped below.
          float currentWidth = x + offset.x + dimension.x;
          float currentHeight = y + offset.y + dimension.y;
          float currentY = y + offset.y;

          currentY = renderInfo.RenderArea.height + 1f - currentY;
          currentHeight = renderInfo.RenderArea.height + 1f - currentHeight;

          // The color is chosen per glyph, so a tag's override lasts across later characters and
          // lines until a revert or a failed tag ends it.
          if (!overrideColor)
          {
            currentColor = textColor;
          }
          else
          {
            currentColor = overrideTextColor;
          }

          currentColor.a *= alpha;
          GL.Color(currentColor);

          RenderVertexGL(renderInfo, currentX, currentHeight, z, xMin, yMin);
          RenderVertexGL(renderInfo, currentX, currentY, z, xMin, yMax);
          RenderVertexGL(renderInfo, currentWidth, currentY, z, xMax, yMax);
          RenderVertexGL(renderInfo, currentWidth, currentHeight, z, xMax, yMin);

          x += advance;
        }
      }

      // Every line advances by one LineHeight, whatever its content.
      y += font.LineHeight;
    }
  }

  protected virtual void Awake()
  {
    dynamicMaterials = new Dictionary<Texture, Material>();
    dynamicCustomMaterials = new Dictionary<KeyValuePair<Texture, Material>, Material>();
    // The pool starts with capacity 32; BeginMesh doubles it when the list is full.
    meshList = new List<AgeMesh>(32);
  }

  /// <summary>
  /// Maps x to a 0..1 position across the clip rectangle, then into the clip image interior. With
  /// Clip.x 100, clip width 200, offset 0.015625 and span 0.96875, x 200 gives 0.5 * 0.96875 +
  /// 0.015625 = 0.5.
  /// </summary>
  float FetchUMask(float x, AgeRenderInfo renderInfo)
  {
    return (x - renderInfo.Clip.x) * renderInfo.InvClipWidth * renderInfo.MeshBuilder.ClipTexSpan + renderInfo.MeshBuilder.ClipTexOffset;
  }

  float FetchVMask(float y, AgeRenderInfo renderInfo)
  {
    // The y here is already in flipped GL space; height + 1 - Clip.y - y undoes the flip, giving
    // the distance below the clip's top edge, so V starts at the top of the clip.
    return (renderInfo.RenderArea.height + 1f  - renderInfo.Clip.y - y) * renderInfo.InvClipHeight * renderInfo.MeshBuilder.ClipTexSpan + renderInfo.MeshBuilder.ClipTexOffset;
  }

  /// <summary>
  /// Transforms the point by the matrix stack when LocalMatrix is set, using only the 2D part of
  /// each matrix with m[0,2] and m[1,2] as translation; z is not transformed. The clip-mask UV is
  /// computed from the transformed position.
  /// </summary>
  void RenderVertexGL(AgeRenderInfo renderInfo, float sourceX, float sourceY, float sourceZ, float u, float v)
  {
    float x = sourceX;
    float y = sourceY;

    if (renderInfo.LocalMatrix)
    {
      // The list is walked from its last entry to its first, so for [A, B] the point becomes
      // A(B(p)).
      for(int i = renderInfo.MatrixList.Count - 1; i >= 0 ; --i)
      {
        Matrix4x4 m = renderInfo.MatrixList[i];
        x = m[0, 0] * sourceX + m[0, 1] * sourceY + m[0, 2];
        y = m[1, 0] * sourceX + m[1, 1] * sourceY + m[1, 2];
        // Each result feeds the next matrix as its input.
        sourceX = x;
        sourceY = y;
      }
    }

    // Texture coordinates are set before Vertex3 because GL immediate mode attaches the current
    // attributes when each vertex is issued.
    GL.MultiTexCoord2(0, u, v);
    GL.MultiTexCoord2(1, FetchUMask(x, renderInfo), FetchVMask(y, renderInfo));
    GL.Vertex3(x, y, sourceZ);
  }
}
