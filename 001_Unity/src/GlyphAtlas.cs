using Cyrotor;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Packs glyph slots keyed by character, font and size into one render texture; the pixel
/// rectangles it returns change when the atlas grows or is repacked.
/// </summary>
public class GlyphAtlas
{
	public class Statistics
	{
		public float FillRatio;

		public uint GlyphCount;

		public uint HitCount;

		public uint MissCount;
	}

	private class GlyphSlot : IBinPackerSlot
	{
		internal readonly uint InternalWidth;

		internal readonly uint InternalHeight;

		internal uint InternalLeft;

		internal uint InternalTop;

		private readonly uint charUnicode;

		private readonly AgeFont font;

		private readonly uint fontSize;

		public uint Width => InternalWidth;

		public uint Height => InternalHeight;

		public uint CharUnicode => charUnicode;

		public AgeFont Font => font;

		public uint FontSize => fontSize;

		/// <summary>
		/// Width and height include the border on both sides.
		/// </summary>
		public GlyphSlot(uint width, uint height, uint charUnicode, AgeFont font, uint fontSize)
		{
			InternalWidth = width;
			InternalHeight = height;
			this.charUnicode = charUnicode;
			this.font = font;
			this.fontSize = fontSize;
		}

		public void SetPosition(uint left, uint top)
		{
			InternalLeft = left;
			InternalTop = top;
		}
	}

	private readonly IGlyphRenderer glyphRenderer;

	private Dictionary<GlyphKey, GlyphSlot> glyphSlots = new Dictionary<GlyphKey, GlyphSlot>(new GlyphKeyComparer());

	private List<GlyphRenderInfo> glyphsToUpdate = new List<GlyphRenderInfo>();

	private BinPacker<GlyphSlot> binPacker;

	private RenderTexture texture;

	private uint width;

	private uint height;

	private bool clearTexture;

	private uint slotBorderTickness = 1u;

	private Statistics statistics = new Statistics();

	private bool isRepackNeeded;

	public uint Width => width;

	public uint Height => height;

	public RenderTexture Texture => texture;

	public GlyphAtlas(string name, uint width, uint height, RenderTextureFormat format, IGlyphRenderer glyphRenderer)
	{
		Diagnostics.Log("Creating atlas [{0}] from {1}x{2}x{3}", name, width, height, format);
		this.width = width;
		this.height = height;
		binPacker = new BinPacker<GlyphSlot>(width, height);
		texture = new RenderTexture((int)width, (int)height, 0, format, RenderTextureReadWrite.Linear)
		{
			name = name
		};
		texture.Create();
		clearTexture = true;
		this.glyphRenderer = glyphRenderer;
		slotBorderTickness = glyphRenderer.SlotBorderThickness;
	}

	public Rect GetOrCreateGlyph(uint charUnicode, AgeFont font, uint fontSize)
	{
		GlyphSlot value = null;
		GlyphKey key = new GlyphKey(charUnicode, font, fontSize);
		if (!glyphSlots.TryGetValue(key, out value))
		{
			statistics.MissCount++;
			Vector2 vector = glyphRenderer.GlyphSlotSizeInPixels(charUnicode, font, fontSize);
			Diagnostics.Assert(vector.x >= 0f);
			Diagnostics.Assert(vector.y >= 0f);
			// Each slot is padded by the border on every side so that filtering does not bleed in
			// neighbouring glyphs; a 10x12 glyph with border 1 takes a 12x14 slot.
			value = new GlyphSlot((uint)Mathf.CeilToInt(vector.x) + 2 * slotBorderTickness, (uint)Mathf.CeilToInt(vector.y) + 2 * slotBorderTickness, charUnicode, font, fontSize);
			bool flag = binPacker.Add(value);
			if (flag)
			{
				glyphsToUpdate.Add(new GlyphRenderInfo(charUnicode, GlyphTexCoords(value), SlotTexCoords(value), font, fontSize));
				glyphSlots.Add(key, value);
			}
			else
			{
				// The key is added before growing and is removed again when no size up to the
				// limit can fit it.
				glyphSlots.Add(key, value);
				uint num2 = width;
				uint num3 = height;
				// The shorter side is doubled each step, for example 512x512 to 1024x512 to
				// 1024x1024, until a side exceeds 4096.
				while (num2 <= 4096 && num3 <= 4096)
				{
					if (num3 < num2)
					{
						num3 *= 2;
					}
					else
					{
						num2 *= 2;
					}
					binPacker.Grow(num2, num3);
					flag = binPacker.Add(value);
					if (flag)
					{
						Diagnostics.Log("Resizing atlas [{0}] from {1}x{2} to {3}x{4}x{5}", texture.name, texture.width, texture.height, num2, num3, texture.format);
						RenderTextureFormat format = texture.format;
						Diagnostics.Assert(texture != null);
						if (texture.IsCreated())
						{
							texture.Release();
						}
						clearTexture = true;
						width = num2;
						height = num3;
						// Every existing glyph is queued for redraw, because texture coordinates
						// are relative to the new size.
						glyphsToUpdate.Clear();
						foreach (KeyValuePair<GlyphKey, GlyphSlot> glyphSlot in glyphSlots)
						{
							glyphsToUpdate.Add(new GlyphRenderInfo(glyphSlot.Value.CharUnicode, GlyphTexCoords(glyphSlot.Value), SlotTexCoords(glyphSlot.Value), glyphSlot.Value.Font, glyphSlot.Value.FontSize));
						}
						texture.width = (int)num2;
						texture.height = (int)num3;
						texture.Create();
						break;
					}
					Diagnostics.Log("Failed resizing atlas [{0}] from {1}x{2} to {3}x{4}x{5}", texture.name, texture.width, texture.height, num2, num3, texture.format);
				}
				if (!flag)
				{
					glyphSlots.Remove(key);
				}
				// Growing leaves a fragmented layout, so a repack is flagged even after success.
				isRepackNeeded = true;
				Diagnostics.Assert(flag);
			}
		}
		else
		{
			statistics.HitCount++;
		}
		Diagnostics.Assert(value != null);
		return GlyphPixelCoords(value);
	}

