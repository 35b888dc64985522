using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;


/// <summary>
/// Helper class for logging. Useful to see some huge unecessary ressource allocated.
/// </summary>
public static class LogResourceHelper
{
    #region Logging

    /// <inheritdoc cref="LogResourceHelper.LogTexture2D(TextWriter,object[],bool,HashSet{string},HashSet{string})" />
    public static void LogAllTexture2D(string logFilename, System.Collections.Generic.HashSet<string> toFillHashSet = null, System.Collections.Generic.HashSet<string> toExcludeHashSet = null)
    {
        // FindObjectsOfTypeAll also returns assets that are loaded but not in any scene, so the
        // report covers memory held by unreferenced textures too.
        var items = Resources.FindObjectsOfTypeAll<Texture2D>();
        // File.CreateText overwrites an existing report; the using block closes the file even when
        // a description throws.
        using (TextWriter textWriter = File.CreateText(logFilename))
            LogTexture2D(textWriter, items, true, toFillHashSet, toExcludeHashSet);
    }

    /// <inheritdoc cref="LogResourceHelper.LogRenderTextures(TextWriter,object[],bool,HashSet{string},HashSet{string})" />
    public static void LogAllRenderTexture(string logFilename, System.Collections.Generic.HashSet<string> toFillHashSet = null, System.Collections.Generic.HashSet<string> toExcludeHashSet = null)
    {
        var items = Resources.FindObjectsOfTypeAll<RenderTexture>();
        using (TextWriter textWriter = File.CreateText(logFilename))
            LogRenderTextures(textWriter, items, true, toFillHashSet, toExcludeHashSet);
    }

    /// <inheritdoc cref="LogResourceHelper.LogMaterials(TextWriter,object[],bool,HashSet{string},HashSet{string})" />
    public static void LogAllMaterials(string logFilename, System.Collections.Generic.HashSet<string> toFillHashSet = null, System.Collections.Generic.HashSet<string> toExcludeHashSet = null)
    {
        var items = Resources.FindObjectsOfTypeAll<Material>();
        using (TextWriter textWriter = File.CreateText(logFilename))
            LogMaterials(textWriter, items, true, toFillHashSet, toExcludeHashSet);
    }

    /// <inheritdoc cref="LogResourceHelper.LogSprites(TextWriter,object[],bool,HashSet{string},HashSet{string})" />
    public static void LogAllSprites(string logFilename, System.Collections.Generic.HashSet<string> toFillHashSet = null, System.Collections.Generic.HashSet<string> toExcludeHashSet = null)
    {
        var items = Resources.FindObjectsOfTypeAll<Sprite>();
        using (TextWriter textWriter = File.CreateText(logFilename))
            LogSprites(textWriter, items, true, toFillHashSet, toExcludeHashSet);
    }

    /// <summary> Log datas of every <see cref="Texture2D"/> in <paramref name="textures"/>. </summary>
    /// <param name="textWriter">Textwriter usually sent to a file</param>
    /// <param name="textures">Textures to log</param>
    /// <param name="drawHeader">Draw CSV header</param>
    /// <param name="toFillHashSet">Storage result into this hashset if it's not null</param>
    /// <param name="toExcludeHashSet">Don't log current line if it is in the hashset.</param>
    public static void LogTexture2D(TextWriter textWriter, object[] textures, bool drawHeader, HashSet<string> toFillHashSet, HashSet<string> toExcludeHashSet)
    {
        if (drawHeader)
            textWriter.WriteLine(GetTexture2DHeader());

        if (textures != null)
            for (int i = 0; i < textures.Length; i++)
            {
                Texture2D texture = textures[i] as Texture2D;
                // Entries of another type, and destroyed Unity objects that compare equal to null,
                // are skipped instead of throwing.
                if (texture == null) continue;

                var line = GetTexture2DDescription(texture);
                if (toFillHashSet != null) toFillHashSet.Add(line);

                // The line is added to toFillHashSet before the exclusion test, so a snapshot
                // taken on one run can be passed as toExcludeHashSet on a later run to log only
                // new entries. Identical lines collapse to one entry in the set.
                if (toExcludeHashSet == null || !toExcludeHashSet.Contains(line)) textWriter.WriteLine(line);
            }
    }

