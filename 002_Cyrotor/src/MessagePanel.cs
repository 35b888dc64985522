/*
 * Shows a single modal dialog with a message and one or two buttons, and reports the button chosen
 * through a callback. Every Show overload leads into the five-argument Show. It stores the button
 * set and handler, fills button slot 0 and, if needed, slot 1 from the caller's buttons or the
 * defaults built in Start, then opens the panel and sets text, tint and height. ShowWithTimeout
 * also starts the RefreshTimeout coroutine, which rewrites the label each second and finishes
 * through the second-button callback. Both button callbacks and HandleCancelRequest turn the
 * stored button set into a result, stop any countdown and hide the panel.
 */
using System;
using System.Collections;

using UnityEngine;

using Cyrotor;

public class MessagePanel : GuiModalPanel
{
	/// <summary>
	/// Assigned in Awake, so the most recently awakened panel is the one referenced.
	/// </summary>
	public static MessagePanel Instance { get; private set; }

	public const float WideWidth = 800f;
    public const float TallHeight = 600f;
	/// <summary>
	/// Base panel height before upscaling; OnLoad and ScalePanelForTextContent multiply it by the
	/// current upscale factor, and the panel only grows past that for tall text.
	/// </summary>
	public const float StandardHeight = 150f;
	public const float Margin = 2f;

	#region Custom variables
    [System.Serializable]
    public class MessagePanelButtonProperties
    {
        public AgeControlButton Button;
        public AgePrimitiveLabel Label;
        public AgePrimitiveImage Image;
    }
    
    [System.Serializable]
    public class MessagePanelButtonsProperties
    {
        /// <summary>
        /// Slot 0 holds the first button (Ok, Retry or Yes) and slot 1 the second (Cancel or No);
        /// Show reads slots 0 and 1 directly, so the array needs at least two entries.
        /// </summary>
        public MessagePanelButtonProperties[] ButtonProperties = new MessagePanelButtonProperties[2];
    }

	[System.Serializable]
	public class MessagePanelBackgroundProperties
	{
		public AgeTransform Backdrop;
		public AgePrimitiveImage TypeBackground;
		/// <summary>
		/// Indexed by the integer value of MessagePanelType in SetContent; a type at or past the
		/// array length leaves the tint as it was.
		/// </summary>
		public Color[] TypeColors;
	}
    
    [System.Serializable]
    public class MessagePanelTextProperties
    {
        public AgeTransform TitleGroup;
        public AgePrimitiveLabel Label;
    }
    
    [System.Serializable]
    public class MessagePanelInputProperties
    {
        public AgeControlTextField TextField;
    }

	public MessagePanelBackgroundProperties ShapeProperties;
	public MessagePanelTextProperties       TextProperties;
	public MessagePanelInputProperties      InputProperties;
	public MessagePanelButtonsProperties    ButtonsProperties;

	public Texture2D DefaultOkTexture;
	public Texture2D DefaultCancelTexture;
	#endregion

	#region Private/Protected variables
	/// <summary>
	/// These defaults are only filled in once Start has completed; ShowButton falls back to them
	/// when the caller supplies no button for a slot.
	/// </summary>
	private MessagePanelButton defaultCancelButton;
	private MessagePanelButton defaultNoButton;
	private MessagePanelButton defaultOkButton;
	private MessagePanelButton defaultRetryButton;
	private MessagePanelButton defaultYesButton;

	/// <summary>
	/// Kept from the last Show so the button callbacks and HandleCancelRequest know which result to
	/// report.
	/// </summary>
	private MessagePanelButtons ActiveButtons { get; set; }
	private EventHandler ActiveEventHandler { get; set; }

	// Used to not generate garbage on MessagePanel.Show()
	private string temp = string.Empty;
    #endregion

	#region Public methods
	/// <summary>
	/// Cancel presses whichever button dismisses the dialog: slot 0 when Ok is the only button,
	/// otherwise slot 1. Returns true in every case.
	/// </summary>
	public override bool HandleCancelRequest()
    {
        switch (this.ActiveButtons)
        {
        case MessagePanelButtons.Ok:
            this.OnButton1CB(null);
            break;
        case MessagePanelButtons.OkCancel:
        case MessagePanelButtons.RetryCancel:
        case MessagePanelButtons.YesNo:
            this.OnButton2CB(null);
            break;
        }
		return true;
    }

    /// <summary>
    /// Uses an empty caption and a single Ok button.
    /// </summary>
    public void Show(string message, EventHandler eventHandler, MessagePanelType type)
    {
        this.Show(message, string.Empty, MessagePanelButtons.Ok, eventHandler, type);
    }

