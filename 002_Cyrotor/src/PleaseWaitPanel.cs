/*
 * Shows a modal wait message that ignores cancel requests, publishes itself as Instance in Awake,
 * and resizes and centres its box around the message before showing.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PleaseWaitPanel : GuiModalPanel
{
    public static PleaseWaitPanel Instance { get; private set; }

    /// <summary>
    /// Returns true without calling the base, so cancel input is treated as handled and the panel
    /// stays open.
    /// </summary>
    public override bool HandleCancelRequest()
    {
        return true;
    }

    public void Show(string message)
    {
        if (!string.IsNullOrEmpty(message))
        {
            this.MessageLabel.Text = message;
            this.MessageLabel.ComputeText();
        }
        if (this.mainPanelTransform != null && this.WidthShape != null)
        {
            this.WidthShape.Width = PleaseWaitPanel.StandardWidth;
            this.mainPanelTransform.Height = PleaseWaitPanel.StandardHeight;
            if (this.MessageLabel != null)
            {
                // Uses one line more than the text needs. With 3 lines of height 20, the message
                // needs 80, which is more than half of 150, so the height becomes 160. With 2
                // lines it needs 60, and the height stays 150.
                float messageHeight = (this.MessageLabel.TextLines.Count + 1) * this.MessageLabel.Font.LineHeight;
                if (messageHeight > this.mainPanelTransform.Height * 0.5f)
                {
                    this.mainPanelTransform.Height = 2f * messageHeight;
                }
            }
            // Negative half-size offsets centre the box on its anchor.
            this.WidthShape.PixelOffsetLeft = -this.WidthShape.Width * 0.5f;
            this.mainPanelTransform.PixelOffsetTop = -this.mainPanelTransform.Height * 0.5f;
        }
        base.Show(new object[0]);
    }

    protected override void Awake()
    {
        base.Awake();
        PleaseWaitPanel.Instance = this;
    }

    public const float WideWidth = 800f;

    public const float StandardWidth = 600f;

    public const float TallHeight = 600f;

    public const float StandardHeight = 150f;

    public const float Margin = 2f;

    public AgePrimitiveLabel MessageLabel;

    public AgeTransform WidthShape;
}