    /// <summary> Log datas of every <see cref="RenderTexture"/> in <paramref name="textures"/>. </summary>
    /// <param name="textWriter">Textwriter usually sent to a file</param>
    /// <param name="textures">Textures to log</param>
    /// <param name="drawHeader">Draw CSV header</param>
    /// <param name="toFillHashSet">Storage result into this hashset if it's not null</param>
    /// <param name="toExcludeHashSet">Don't log current line if it is in the hashset.</param>
    public static void LogRenderTextures(TextWriter textWriter, object[] textures, bool drawHeader, HashSet<string> toFillHashSet, HashSet<string> toExcludeHashSet)
    {
        if (drawHeader)
            textWriter.WriteLine(GetRenderTextureHeader());

        if (textures != null)
            for (int i = 0; i < textures.Length; i++)
            {
                RenderTexture renderTexture = textures[i] as RenderTexture;
                if (renderTexture == null) continue;

                var line = GetRenderTextureDescription(renderTexture);
                if (toFillHashSet != null) toFillHashSet.Add(line);

                if (toExcludeHashSet == null || !toExcludeHashSet.Contains(line)) textWriter.WriteLine(line);
            }
    }

    /// <summary> Log datas of every <see cref="Material"/> in <paramref name="materials"/>. </summary>
    /// <param name="textWriter">Textwriter usually sent to a file</param>
    /// <param name="materials">Materials to log</param>
    /// <param name="drawHeader">Draw CSV header</param>
    /// <param name="toFillHashSet">Storage result into this hashset if it's not null</param>
    /// <param name="toExcludeHashSet">Don't log current line if it is in the hashset.</param>
    public static void LogMaterials(TextWriter textWriter, object[] materials, bool drawHeader, HashSet<string> toFillHashSet, HashSet<string> toExcludeHashSet)
    {
        if (drawHeader)
            textWriter.WriteLine(GetMaterialHeader());

        if (materials != null)
            for (int i = 0; i < materials.Length; i++)
            {
                Material material = materials[i] as Material;
                if (material == null) continue;

                var line = GetMaterialDescription(material);
                if (toFillHashSet != null) toFillHashSet.Add(line);

                if (toExcludeHashSet == null || !toExcludeHashSet.Contains(line)) textWriter.WriteLine(line);
            }
    }

    /// <summary> Log datas of every <see cref="Sprite"/> in <paramref name="sprites"/>. </summary>
    /// <param name="textWriter">Textwriter usually sent to a file</param>
    /// <param name="sprites">Sprites to log</param>
    /// <param name="drawHeader">Draw CSV header</param>
    /// <param name="toFillHashSet">Storage result into this hashset if it's not null</param>
    /// <param name="toExcludeHashSet">Don't log current line if it is in the hashset.</param>
    public static void LogSprites(TextWriter textWriter, object[] sprites, bool drawHeader, HashSet<string> toFillHashSet, HashSet<string> toExcludeHashSet)
    {
        if (drawHeader)
            textWriter.WriteLine(GetSpriteHeader());

        if (sprites != null)
            for (int i = 0; i < sprites.Length; i++)
            {
                Sprite sprite = sprites[i] as Sprite;
                if (sprite == null) continue;

                var line = GetSpriteDescription(sprite);
                if (toFillHashSet != null) toFillHashSet.Add(line);

                if (toExcludeHashSet == null || !toExcludeHashSet.Contains(line)) textWriter.WriteLine(line);
            }
    }