	public void Show(string message, string caption, EventHandler eventHandler, MessagePanelType type)
	{
		this.Show(message, caption, MessagePanelButtons.Ok, eventHandler, type);
    }

    /// <summary>
    /// Caller buttons replace the defaults position by position, so YesNo with one supplied button
    /// replaces Yes and keeps the default No.
    /// </summary>
    public void Show(string message, string caption, MessagePanelButtons buttons, EventHandler eventHandler, MessagePanelType type = MessagePanelType.INFORMATIVE, params MessagePanelButton[] messagePanelButtons)
    {
        this.ActiveButtons = buttons;
        this.ActiveEventHandler = eventHandler;

        // Every slot is hidden first, so a second button left from an earlier two-button dialog
        // does not stay visible under an Ok dialog.
        for (int index = 0; index < this.ButtonsProperties.ButtonProperties.Length; index++)
        {
            if (this.ButtonsProperties.ButtonProperties[index].Button != null)
            {
                this.ButtonsProperties.ButtonProperties[index].Button.AgeTransform.Visible = false;
            }
        }

        switch (buttons)
        {
        case MessagePanelButtons.Ok:
            this.ShowButton(0, messagePanelButtons, this.defaultOkButton);
            break;
        case MessagePanelButtons.OkCancel:
            this.ShowButton(0, messagePanelButtons, this.defaultOkButton);
            this.ShowButton(1, messagePanelButtons, this.defaultCancelButton);
            break;
        case MessagePanelButtons.RetryCancel:
            this.ShowButton(0, messagePanelButtons, this.defaultRetryButton);
            this.ShowButton(1, messagePanelButtons, this.defaultCancelButton);
            break;
        case MessagePanelButtons.YesNo:
            this.ShowButton(0, messagePanelButtons, this.defaultYesButton);
            this.ShowButton(1, messagePanelButtons, this.defaultNoButton);
            break;
        }
        
        // With two buttons, slot 0 sits at its left edge. With one, it is anchored at 50 percent
        // and shifted left by half its width, so a 200-pixel button gets an offset of -100 and is
        // centred.
        if (this.ButtonsProperties.ButtonProperties[1].Button.AgeTransform.Visible)
        {
            this.ButtonsProperties.ButtonProperties[0].Button.AgeTransform.PercentLeft = 0f;
            this.ButtonsProperties.ButtonProperties[0].Button.AgeTransform.PixelOffsetLeft = 0f;
        }
        else
        {
            this.ButtonsProperties.ButtonProperties[0].Button.AgeTransform.PercentLeft = 50f;
            this.ButtonsProperties.ButtonProperties[0].Button.AgeTransform.PixelOffsetLeft =
                -0.5f * this.ButtonsProperties.ButtonProperties[0].Button.AgeTransform.Width;
        }

        // Opening the panel comes first, because the overridden Show stops any countdown and hides
        // a dialog that is still open before the new content is set.
        this.Show();
        this.ShowInput(false);
        this.SetContent(message, caption, type);
    }

	public void ShowWithTimeout(string message, EventHandler eventHandler, MessagePanelType type, int timeout)
    {
        this.ShowWithTimeout(message, string.Empty, MessagePanelButtons.Ok, eventHandler, type, timeout);
    }

	public void ShowWithTimeout(string message, string caption, EventHandler eventHandler, MessagePanelType type, int timeout)
    {
        this.ShowWithTimeout(message, caption, MessagePanelButtons.Ok, eventHandler, type, timeout);
    }

    public void ShowWithTimeout(string message, string caption, MessagePanelButtons buttons, EventHandler eventHandler, MessagePanelType type, int timeout, params MessagePanelButton[] messagePanelButtons)
    {
        // This must run before StartCoroutine, since Show stops RefreshTimeout and would end the
        // new countdown if it were already started.
        this.Show(message, caption, buttons, eventHandler, type, messagePanelButtons);

        // Started by name so that the StopCoroutine calls with the same string in Show and the
        // callbacks can end it.
        const string corouName = "RefreshTimeout";
        var tinfo = new TimeoutInfo()
        {
            Duration = timeout,
			Message = message,
            Caption = caption,
        };
        // Timeout is counted in seconds, because each loop step in RefreshTimeout waits one
        // second.
        base.StartCoroutine(corouName, tinfo);
    }
    #endregion
	
