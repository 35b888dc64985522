/*
 * Shows a short warning message in a single shared panel and hides it three seconds later. A
 * repeated message that is still on screen is ignored; a new message replaces the text and
 * restarts the panel's modifiers if it is already visible.
 */
#region

using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

/// <summary>
/// This window is used to display a large and centered warning message.
/// </summary>
public class QuickWarningPanel : GuiPanel
{
    #region Public variables

    /// <summary>
    /// Warning text
    /// </summary>
    public AgePrimitiveLabel WarningLabel;

    #endregion

    #region Public Methods

    /// <summary>
    /// Show with message.
    /// </summary>
    public static void Show(string message)
    {
        IGuiService guiService = Services.GetService<IGuiService>();

        if (guiService != null)
        {
            QuickWarningPanel warning = guiService.GetGuiPanel<QuickWarningPanel>();

            if (warning != null)
            {
                // Returning here also skips starting another hide timer, so a repeated message
                // does not extend the display time.
                if (warning.IsVisible && (message == warning.WarningLabel.Text))
                {
                    return;
                }

                warning.WarningLabel.Text = message;

                if (warning.IsVisible)
                {
                    warning.AgeTransform.StartAllModifiers(true);
                }
                else
                {
                    warning.Show();
                }

                // A timer is started for every accepted message, including replacements while
                // visible.
                warning.StartCoroutine(warning.AutoHide());
            }
        }
    }

    #endregion

    private IEnumerator AutoHide()
    {
        yield return new WaitForSeconds(3);

        this.Hide(false);
    }
}
