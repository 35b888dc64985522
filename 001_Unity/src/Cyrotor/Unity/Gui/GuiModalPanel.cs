namespace Cyrotor.Unity.Gui
{
	using System;

	/// <summary>
	/// A panel shown over the others, until the player closes it (cancel closes it). The modal
	/// manager keeps the ones shown in their order; the game's own manager class, if it has one,
	/// is the one used.
	/// </summary>
	public class GuiModalPanel : GuiPanel
	{
		private static GuiModalManager guiModalManager;

		public static GuiModalManager GuiModalManager
		{
			get
			{
				if (GuiModalPanel.guiModalManager == null)
				{
					// The game's own manager class (the one no other derives from), if it has one.
					Type type = typeof(GuiModalManager);
					foreach (Type candidate in typeof(GuiModalManager).Assembly.GetTypes())
					{
						if (!candidate.IsAbstract && type.IsAssignableFrom(candidate) && candidate != type)
						{
							type = candidate;
						}
					}

					GuiModalPanel.guiModalManager = (GuiModalManager)Activator.CreateInstance(type);
				}

				return GuiModalPanel.guiModalManager;
			}
		}

		public override void Show(params object[] parameters)
		{
			if (!this.IsVisible || this.IsHiding)
			{
				GuiModalPanel.GuiModalManager.OnModalShow(this);
			}

			base.Show(parameters);
		}

		public override void Hide(bool instant = false)
		{
			bool hiding = this.IsVisible && !this.IsHiding;
			base.Hide(instant);
			if (hiding)
			{
				GuiModalPanel.GuiModalManager.OnModalHide(this);
			}
		}

		/// <summary>
		/// Cancel closes the panel.
		/// </summary>
		public override bool HandleCancelRequest()
		{
			this.Hide(false);
			return true;
		}
	}
}
