/*
 * Resizes a button frame to fit its localized label plus the label's left and right pixel margins,
 * and in CENTER mode shifts it left by half its width.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;
public class ButtonAligner : MonoBehaviour
{
	public AgeTransform ButtonFrame;
	public AgePrimitiveLabel ButtonText;
	public ButtonAlignmentMode AlignmentMode;
	public void Align()
	{
		if (this.ButtonFrame != null && this.ButtonText != null && this.ButtonText.Font)
		{
			if (this.AlignmentMode == ButtonAlignmentMode.LEFT)
			{
				this.ButtonFrame.Width = this.ButtonText.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.ButtonText.Text), false, false) + this.ButtonText.AgeTransform.PixelMarginLeft + this.ButtonText.AgeTransform.PixelMarginRight;
				return;
			}
			if (this.AlignmentMode == ButtonAlignmentMode.CENTER)
			{
				this.ButtonFrame.Width = this.ButtonText.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.ButtonText.Text), false, false) + this.ButtonText.AgeTransform.PixelMarginLeft + this.ButtonText.AgeTransform.PixelMarginRight;
				// E.g. text 80 wide with margins of 10 and 10 gives width 100 and offset -50,
				// centring the frame on its anchor; other modes change nothing.
				this.ButtonFrame.PixelOffsetLeft = -0.5f * this.ButtonFrame.Width;
			}
		}
	}
}