	public void Clear()
	{
		// The atlas keeps its current size and does not shrink.
		binPacker = new BinPacker<GlyphSlot>(width, height);
		clearTexture = true;
		glyphSlots.Clear();
		glyphsToUpdate.Clear();
		statistics.HitCount = 0u;
		statistics.MissCount = 0u;
	}

	internal void RenderRequestedGlyphs(bool alwaysRedraw)
	{
		bool flag = alwaysRedraw;
		if (!texture.IsCreated())
		{
			texture.Create();
			flag = true;
		}
		List<GlyphRenderInfo> list = null;
		RenderTexture active = RenderTexture.active;
		// RenderTexture.active is restored only on this path, since only it sets the render target
		// here.
		if (flag || clearTexture)
		{
			Graphics.SetRenderTarget(Texture);
			GL.Clear(clearDepth: false, clearColor: true, Color.black);
		}
		// A lost texture or a forced redraw draws every slot, not just the pending queue.
		if (flag)
		{
			list = new List<GlyphRenderInfo>(glyphSlots.Count);
			foreach (KeyValuePair<GlyphKey, GlyphSlot> glyphSlot in glyphSlots)
			{
				list.Add(new GlyphRenderInfo(glyphSlot.Value.CharUnicode, GlyphTexCoords(glyphSlot.Value), SlotTexCoords(glyphSlot.Value), glyphSlot.Value.Font, glyphSlot.Value.FontSize));
			}
		}
		else
		{
			list = glyphsToUpdate;
		}
		glyphRenderer.RenderGlyphs(list, Texture);
		if (!flag)
		{
			glyphsToUpdate.Clear();
		}
		if (flag || clearTexture)
		{
			RenderTexture.active = active;
			clearTexture = false;
		}
	}

	/// <summary>
	/// Rebuilds the layout from scratch, largest slots first (sorted by ascending 1/area); it does
	/// nothing unless a repack was flagged or forced.
	/// </summary>
	internal bool RepackGlyphs(bool force)
	{
		if (isRepackNeeded || force)
		{
			binPacker = new BinPacker<GlyphSlot>(width, height);
			int num = glyphSlots.Count;
			GlyphSlot[] array = new GlyphSlot[num];
			glyphSlots.Values.CopyTo(array, 0);
			float[] array2 = new float[num];
			for (int i = 0; i < num; i++)
			{
				array2[i] = 1f / (float)(array[i].Width * array[i].Height);
			}
			Array.Sort(array2, array);
			binPacker.AddRange(array);
			glyphsToUpdate.Clear();
			for (int j = 0; j < num; j++)
			{
				GlyphSlot glyphSlot = array[j];
				glyphsToUpdate.Add(new GlyphRenderInfo(glyphSlot.CharUnicode, GlyphTexCoords(glyphSlot), SlotTexCoords(glyphSlot), glyphSlot.Font, glyphSlot.FontSize));
			}
			clearTexture = true;
			isRepackNeeded = false;
			return true;
		}
		return false;
	}

	internal Statistics GetStatistics()
	{
		float num = 0f;
		foreach (GlyphSlot value in glyphSlots.Values)
		{
			num += (float)(value.Width * value.Height);
		}
		statistics.FillRatio = num / (float)(width * height);
		statistics.GlyphCount = (uint)glyphSlots.Count;
		return statistics;
	}

	private Vector2 EstimateNoFailureWidthHeight()
	{
		float num = 0f;
		foreach (GlyphSlot value in glyphSlots.Values)
		{
			num += (float)(value.Width * value.Height);
		}
		float num2 = 0.95f;
		float num3 = Mathf.Sqrt(num / num2);
		return new Vector2(num3, num3);
	}

	private Rect GlyphTexCoords(GlyphSlot slot)
	{
		Diagnostics.Assert(slot != null);
		Rect rect = GlyphPixelCoords(slot);
		return new Rect(rect.x / (float)width, rect.y / (float)height, rect.width / (float)width, rect.height / (float)height);
	}

	private Rect GlyphPixelCoords(GlyphSlot slot)
	{
		Diagnostics.Assert(slot != null);
		uint num = 2 * slotBorderTickness;
		// The inner glyph rectangle in pixels, inside the border.
		return new Rect(slot.InternalLeft + slotBorderTickness, slot.InternalTop + slotBorderTickness, slot.InternalWidth - num, slot.InternalHeight - num);
	}

	private Rect SlotTexCoords(GlyphSlot slot)
	{
		Diagnostics.Assert(slot != null);
		return new Rect((float)slot.InternalLeft / (float)width, (float)slot.InternalTop / (float)height, (float)slot.InternalWidth / (float)width, (float)slot.InternalHeight / (float)height);
	}
}