	#region UI Event listeners
	/// <summary>
	/// The first button reports Ok for Ok and OkCancel, Retry for RetryCancel and Yes for YesNo.
	/// The handler runs before the panel hides. Stopping the countdown keeps it from closing the
	/// panel again later.
	/// </summary>
	private void OnButton1CB(GameObject obj)
	{
		if (this.ActiveEventHandler != null)
		{
            switch (this.ActiveButtons)
			{
            case MessagePanelButtons.Ok:
			case MessagePanelButtons.OkCancel:
				this.ActiveEventHandler(this, new MessagePanelResultEventArgs(MessagePanelResult.Ok));
				break;

            case MessagePanelButtons.RetryCancel:
				this.ActiveEventHandler(this, new MessagePanelResultEventArgs(MessagePanelResult.Retry));
				break;

			case MessagePanelButtons.YesNo:
				this.ActiveEventHandler(this, new MessagePanelResultEventArgs(MessagePanelResult.Yes));
				break;
			}
		}

        base.StopCoroutine("RefreshTimeout");
		this.Hide(false);
	}

	/// <summary>
	/// The second button reports Cancel or No. For an Ok dialog nothing is reported, so a timed-out
	/// Ok dialog closes without calling the handler.
	/// </summary>
	private void OnButton2CB(GameObject obj)
	{
		if (this.ActiveEventHandler != null)
		{
            switch (this.ActiveButtons)
			{
			case MessagePanelButtons.OkCancel:
			case MessagePanelButtons.RetryCancel:
				this.ActiveEventHandler(this, new MessagePanelResultEventArgs(MessagePanelResult.Cancel));
				break;

			case MessagePanelButtons.YesNo:
				this.ActiveEventHandler(this, new MessagePanelResultEventArgs(MessagePanelResult.No));
				break;
			}
		}

        base.StopCoroutine("RefreshTimeout");
		this.Hide(false);
	}

	#endregion

	#region Coroutines
	/// <summary>
	/// Bundles the arguments, since a coroutine started by name receives only one object parameter.
	/// </summary>
	private class TimeoutInfo
	{
		public int Duration;
		public string Message;
        public string Caption;
	}

    /// <summary>
    /// Counts down from Duration. A duration of 3 shows 3, 2 and 1 about a second apart, then
    /// closes through OnButton2CB. A duration of 0 or less closes at once without waiting.
    /// </summary>
    private IEnumerator RefreshTimeout(object timeoutInfoObject)
    {
        TimeoutInfo timeoutInfo = timeoutInfoObject as TimeoutInfo;

        int secondsLeft = timeoutInfo.Duration;
        
        // The label height is reset the same way SetContent resets it before new text, so the
        // first tick sizes the panel from the countdown text.
        TextProperties.Label.AgeTransform.Height = 0f;
        TextProperties.Label.Text = string.Empty;

        while (secondsLeft > 0)
        {
            // The message is localized again on each tick and $SecondsCount is replaced with the
            // seconds left, so the caller passes the unlocalized text that holds that placeholder.
            TextProperties.Label.Text = AgeLocalizer.Instance.LocalizeString(timeoutInfo.Message)
                .Replace("$SecondsCount", secondsLeft.ToString());
            this.ScalePanelForTextContent();

            // WaitForSeconds uses scaled time, so the countdown follows Time.timeScale.
            yield return new UnityEngine.WaitForSeconds(1f);
            secondsLeft--;
        }

        this.OnButton2CB(null);
    }
    #endregion

	#region Protected methods
	protected override void Awake()
    {
        base.Awake();

        MessagePanel.Instance = this;
    }

    protected override IEnumerator OnLoad()
    {
        // Gives the panel its upscaled standard height before any content is set.
        this.mainPanelTransform.Height = MessagePanel.StandardHeight * AgeUtils.CurrentUpscaleFactor();
        this.mainPanelTransform.ComputeExtents(Rect.MinMaxRect(0f, 0f, 0f, 0f));

		yield return base.OnLoad();
	}

    /// <summary>
    /// Reopening while visible hides the current dialog first, so a new message replaces the old
    /// one instead of stacking on it.
    /// </summary>
    public override void Show(params object[] parameters)
    {
        // Any running countdown belongs to the previous dialog and must not close this one.
        base.StopCoroutine("RefreshTimeout");

        if (base.IsVisible)
        {
            this.Hide(true);
        }

        base.Show(parameters);
    }

