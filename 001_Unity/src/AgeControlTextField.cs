/*
 * Turns the text area into a single-line field: line feeds are stripped, and while focused the
 * label is attached on the right and widened to fit its text, so the caret x is worked out from
 * the label's left edge under either attachment. FocusGain stores the label's unfocused width
 * before switching attachment, and HandleTextIfLarger never makes the label narrower than that.
 * ReadOnly hides, fades and disables configured parts.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgeControlTextField : AgeControlTextArea
{
	[SerializeField] public AgeTransform[] HideOnReadOnlyTable;
	[SerializeField] public AgeTransform[] FadeOnReadOnlyTable;

	private bool readOnly;
	private float initialAgePrimitiveLabelWidth;

	private System.Text.StringBuilder tmpStringBuilder = new System.Text.StringBuilder();

	public bool ReadOnly
	{
		get { return readOnly; }
		// Acts only on a change: listed transforms are hidden, listed fades drop to alpha 0.7, and
		// the control itself is disabled while read-only.
		set
		{
			if (readOnly != value)
			{
				readOnly			= value;

				for (int i = 0; i < HideOnReadOnlyTable.Length; i++)
				{
					HideOnReadOnlyTable[i].Visible = !readOnly;
				}
				for(int i = 0; i < FadeOnReadOnlyTable.Length; i++)
				{
					FadeOnReadOnlyTable[i].Alpha = readOnly ? 0.7f : 1f;
				}

				AgeTransform.Enable = !readOnly;
			}
		}
	}

	public override void FocusGain()
	{
		// The label's width inside the control's margins, kept as the minimum width for
		// HandleTextIfLarger.
		initialAgePrimitiveLabelWidth	= AgeTransform.Width - AgePrimitiveLabel.AgeTransform.PixelMarginRight - AgePrimitiveLabel.AgeTransform.PixelMarginLeft;

		AgePrimitiveLabel.AgeTransform.AttachLeft	= false;
		AgePrimitiveLabel.AgeTransform.AttachRight	= true;

		base.FocusGain();
	}

	public override void FocusLoss()
	{
		base.FocusLoss();

		AgePrimitiveLabel.AgeTransform.AttachLeft	= true;
		AgePrimitiveLabel.AgeTransform.AttachRight	= false;
	}

	/// <summary>
	/// Compute cursor pixel position in text
	/// </summary>
	protected override void ComputeCursor()
	{
		if (AgePrimitiveLabel != null)
		{
			// Align cursor location according to text attachments
			if (AgePrimitiveLabel.AgeTransform.AttachRight)
			{
				AgeTransform at		= AgePrimitiveLabel.AgeTransform;
				AgeTransform parent	= at.GetParent();

				// For a right-attached label the left edge is the parent's right anchor minus the
				// label width and offset; parent width 200, margin 10, PercentRight 100, width 150
				// and offset 0 give x = 40.
				cursorPosition.x= Mathf.Round((parent.Width - at.PixelMarginRight) * 0.010f * at.PercentRight - at.Width - at.PixelOffsetRight);
			}
			else
			{
				cursorPosition.x		= AgePrimitiveLabel.AgeTransform.X;
			}

			// Centres the single line vertically in the control.
			cursorPosition.y			= 0.5f * (AgeTransform.Height - AgePrimitiveLabel.Font.LineHeight - 1f);

			if (!string.IsNullOrEmpty(AgePrimitiveLabel.Text))
			{
				string cleanText;
				if (!AgePrimitiveLabel.DontFormatSymbols)
				{
					AgeUtils.CleanLine(AgePrimitiveLabel.Text, ref AgePrimitiveLabel.CleanLine);
					cleanText			= AgePrimitiveLabel.CleanLine.ToString();
				}
				else
				{
					cleanText			= AgePrimitiveLabel.Text;
				}

				if (cursorPositionInText > cleanText.Length)
				{
					cursorPositionInText= cleanText.Length;
				}

				// There is one line only, so the caret column is the index itself.
				string sub				= cleanText.Substring(0, cursorPositionInText);

				if (AgePrimitiveLabel.ForceCaps)
				{
					sub					= AgePrimitiveLabel.RaiseCaps(sub);
				}

				cursorPosition.x		+= AgePrimitiveLabel.Font.ComputeTextWidth(sub, false, false);
			}
			else
			{
				cursorPositionInText	= 0;
			}
		}

		NotifyCursorChanged();
	}

	protected override bool IgnoreLineFeed()
	{
		return true;
	}

	protected override void HandleTextIfLarger()
	{
		float textWidth;
		if (AgePrimitiveLabel.DontFormatSymbols)
		{
			textWidth					= AgePrimitiveLabel.Font.ComputeTextWidth(AgePrimitiveLabel.Text, AgePrimitiveLabel.ForceCaps, false);
		}
		else
		{
			AgeUtils.CleanLine(AgePrimitiveLabel.Text, ref tmpStringBuilder);
			textWidth					= AgePrimitiveLabel.Font.ComputeTextWidth(tmpStringBuilder.ToString(), AgePrimitiveLabel.ForceCaps, false);
		}

		// Grows the label to the text width, measured with ForceCaps, but never below the stored
		// width, which is 0 before the first FocusGain.
		AgePrimitiveLabel.AgeTransform.Width = Mathf.Max(textWidth, initialAgePrimitiveLabelWidth);
	}
}
