/*
 * Mutable record of one chat message: its type, a time value, the sender and recipient Steam IDs,
 * and its text.
 */
using System;
using Cyrotor.Interop.Steamworks;
using UnityEngine;

public class ChatMessageDescriptor
{
	public ChatMessageType Type
	{
		get;
		set;
	}

	public double Time
	{
		get;
		set;
	}

	public SteamID From
	{
		get;
		set;
	}

	public SteamID To
	{
		get;
		set;
	}

	public string Text
	{
		get;
		set;
	}

	/// <summary>
	/// Leaves every property at its default, so the caller fills the message through the setters.
	/// </summary>
	public ChatMessageDescriptor()
	{
	}

	public ChatMessageDescriptor(ChatMessageType type, double time, SteamID from, SteamID to, string text)
	{
		this.Type = type;
		this.Time = time;
		this.From = from;
		this.To = to;
		this.Text = text;
	}
}
