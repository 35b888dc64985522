/*
 * Hands out 8×4 pixel blocks of a shared point-filtered ARGB32 texture, laid out as a grid of
 * width block columns by height block rows and tracked with an index-linked free list. AllocBlock
 * pops a block and returns its first pixel index and row stride into the Color32 array, and
 * FreeBlock decodes that pair, pushes the block back and refills its pixels. When no block is
 * free, Resize adds block rows, keeps old pixels and links, and rebinds the new texture to every
 * cached material. Load must run first, since it builds the dictionaries and the first texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Mesh = UnityEngine.Mesh;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

using Hx.Geometry;

public class EncodingTextureManager : WorldViewTechniqueAncillary, IService
{
	static public readonly int BlockWidth = 8;
	static public readonly int BlockHeight = 4;

	/// <summary>
	/// The column count never changes, so old row-major pixels copied to the start of the new array
	/// keep their positions and new block rows appear below them.
	/// </summary>
	private void Resize(int previousHeight, int newHeight)
	{
		Diagnostics.Assert(encodingTexture == null || newHeight > height);
		Texture2D newEncodingTexture = new Texture2D(width * BlockWidth, newHeight * BlockHeight, TextureFormat.ARGB32, false);
		newEncodingTexture.filterMode = FilterMode.Point;
		newEncodingTexture.wrapMode = TextureWrapMode.Repeat;
		Color32[] newEncodingTextureContent = new Color32[newEncodingTexture.width * newEncodingTexture.height];

		Color32 fillColor = new Color32(0, 0, 0, 0);
		for (int i = 0; i < newEncodingTextureContent.Length; i++)
			newEncodingTextureContent[i] = fillColor;

		if (encodingTextureContent != null)
			for (int i = 0; i < encodingTextureContent.Length; i++)
				newEncodingTextureContent[i] = encodingTextureContent[i];

		newEncodingTexture.SetPixels32(newEncodingTextureContent);
		newEncodingTexture.Apply();

		int[] newNextFreeBlock = new int[width * newHeight];

		for (int i = 0; i < newNextFreeBlock.Length; i++)
			newNextFreeBlock[i] = (i + 1 >= newNextFreeBlock.Length) ? EndOfLinkedList : i + 1;

		if (nextFreeBlock != null)
			for (int i = 0; i < nextFreeBlock.Length; i++)
			{
				int nextBlock = nextFreeBlock[i];
				newNextFreeBlock[i] = (nextBlock != EndOfLinkedList) ? nextBlock : previousHeight;
			}

		// The list head becomes the lowest-index block not marked allocated; if none exists,
		// firstFreeBlock keeps its previous value.
		for (int i = 0; i < newNextFreeBlock.Length; i++)
			if (newNextFreeBlock[i] != AllocatedBlock)
			{
				firstFreeBlock = i;
				break;
			}

		// Each material is switched to the new texture before the old one is destroyed just below;
		// originalToBindedMaterial must already exist here.
		foreach (var material in originalToBindedMaterial)
			material.Value.SetTexture("_EncodingTex", newEncodingTexture);

		if (encodingTexture != null)
		{
			DestroyImmediate(encodingTexture, true);
			encodingTexture = null;
		}

		height = newHeight;
		encodingTexture = newEncodingTexture;
		encodingTextureContent = newEncodingTextureContent;

		nextFreeBlock = newNextFreeBlock;
	}


	/// <summary>
	/// Always returns true, growing the texture when the free list is empty.
	/// </summary>
	public bool AllocBlock(ref Int2 offsetStride)
	{
		if (firstFreeBlock == EndOfLinkedList)
		{
			Diagnostics.Assert(CurrentAllocatedBlockCount == BlockCount);
			// + 1 to avoid unwanted zero height texture if there is 0 chunk to draw
			int newHeight = height + Math.Max(1, height/2);
			Diagnostics.Log("EncodingTextureManager. Encoding Texture too small, resize from {0} to {1}", height, newHeight);
			Resize(height, newHeight);
			Diagnostics.Assert(firstFreeBlock >= 0);
			Diagnostics.Assert(CurrentAllocatedBlockCount < BlockCount);
		}
		Diagnostics.Assert(firstFreeBlock >= 0);
		int block = firstFreeBlock;
		firstFreeBlock = nextFreeBlock[firstFreeBlock];
		Diagnostics.Assert(firstFreeBlock >= 0 || firstFreeBlock == EndOfLinkedList);
		nextFreeBlock[block] = AllocatedBlock;

		// With width 4, block 5 is column 1, row 1, giving offset 1*8 + 1*8*4*4 = 136 and stride
		// 32.
		int w = block % width;
		int h = block / width;
		offsetStride.X = w * BlockWidth + h * BlockWidth * width * BlockHeight;
		offsetStride.Y = width * BlockWidth;
		currentAllocatedBlockCount++;
		Diagnostics.Assert(offsetStride.X >= 0);
		Diagnostics.Assert(offsetStride.Y >= 0);
		return true;
	}

	/// <summary>
	/// Expects the pair AllocBlock returned; the block goes to the head of the list and is handed
	/// out next.
	/// </summary>
	public void FreeBlock(Int2 offsetStride)
	{
		Diagnostics.Assert(offsetStride.X >= 0);
		Diagnostics.Assert(offsetStride.Y >= 0);
		currentAllocatedBlockCount--;

		// Pixels in one row of blocks; with width 4 that is 128, so offset 136 decodes to row 1,
		// column 8/8 = 1, block 5.
		int blockLineWidth = BlockWidth * width * BlockHeight;
		int h = offsetStride.X / blockLineWidth;
		Diagnostics.Assert(h < height);
		Diagnostics.Assert(offsetStride.X % blockLineWidth % BlockWidth == 0);
		int w = offsetStride.X % blockLineWidth / BlockWidth;
		Diagnostics.Assert(w < width);

		int block = h * width + w;
		Diagnostics.Assert(block < nextFreeBlock.Length);
		Diagnostics.Assert(nextFreeBlock[block] == AllocatedBlock);
		nextFreeBlock[block] = firstFreeBlock;
		firstFreeBlock = block;

		// Writes the block's 4 rows of 8 pixels through the stride, using mid-gray with zero alpha
		// rather than the all-zero fill of new rows in Resize.
		for (int i = 0; i < BlockHeight; i++)
		{
			int index = offsetStride.X + i * offsetStride.Y;
			for (int j = 0; j < BlockWidth; j++)
				EncodingTextureContent[index++] = new Color32(128, 128, 128, 0);
		}
	}

	/// <summary>
	/// Caches one bound material per original, a copy or the original itself depending on the
	/// graphics preference; later Resize calls rebind it.
	/// </summary>
	public Material GetBindedMaterial(Material originalMaterial)
	{
		Material material = null;
		if (!originalToBindedMaterial.TryGetValue(originalMaterial, out material))
		{
			if (GameManager.Preferences.GameGraphicSettings.UseCopyOfMaterialThatCouldBeChanged)
				material = new Material(originalMaterial);
			else
				material = originalMaterial;
			material.SetTexture("_EncodingTex", encodingTexture);
			originalToBindedMaterial.Add(originalMaterial, material);
		}
		return material;
	}

	public Mesh GetMesh(string meshKey)
	{
		Mesh mesh = null;
		if (!keyToMesh.TryGetValue(meshKey, out mesh))
			return null;
		return mesh;
	}

	/// <summary>
	/// Each key may be set only once; Dictionary.Add throws on a duplicate key.
	/// </summary>
	public void SetMesh(string meshKey, Mesh mesh)
	{
		Diagnostics.Assert(GetMesh(meshKey) == null);
		keyToMesh.Add(meshKey, mesh);
	}

	#region MonoBehaviour
	/// <summary>
	/// Uploads the whole pixel array every frame, so writes through EncodingTextureContent reach
	/// the GPU only after this runs.
	/// </summary>
	public void LateUpdate()
	{
		if (encodingTexture != null)
		{
			encodingTexture.SetPixels32(encodingTextureContent);
			encodingTexture.Apply();
		}
	}
	#endregion


	#region Properties
	public Texture2D EncodingTexture { get { return encodingTexture; } }
	public Color32[] EncodingTextureContent { get { return encodingTextureContent; } }
	public int CurrentAllocatedBlockCount { get { return currentAllocatedBlockCount; } }
	public int BlockCount { get { return width * height; } }
	#endregion

	#region Private fields
	/// <summary>
	/// Block columns, fixed; height is block rows and only grows.
	/// </summary>
	[SerializeField]
	private int width;
	[SerializeField]
	private int height;
	private Texture2D encodingTexture;
	private Color32[] encodingTextureContent;
	/// <summary>
	/// Head of the free list, or EndOfLinkedList when no block is free.
	/// </summary>
	private int firstFreeBlock = -1;
	/// <summary>
	/// Per block: the next free block, EndOfLinkedList, or AllocatedBlock.
	/// </summary>
	private int[] nextFreeBlock;
	private int currentAllocatedBlockCount = 0;
	private static readonly int EndOfLinkedList = -1;
	private static readonly int AllocatedBlock = -2;

	private Dictionary<Material, Material> originalToBindedMaterial;

	private Dictionary<string, Mesh> keyToMesh;
	#endregion

	#region IService Members
	public override IEnumerator BindServices(Cyrotor.Unity.Framework.IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<EncodingTextureManager>(this);
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		originalToBindedMaterial = new Dictionary<Material, Material>();
		keyToMesh = new Dictionary<string, Mesh>();
		// Dictionaries come first because Resize iterates the material map; the serialized height
		// sets the initial rows.
		Resize(0, height);
	}

	public override void Unload()
	{
		base.Unload();
		// Destroy encoding texture
		DestroyImmediate(encodingTexture, true);
		encodingTexture = null;
		encodingTextureContent = null;

		// Destroy binded materials (only if copies)
		if (GameManager.Preferences.GameGraphicSettings.UseCopyOfMaterialThatCouldBeChanged)
		{
			// With the preference on, cached values are copies owned here; originals are left
			// alone.
			foreach (Material material in originalToBindedMaterial.Keys)
				DestroyImmediate(originalToBindedMaterial[material], true);
		}
		originalToBindedMaterial.Clear();

		// Destroy meshes
		foreach(string key in keyToMesh.Keys)
			DestroyImmediate(keyToMesh[key], true);
		keyToMesh.Clear();
	}
	#endregion
}
