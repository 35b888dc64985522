using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// A text: its Text is localized (keys start with '%'), cut into lines at its transform's width
/// (at spaces, or inside a word longer than a line, and at line feeds), and drawn with its Font
/// as one quad a glyph. Colour tags and escapes of the text are kept in the lines and read when
/// drawing (see AgeUtils).
/// </summary>
[ExecuteInEditMode]
public class AgePrimitiveLabel : AgePrimitiveWithTextField
{
	public AgeFont Font;

	public AgeTextAnchor Alignement = AgeTextAnchor.UpperLeft;

	/// <summary>
	/// The text is shown in capitals.
	/// </summary>
	public bool ForceCaps;

	/// <summary>
	/// The text has no colour tags or escapes: it is measured and drawn as it is.
	/// </summary>
	public bool DontFormatSymbols;

	/// <summary>
	/// A text wider than the label is cut and ends with "...", on one line.
	/// </summary>
	public bool AutoTruncate;

	/// <summary>
	/// The label's height follows its number of lines.
	/// </summary>
	public bool AdjustHeightToContent;

	/// <summary>
	/// Whether lines wider than the label are cut at their spaces (on by default); off, each
	/// paragraph stays on one line.
	/// </summary>
	public bool WordWrap = true;

	/// <summary>
	/// Scratch buffer of the cleaned form of a line (see AgeUtils.CleanLine).
	/// </summary>
	public StringBuilder CleanLine = new StringBuilder(512);

	[SerializeField]
	private string text = string.Empty;

	private List<string> textLines = new List<string>();
	private StringBuilder colorFormat = new StringBuilder(AgeUtils.ColorFormatLength);
	private float computedWidth = -1f;

	/// <summary>
	/// The text, as given (a localization key or a text); setting it cuts it into lines again.
	/// </summary>
	public override string Text
	{
		get
		{
			return this.text;
		}

		set
		{
			if (value == null)
			{
				value = string.Empty;
			}

			if (this.text != value)
			{
				this.text = value;
				this.ComputeText();
			}
		}
	}

	/// <summary>
	/// The lines the localized text is cut into, in the label's width.
	/// </summary>
	public List<string> TextLines
	{
		get
		{
			if (this.computedWidth < 0f || (this.AgeTransform != null && this.computedWidth != this.AgeTransform.Width))
			{
				this.ComputeText();
			}

			return this.textLines;
		}
	}

	/// <summary>
	/// Sets the text and cuts it into lines again even if it did not change.
	/// </summary>
	public void ForceText(string newText)
	{
		this.text = newText ?? string.Empty;
		this.ComputeText();
	}

	/// <summary>
	/// Sets the text, cut to fit the label's width and ended with three suffix characters if it
	/// does not.
	/// </summary>
	public void SetTextTruncated(string newText, char suffixCharacter)
	{
		string truncated;
		AgeUtils.TruncateString(AgeLocalizer.Instance.LocalizeString(newText), this, out truncated, suffixCharacter);
		this.Text = truncated;
	}

	public string RaiseCaps(string value)
	{
		return string.IsNullOrEmpty(value) ? value : value.ToUpperInvariant();
	}

	/// <summary>
	/// Cuts the localized text into lines no wider than the label.
	/// </summary>
	public void ComputeText()
	{
		this.textLines.Clear();
		float width = (this.AgeTransform != null) ? this.AgeTransform.Width : 0f;
		this.computedWidth = width;
		string localized = AgeLocalizer.Instance.LocalizeString(this.text);
		if (string.IsNullOrEmpty(localized) || this.Font == null)
		{
			if (!string.IsNullOrEmpty(localized))
			{
				this.textLines.AddRange(localized.Split('\n'));
			}

			this.ApplyHeightToContent();
			this.MarkDirty();
			return;
		}

		if (this.AutoTruncate)
		{
			string truncated;
			AgeUtils.TruncateString(localized.Replace('\n', ' '), this, out truncated, '.');
			this.textLines.Add(truncated);
		}
		else
		{
			string[] paragraphs = localized.Replace("\r", string.Empty).Split('\n');
			for (int index = 0; index < paragraphs.Length; index++)
			{
				if (this.WordWrap)
				{
					this.WrapParagraph(paragraphs[index], width);
				}
				else
				{
					this.textLines.Add(paragraphs[index]);
				}
			}
		}

		this.ApplyHeightToContent();
		this.MarkDirty();
	}

