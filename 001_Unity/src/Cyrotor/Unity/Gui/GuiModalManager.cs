namespace Cyrotor.Unity.Gui
{
	using System.Collections.Generic;

	/// <summary>
	/// Keeps the modal panels that are shown, in the order they were shown: the last one shown
	/// and not yet hidden is the current one (on top of the others).
	/// </summary>
	public class GuiModalManager
	{
		private readonly List<GuiModalPanel> modalPanels = new List<GuiModalPanel>();

		/// <summary>
		/// The modal panel on top, or null when none is shown.
		/// </summary>
		public GuiModalPanel CurrentModalPanel
		{
			get { return (this.modalPanels.Count > 0) ? this.modalPanels[this.modalPanels.Count - 1] : null; }
		}

		/// <summary>
		/// A modal panel is being shown: it goes on top (once).
		/// </summary>
		public virtual void OnModalShow(GuiModalPanel modalPanel)
		{
			if (modalPanel == null)
			{
				return;
			}

			this.modalPanels.Remove(modalPanel);
			this.modalPanels.Add(modalPanel);
		}

		/// <summary>
		/// A modal panel is being hidden: it leaves the stack, and the one under it becomes current.
		/// </summary>
		public virtual void OnModalHide(GuiModalPanel modalPanel)
		{
			this.modalPanels.Remove(modalPanel);
			this.modalPanels.RemoveAll(panel => panel == null);
		}
	}
}