    private static string GetTexture2DHeader()
    {
        // Column order must match the format string in GetTexture2DDescription; the sprite header
        // reuses this text, so changing it changes both reports.
        return "Texture name; width; height;mipmap;format;size in Kb;readable";
    }
    private static string GetTexture2DDescription(Texture2D texture)
    {
        var name = texture.name;
        var width = texture.width;
        var height = texture.height;
        var numMip = texture.mipmapCount;
        var textFormat = texture.format;
        var sizeInByte = GetTextureSizeInByte(width, height, numMip, textFormat);
        // Formats without a case in GetTextureSizeInByte return -1 and are written as "?" rather
        // than a negative size.
        var sizeInByteStr = sizeInByte <= 0 ? "?" : sizeInByte.ToString();

        bool readable = false;
        try
        {
            // GetPixel throws on textures that are not CPU-readable; the exception is the
            // readability test, so it is swallowed on purpose.
            texture.GetPixel(0, 0);
            readable = true;
        }
        catch (Exception)
        { }

        return string.Format("{0};{1};{2};{3};{4};{5};{6}", name, width, height, numMip, textFormat.ToString(), sizeInByteStr, readable.ToString());
    }
    private static string GetRenderTextureHeader()
    {
        return "Texture name; width; height;mipmap;format;size in Kb;created";
    }
    private static string GetRenderTextureDescription(RenderTexture renderTexture)
    {
        var name = renderTexture.name;
        var width = renderTexture.width;
        var height = renderTexture.height;

        var useMipMap = renderTexture.useMipMap;
        var textureFormat = renderTexture.format;
        var numMip = 1;

        if (useMipMap)
        {
            // Counts one extra level per halving while both sides stay above 1; a 256x64 texture
            // gives 1 + 6 = 7 levels, stopping when the height reaches 1.
            for (int w = renderTexture.width, h = renderTexture.height; w / 2 > 0 && h / 2 > 0; h /= 2, w /= 2)
            {
                numMip++;
            }
        }

        var sizeInByte = GetRenderTextureSizeInByte(width, height, numMip, textureFormat);
        var sizeInByteStr = sizeInByte <= 0 ? "?" : sizeInByte.ToString();

        bool isCreated = renderTexture.IsCreated();
        return string.Format("{0};{1};{2};{3};{4};{5};{6}", name, width, height, numMip, textureFormat.ToString(), sizeInByteStr, isCreated.ToString());
    }
    private static string GetMaterialHeader()
    {
        return "Material name; shader; supported";
    }
    private static string GetMaterialDescription(Material material)
    {
        var name = material.name;
        var shaderName = material.shader != null ? material.shader.name : "null";
        var isSupported = material.shader != null ? material.shader.isSupported.ToString() : "n/a";
        return string.Format("{0};{1};{2}", name, shaderName, isSupported);
    }
    private static string GetSpriteHeader()
    {
        return "Sprite name;" + GetTexture2DHeader();
    }
    private static string GetSpriteDescription(Sprite sprite)
    {
        var name = sprite.name;
        string spriteTextureDesription = string.Empty;
        var spriteTexture = sprite.texture;
        if (spriteTexture != null)
            spriteTextureDesription = GetTexture2DDescription(spriteTexture);
        else
            spriteTextureDesription = sprite.texture != null ? sprite.texture.name : "null";
        return string.Format("{0};{1}", name, spriteTextureDesription);
    }
    private static int GetTextureSizeInByte(int width, int height, int mipmapCount, TextureFormat format)
    {
        int sizeInByte = -1;
        switch (format)
        {
            case TextureFormat.Alpha8: sizeInByte = GetPixelCount(width, height, mipmapCount); break;
            case TextureFormat.ARGB4444: sizeInByte = GetPixelCount(width, height, mipmapCount) * 2; break;
            // RGB24 is counted at 4 bytes per pixel, the same as the 32-bit formats, so its size
            // is an upper estimate.
            case TextureFormat.RGB24: sizeInByte = GetPixelCount(width, height, mipmapCount) * 4; break;
            case TextureFormat.RGBA32: sizeInByte = GetPixelCount(width, height, mipmapCount) * 4; break;
            case TextureFormat.ARGB32: sizeInByte = GetPixelCount(width, height, mipmapCount) * 4; break;
            case TextureFormat.RGB565: sizeInByte = GetPixelCount(width, height, mipmapCount) * 2; break;
            // Block formats are counted per 4x4 block: 8 bytes per DXT1 block and 16 per DXT5
            // block, on dimensions divided by 4.
            case TextureFormat.DXT1: sizeInByte = GetPixelCount(width / 4, height / 4, mipmapCount) * 8; break;
            case TextureFormat.DXT5: sizeInByte = GetPixelCount(width / 4, height / 4, mipmapCount) * 16; break;
        }
        return sizeInByte;
    }
    private static int GetRenderTextureSizeInByte(int width, int height, int mipmapCount, RenderTextureFormat format)
    {
        int sizeInByte = -1;
        switch (format)
        {
            case RenderTextureFormat.R8: sizeInByte = GetPixelCount(width, height, mipmapCount); break;
            case RenderTextureFormat.ARGB32: sizeInByte = GetPixelCount(width, height, mipmapCount) * 4; break;
            case RenderTextureFormat.Default: sizeInByte = GetPixelCount(width, height, mipmapCount) * 4; break;
        }
        return sizeInByte;
    }
    private static int GetPixelCount(int width, int height, int mipmapCount)
    {
        int pixelCount = 0;
        // The loop runs mipmapCount times, so for a 4x4 texture with mipmapCount 3 it adds 16
        // + 4 + 1 = 21; dimensions reach zero rather than clamping to 1.
        for (int i = 0; i < mipmapCount; i++)
        {
            // int arithmetic; very large textures or high byte multipliers can overflow and come
            // out negative, which then prints as "?".
            pixelCount += width * height;
            width /= 2;
            height /= 2;
        }

        return pixelCount;
    }
    #endregion
}