	public override void OnPositionRecomputed(bool forceUpdate = false)
	{
		base.OnPositionRecomputed(forceUpdate);
		if (this.AgeTransform != null && this.computedWidth != this.AgeTransform.Width)
		{
			this.ComputeText();
		}
	}

	/// <summary>
	/// Puts one quad for each glyph of the lines into the mesh of the font's material (play
	/// mode), or draws them with GL (editor).
	/// </summary>
	public override void Render(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
	{
		if (this.Font == null)
		{
			return;
		}

		List<string> lines = this.TextLines;
		if (lines.Count == 0)
		{
			return;
		}

		AgeMeshBuilder meshBuilder = renderInfo.MeshBuilder;
		this.AgeMesh = meshBuilder.CheckMaterialSwitch(this.Font.Material, this);
		if (this.AgeMesh == null)
		{
			List<string> shownLines = this.ForceCaps ? lines.ConvertAll<string>(this.RaiseCaps) : lines;
			meshBuilder.RenderTextGL(this.Font, renderInfo, this.TintColor, this.Alignement, -1, shownLines.Count, shownLines, ' ', alpha, z, this.name);
			return;
		}

		if (this.AgeMesh.DirtyFlags != 0)
		{
			this.RenderTextMesh(renderInfo, alpha, -z, lines);
		}
	}

	/// <summary>
	/// The mesh form of AgeMeshBuilder.RenderTextGL: same anchoring, baseline, colour tags and
	/// escapes.
	/// </summary>
	private void RenderTextMesh(AgeRenderInfo renderInfo, float alpha, float z, List<string> lines)
	{
		AgeFont font = this.Font;
		Color overrideTextColor = this.TintColor;
		bool overrideColor = false;
		float lineCount = lines.Count;
		float y = renderInfo.RenderPosition.y;
		AgeTextAnchor alignment = this.Alignement;
		if (alignment == AgeTextAnchor.LowerLeft || alignment == AgeTextAnchor.LowerCenter || alignment == AgeTextAnchor.LowerRight)
		{
			y += renderInfo.RenderPosition.height - lineCount * font.LineHeight;
		}
		else if (alignment == AgeTextAnchor.MiddleLeft || alignment == AgeTextAnchor.MiddleCenter || alignment == AgeTextAnchor.MiddleRight)
		{
			y += renderInfo.RenderPosition.height * 0.5f - lineCount * font.LineHeight * 0.5f;
		}
		else if (alignment == AgeTextAnchor.AscendMiddleLeft || alignment == AgeTextAnchor.AscendMiddleCenter || alignment == AgeTextAnchor.AscendMiddleRight)
		{
			y += renderInfo.RenderPosition.height * 0.5f - font.Ascender * 0.5f - (lineCount - 1f) * font.LineHeight * 0.5f;
		}

		y = Mathf.Round(y + font.LineHeight - font.Descender - 1f);
		for (int lineIndex = 0; lineIndex < lines.Count; lineIndex++)
		{
			string line = this.ForceCaps ? this.RaiseCaps(lines[lineIndex]) : lines[lineIndex];
			float lineWidth = this.MeasureLine(line);
			float x = renderInfo.RenderPosition.x;
			if (alignment == AgeTextAnchor.LowerRight || alignment == AgeTextAnchor.MiddleRight || alignment == AgeTextAnchor.AscendMiddleRight || alignment == AgeTextAnchor.UpperRight)
			{
				x += renderInfo.RenderPosition.width - lineWidth;
			}
			else if (alignment == AgeTextAnchor.LowerCenter || alignment == AgeTextAnchor.MiddleCenter || alignment == AgeTextAnchor.AscendMiddleCenter || alignment == AgeTextAnchor.UpperCenter)
			{
				x += (renderInfo.RenderPosition.width - lineWidth) * 0.5f;
			}

			x = Mathf.Round(x);
			for (int index = 0; index < line.Length; index++)
			{
				char character = line[index];
				if (!this.DontFormatSymbols)
				{
					while (character == '#' && index + AgeUtils.ColorFormatLength - 1 < line.Length && line[index + AgeUtils.ColorFormatLength - 1] == '#')
					{
						this.colorFormat.Length = 0;
						this.colorFormat.Append(line, index, AgeUtils.ColorFormatLength);
						index += AgeUtils.ColorFormatLength;
						if (AgeUtils.IsColorFormatRevert(this.colorFormat))
						{
							overrideColor = false;
						}
						else
						{
							overrideColor = AgeUtils.HexaKeyToColor(this.colorFormat, out overrideTextColor);
						}

						character = (index < line.Length) ? line[index] : '\0';
					}

					if (index >= line.Length)
					{
						break;
					}

					if (character == '\\')
					{
						int end = line.IndexOf('\\', index + 1);
						if (end != -1 && end > index + 1)
						{
							char code = AgeUtils.ParseCharCode(line, index, end);
							if (code > 0)
							{
								character = code;
								index = end;
							}
						}
					}
				}

				Vector2 dimension;
				Vector2 offset;
				Rect textureCoordinates;
				float advance;
				char nextCharacter = (index + 1 < line.Length) ? line[index + 1] : '\0';
				if (font.GetCharInfo(character, nextCharacter, out dimension, out offset, out textureCoordinates, out advance))
				{
					Color color = overrideColor ? overrideTextColor : this.TintColor;
					color.a *= alpha;
					float top = renderInfo.RenderArea.height + 1f - (y + offset.y);
					float bottom = renderInfo.RenderArea.height + 1f - (y + offset.y + dimension.y);
					this.RenderQuad(renderInfo, x + offset.x, bottom, x + offset.x + dimension.x, top, z, color, textureCoordinates, false);
					x += advance;
				}
			}

			y += font.LineHeight;
		}
	}

	/// <summary>
	/// Adds the lines of one paragraph: words are added while the line fits the width, a word
	/// wider than a whole line is cut where it reaches the width.
	/// </summary>
	private void WrapParagraph(string paragraph, float width)
	{
		if (width <= 0f || this.MeasureLine(paragraph) <= width)
		{
			this.textLines.Add(paragraph);
			return;
		}

		int lineStart = 0;
		int lastBreak = -1;
		for (int index = 0; index < paragraph.Length; index++)
		{
			// A colour tag or an escape is never cut: the line is measured after its end.
			if (!this.DontFormatSymbols && paragraph[index] == '#' && index + AgeUtils.ColorFormatLength - 1 < paragraph.Length && paragraph[index + AgeUtils.ColorFormatLength - 1] == '#')
			{
				index += AgeUtils.ColorFormatLength - 1;
			}
			else if (!this.DontFormatSymbols && paragraph[index] == '\\')
			{
				int end = paragraph.IndexOf('\\', index + 1);
				if (end != -1 && end > index + 1 && AgeUtils.ParseCharCode(paragraph, index, end) > 0)
				{
					index = end;
				}
			}

			if (paragraph[index] == ' ')
			{
				lastBreak = index;
			}

			string candidate = paragraph.Substring(lineStart, index - lineStart + 1);
			if (this.MeasureLine(candidate.TrimEnd(' ')) <= width)
			{
				continue;
			}

			if (lastBreak >= lineStart)
			{
				this.textLines.Add(paragraph.Substring(lineStart, lastBreak - lineStart));
				lineStart = lastBreak + 1;
			}
			else if (index > lineStart)
			{
				this.textLines.Add(paragraph.Substring(lineStart, index - lineStart));
				lineStart = index;
			}
			else
			{
				this.textLines.Add(paragraph.Substring(lineStart, 1));
				lineStart = index + 1;
			}

			lastBreak = -1;
			for (int space = lineStart; space <= index; space++)
			{
				if (paragraph[space] == ' ')
				{
					lastBreak = space;
				}
			}
		}

		if (lineStart < paragraph.Length)
		{
			this.textLines.Add(paragraph.Substring(lineStart));
		}
	}

	private float MeasureLine(string line)
	{
		if (this.DontFormatSymbols)
		{
			return this.Font.ComputeTextWidth(line, this.ForceCaps, false);
		}

		AgeUtils.CleanLine(line, ref this.CleanLine);
		return this.Font.ComputeTextWidth(this.CleanLine, this.ForceCaps, false);
	}

	private void ApplyHeightToContent()
	{
		if (this.AdjustHeightToContent && this.Font != null && this.AgeTransform != null)
		{
			this.AgeTransform.Height = this.textLines.Count * this.Font.LineHeight;
		}
	}

	private void MarkDirty()
	{
		if (this.AgeMesh != null)
		{
			this.AgeMesh.MarkDirtyStructure();
		}
	}
}