	protected override IEnumerator Start()
	{
        yield return base.Start();

        // Cancel and No share the cancel texture; Ok, Retry and Yes share the ok texture.
        this.defaultCancelButton = new MessagePanelButton("%MessagePanel_Cancel", this.DefaultCancelTexture);
		this.defaultNoButton = new MessagePanelButton("%MessagePanel_No", this.DefaultCancelTexture);
        this.defaultOkButton = new MessagePanelButton("%MessagePanel_Ok", this.DefaultOkTexture);
        this.defaultRetryButton = new MessagePanelButton("%MessagePanel_Retry", this.DefaultOkTexture);
        this.defaultYesButton = new MessagePanelButton("%MessagePanel_Yes", this.DefaultOkTexture);
    }
	#endregion

	#region Private methods
	/// <summary>
	/// The height becomes the larger of StandardHeight times the upscale factor and the label's top
	/// margin, height and bottom margin plus the title group's bottom margin. With factor 1,
	/// margins 10, 10 and 5 and a 200-pixel label, 225 replaces 150. The panel and backdrop are
	/// then offset up by half that height to stay vertically centred.
	/// </summary>
	private void ScalePanelForTextContent()
    {
        if (this.mainPanelTransform != null)
        {
            this.mainPanelTransform.Height = MessagePanel.StandardHeight * AgeUtils.CurrentUpscaleFactor();

            if (this.TextProperties.Label != null)
            {
                var tlage = this.TextProperties.Label.AgeTransform;
                float descriptionGroupHeight = tlage.PixelMarginTop
                                               + tlage.Height
                                               + tlage.PixelMarginBottom
                                               + this.TextProperties.TitleGroup.PixelMarginBottom;
                if (descriptionGroupHeight > this.mainPanelTransform.Height)
                    this.mainPanelTransform.Height = descriptionGroupHeight;
            }

            this.mainPanelTransform.PixelOffsetTop = -this.mainPanelTransform.Height * 0.5f;

            this.ShapeProperties.Backdrop.Height = this.mainPanelTransform.Height;
            this.ShapeProperties.Backdrop.PixelOffsetTop = -this.mainPanelTransform.Height * 0.5f;
        }
    }

    private void SetContent(string message, string caption, MessagePanelType type)
    {
        // The cast is bounds-checked against TypeColors before indexing.
        if (this.ShapeProperties.TypeBackground != null && (int)type < this.ShapeProperties.TypeColors.Length)
        {
            this.ShapeProperties.TypeBackground.TintColor = this.ShapeProperties.TypeColors[(int)type];
        }

		// don't use ternary conditional, inline if-statements are highly evil when unity is checking object existence
		if (this.TextProperties.Label != null && this.TextProperties.Label != null && !string.IsNullOrEmpty(message))
		{
			// A null or empty message skips this block and leaves the label's previous text in
			// place.
			this.TextProperties.Label.AgeTransform.Height = 0f;
			this.TextProperties.Label.ForceText(message);
		}

        this.ScalePanelForTextContent();
    }
	
	private void ShowInput(bool visible)
	{
        this.TextProperties.Label.Alignement = visible ? AgeTextAnchor.MiddleCenter : AgeTextAnchor.MiddleLeft;
        this.InputProperties.TextField.AgeTransform.Visible = visible;
	}

    /// <summary>
    /// Uses the caller's button at this index when the array is long enough, otherwise the default.
    /// An index past the configured slots is ignored. The button's width is set to the label's left
    /// margin plus the width of its first text line, so a 20-pixel margin and 80 pixels of text
    /// give a 100-pixel button.
    /// </summary>
    private void ShowButton(int button, MessagePanelButton[] buttons, MessagePanelButton defaultButton)
    {
        var messagePanelButton = defaultButton;
        if (button < buttons.Length)
        {
            messagePanelButton = buttons[button];
        }

        if (button < this.ButtonsProperties.ButtonProperties.Length)
        {
            var buttonProp = this.ButtonsProperties.ButtonProperties[button];
            if (buttonProp.Button != null)
	        {
                buttonProp.Button.AgeTransform.Visible = true;
                if (buttonProp.Label != null)
                {
                    buttonProp.Label.Text = messagePanelButton.Text;
                    buttonProp.Label.ComputeText();
                    if (buttonProp.Label.TextLines.Count > 0)
                    {
                        this.temp = buttonProp.Label.TextLines[0];
                        buttonProp.Button.AgeTransform.Width = buttonProp.Label.AgeTransform.PixelMarginLeft
                                                               + buttonProp.Label.Font.ComputeTextWidth(this.temp, false, false);
                    }
                }

                if (buttonProp.Image != null)
                {
                    buttonProp.Image.Image = messagePanelButton.Image;
                }
	        }
        }
    }
	#endregion

	/// <summary>
	/// Receives the panel as sender and the chosen result.
	/// </summary>
	public delegate void EventHandler(object sender, MessagePanelResultEventArgs e);
}
