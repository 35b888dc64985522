namespace Cyrotor.Unity.Steam
{
	using System;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Messaging;

	/// <summary>
	/// Receives the messages peers send over Steam, translated by their registered classes.
	/// </summary>
	public interface ISteamNetworkingService : IService
	{
		event EventHandler<SteamNetworkingMessageReceivedEventArgs> MessageReceived;

		event EventHandler<SteamNetworkingMessageReceivedEventArgs> GameServerMessageReceived;

		void RegisterMessageClass<T>() where T : Message, new();

		void UnregisterMessageClass<T>() where T : Message, new();
	}
}
