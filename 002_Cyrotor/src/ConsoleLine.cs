/*
 * Shows one console text line. RefreshContent sets the text, sizes the line to fit it and times
 * the typewriter effect, and the other methods start or reset the fade and the background.
 * CopyLine moves the text and any running fade from another line onto this one.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ConsoleLine : MonoBehaviour
{
    /// <summary>
    /// Characters revealed per unit of time by the typewriter; RefreshContent divides by the same
    /// 150 literal.
    /// </summary>
    public const float CharDisplaySpeed = 150f;

    public AgeTransform AgeTransform;

    public AgeModifierAlpha AlphaModifier;

    public AgeTransform Background;

    public AgePrimitiveLabel Content;

    public AgeModifierTypewriter ContentModifier;

    public ConsoleLine()
    {
    }

    public void RefreshContent(string content)
    {
        if (this.Content != null)
        {
            // The label's height is zeroed before the text is forced, and the line then takes
            // whatever height the label holds afterwards.
            this.Content.AgeTransform.Height = 0f;
            this.Content.ForceText(content);
            this.AgeTransform.Height = this.Content.AgeTransform.Height;
        }
        if (this.ContentModifier != null && !string.IsNullOrEmpty(content))
        {
            if (string.IsNullOrEmpty(content))
            {
                this.ContentModifier.Duration = 0f;
            }
            else if (content.Length <= 100)
            {
                this.ContentModifier.Duration = content.Length / 150f;
            }
            else
            {
                this.ContentModifier.Duration = 0f;
            }
        }
    }

    public void AnimatedNewText()
    {
        if (this.ContentModifier != null)
        {
            this.ContentModifier.StartAnimation();
        }
    }

    public void ShowAndFade()
    {
        if (this.AgeTransform != null)
        {
            // ShowAndFade starts the line fully transparent and lets the alpha modifier animate
            // it, with the background shown.
            this.AgeTransform.Alpha = 0f;
        }
        if (this.AlphaModifier != null)
        {
            this.AlphaModifier.StartAnimation();
        }
        if (this.Background != null)
        {
            this.Background.Visible = true;
        }
    }

    public void ResetNonDiscreet()
    {
        if (this.AlphaModifier != null)
        {
            this.AlphaModifier.Reset();
        }
        if (this.AgeTransform != null)
        {
            this.AgeTransform.Alpha = 1f;
        }
        if (this.Background != null)
        {
            this.Background.Visible = false;
        }
    }

    public void ResetDiscreet()
    {
        if (this.AlphaModifier != null)
        {
            this.AlphaModifier.Reset();
        }
        if (this.AgeTransform != null)
        {
            this.AgeTransform.Alpha = 0f;
        }
        if (this.Background != null)
        {
            this.Background.Visible = true;
        }
    }

    public void CopyLine(ConsoleLine consoleLine)
    {
        this.RefreshContent(consoleLine.Content.Text);
        // Only a running fade is transferred: this line starts its own, sets it to the source's
        // elapsed time, and the source's modifier is reset.
        if (consoleLine.AgeTransform.ModifiersRunning)
        {
            this.AlphaModifier.StartAnimation();
            this.AlphaModifier.CurrentTime = consoleLine.AlphaModifier.CurrentTime;
            consoleLine.AlphaModifier.Reset();
        }
    }
}
