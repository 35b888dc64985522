/*
 * Displays a logged error message and its stack trace, and lets the player continue, quit the
 * application, or copy a report. Show fills the label-backed properties only while the panel is
 * hidden, so an error arriving while it is open is not shown. The copy handler builds a plain-text
 * report with the version appended and places it on the clipboard through a Unity TextEditor that
 * is created on first use.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework.Modding;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ErrorModalPanel : GuiModalPanel
{
    public AgePrimitiveLabel ErrorMessage;

    public AgeControlScrollView CallStackSW;

    public AgePrimitiveLabel CallStack;

    public AgeControlButton ContinueButton;

    public AgeControlButton ExitButton;

    private string stackTrace;

    private string message;

    private TextEditor textEditor;

    /// <summary>
    /// The setter keeps the stored text and the on-screen label in step.
    /// </summary>
    private string Message
    {
        get
        {
            return this.message;
        }

        set
        {
            this.message = value;
            this.ErrorMessage.Text = value;
        }
    }

    private string StackTrace
    {
        get
        {
            return this.stackTrace;
        }

        set
        {
            this.stackTrace = value;
            this.CallStack.Text = value;
            // Each new trace scrolls the view back to the top.
            this.CallStackSW.ResetUp();
        }
    }

    private TextEditor TextEditor
    {
        get
        {
            // The editor is created on first use and serves only as a clipboard helper.
            if (this.textEditor == null)
            {
                this.textEditor = new TextEditor();
                this.textEditor.text = string.Empty;
            }
            return this.textEditor;
        }
    }

    public void Show(string logMessage, string stackTrace, LogType logType)
    {
        if (!this.IsVisible)
        {
            this.Message = logMessage;
            this.StackTrace = stackTrace;
            this.Show(new object[0]);
        }
    }

    public void OnContinueCB(GameObject obj)
    {
        this.Hide(false);
    }

    public void OnCopyToClipBoardCB(GameObject obj)
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append(this.Message);
        stringBuilder.Append("\n");
        // An 80-dash line separates the message, the trace and the version.
        stringBuilder.Append(new string('-', 80));
        stringBuilder.Append("\n");
        stringBuilder.Append(this.StackTrace);
        stringBuilder.Append("\n");
        stringBuilder.Append(new string('-', 80));
        stringBuilder.Append("\n");
        stringBuilder.Append(Cyrotor.Unity.Framework.Application.Version.ToString());
        // Every line break, including those inside the message and the trace, becomes CRLF.
        stringBuilder.Replace("\n", "\r\n");
        this.TextEditor.text = stringBuilder.ToString();
        // Selecting all before Copy makes the whole report go to the system clipboard.
        this.TextEditor.SelectAll();
        this.TextEditor.Copy();
    }
    
    public void OnQuitCB(GameObject obj)
    {
        Cyrotor.Unity.Framework.Application.Quit();
    }
}
