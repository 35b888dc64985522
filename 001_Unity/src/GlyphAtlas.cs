/*
 * Caches rendered glyphs in one RenderTexture, keyed by code point, font and size. On a miss,
 * GetOrCreateGlyph asks the renderer for the glyph size, adds a border, places the slot with a
 * BinPacker and queues a GlyphRenderInfo; the returned pixel rectangle only holds the glyph after
 * RenderRequestedGlyphs has drawn the queue. When the packer is full it doubles the atlas size,
 * recreates the texture and queues every glyph again. RepackGlyphs rebuilds the layout largest
 * slot first, and GetStatistics reports hit counts and fill.
 */
using Cyrotor;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GlyphAtlas
{
	public class Statistics
	{
		public float FillRatio;

		public uint GlyphCount;

		public uint HitCount;

		public uint MissCount;
	}

	/// <summary>
	/// Width and Height include the border on both sides; the position is written through
	/// SetPosition.
	/// </summary>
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

	/// <summary>
	/// Glyphs placed since the last render that still need drawing.
	/// </summary>
	private List<GlyphRenderInfo> glyphsToUpdate = new List<GlyphRenderInfo>();

	private BinPacker<GlyphSlot> binPacker;

	private RenderTexture texture;

	private uint width;

	private uint height;

	/// <summary>
	/// Set whenever slot positions or texture size change, so the next render clears the texture
	/// before drawing.
	/// </summary>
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
		GlyphSlot slot = null;
		GlyphKey key = new GlyphKey(charUnicode, font, fontSize);
		if (!glyphSlots.TryGetValue(key, out slot))
		{
			statistics.MissCount++;
			Vector2 glyphSize = glyphRenderer.GlyphSlotSizeInPixels(charUnicode, font, fontSize);
			Diagnostics.Assert(glyphSize.x >= 0f);
			Diagnostics.Assert(glyphSize.y >= 0f);
			// A glyph of 10.2 by 14 pixels with a border of 1 gets a slot of 11 + 2 by 14 + 2,
			// that is 13 by 16.
			slot = new GlyphSlot((uint)Mathf.CeilToInt(glyphSize.x) + 2 * slotBorderTickness, (uint)Mathf.CeilToInt(glyphSize.y) + 2 * slotBorderTickness, charUnicode, font, fontSize);
			bool isAdded = binPacker.Add(slot);
			if (isAdded)
			{
				glyphsToUpdate.Add(new GlyphRenderInfo(charUnicode, GlyphTexCoords(slot), SlotTexCoords(slot), font, fontSize));
				glyphSlots.Add(key, slot);
			}
			else
			{
				// The key is added before growing and is removed again when no size up to the
				// limit can fit it.
				glyphSlots.Add(key, slot);
				uint newWidth = width;
				uint newHeight = height;
				// The smaller side is doubled first, alternating 512x512, 1024x512, 1024x1024. The
				// check runs before doubling, so from 4096x4096 one more attempt at 8192x4096 is
				// made.
				while (newWidth <= 4096 && newHeight <= 4096)
				{
					if (newHeight < newWidth)
					{
						newHeight *= 2;
					}
					else
					{
						newWidth *= 2;
					}
					binPacker.Grow(newWidth, newHeight);
					isAdded = binPacker.Add(slot);
					if (isAdded)
					{
						Diagnostics.Log("Resizing atlas [{0}] from {1}x{2} to {3}x{4}x{5}", texture.name, texture.width, texture.height, newWidth, newHeight, texture.format);
						RenderTextureFormat format = texture.format;
						Diagnostics.Assert(texture != null);
						if (texture.IsCreated())
						{
							texture.Release();
						}
						clearTexture = true;
						width = newWidth;
						height = newHeight;
						// Texture coordinates are divided by the atlas size, so after a resize
						// every slot, not only the new one, is queued again.
						glyphsToUpdate.Clear();
						foreach (KeyValuePair<GlyphKey, GlyphSlot> glyphSlot in glyphSlots)
						{
							glyphsToUpdate.Add(new GlyphRenderInfo(glyphSlot.Value.CharUnicode, GlyphTexCoords(glyphSlot.Value), SlotTexCoords(glyphSlot.Value), glyphSlot.Value.Font, glyphSlot.Value.FontSize));
						}
						texture.width = (int)newWidth;
						texture.height = (int)newHeight;
						texture.Create();
						break;
					}
					Diagnostics.Log("Failed resizing atlas [{0}] from {1}x{2} to {3}x{4}x{5}", texture.name, texture.width, texture.height, newWidth, newHeight, texture.format);
				}
				if (!isAdded)
				{
					glyphSlots.Remove(key);
				}
				// Set after any failed first placement, so the next RepackGlyphs call repacks even
				// though growth succeeded.
				isRepackNeeded = true;
				Diagnostics.Assert(isAdded);
			}
		}
		else
		{
			statistics.HitCount++;
		}
		Diagnostics.Assert(slot != null);
		return GlyphPixelCoords(slot);
	}

	public void Clear()
	{
		// Keeps the current atlas size and texture; only the layout, cache and counters are reset.
		binPacker = new BinPacker<GlyphSlot>(width, height);
		clearTexture = true;
		glyphSlots.Clear();
		glyphsToUpdate.Clear();
		statistics.HitCount = 0u;
		statistics.MissCount = 0u;
	}

	internal void RenderRequestedGlyphs(bool alwaysRedraw)
	{
		bool redrawAll = alwaysRedraw;
		// A texture whose contents were lost is recreated and every cached glyph is drawn again.
		if (!texture.IsCreated())
		{
			texture.Create();
			redrawAll = true;
		}
		List<GlyphRenderInfo> glyphsToRender = null;
		RenderTexture previousActiveTexture = RenderTexture.active;
		if (redrawAll || clearTexture)
		{
			Graphics.SetRenderTarget(Texture);
			GL.Clear(clearDepth: false, clearColor: true, Color.black);
		}
		if (redrawAll)
		{
			glyphsToRender = new List<GlyphRenderInfo>(glyphSlots.Count);
			foreach (KeyValuePair<GlyphKey, GlyphSlot> glyphSlot in glyphSlots)
			{
				glyphsToRender.Add(new GlyphRenderInfo(glyphSlot.Value.CharUnicode, GlyphTexCoords(glyphSlot.Value), SlotTexCoords(glyphSlot.Value), glyphSlot.Value.Font, glyphSlot.Value.FontSize));
			}
		}
		else
		{
			glyphsToRender = glyphsToUpdate;
		}
		glyphRenderer.RenderGlyphs(glyphsToRender, Texture);
		if (!redrawAll)
		{
			glyphsToUpdate.Clear();
		}
		if (redrawAll || clearTexture)
		{
			// The previous render target is restored only when this method changed it.
			RenderTexture.active = previousActiveTexture;
			clearTexture = false;
		}
	}

	internal bool RepackGlyphs(bool force)
	{
		if (isRepackNeeded || force)
		{
			binPacker = new BinPacker<GlyphSlot>(width, height);
			int slotCount = glyphSlots.Count;
			GlyphSlot[] slots = new GlyphSlot[slotCount];
			glyphSlots.Values.CopyTo(slots, 0);
			float[] inverseAreas = new float[slotCount];
			for (int i = 0; i < slotCount; i++)
			{
				inverseAreas[i] = 1f / (slots[i].Width * slots[i].Height);
			}
			// Sorting by ascending inverse area puts the largest slots first: areas 400 and 100
			// give 0.0025 and 0.01, so the 400 slot is packed first. A zero-area slot gets
			// infinity and sorts last.
			Array.Sort(inverseAreas, slots);
			binPacker.AddRange(slots);
			glyphsToUpdate.Clear();
			for (int j = 0; j < slotCount; j++)
			{
				GlyphSlot glyphSlot = slots[j];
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
		float usedArea = 0f;
		foreach (GlyphSlot value in glyphSlots.Values)
		{
			usedArea += value.Width * value.Height;
		}
		// Borders count as used area, so the ratio covers whole slots.
		statistics.FillRatio = usedArea / (width * height);
		statistics.GlyphCount = (uint)glyphSlots.Count;
		return statistics;
	}

	private Vector2 EstimateNoFailureWidthHeight()
	{
		float usedArea = 0f;
		foreach (GlyphSlot value in glyphSlots.Values)
		{
			usedArea += value.Width * value.Height;
		}
		float targetFillRatio = 0.95f;
		// Gives the side of a square that the used area fills to 95%; a used area of 95000 gives a
		// side of about 316.2.
		float side = Mathf.Sqrt(usedArea / targetFillRatio);
		return new Vector2(side, side);
	}

	private Rect GlyphTexCoords(GlyphSlot slot)
	{
		Diagnostics.Assert(slot != null);
		Rect rect = GlyphPixelCoords(slot);
		return new Rect(rect.x / width, rect.y / height, rect.width / width, rect.height / height);
	}

	/// <summary>
	/// Strips the border from the slot to give the glyph's own pixel rectangle.
	/// </summary>
	private Rect GlyphPixelCoords(GlyphSlot slot)
	{
		Diagnostics.Assert(slot != null);
		uint totalBorderThickness = 2 * slotBorderTickness;
		return new Rect(slot.InternalLeft + slotBorderTickness, slot.InternalTop + slotBorderTickness, slot.InternalWidth - totalBorderThickness, slot.InternalHeight - totalBorderThickness);
	}

	/// <summary>
	/// Unlike GlyphTexCoords, this rectangle includes the border.
	/// </summary>
	private Rect SlotTexCoords(GlyphSlot slot)
	{
		Diagnostics.Assert(slot != null);
		return new Rect(slot.InternalLeft / (float)width, slot.InternalTop / (float)height, slot.InternalWidth / (float)width, slot.InternalHeight / (float)height);
	}
}
