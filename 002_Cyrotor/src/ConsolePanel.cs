/*
 * Shows a scrolling console of text lines and adds a line for each Diagnostics message that
 * carries the Stdout flag. OnLoad subscribes to Diagnostics.MessageLogged and OnUnload
 * unsubscribes, so messages only arrive between the two. AddLine creates or reuses a ConsoleLine,
 * sets its width, text and color, and then calls RefreshContent. RefreshContent stacks the lines
 * from the bottom of the container upward and updates the scroll view.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;

using UnityEngine;
#endregion

public class ConsolePanel : GuiPanel
{
	#region Constructors and Finalizer

	public ConsolePanel()
	{
	}

	#endregion
    #region Properties

    public virtual Color PlayerChatColor
    {
        get { return new Color(0.05f, 0.05f, 0.05f); }
    }

    public virtual Color AnnouncementColor
    {
        get { return new Color(0.25f, 0.25f, 0.25f); }
    }

    #endregion

    /// <summary>
    /// Sets the container height to the sum of the child heights, then places the children from the
    /// last to the first so the last child sits at the bottom. With three 20-pixel lines the height
    /// is 60 and the Y values are 40, 20 and 0. A child whose Y is below the viewport height gets
    /// StartNewMesh.
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();
        List<AgeTransform> lines = this.LinesContainer.GetChildren <AgeTransform>(true);
        this.LinesContainer.Height = lines.Sum(line => line.Height);
        float currentY = this.LinesContainer.Height;
        for (int index = lines.Count - 1; index >= 0; index--)
        {
            lines[index].Y = currentY - lines[index].Height;
            currentY -= lines[index].Height;
            if (lines[index].Y > this.LinesViewport.Height)
            {
                lines[index].StartNewMesh = true;
            }
        }

        // update scrollbar
        this.LinesScrollview.OnPositionRecomputed();
    }

    /// <summary>
    /// The line count stops growing once it is above MaxLines. At that point each line takes the
    /// next one's content, which drops the oldest text, and the last line object is reused for the
    /// new text. This caps the container at MaxLines + 1 lines.
    /// </summary>
    public ConsoleLine AddLine(string content, Color color)
    {
        List<ConsoleLine> lines = this.LinesContainer.GetChildren<ConsoleLine>(false);
        AgeTransform instance;
        ConsoleLine line;
        if (lines.Count > MaxLines)
        {
            // move contents
            for (int i = 0; i < lines.Count - 1; i++)
            {
                lines[i].CopyLine(lines[i + 1]);
            }

            // recycle the last
            line = lines[lines.Count - 1];
            instance = line.AgeTransform;
        }
        else
        {
            // Instanciate a new line
            instance = this.LinesContainer.InstanciateChild(this.ConsoleLinePrefab, "Line" + lines.Count.ToString("D3"));
            line = instance.GetComponent<ConsoleLine>();
        }

        // Set its value
        float width = this.LinesContainer.Width;
        // Height is reset to 0 before the new content is applied, so a recycled line does not keep
        // its old height.
        instance.Height = 0;
        // Width comes from the container's percent span, less its margins and offsets. For
        // example, width 400, margins 10 and 10, span 0 to 100 and no offsets give round(380 ×
        // 1.0) = 380.
        instance.Width = Mathf.Round((width - instance.PixelMarginLeft - instance.PixelMarginRight) * 0.01f * (instance.PercentRight - instance.PercentLeft) - instance.PixelOffsetRight - instance.PixelOffsetLeft);
        line.RefreshContent(content);
        line.AnimatedNewText();
        line.Content.TintColor = color;

        // and finally, refresh
        this.RefreshContent();
        // Lays the lines out again and then scrolls to the newest line at the bottom.
        this.LinesScrollview.ResetDown();
        return line;
    }

    public void Clear()
    {
        this.LinesContainer.DestroyAllChildren();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        // Each time the panel is shown, the input label is emptied and the lines are laid out
        // again.
        yield return base.OnShow(parameters);

        this.InputLabel.Text = string.Empty;
        this.RefreshContent();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        this.sessionService = Services.GetService<ISessionService>();
        Diagnostics.Assert(this.sessionService != null, "ISessionService is null.");

        Diagnostics.MessageLogged += this.Diagnostics_MessageLogged;

        // Init localized valid chars
        this.InputTextfield.ValidChars = AgeLocalizer.Instance.LocalizeString("%ConsoleValidChars");
    }

    protected override void OnUnload()
    {
        this.LinesContainer.DestroyAllChildren();

        Diagnostics.MessageLogged -= this.Diagnostics_MessageLogged;
        this.sessionService = null;

        base.OnUnload();
    }

    private void Diagnostics_MessageLogged(Diagnostics.LogMessage message)
    {
        // Messages are dropped while this component or its transform is disabled.
        if (!this.enabled || !this.AgeTransform.enabled)
        {
            return;
        }

        if ((message.Flags & Stdout.Flag) != 0 && !string.IsNullOrEmpty(message.Message))
        {
            AddLine(message.Message, AnnouncementColor);
        }
    }

    #region Fields
    /// <summary>
    /// Maps a chat prefix to a message type: the "/w" and "/e" prefixes and their long forms, with
    /// the empty key mapping to Player chat.
    /// </summary>
    protected readonly Dictionary<string, ChatMessageType> ColorizePolicy = new Dictionary<string, ChatMessageType> { 
        { "/w ", ChatMessageType.Whisper }, 
        { "/whisper ", ChatMessageType.Whisper }, 
        { "/e ", ChatMessageType.Empire }, 
        { "/empire ", ChatMessageType.Empire }, 
        { string.Empty, ChatMessageType.Player } };

    public const int MaxLines = 50;
    public const int MaxHistory = 20;

    public UnityEngine.Transform ConsoleLinePrefab;
    public AgeControlTextField InputTextfield;
    public AgePrimitiveLabel InputLabel;
    public AgeControlScrollView LinesScrollview;
    public AgeTransform LinesViewport;
    public AgeTransform LinesContainer;

    protected Cyrotor.Unity.Session.ISessionService sessionService;
    #endregion
    /// <summary>
    /// Names of the placeholder tokens used in chat message text.
    /// </summary>
    public static class ChatMessageVariable
    {
        #region Fields

        public static readonly Cyrotor.StaticString Time = "$Time";
        public static readonly Cyrotor.StaticString EmpireColor = "$EmpireColor";
        public static readonly Cyrotor.StaticString FromPlayer = "$FromPlayer";
        public static readonly Cyrotor.StaticString FromEmpire = "$FromEmpire";
        public static readonly Cyrotor.StaticString ToPlayer = "$ToPlayer";
        public static readonly Cyrotor.StaticString ToEmpire = "$ToEmpire";
        public static readonly Cyrotor.StaticString Text = "$Text";

        #endregion
    }
    }
