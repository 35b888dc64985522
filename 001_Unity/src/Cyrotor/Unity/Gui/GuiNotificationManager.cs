/*
 * Turns raised events into GUI notifications and keeps them in a list that listeners follow
 * through GuiNotificationCollectionChange. Once the event and game services are bound, each raised
 * event goes to ParseEvent. There, its name picks a notification type from GuiNotificationByEvent;
 * a listed notification of that exact stackable type takes the event, or else a new instance must
 * accept it in LoadEvent before AddNotification inserts it. Notifications leave through
 * DestroyNotification, DismissAll or Clear, and Clear runs both when the game is releasing and
 * when the manager is released.
 */
namespace Cyrotor.Unity.Gui
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using Cyrotor.Unity.Event;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Game;

	/// <summary>
	/// The notification service. Each raised event whose name has a notification type
	/// (GuiNotificationByEvent) makes a notification of that type, listed if it loads the event;
	/// a stackable one already listed takes the event instead. Notifications are destroyed when
	/// dismissed, and all of them when the game goes.
	/// </summary>
	public class GuiNotificationManager : Manager, IGuiNotificationService
	{
		private readonly List<global::GuiNotification> guiNotifications = new List<global::GuiNotification>();
		/// <summary>
		/// An event name that is missing here, or mapped to null, makes no notification.
		/// </summary>
		private readonly Dictionary<StaticString, Type> guiNotificationByEvent = new Dictionary<StaticString, Type>();
		private IEventService eventService;
		private IGameService gameService;

		public event CollectionChangeEventHandler GuiNotificationCollectionChange;

		public List<global::GuiNotification> GuiNotifications
		{
			get { return this.guiNotifications; }
		}

		/// <summary>
		/// The notification type of each event name.
		/// </summary>
		protected Dictionary<StaticString, Type> GuiNotificationByEvent
		{
			get { return this.guiNotificationByEvent; }
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			yield return this.BindService<IEventService>(delegate(IEventService service)
			{
				this.eventService = service;
			});

			yield return this.BindService<IGameService>(delegate(IGameService service)
			{
				this.gameService = service;
			});

			this.eventService.EventRaise += this.EventService_EventRaise;
			this.gameService.GameChange += this.GameService_GameChange;
			Services.AddService<IGuiNotificationService>(this);
		}

		public void DestroyNotification(global::GuiNotification guiNotification)
		{
			// Remove returning false means the notification is not listed, so a second destroy of
			// the same one does nothing and raises no second Remove.
			if (guiNotification == null || !this.guiNotifications.Remove(guiNotification))
			{
				return;
			}

			// Open and Visible raise their own change events before the collection's Remove, and
			// ReleaseEvent comes last so that listeners of all three still see RaisedEvent.
			guiNotification.Open = false;
			guiNotification.Visible = false;
			this.OnGuiNotificationCollectionChange(CollectionChangeAction.Remove, guiNotification);
			guiNotification.ReleaseEvent();
		}

		/// <summary>
		/// Destroys every notification that may be dismissed.
		/// </summary>
		public void DismissAll()
		{
			// Walking backward keeps the entries still to visit in place as each one is removed.
			// The bounds check covers handlers of the raised events that remove more entries.
			for (int index = this.guiNotifications.Count - 1; index >= 0; index--)
			{
				if (index < this.guiNotifications.Count && this.guiNotifications[index].CanDismiss())
				{
					this.DestroyNotification(this.guiNotifications[index]);
				}
			}
		}

		/// <summary>
		/// Destroys every notification.
		/// </summary>
		public void Clear()
		{
			// The list is copied and emptied first, so listeners get a single Refresh with no
			// element instead of one Remove each, and must rebuild from GuiNotifications.
			global::GuiNotification[] guiNotifications = this.guiNotifications.ToArray();
			this.guiNotifications.Clear();
			for (int index = 0; index < guiNotifications.Length; index++)
			{
				guiNotifications[index].Open = false;
				guiNotifications[index].Visible = false;
				guiNotifications[index].ReleaseEvent();
			}

			this.OnGuiNotificationCollectionChange(CollectionChangeAction.Refresh, null);
		}

		/// <summary>
		/// Makes the notification of the event, or stacks the event on the one listed.
		/// </summary>
		protected virtual void ParseEvent(Event notification)
		{
			Type type;
			if (notification == null || !this.guiNotificationByEvent.TryGetValue(notification.EventName, out type) || type == null)
			{
				return;
			}

			if (typeof(GuiNotificationStackable).IsAssignableFrom(type))
			{
				// The match is on the exact runtime type, so a subclass of the mapped type does
				// not take the event. If AddEvent refuses it, the event is dropped and no new
				// notification is made.
				GuiNotificationStackable stack = this.guiNotifications.Find(guiNotification => guiNotification.GetType() == type) as GuiNotificationStackable;
				if (stack != null)
				{
					if (stack.AddEvent(notification))
					{
						this.OnGuiNotificationCollectionChange(CollectionChangeAction.Refresh, stack);
					}

					return;
				}
			}

			global::GuiNotification created = Activator.CreateInstance(type) as global::GuiNotification;
			if (created == null)
			{
				Diagnostics.LogError("The notification type '{0}' of the event '{1}' is not a GUI notification.", type, notification.EventName);
				return;
			}

			if (!created.LoadEvent(notification))
			{
				// A refused event still gets ReleaseEvent, so the instance lets go of whatever
				// LoadEvent took before refusing.
				created.ReleaseEvent();
				return;
			}

			this.AddNotification(created);
		}

		protected virtual void GameService_GameChange(object sender, GameChangeEventArgs e)
		{
			if (e.Action == GameChangeAction.Releasing)
			{
				this.Clear();
			}
		}

		protected override void Releasing()
		{
			base.Releasing();
			if (this.eventService != null)
			{
				this.eventService.EventRaise -= this.EventService_EventRaise;
				this.eventService = null;
			}

			if (this.gameService != null)
			{
				this.gameService.GameChange -= this.GameService_GameChange;
				this.gameService = null;
			}

			this.Clear();
		}

		private void AddNotification(global::GuiNotification guiNotification)
		{
			int index = this.guiNotifications.Count;
			if (guiNotification.SortNotifications)
			{
				// The new notification goes before the first one of lower priority. For example,
				// with Urgent, High and Default listed, a new High gets index 2: it lands after
				// the High already there and before Default. If none is lower, it is appended.
				index = this.guiNotifications.FindIndex(listed => listed.Priority < guiNotification.Priority);
				if (index < 0)
				{
					index = this.guiNotifications.Count;
				}
			}

			this.guiNotifications.Insert(index, guiNotification);
			this.OnGuiNotificationCollectionChange(CollectionChangeAction.Add, guiNotification);
		}

		private void OnGuiNotificationCollectionChange(CollectionChangeAction action, object element)
		{
			if (this.GuiNotificationCollectionChange != null)
			{
				this.GuiNotificationCollectionChange(this, new CollectionChangeEventArgs(action, element));
			}
		}

		private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
		{
			this.ParseEvent(e.RaisedEvent);
		}
	}
}
