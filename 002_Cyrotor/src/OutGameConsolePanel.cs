/*
 * Runs a chat console: validating the input sends the text to the client object given on show, and
 * Tab completes lobby member names. Focus turns validation off until the next frame.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using UnityEngine;

public class OutGameConsolePanel : ConsolePanel
{
	private GameObject client;

	/// <summary>
	/// The validation target is cleared here and restored by ActivateConsoleAtNextFrame one frame
	/// later, so validation stays off for the rest of the current frame.
	/// </summary>
	public bool Focus()
	{
		base.InputTextfield.OnValidateObject = null;
		base.StartCoroutine("ActivateConsoleAtNextFrame");
		AgeManager.Instance.FocusedControl = base.InputTextfield;
		return true;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (parameters.Length > 0)
		{
			this.client = (parameters[0] as GameObject);
		}
		this.Clear();
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.client = null;
		return base.OnHide(instant);
	}

	private void OnValidateCB()
	{
		// Pressing validate on an empty line only drops keyboard focus. Otherwise the text goes to
		// the client, if any, and the field is then cleared.
		if (base.IsVisible && string.IsNullOrEmpty(base.InputLabel.Text))
		{
			AgeManager.Instance.FocusedControl = null;
			return;
		}
		if (this.client != null && !string.IsNullOrEmpty(base.InputLabel.Text))
		{
			this.client.SendMessage("OnValidateChatMessage", base.InputLabel.Text);
		}
		base.InputLabel.Text = string.Empty;
	}

	private void OnKeyDownCB()
	{
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			this.OnTab();
		}
	}

	private void OnTab()
	{
		if (base.InputLabel.Text == string.Empty)
		{
			return;
		}
		if (this.sessionService == null || this.sessionService.Session == null)
		{
			return;
		}
		// Fills in the first lobby member whose persona name starts with the typed text. For
		// example, "Ab" becomes "Abc: ", and with no match the text is left unchanged.
		SteamID[] lobbyMembers = this.sessionService.Session.GetLobbyMembers();
		for (int i = 0; i < lobbyMembers.Length; i++)
		{
			string friendPersonaName = SteamAPI.SteamFriends.GetFriendPersonaName(lobbyMembers[i]);
			if (friendPersonaName.StartsWith(base.InputLabel.Text))
			{
				base.InputLabel.Text = friendPersonaName + ": ";
				return;
			}
		}
	}

	private IEnumerator ActivateConsoleAtNextFrame()
	{
		yield return null;
		base.InputTextfield.OnValidateObject = base.gameObject;
		yield break;
	}
}
