namespace Cyrotor.Unity.Gui
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The notifications of the GUI: made from the raised events, listed in order, and destroyed
	/// when dismissed or done with.
	/// </summary>
	public interface IGuiNotificationService : IService
	{
		/// <summary>
		/// Raised when a notification is added (Add), destroyed (Remove), or when the list or a
		/// stacked notification changes (Refresh).
		/// </summary>
		event CollectionChangeEventHandler GuiNotificationCollectionChange;

		List<global::GuiNotification> GuiNotifications { get; }

		/// <summary>
		/// Removes the notification from the list, closes it and releases its event.
		/// </summary>
		void DestroyNotification(global::GuiNotification guiNotification);
	}
}
