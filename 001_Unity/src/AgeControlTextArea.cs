/*
 * Implements an editable multi-line text control whose content lives in a child AgePrimitiveLabel
 * and whose caret is drawn by child objects that are told its pixel position. Key events move a
 * character index (cursorPositionInText), typed input is spliced into the label text at that
 * index, and each edit ends in ComputeCursor, which maps the index to a line, column and pixel
 * point and broadcasts it. Mouse clicks and vertical arrows work the other way, turning a pixel
 * point back into an index. Held navigation keys repeat through a coroutine, and edits, focus
 * changes and validation can forward the control's GameObject to a configured method via
 * SendMessage.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class AgeControlTextArea : AgeControl
{
	/// <summary>
	/// Seconds a Delete or arrow key must stay held before it starts repeating; after that it
	/// repeats every InputRepeatFrequency seconds, so a key held for one second gives the first
	/// action plus about (1 - 0.5) / 0.03 ≈ 16 repeats.
	/// </summary>
	public const float DelayBeforeInputRepeat	= 0.5f;
	public const float InputRepeatFrequency		= 0.03f;

	/// <summary>
	/// Zero or less, as with the default -1, turns the length limit in KeyInput off.
	/// </summary>
	public int TextMaxLength			= -1;
	/// <summary>
	/// When empty, any character is accepted; otherwise KeyInput removes every character of the
	/// text before the caret that is not listed here.
	/// </summary>
	public string ValidChars				= string.Empty;
	/// <summary>
	/// Characters treated as word boundaries by Control+arrow navigation and by the '\x7F'
	/// word-delete in KeyInput.
	/// </summary>
	public string WordSparators			= " ";

	/// <summary>
	/// Each callback group below fires only when both its method name and its target object are
	/// set, and it sends this control's GameObject as the argument.
	/// </summary>
	public string OnKeyDownMethod		= string.Empty;
	public GameObject OnKeyDownObject;
	public string OnKeyDownData			= string.Empty;

	public string OnChangeMethod		= string.Empty;
	public GameObject OnChangeObject;
	public string OnChangeData			= string.Empty;

	public string OnValidateMethod		= string.Empty;
	public GameObject OnValidateObject;
	public string OnValidateData		= string.Empty;

	public string OnGainFocusMethod		= string.Empty;
	public string OnGainFocusData		= string.Empty;
	public GameObject OnGainFocusObject;

	public string OnLoseFocusMethod		= string.Empty;
	public string OnLoseFocusData		= string.Empty;
	public GameObject OnLoseFocusObject;

	/// <summary>
	/// Pixel position of the caret, computed by ComputeCursor and sent to children as
	/// OnCursorPosition.
	/// </summary>
	protected Vector2 cursorPosition	= Vector2.zero;
	/// <summary>
	/// Character index of the caret in the label text; Int32.MaxValue means past the end, and
	/// ComputeCursor clamps it to the text length.
	/// </summary>
	protected int cursorPositionInText	= System.Int32.MaxValue;
	/// <summary>
	/// Line and column of the caret in the label's TextLines, derived from cursorPositionInText by
	/// ComputeCursor; NavigateUp and NavigateDown use the line index to stop at the first and last
	/// line.
	/// </summary>
	protected int cursorLineIndex;
	protected int cursorPositionInLine;

	/// <summary>
	/// Focus and hover flags passed to NotifyChange; On mirrors focus in this control.
	/// </summary>
	private AgeControl.AgeControlInteractionState interactionState = new AgeControl.AgeControlInteractionState();

	private string newText;

	/// <summary>
	/// Outside play mode the child label is looked up on every access; in play mode the reference
	/// cached in Awake is returned.
	/// </summary>
	public AgePrimitiveLabel AgePrimitiveLabel
	{
		get
		{
			if (!Application.isPlaying) return GetComponentInChildren<AgePrimitiveLabel>();
			return privateLabel;
		}
	}
	private AgePrimitiveLabel privateLabel;

	public AgeModifierCursor Cursor
	{
		get
		{
			if (!Application.isPlaying) return GetComponentInChildren<AgeModifierCursor>();
			return privateCursor;
		}
	}
	private AgeModifierCursor privateCursor;

	/// <summary>
	/// The setter only writes on a real change and does not notify; callers send NotifyChange
	/// themselves.
	/// </summary>
	public bool Focused
	{
		get
		{
			return interactionState.On;
		}
		private set
		{
			if (interactionState.On != value)
			{
				interactionState.On = value;
			}
		}
	}

	public bool Hovered
	{
		get
		{
			return interactionState.Hover;
		}
		private set
		{
			if (interactionState.Hover != value)
			{
				interactionState.Hover = value;
			}
		}
	}

	public override bool IsKeyExclusive
	{
		get
		{ return true; }
	}

	/// <summary>
	/// Only a real hover transition triggers NotifyChange, so repeated enter events do not notify
	/// again.
	/// </summary>
	public override void MouseEnter(Vector2 cursor)
	{
		if (!Hovered)
		{
			Hovered = true;
			NotifyChange(interactionState);
		}

		base.MouseEnter(cursor);
	}
	
	public override void MouseLeave(Vector2 cursor)
	{
		if (Hovered)
		{
			Hovered = false;
			NotifyChange(interactionState);
		}

		base.MouseLeave(cursor);
	}

	/// <summary>
	/// Delete and the arrows act once and then start the repeat coroutine, Home and End jump the
	/// caret, and Enter fires the validate callback. Afterwards the key goes to the key-down
	/// callback if one is set, otherwise to the base control.
	/// </summary>
	public override void KeyDown()
	{
		if (Input.GetKeyDown(KeyCode.Delete))
		{
			DeleteLastCharacter();

			// Stopping by name first keeps a single repeat loop alive, so switching from one held
			// key to another does not leave the first loop running.
			StopCoroutine("NavigationKeyPressedCoroutine");
			StartCoroutine("NavigationKeyPressedCoroutine", KeyCode.Delete);
		}
		else if (Input.GetKeyDown(KeyCode.LeftArrow))
		{
			NavigateLeft();

			StopCoroutine("NavigationKeyPressedCoroutine");
			StartCoroutine("NavigationKeyPressedCoroutine", KeyCode.LeftArrow);
		}
		else if (Input.GetKeyDown(KeyCode.RightArrow))
		{
			NavigateRight();

			StopCoroutine("NavigationKeyPressedCoroutine");
			StartCoroutine("NavigationKeyPressedCoroutine", KeyCode.RightArrow);
		}
		else if (Input.GetKeyDown(KeyCode.DownArrow))
		{
			NavigateDown();

			StopCoroutine("NavigationKeyPressedCoroutine");
			StartCoroutine("NavigationKeyPressedCoroutine", KeyCode.DownArrow);
		}
		else if (Input.GetKeyDown(KeyCode.UpArrow))
		{
			NavigateUp();

			StopCoroutine("NavigationKeyPressedCoroutine");
			StartCoroutine("NavigationKeyPressedCoroutine", KeyCode.UpArrow);
		}
		else if (Input.GetKeyDown(KeyCode.Home))
		{
			// Home goes to index 0 of the whole text, not of the current line; End likewise goes
			// to the full text length.
			cursorPositionInText = 0;
			ComputeCursor();
		}
		else if (Input.GetKeyDown(KeyCode.End))
		{
			cursorPositionInText = AgePrimitiveLabel.Text.Length;
			ComputeCursor();
		}
		else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
		{
			if (!string.IsNullOrEmpty(OnValidateMethod) && OnValidateObject != null)
			{
				// RequireReceiver makes Unity log an error when the target has no such method.
				OnValidateObject.SendMessage(OnValidateMethod, gameObject, SendMessageOptions.RequireReceiver);
			}
		}

		// When a key-down callback is set, base.KeyDown is skipped for every key, including those
		// handled above.
		if (OnKeyDownObject != null && !string.IsNullOrEmpty(OnKeyDownMethod))
		{
			OnKeyDownObject.SendMessage(OnKeyDownMethod, gameObject, SendMessageOptions.RequireReceiver);
		}
		else
		{
			base.KeyDown();
		}
	}

	/// <summary>
	/// Removes the character just after the caret, at index cursorPositionInText, then runs
	/// KeyInput so the edit goes through the same filtering, change callback and caret update as
	/// typed text; at the end of the text nothing is removed.
	/// </summary>
	void DeleteLastCharacter()
	{
		// Remove caracter
		if (cursorPositionInText < AgePrimitiveLabel.Text.Length)
		{
			AgePrimitiveLabel.Text = AgePrimitiveLabel.Text.Remove(cursorPositionInText, 1);
		}

		KeyInput();
	}

	/// <summary>
	/// Calls FocusLoss, so a reset also hides the caret and fires the lose-focus callback before
	/// clearing hover.
	/// </summary>
	private void OnResetInteraction()
	{
		FocusLoss();
		Hovered		= false;
		NotifyChange(interactionState);
	}

	/// <summary>
	/// Waits DelayBeforeInputRepeat, then repeats the key's action every InputRepeatFrequency
	/// seconds for as long as Input.GetKey reports the key held; releasing it ends the loop and the
	/// coroutine.
	/// </summary>
	IEnumerator NavigationKeyPressedCoroutine(KeyCode keyCode)
	{
		yield return new WaitForSeconds(AgeControlTextArea.DelayBeforeInputRepeat);

		while (Input.GetKey(keyCode))
		{
			if (keyCode == KeyCode.Delete)
			{
				DeleteLastCharacter();
			}
			else if (keyCode == KeyCode.LeftArrow)
			{
				NavigateLeft();
			}
			else if (keyCode == KeyCode.RightArrow)
			{
				NavigateRight();
			}
			else if (keyCode == KeyCode.UpArrow)
			{
				NavigateUp();
			}
			else if (keyCode == KeyCode.DownArrow)
			{
				NavigateDown();
			}

			yield return new WaitForSeconds(AgeControlTextArea.InputRepeatFrequency);
		}
	}

	/// <summary>
	/// With Control held the caret jumps to the start of the previous word, found by
	/// IndexOfLastWord on the text before the caret; otherwise it moves back one character, never
	/// below 0.
	/// </summary>
	private void NavigateLeft()
	{
		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
		{
			cursorPositionInText = IndexOfLastWord(AgePrimitiveLabel.Text.Substring(0, cursorPositionInText));
			ComputeCursor();
		}
		else if (cursorPositionInText > 0)
		{
			cursorPositionInText--;
			ComputeCursor();
		}
	}

	/// <summary>
	/// With Control held the offset from IndexOfNextWord on the text after the caret is added;
	/// otherwise the caret moves one character, never past the text length.
	/// </summary>
	private void NavigateRight()
	{
		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
		{
			cursorPositionInText += IndexOfNextWord(AgePrimitiveLabel.Text.Substring(cursorPositionInText));
			ComputeCursor();
		}
		else if (cursorPositionInText < AgePrimitiveLabel.Text.Length)
		{
			cursorPositionInText++;
			ComputeCursor();
		}
	}

	/// <summary>
	/// Moves up by hit-testing a point one LineHeight above the centre of the caret's rectangle, so
	/// the column is picked by pixel x rather than by character count; nothing happens on the first
	/// line or without a caret child.
	/// </summary>
	private void NavigateUp()
	{
		if (cursorLineIndex > 0 && Cursor != null)
		{
			Rect cursorGlobalPosition;
			Cursor.AgeTransform.ComputeGlobalPosition(out cursorGlobalPosition);

			Vector2 newPosition = new Vector2(cursorGlobalPosition.x + cursorGlobalPosition.width / 2f,
				cursorGlobalPosition.y + cursorGlobalPosition.height / 2f - AgePrimitiveLabel.Font.LineHeight);

			ComputeCursorFromPosition(newPosition);
		}
	}

	/// <summary>
	/// Mirror of NavigateUp using a point one LineHeight lower; it stops on the last entry of
	/// TextLines.
	/// </summary>
	private void NavigateDown()
	{
		if (cursorLineIndex < AgePrimitiveLabel.TextLines.Count - 1 && Cursor != null)
		{
			Rect cursorGlobalPosition;
			Cursor.AgeTransform.ComputeGlobalPosition(out cursorGlobalPosition);

			Vector2 newPosition = new Vector2(cursorGlobalPosition.x + cursorGlobalPosition.width / 2f,
				cursorGlobalPosition.y + cursorGlobalPosition.height / 2f + AgePrimitiveLabel.Font.LineHeight);

			ComputeCursorFromPosition(newPosition);
		}
	}

	/// <summary>
	/// Splits the label text at the caret: the part before it gets Input.inputString appended and
	/// is then filtered and trimmed, while the part after it is held aside unchanged and joined
	/// back at the end.
	/// </summary>
	public override void KeyInput()
	{
		if (AgePrimitiveLabel != null)
		{
			newText						= AgePrimitiveLabel.Text;
			string textAfterCursor		= string.Empty;

			// Text Insert
			if (cursorPositionInText >= newText.Length)
			{
				// With the caret at or past the end, the input is simply appended and
				// textAfterCursor stays empty.
				newText					+= Input.inputString;
			}
			else
			{
				newText					= AgePrimitiveLabel.Text.Substring(0, cursorPositionInText) + Input.inputString;
				textAfterCursor			= AgePrimitiveLabel.Text.Substring(cursorPositionInText);
			}

			// ShortCuts
			bool mustRecheck			= true;
			// Each pass handles the last control character found and repeats until a pass changes
			// nothing, so several backspaces arriving in one frame all apply.
			while (mustRecheck)
			{
				mustRecheck				= false;

				// Control-H
				int backspacePos		= newText.LastIndexOf('\b');
				// A backspace removes itself and the character before it; text "abc" with the
				// caret at 3 and input "\b" gives "abc\b", then "ab". A backspace at index 0 has
				// nothing before it and is only dropped.
				if (backspacePos > 0)
				{
					newText				= newText.Remove(backspacePos - 1, 2);
					mustRecheck			= true;
				}
				else if (backspacePos == 0)
				{
					newText				= newText.Remove(0, 1);
					mustRecheck			= true;
				}


				// Control-Backspace
				int deletePos			= newText.LastIndexOf('\x7F');
				// A '\x7F' cuts the text back to the start of the last word before it, found by
				// IndexOfLastWord; for example "foo bar\x7F" becomes "foo ".
				if (deletePos > 0)
				{
					newText				= newText.Remove(deletePos);
					int lastWordPos		= IndexOfLastWord(newText.Substring(0, deletePos));
					newText				= newText.Substring(0, lastWordPos) + newText.Substring(deletePos);
					mustRecheck			= true;
				}
				else if (deletePos == 0)
				{
					newText				= newText.Remove(0, 1);
					mustRecheck			= true;
				}

				// Only when a subclass returns true from IgnoreLineFeed are '\n' and '\r'
				// stripped, one of each per pass.
				if (IgnoreLineFeed())
				{
					int returnKeyPos	= newText.LastIndexOf('\n');
					if (returnKeyPos >= 0)
					{
						newText			= newText.Remove(returnKeyPos, 1);
						mustRecheck		= true;
					}

					returnKeyPos		= newText.LastIndexOf('\r');
					if (returnKeyPos >= 0)
					{
						newText			= newText.Remove(returnKeyPos, 1);
						mustRecheck		= true;
					}
				}
			}


			// Valid Cars Check
			if (!string.IsNullOrEmpty(ValidChars) && newText.Length > 0)
			{
				// Check entire text
				mustRecheck				= true;
				// After each removal the scan restarts at index 0, so every character not in
				// ValidChars goes; with ValidChars "0123456789", "a1b2" becomes "1b2" and then
				// "12".
				while (mustRecheck)
				{
					mustRecheck			= false;

					for (int i = 0; i < newText.Length; ++i)
					{
						bool isValid	= false;
						for (int j = 0; j < ValidChars.Length; ++j)
						{
							// accept input char
							if (newText[i] == ValidChars[j])
							{
								isValid	= true;
							}
						}

						if (!isValid)
						{
							// remove invalid char
							newText		= newText.Remove(i, 1);
							mustRecheck	= true;
							break;
						}
					}
				}
			}

			// Length Check
			if (TextMaxLength > 0 && (newText.Length + textAfterCursor.Length) > TextMaxLength)
			{
				// Only the new part is shortened, so the text after the caret survives; with a
				// limit of 5, newText "abcde" and textAfterCursor "f" give "abcd" + "f".
				newText					= newText.Substring(0, TextMaxLength - textAfterCursor.Length);
			}

			AgePrimitiveLabel.Text		= newText + textAfterCursor;
			HandleTextIfLarger();

			// The caret lands right after the inserted and filtered part, before the preserved
			// tail.
			cursorPositionInText		= newText.Length;

			if (AgePrimitiveLabel.Text != null && !string.IsNullOrEmpty(OnChangeMethod) && OnChangeObject != null)
			{
				OnChangeObject.SendMessage(OnChangeMethod, gameObject, SendMessageOptions.RequireReceiver);
			}

			// ComputeCursor reads TextLines, so it is called after ComputeText.
			AgePrimitiveLabel.ComputeText();
			ComputeCursor();
		}
	}

	public override void FocusGain()
	{
		base.FocusGain();

		Focused							= true;
		NotifyChange(interactionState);

		// Int32.MaxValue places the caret at the end of the text once ComputeCursor clamps it.
		cursorPositionInText			= System.Int32.MaxValue;
		ComputeCursor();
		ShowCursor(true);

		if (OnGainFocusObject && !string.IsNullOrEmpty(OnGainFocusMethod))
		{
			OnGainFocusObject.SendMessage(OnGainFocusMethod, gameObject, SendMessageOptions.RequireReceiver);
		}
	}

	public override void FocusLoss()
	{
		base.FocusLoss();

		Focused							= false;
		ShowCursor(false);
		NotifyChange(interactionState);

		if (OnLoseFocusObject && !string.IsNullOrEmpty(OnLoseFocusMethod))
		{
			OnLoseFocusObject.SendMessage(OnLoseFocusMethod, gameObject, SendMessageOptions.RequireReceiver);
		}
	}

	public override void MouseDown(AgeMouseEventData mouseEventData)
	{
		base.MouseDown(mouseEventData);

		// A click puts the caret at the clicked pixel through ComputeCursorFromPosition.
		ComputeCursorFromPosition(mouseEventData.Cursor);
	}

	public override void OnPositionRecomputed()
	{
		base.OnPositionRecomputed();
		// A layout change moves the label, so the caret's pixel position is computed again.
		ComputeCursor();
	}

	/// <summary>
	/// Replaces the whole text with no filtering, length limit or change callback, and puts the
	/// caret at the end.
	/// </summary>
	public void ReplaceInputText(string newText)
	{
		AgePrimitiveLabel.Text			= newText;
		cursorPositionInText			= AgePrimitiveLabel.Text.Length;
		ComputeCursor();
	}

	/// <summary>
	/// Returns the index where the last word starts, ignoring trailing separators; "hello wor "
	/// trims to "hello wor", scans back from index 8 until the character before pos is a space, and
	/// returns 6. Empty or all-separator text gives 0.
	/// </summary>
	protected int IndexOfLastWord(string text)
	{
		if (string.IsNullOrEmpty(text)) return 0;

		char[] wordSeparators			= WordSparators.ToCharArray();
		text							= text.TrimEnd(wordSeparators);
		if (text.Length == 0) return 0;

		int pos							= text.Length - 1;
		for (; pos > 0; pos--)
		{
			if (System.Linq.Enumerable.Contains(wordSeparators, text[pos - 1])) break;
		}
		return pos;
	}

	/// <summary>
	/// Returns the index just after the first separator once leading separators are trimmed; "foo
	/// bar" returns 4, the start of "bar", and "foo" with no separator returns its length, 3. Empty
	/// text gives 0.
	/// </summary>
	protected int IndexOfNextWord(string text)
	{
		if (string.IsNullOrEmpty(text)) return 0;

		char[] wordSeparators			= WordSparators.ToCharArray();
		text							= text.TrimStart(wordSeparators);

		int pos							= 1;
		for (; pos < text.Length; pos++)
		{
			if (System.Linq.Enumerable.Contains(wordSeparators, text[pos - 1])) break;
		}
		return pos;
	}

	/// <summary>
	/// Compute cursor pixel position in text
	/// </summary>
	protected virtual void ComputeCursor()
	{
		// Empty text or no lines puts the caret at the label's left margin and 4 above its top
		// margin; otherwise the index is clamped to the cleaned text length, mapped to a line and
		// column, and turned into pixels.
		if (AgePrimitiveLabel != null)
		{
			if (AgePrimitiveLabel.TextLines.Count == 0 || string.IsNullOrEmpty(AgePrimitiveLabel.Text))
			{
				if (string.IsNullOrEmpty(AgePrimitiveLabel.Text)) cursorPositionInText = 0;
				cursorPosition.x		= AgePrimitiveLabel.AgeTransform.PixelMarginLeft;
				cursorPosition.y		= AgePrimitiveLabel.AgeTransform.PixelMarginTop - 4f;
			}
			else
			{
				string cleanText;
				// Unless DontFormatSymbols is set, CleanLine yields the displayed characters, and
				// only those count toward the caret index.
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

				cursorLineIndex			= 0;

				int cursorTmpPos		= 0;
				for (int i = 0, count = AgePrimitiveLabel.TextLines.Count; i < count; i++)
				{
					AgeUtils.CleanLine(AgePrimitiveLabel.TextLines[i], ref AgePrimitiveLabel.CleanLine);
					cleanText			= AgePrimitiveLabel.CleanLine.ToString();

					int lastPos			= cursorTmpPos;
					cursorTmpPos		+= cleanText.Length;

					cursorLineIndex		= i;
					cursorPositionInLine= cursorPositionInText - lastPos;
					if (cursorPositionInText <= cursorTmpPos) break;
				}

				// Each line below the first moves the caret down by one LineHeight.
				cursorPosition.y		= AgePrimitiveLabel.AgeTransform.PixelMarginTop - 4f + cursorLineIndex * AgePrimitiveLabel.Font.LineHeight;

				AgeUtils.CleanLine(AgePrimitiveLabel.TextLines[cursorLineIndex], ref AgePrimitiveLabel.CleanLine);
				cleanText				= AgePrimitiveLabel.CleanLine.ToString();

				string sub					= string.Empty;
				// A column beyond the line's cleaned length is measured as the whole line.
				if (cursorPositionInLine > cleanText.Length)
				{
					sub						= cleanText.Substring(0, (int)Mathf.Clamp(cleanText.Length, 0f, float.PositiveInfinity));
				}
				else
				{
					sub						= cleanText.Substring(0, cursorPositionInLine);
				}

				// With ForceCaps the width is measured on the RaiseCaps result, matching the
				// label's caps mode.
				if (AgePrimitiveLabel.ForceCaps)
				{
					sub						= AgePrimitiveLabel.RaiseCaps(sub);
				}

				// x is the left margin plus the width of the line's characters before the caret.
				cursorPosition.x		= AgePrimitiveLabel.AgeTransform.PixelMarginLeft + AgePrimitiveLabel.Font.ComputeTextWidth(sub, false, false);
			}
		}

		NotifyCursorChanged();
	}

	/// <summary>
	/// This control keeps line breaks; a subclass returns true to have KeyInput strip them and to
	/// turn on width trimming in HandleTextIfLarger.
	/// </summary>
	protected virtual bool IgnoreLineFeed()
	{
		return false;
	}

	protected override void Awake()
	{
		base.Awake();

		// Caches the first label and caret found among the children for the play-mode branch of
		// the properties.
		privateLabel = GetComponentInChildren<AgePrimitiveLabel>();
		privateCursor = GetComponentInChildren<AgeModifierCursor>();
	}

	/// <summary>
	/// Sends OnCursorPosition to the children from AgeTransform.GetChildren in play mode and to
	/// each direct Transform child in edit mode; children without a handler are ignored.
	/// </summary>
	protected void NotifyCursorChanged()
	{
		if (Application.isPlaying)
		{
			var children = AgeTransform.GetChildren();
			for (int i = 0; i < children.Count; i++)
			{
				children[i].gameObject.SendMessage("OnCursorPosition", cursorPosition, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			foreach (Transform t in transform)
			{
				t.SendMessage("OnCursorPosition", cursorPosition, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Only acts when IgnoreLineFeed returns true and a font is present.
	/// </summary>
	protected virtual void HandleTextIfLarger()
	{
		if (IgnoreLineFeed() && AgePrimitiveLabel.Font != null)
		{
			float textWidth;
			if (AgePrimitiveLabel.DontFormatSymbols)
			{
				textWidth = AgePrimitiveLabel.Font.ComputeTextWidth(AgePrimitiveLabel.Text, false, false);
			}
			else
			{
				AgeUtils.CleanLine(AgePrimitiveLabel.Text, ref AgePrimitiveLabel.CleanLine);
				textWidth = AgePrimitiveLabel.Font.ComputeTextWidth(AgePrimitiveLabel.CleanLine.ToString(), false, false);
			}

			float maxWidth = AgePrimitiveLabel.AgeTransform.Width;
			// Drops one trailing character at a time and measures again until the text fits the
			// label's width or is empty.
			while (textWidth > maxWidth && AgePrimitiveLabel.Text.Length > 0)
			{
				AgePrimitiveLabel.Text = AgePrimitiveLabel.Text.Substring(0, AgePrimitiveLabel.Text.Length - 1);

				if (AgePrimitiveLabel.DontFormatSymbols)
				{
					textWidth = AgePrimitiveLabel.Font.ComputeTextWidth(AgePrimitiveLabel.Text, false, false);
				}
				else
				{
					AgeUtils.CleanLine(AgePrimitiveLabel.Text, ref AgePrimitiveLabel.CleanLine);
					textWidth = AgePrimitiveLabel.Font.ComputeTextWidth(AgePrimitiveLabel.CleanLine.ToString(), false, false);
				}
			}
		}
	}

	private void ComputeCursorFromPosition( Vector2 position )
	{
		Rect labelPosition;
		AgePrimitiveLabel.AgeTransform.ComputeGlobalPosition(out labelPosition);

		// Get line intersecting position
		int lineIndex		= Mathf.FloorToInt((position.y - labelPosition.y) / AgePrimitiveLabel.Font.LineHeight);
		if (lineIndex < AgePrimitiveLabel.TextLines.Count && lineIndex >= 0)
		{
			int posInline	= AgePrimitiveLabel.Font.GetCharIndexInLineAtPosition(AgePrimitiveLabel.TextLines[lineIndex], position.x - labelPosition.x, false);

			// Compute position in text
			cursorPositionInText			= 0;
			for (int l = 0, m = lineIndex; l < m; l++)
			{
				cursorPositionInText		+= AgePrimitiveLabel.TextLines[l].Length;
			}
			cursorPositionInText			+= posInline;
		}
		else if (lineIndex < 0)
		{
			cursorPositionInText			= 0;
		}
		else
		{
			cursorPositionInText			= AgePrimitiveLabel.Text.Length;
		}

		ComputeCursor();
	}

	/// <summary>
	/// Broadcasts OnShowCursor with the visibility flag, reaching the children the same way as
	/// NotifyCursorChanged.
	/// </summary>
	private void ShowCursor( bool visible )
	{
		if (Application.isPlaying)
		{
			var children = AgeTransform.GetChildren();
			for (int i = 0; i < children.Count; i++)
			{
				children[i].gameObject.SendMessage("OnShowCursor", visible, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			foreach (Transform t in transform)
			{
				t.SendMessage("OnShowCursor", visible, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
