using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Rasterises glyphs on the CPU and copies each one into its atlas slot with a material. Each
/// staging texture is destroyed only once a later frame has started, never in the frame that drew
/// it.
/// </summary>
[Serializable]
public partial class GlyphSoftwareRasterRenderer : IGlyphRenderer
{
        /// <summary>
        /// Copy of the serialized material, so setting its texture and vectors never changes the
        /// shared asset. Init must run before RenderGlyphs.
        /// </summary>
        private Material runtimeCopyGlyphMaterial;
        
        [UnityEngine.SerializeField]
        private Material copyGlyphMaterial;

        public uint SlotBorderThickness { get { return 0; } }
        internal Material CopyGlyphMaterial{ set { copyGlyphMaterial = value; } get { return copyGlyphMaterial; } }

        /// <summary>
        /// Used to store the staging created resources that can the be removed few frames later, depending their usage.
        /// </summary>  
        private List<Texture2D> usedTexture = new List<Texture2D>();
        /// <summary>
        /// -1 means nothing has been staged yet. Otherwise it holds the rendered-frame count when
        /// the last staging texture was added.
        /// </summary>
        private int frameIndexOfUsedTexture = -1;

        //*** Constructor
        public GlyphSoftwareRasterRenderer() {}
        
        //*** Methods
        public void Init()
        {
                runtimeCopyGlyphMaterial = new Material(CopyGlyphMaterial);
        }

        /// <summary>
        /// Computes the size in pixel of a glyph slot based on it's size in the specified font.
        /// </summary>
        public Vector2 GlyphSlotSizeInPixels(uint charUnicode, AgeFont font, uint fontSize)
        {
                FreeTypeFont.GlyphPositioningInformation glyphPositionInformation;
                font.FreeTypeFont.GetGlyphPositioningInformation(charUnicode, fontSize, out glyphPositionInformation);
                return new Vector2(glyphPositionInformation.Width, glyphPositionInformation.Height);
        }

        /// <summary>
        /// Renders  a list of glyphs to specified surface by using GPU acceleration.
        /// </summary>  
        public void RenderGlyphs(List<GlyphRenderInfo>  glyphs, RenderTexture texture)
        {
                // The loop switches the active render target to the atlas, so the caller's target
                // is restored at the end.
                RenderTexture current_backup = RenderTexture.active;
            
                for (int i = 0; i < glyphs.Count; ++i) 
                {
                        GlyphRenderInfo glyphRenderInfo = glyphs[i];
                        byte[] buffer; uint width; uint height;
                        bool isGlyphValid = glyphRenderInfo.Font.FreeTypeFont.RasterGlyph(glyphRenderInfo.CharUnicode, glyphRenderInfo.FontSize, out buffer, out width, out height);
                    
                        // A glyph that fails to rasterise is skipped and its slot is left
                        // untouched.
                        if (isGlyphValid) 
                        {
                                // Transform the A8 glyph to a Unity Color32 array. I don't know if this this the best version but this works and
                                // it's acceptable to do it this way because it happens only one time when the glyph is rendered on the slot.
                                // Of couse, this method for converting A8 to Color32 could be optimized but I don't want get lost in optimization details.
                                Color32[] colors = new Color32[width*height];
                            
                                for (uint y = 0; y < height; ++y) 
                                {
                                        for (uint x = 0; x < width; ++x)
                                        {
                                                byte alpha = buffer[x + y*width];
                                                // The source rows run top to bottom, but Texture2D
                                                // rows start at the bottom. With height 10, source
                                                // row 0 goes to row 9.
                                                uint index = x + (height - y - 1) * width;
                                                // The coverage value goes into every channel, giving
                                                // premultiplied white.
                                                colors[index].r = alpha;
                                                colors[index].g = alpha;
                                                colors[index].b = alpha;
                                                colors[index].a = alpha;
                                        }
                                }
                        
                                // No mipmaps, and linear rather than sRGB, so coverage values are
                                // uploaded unchanged.
                                Texture2D glyphTexture = new Texture2D((int)width, (int)height, TextureFormat.ARGB32, false, true);
                                glyphTexture.name = "GlyphSoftwareRasterRendererStagingTexture";
                                glyphTexture.filterMode = FilterMode.Bilinear;
                                glyphTexture.wrapMode = TextureWrapMode.Clamp;
                                glyphTexture.SetPixels32(colors);
                                // Passing true frees the CPU copy, so the texture can no longer be
                                // read or edited.
                                glyphTexture.Apply(false, true); // Make the texture readonly.

                                // Transfer glyph to surface
                                Vector4 glyph = new Vector4(glyphRenderInfo.GlyphTexCoords.xMin, glyphRenderInfo.GlyphTexCoords.yMin, glyphRenderInfo.GlyphTexCoords.width, glyphRenderInfo.GlyphTexCoords.height);
                                // Size and its reciprocal. A 512x256 atlas gives (512, 256, 1/512,
                                // 1/256).
                                Vector4 atlasTexelSize = new Vector4(texture.width, texture.height, 1.0f/texture.width, 1.0f/texture.height);
                                runtimeCopyGlyphMaterial.SetTexture("_MainTex", glyphTexture);
                                runtimeCopyGlyphMaterial.SetVector("_GlyphCoords", glyph);
                                runtimeCopyGlyphMaterial.SetVector("_AtlasTexelSize", atlasTexelSize);
                            
                                // GlyphTexCoords is normalised to 0..1. An xMin of 0.25 on a
                                // 512-wide atlas starts at pixel 128.
                                Rect glyphSlotRect = new Rect(glyphRenderInfo.GlyphTexCoords.xMin * texture.width, glyphRenderInfo.GlyphTexCoords.yMin * texture.height,
                                                                glyphRenderInfo.GlyphTexCoords.width * texture.width, glyphRenderInfo.GlyphTexCoords.height * texture.height);

                                RenderTexture.active = texture;
                            
                                GL.PushMatrix();
                                // Makes the rect for DrawTexture work in atlas pixels, with the
                                // origin at the bottom-left.
                                GL.LoadPixelMatrix(0, texture.width, 0, texture.height);
                                Graphics.DrawTexture(glyphSlotRect, glyphTexture, runtimeCopyGlyphMaterial);
                                GL.PopMatrix();
                            
                                AddUsedTexture(glyphTexture);
                        }
                } 
                
                RenderTexture.active = current_backup;
        }
        
        private void ClearUsedTextureIFN()
        {
                // Textures added during the current rendered frame are kept. Cleanup only runs
                // when a new texture is added, so the last batch stays alive until the next glyph
                // is rendered.
                if(usedTexture.Count > 0 && Time.renderedFrameCount > frameIndexOfUsedTexture)
                {
                        for(int i=0; i < usedTexture.Count; ++i)
                        {                       
                                UnityEngine.Object.DestroyImmediate(usedTexture[i]);
                        }
                        
                        usedTexture.Clear();
                }
        }
        
        private void AddUsedTexture(Texture2D texture)
        {
                // This has to run before the frame index is updated. Otherwise textures from an
                // earlier frame would look current and would never be destroyed.
                ClearUsedTextureIFN();     
                frameIndexOfUsedTexture = Time.renderedFrameCount;    
                usedTexture.Add(texture);
        }
}
