/*
 * Runs the in-game chat and command console in one of two modes: a discreet mode, with no input
 * line, a transparent background and lines that fade, and a full mode, with a focused input line
 * and a scroll view that takes the mouse. OnLoad gets the command and key-mapping services, and
 * OnLoadGame subscribes to the session's game client, so chat messages and command output both
 * arrive as lines through AddLine. Chat messages are shaped by a localized format key whose
 * placeholders are then filled in. Validated input is tried as a command first and otherwise sent
 * as global chat. Each validated input is kept in a history of at most 20 entries, browsed with
 * the history keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Messaging;
using UnityEngine;

public class InGameConsolePanel : ConsolePanel
{
	/// <summary>
	/// RefreshContent sets its alpha to 0 in discreet mode and to 1 in full mode, and leaves its
	/// RGB unchanged.
	/// </summary>
	public AgePrimitiveImage BackgroundImage;

	public AgeTransform AlphaMask;

	/// <summary>
	/// The other party of the latest player-to-player message, whichever side the local player was
	/// on. The whisper key uses it to prefill "/w name ".
	/// </summary>
	private Player lastPlayer;

	/// <summary>
	/// The other empire of the latest empire message. Ctrl+E uses it to prefill "/e name ".
	/// </summary>
	private Empire lastEmpire;

	/// <summary>
	/// Remembers the message type whose colour was last applied to the input, so ColorizeInput only
	/// sets the tint again when the matched prefix changes.
	/// </summary>
	private ChatMessageType lastColorizeMessageType;

	/// <summary>
	/// Index into previousCommands. After each validation it equals Count, one past the newest
	/// entry, so the first history-up shows the newest command.
	/// </summary>
	private int carret;

	private List<string> previousCommands;

	private ICommandService commandService;

	private IKeyMappingService keyMappingService;

	private GameClient gameClient;

	private bool isDiscreet;

	/// <summary>
	/// The setter does nothing if the mode is unchanged. Otherwise it toggles scroll-view input,
	/// the scrollbar and the mask, and resets each line to the new mode.
	/// </summary>
	public bool IsDiscreet
	{
		get
		{
			return isDiscreet;
		}
		set
		{
			if (isDiscreet != value)
			{
				isDiscreet = value;
				LinesScrollview.AgeTransform.CoversMouse = !isDiscreet;
				LinesScrollview.AgeTransform.GrabsWheel = !isDiscreet;
				LinesScrollview.AgeTransform.Enable = !isDiscreet;
				LinesScrollview.VerticalScrollBar.AgeTransform.Visible = !isDiscreet;
				AlphaMask.Visible = !isDiscreet;
				for (int i = 0; i < LinesContainer.GetChildren().Count; i++)
				{
					// Expects every child of LinesContainer to carry a ConsoleLine component.
					ConsoleLine consoleLine = LinesContainer.GetChildren()[i].GetComponent<ConsoleLine>();
					if (isDiscreet)
					{
						consoleLine.ResetDiscreet();
					}
					else
					{
						consoleLine.ResetNonDiscreet();
					}
				}
				if (!isDiscreet)
				{
					AlphaMask.Position = base.AgeTransform.Position;
					GetFocus();
					// The scroll view is reset to the bottom now and again one frame later through
					// DelayedScrollViewResetDown.
					LinesScrollview.ResetDown();
					StartCoroutine("DelayedScrollViewResetDown");
				}
				else if (AgeManager.Instance.FocusedControl == InputTextfield)
				{
					AgeManager.Instance.FocusedControl = null;
				}
				if (base.IsVisible)
				{
					RefreshContent();
				}
			}
		}
	}

	public override Color PlayerChatColor
	{
		get
		{
			return new Color(1f, 1f, 1f);
		}
	}

	public override Color AnnouncementColor
	{
		get
		{
			return new Color(0.75f, 0.75f, 0.75f);
		}
	}

	/// <summary>
	/// Moves the Output subscription from the old service to the new one. Assigning null, as
	/// OnUnload does, only unsubscribes.
	/// </summary>
	public ICommandService CommandService
	{
		get
		{
			return commandService;
		}
		set
		{
			if (commandService != null)
			{
				commandService.Output -= CommandService_Output;
			}
			commandService = value;
			if (commandService != null)
			{
				commandService.Output += CommandService_Output;
			}
		}
	}

	/// <summary>
	/// Moves the chat subscription the same way. OnUnloadGame assigns null to unhook it.
	/// </summary>
	private GameClient GameClient
	{
		get
		{
			return gameClient;
		}
		set
		{
			if (this.gameClient != null)
			{
				this.gameClient.OnChatMessageReceived -= GameClient_OnChatMessageReceived;
			}
			this.gameClient = value;
			if (this.gameClient != null)
			{
				this.gameClient.OnChatMessageReceived += GameClient_OnChatMessageReceived;
			}
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (IsDiscreet)
		{
			InputTextfield.AgeTransform.Visible = false;
			BackgroundImage.TintColor = new Color(BackgroundImage.TintColor.r, BackgroundImage.TintColor.g, BackgroundImage.TintColor.b, 0f);
		}
		else
		{
			InputTextfield.AgeTransform.Visible = true;
			BackgroundImage.TintColor = new Color(BackgroundImage.TintColor.r, BackgroundImage.TintColor.g, BackgroundImage.TintColor.b, 1f);
		}
	}

	/// <summary>
	/// Shows the console out of its discreet mode, its input focused, on the console shortcut.
	/// </summary>
	public void CheckShortcut()
	{
		// The shortcut is ignored before OnLoad or after OnUnload (no key mapping), while a modal
		// panel is open, or while the focused control takes keys exclusively.
		if (keyMappingService == null || GuiModalPanel.GuiModalManager.CurrentModalPanel != null || (AgeManager.Instance.FocusedControl != null && AgeManager.Instance.FocusedControl.IsKeyExclusive))
		{
			return;
		}
		if (keyMappingService.GetKeyDown(KeyAction.ControlBindingsConsole))
		{
			if (!base.IsVisible)
			{
				Show();
			}
			// The first press leaves discreet mode, and that setter also focuses the input. Later
			// presses only refocus.
			if (IsDiscreet)
			{
				IsDiscreet = false;
			}
			else
			{
				GetFocus();
			}
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
	}

	/// <summary>
	/// A loaded game starts with an empty console in discreet mode, listening to the current
	/// session's game client.
	/// </summary>
	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		Clear();
		Session session = sessionService.Session as Session;
		if (session != null)
		{
			this.GameClient = session.GameClient as GameClient;
		}
		IsDiscreet = true;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.GameClient = null;
		Clear();
		base.OnUnloadGame(game);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		CommandService = Services.GetService<ICommandService>();
		keyMappingService = Services.GetService<IKeyMappingService>();
		previousCommands = new List<string>();
	}

	protected override void OnUnload()
	{
		previousCommands = null;
		CommandService = null;
		keyMappingService = null;
		base.OnUnload();
	}

	private void CommandService_Output(object sender, CommandOutputEventArgs e)
	{
		if (e.Output.Length > 0)
		{
			// Empty command output is dropped. In discreet mode a new line shows and then fades.
			ConsoleLine consoleLine = AddLine(e.Output, AnnouncementColor);
			if (isDiscreet)
			{
				consoleLine.ShowAndFade();
			}
			else
			{
				consoleLine.ResetNonDiscreet();
			}
		}
	}

	/// <summary>
	/// Shows the panel if needed, then finds the local, sending and receiving players by their
	/// Steam IDs, and builds the text from a localized format chosen by message type.
	/// </summary>
	private void GameClient_OnChatMessageReceived(object sender, ChatMessageDescriptor message)
	{
		if (!base.IsVisible)
		{
			Show();
		}
		IPlayerRepositoryService playerRepositoryService = Game.Services.GetService<IPlayerRepositoryService>();
		Diagnostics.Assert(playerRepositoryService != null);
		Player localPlayer = playerRepositoryService.GetPlayerBySteamID(sessionService.Session.SteamIDUser);
		Player senderPlayer = playerRepositoryService.GetPlayerBySteamID(message.From);
		Player recipientPlayer = ((message.To == null) ? null : playerRepositoryService.GetPlayerBySteamID(message.To));
		Diagnostics.Assert(localPlayer != null, "Local player is null.");
		Empire localEmpire = localPlayer.Empire;
		Empire senderEmpire = ((senderPlayer == null) ? null : senderPlayer.Empire);
		Empire recipientEmpire = ((recipientPlayer == null) ? null : recipientPlayer.Empire);
		// For example, a Player message sent by the local player gives
		// "%ChatMessageFormatPlayerSender". Global and Server messages keep the bare key.
		string formatKey = $"%ChatMessageFormat{message.Type}";
		switch (message.Type)
		{
		case ChatMessageType.Global:
		case ChatMessageType.Server:
			break;
		case ChatMessageType.Player:
			// The other party is remembered whichever side the local player was on.
			if (localPlayer.SteamID == senderPlayer.SteamID)
			{
				lastPlayer = recipientPlayer;
				formatKey += "Sender";
			}
			else
			{
				lastPlayer = senderPlayer;
				formatKey += "Receiver";
			}
			break;
		case ChatMessageType.Empire:
			if (localEmpire.Index == senderEmpire.Index)
			{
				lastEmpire = recipientEmpire;
				formatKey += "Sender";
			}
			else
			{
				lastEmpire = senderEmpire;
				formatKey += "Receiver";
			}
			break;
		case ChatMessageType.Group:
			throw new NotImplementedException();
		default:
			throw new ArgumentOutOfRangeException();
		}
		string formattedMessage = AgeLocalizer.Instance.LocalizeString(formatKey);
		// The time uses two-digit fields, so 9:05 becomes "09:05". A missing sender, recipient or
		// empire is written as the literal "null".
		formattedMessage = formattedMessage.Replace(ChatMessageVariable.Time, $"{DateTime.Now.Hour:D2}:{DateTime.Now.Minute:D2}");
		formattedMessage = formattedMessage.Replace(ChatMessageVariable.EmpireColor, (senderPlayer == null) ? "null" : senderPlayer.Empire.Color.GetAgeCompatibleColorCode(false));
		formattedMessage = formattedMessage.Replace(ChatMessageVariable.FromPlayer, (senderPlayer == null) ? "null" : senderPlayer.LocalizedName);
		formattedMessage = formattedMessage.Replace(ChatMessageVariable.FromEmpire, (senderEmpire == null) ? "null" : senderEmpire.LocalizedName);
		formattedMessage = formattedMessage.Replace(ChatMessageVariable.ToPlayer, (recipientPlayer == null) ? "null" : recipientPlayer.LocalizedName);
		formattedMessage = formattedMessage.Replace(ChatMessageVariable.ToEmpire, (recipientEmpire == null) ? "null" : recipientEmpire.LocalizedName);
		// Trailing newlines are trimmed from the text before it is substituted.
		formattedMessage = formattedMessage.Replace(ChatMessageVariable.Text, message.Text.TrimEnd('\n'));
		ConsoleLine consoleLine = AddLine(formattedMessage, PlayerChatColor);
		IAudioEventService audioEventService = Services.GetService<IAudioEventService>();
		audioEventService.Play2DEvent("Gui/Interface/Lobby/MessageIncoming");
		if (isDiscreet)
		{
			consoleLine.ShowAndFade();
		}
		else
		{
			consoleLine.ResetNonDiscreet();
		}
	}

	/// <summary>
	/// Losing focus returns the console to discreet mode and hides it at once. The exception is
	/// when the pointer is over the vertical scrollbar or one of its children, so dragging the
	/// scrollbar keeps it open.
	/// </summary>
	private void OnFocusLostCB(GameObject obj)
	{
		if (base.HasBeenInitialized)
		{
			bool overScrollBar = false;
			if (AgeManager.Instance.OverrolledTransform == LinesScrollview.VerticalScrollBar.AgeTransform)
			{
				overScrollBar = true;
			}
			else if (AgeManager.Instance.OverrolledTransform != null && AgeManager.Instance.OverrolledTransform.IsChildOf(LinesScrollview.VerticalScrollBar.AgeTransform))
			{
				overScrollBar = true;
			}
			if (!overScrollBar)
			{
				IsDiscreet = true;
				Hide(true);
			}
		}
	}

	private void OnScrollComplete(GameObject obj)
	{
		AgeManager.Instance.FocusedControl = InputTextfield;
	}

	/// <summary>
	/// Empty input only drops focus. Otherwise the text is run as a command. If Execute returns
	/// false and a game client exists, it is sent as global chat.
	/// </summary>
	private void OnValidateCB()
	{
		if (string.IsNullOrEmpty(InputLabel.Text))
		{
			if (base.IsVisible)
			{
				AgeManager.Instance.FocusedControl = null;
			}
			return;
		}
		if (!CommandService.Execute(InputLabel.Text) && GameClient != null)
		{
			Message message = new GameClientChatMessage(ChatMessageType.Global, InputLabel.Text);
			GameClient.SendMessageToServer(ref message);
		}
		// The oldest entry is dropped before any duplicate is removed. With 20 entries "a" to "t",
		// validating "c" drops "a", removes the old "c" and appends "c", leaving 19 entries.
		if (previousCommands.Count >= 20)
		{
			previousCommands.RemoveAt(0);
		}
		int existingIndex = previousCommands.FindIndex((string command) => command == InputLabel.Text);
		if (existingIndex != -1)
		{
			previousCommands.RemoveAt(existingIndex);
		}
		previousCommands.Add(InputLabel.Text);
		carret = previousCommands.Count;
		InputLabel.Text = string.Empty;
	}

	/// <summary>
	/// Handles at most one history, completion or prefill key per call, then recolours the input
	/// for whatever prefix it now has.
	/// </summary>
	private void OnKeyDownCB()
	{
		if (keyMappingService.GetKeyDown(KeyAction.ControlBindingsHistoryDown))
		{
			OnHistoryDown();
		}
		else if (keyMappingService.GetKeyDown(KeyAction.ControlBindingsHistoryUp))
		{
			OnHistoryUp();
		}
		else if (keyMappingService.GetKeyDown(KeyAction.ControlBindingsAutoCompletion))
		{
			OnTab();
		}
		else if (keyMappingService.GetKeyDown(KeyAction.ControlBindingsWhisper))
		{
			if (lastPlayer != null)
			{
				InputTextfield.ReplaceInputText($"/w {lastPlayer.LocalizedName} ");
			}
		}
		else if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.E) && lastEmpire != null)
		{
			// Reads the name of the first player of lastEmpire, cast to MajorEmpire.
			InputTextfield.ReplaceInputText($"/e {(lastEmpire as MajorEmpire).Players[0].LocalizedName} ");
		}
		ColorizeInput();
	}

	/// <summary>
	/// Stops at the last entry and cannot move back to the empty position at Count. With 3 entries
	/// and carret at 3, down does nothing and up shows index 2.
	/// </summary>
	private void OnHistoryDown()
	{
		if (carret < previousCommands.Count - 1)
		{
			carret++;
			InputTextfield.ReplaceInputText(previousCommands[carret]);
		}
	}

	private void OnHistoryUp()
	{
		if (carret > 0)
		{
			carret--;
			InputTextfield.ReplaceInputText(previousCommands[carret]);
		}
	}

	/// <summary>
	/// Matches case-insensitively. An exact match is rewritten in the command's own casing, and a
	/// single prefix match is completed in full. Several matches are extended to their common
	/// prefix, taken from the shortest candidate. For example, "sh" with "showfps" and "showgrid"
	/// compares indices 2 to 6, differs at 4 ('f' and 'g') and becomes "show".
	/// </summary>
	private void OnTab()
	{
		if (InputLabel.Text == string.Empty)
		{
			return;
		}
		string command = InputLabel.Text.ToLower();
		List<string> SimilarCommands = new List<string>();
		foreach (Command availableCommand in CommandService.Commands)
		{
			if (availableCommand.Name.ToLower() == command)
			{
				InputTextfield.ReplaceInputText(availableCommand.Name);
				return;
			}
			if (availableCommand.Name.ToLower().StartsWith(command))
			{
				SimilarCommands.Add(availableCommand.Name);
			}
		}
		if (SimilarCommands.Count == 1)
		{
			InputTextfield.ReplaceInputText(SimilarCommands[0]);
			return;
		}
		if (SimilarCommands.Count <= 1)
		{
			return;
		}
		string match = SimilarCommands.OrderBy((string similarCommand) => similarCommand.Length).First();
		for (int i = command.Length; i < match.Length; i++)
		{
			for (int j = 0; j < SimilarCommands.Count; j++)
			{
				if (SimilarCommands[j][i].ToString().ToLower() != match[i].ToString().ToLower())
				{
					InputTextfield.ReplaceInputText(match.Substring(0, i));
					return;
				}
			}
		}
	}

	/// <summary>
	/// The first ColorizePolicy prefix that matches, ignoring case, picks the tint from the
	/// "ChatInput{type}" GUI element. If no prefix matches, the tint is left as it was.
	/// </summary>
	private void ColorizeInput()
	{
		IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
		if (database == null)
		{
			return;
		}
		foreach (KeyValuePair<string, ChatMessageType> item in ColorizePolicy)
		{
			if (InputLabel.Text.StartsWith(item.Key, StringComparison.OrdinalIgnoreCase))
			{
				if (lastColorizeMessageType != item.Value)
				{
					InputTextfield.AgePrimitiveLabel.TintColor = (database.GetValue($"ChatInput{item.Value}") as ExtendedGuiElement).Color;
					lastColorizeMessageType = item.Value;
				}
				break;
			}
		}
	}

	private void GetFocus()
	{
		AgeManager.Instance.FocusedControl = InputTextfield;
		// The input has no validation target until one frame later, in ActivateConsoleAtNextFrame,
		// so a validation in the frame that gave the focus reaches no handler.
		InputTextfield.OnValidateObject = null;
		StartCoroutine("ActivateConsoleAtNextFrame");
	}

	private IEnumerator ActivateConsoleAtNextFrame()
	{
		yield return null;
		InputTextfield.OnValidateObject = base.gameObject;
	}

	/// <summary>
	/// The button's OnActivateData holds the empire name. The console opens in full mode with "/w
	/// name " prefilled, coloured, and scrolled to the bottom.
	/// </summary>
	private void OnWhisperToEmpireCB(GameObject sender)
	{
		string empireName = sender.GetComponent<AgeControlButton>().OnActivateData;
		if (!base.IsVisible)
		{
			Show();
		}
		IsDiscreet = false;
		InputTextfield.ReplaceInputText($"/w {empireName} ");
		ColorizeInput();
		LinesScrollview.ResetDown();
	}

	private IEnumerator DelayedScrollViewResetDown()
	{
		// Waits one frame before scrolling the lines to the bottom.
		yield return null;
		LinesScrollview.ResetDown();
	}
}
