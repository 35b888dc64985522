namespace Cyrotor.Unity.Gui
{
	using System;
	using Cyrotor.Unity.Event;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// A notification of the GUI, made by the notification service from a raised event (LoadEvent)
	/// and released when it is destroyed (ReleaseEvent). Its item in the notification list shows
	/// its title; opening it (OnItemClick) shows its panel, with the notification and the item as
	/// the panel's parameters. The GUI element named by GetGuiElementName gives its texts, icons
	/// and sounds.
	/// </summary>
	public class GuiNotification
	{
		/// <summary>
		/// The sound events of the GUI element: when the notification comes, when its panel is
		/// shown (the first time, and any time), and when the panel is hidden.
		/// </summary>
		public static readonly StaticString OnLoadEvent = new StaticString("OnLoadEvent");

		public static readonly StaticString OnFirstShow = new StaticString("OnFirstShow");

		public static readonly StaticString OnShow = new StaticString("OnShow");

		public static readonly StaticString OnHide = new StaticString("OnHide");

		/// <summary>
		/// Whether the notification list opens the notification by itself while it is unread.
		/// </summary>
		protected bool autoshow;

		private bool open;
		private bool visible = true;
		private IGuiService guiService;
		private IGuiNotificationService guiNotificationService;

		public GuiNotification()
		{
			this.Priority = GuiNotificationPriority.Default;
			this.Unread = true;
		}

		public event EventHandler OpenChange;

		public event EventHandler VisibleChange;

		/// <summary>
		/// The rank of a notification among the others (a higher one comes first when they are
		/// sorted); Informative, Warning and Urgent also tint its item.
		/// </summary>
		public enum GuiNotificationPriority
		{
			Informative,
			Low,
			Default,
			Normal = Default,
			Mid,
			Medium = Mid,
			High,
			Warning,
			Urgent,
		}

		public bool Autoshow
		{
			get { return this.autoshow; }
		}

		/// <summary>
		/// True until the player opens or closes its item (and again when a stacked event comes).
		/// </summary>
		public bool Unread { get; set; }

		/// <summary>
		/// Whether its panel is open; a change raises OpenChange.
		/// </summary>
		public bool Open
		{
			get
			{
				return this.open;
			}

			set
			{
				if (this.open != value)
				{
					this.open = value;
					if (this.OpenChange != null)
					{
						this.OpenChange(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// False once the notification is destroyed; a change raises VisibleChange.
		/// </summary>
		public bool Visible
		{
			get
			{
				return this.visible;
			}

			set
			{
				if (this.visible != value)
				{
					this.visible = value;
					if (this.VisibleChange != null)
					{
						this.VisibleChange(this, EventArgs.Empty);
					}
				}
			}
		}

		public GuiNotificationPriority Priority { get; set; }

		/// <summary>
		/// The panel shown when the notification is opened (a panel of the GUI service).
		/// </summary>
		public Type GuiNotificationPanelType { get; protected set; }

		/// <summary>
		/// When set, the notification service places the notification among the others by its
		/// priority instead of after them.
		/// </summary>
		public bool SortNotifications { get; protected set; }

		/// <summary>
		/// The event loaded (the last one stacked), or null once released.
		/// </summary>
		public Event RaisedEvent { get; protected set; }

		/// <summary>
		/// The title of its item: the title of its GUI element (not localized yet).
		/// </summary>
		public virtual string Title
		{
			get
			{
				GuiElement guiElement;
				if (this.GuiService != null && this.GuiService.GuiPanelHelper != null && this.GuiService.GuiPanelHelper.TryGetGuiElement(this.GetGuiElementName(), out guiElement))
				{
					return guiElement.Title;
				}

				return this.GetGuiElementName();
			}
		}

		protected IGuiService GuiService
		{
			get
			{
				if (this.guiService == null)
				{
					this.guiService = Services.GetService<IGuiService>();
				}

				return this.guiService;
			}
		}

		protected IGuiNotificationService GuiNotificationService
		{
			get
			{
				if (this.guiNotificationService == null)
				{
					this.guiNotificationService = Services.GetService<IGuiNotificationService>();
				}

				return this.guiNotificationService;
			}
		}

		/// <summary>
		/// Takes the event; false if the notification is not wanted for it (it is then dropped).
		/// </summary>
		public virtual bool LoadEvent(Event notification)
		{
			if (notification == null)
			{
				return false;
			}

			this.RaisedEvent = notification;
			return true;
		}

		/// <summary>
		/// Lets go of the event and of whatever the notification took with it.
		/// </summary>
		public virtual void ReleaseEvent()
		{
			this.RaisedEvent = null;
		}

		/// <summary>
		/// The name of its GUI element: the name of its event.
		/// </summary>
		public virtual string GetGuiElementName()
		{
			return (this.RaisedEvent != null) ? (string)this.RaisedEvent.EventName : string.Empty;
		}

		/// <summary>
		/// Its description, from the description of its GUI element: localized.
		/// </summary>
		public virtual string FormatDescription(string baseFormat, global::IGuiService guiService)
		{
			return AgeLocalizer.Instance.LocalizeString(baseFormat);
		}

		/// <summary>
		/// The text of its item, from its title: localized.
		/// </summary>
		public virtual string FormatNotificationItemTitle(string baseFormat, global::IGuiService guiService)
		{
			return AgeLocalizer.Instance.LocalizeString(baseFormat);
		}

		/// <summary>
		/// Whether the player may dismiss it.
		/// </summary>
		public virtual bool CanDismiss()
		{
			return true;
		}

		/// <summary>
		/// Whether it lets the turn end (a notification that wants to be read says no until then).
		/// </summary>
		public virtual bool CanProcessEndTurn()
		{
			return true;
		}

		/// <summary>
		/// Its item was clicked: while it is open, its panel is shown with the notification and the
		/// item as parameters.
		/// </summary>
		public virtual void OnItemClick(object itemData)
		{
			if (this.Open && this.GuiNotificationPanelType != null && this.GuiService != null)
			{
				this.GuiService.Show(this.GuiNotificationPanelType, this, itemData);
			}
		}
	}
}
