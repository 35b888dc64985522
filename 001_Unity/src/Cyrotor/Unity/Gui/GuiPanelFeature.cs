namespace Cyrotor.Unity.Gui
{
	using System.Xml;

	/// <summary>
	/// A section of a panel (most often of a tooltip) that shows one side of a thing: shown with
	/// the thing's name (its content) and the thing itself (its context), and refreshed in place
	/// with new ones. The tooltip's description of the feature is read by
	/// DeserializeFeatureDescription, one element at a time.
	/// </summary>
	public class GuiPanelFeature : GuiPanel
	{
		/// <summary>
		/// The thing the feature describes (the second parameter of Show).
		/// </summary>
		protected object context;

		/// <summary>
		/// The name of the thing, or the text to show (the first parameter of Show).
		/// </summary>
		protected string content;

		/// <summary>
		/// The name of the feature in the tooltips' descriptions.
		/// </summary>
		public virtual StaticString InternalName { get; protected set; }

		/// <summary>
		/// Shows the feature for content (parameters[0]) and context (parameters[1]).
		/// </summary>
		public override void Show(params object[] parameters)
		{
			this.TakeParameters(parameters);
			base.Show(parameters);
		}

		/// <summary>
		/// Gives a feature made outside the GUI service (by the panel that holds it) the GUI service,
		/// before it is loaded.
		/// </summary>
		public void Initialize()
		{
			this.AttachGuiService(Cyrotor.Unity.Framework.Services.GetService<global::IGuiService>());
		}

		/// <summary>
		/// Shows the feature again with new content and context, if it is shown.
		/// </summary>
		public void Refresh(params object[] parameters)
		{
			this.TakeParameters(parameters);
			if (this.IsVisible && !this.IsHiding)
			{
				this.StartCoroutine(this.OnShow(parameters));
			}
		}

		/// <summary>
		/// Reads the feature's description: each child element in turn.
		/// </summary>
		public void LoadFeatureDescription(XmlElement description)
		{
			if (description == null)
			{
				return;
			}

			foreach (XmlNode node in description.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element != null)
				{
					this.DeserializeFeatureDescription(element);
				}
			}
		}

		/// <summary>
		/// Lets the feature's element take the mouse (for its own tooltips and buttons).
		/// </summary>
		public void Enable()
		{
			this.AgeTransform.Enable = true;
		}

		/// <summary>
		/// Reads one element of the feature's description; the features read the elements they know.
		/// </summary>
		protected virtual void DeserializeFeatureDescription(XmlElement featureDescription)
		{
		}

		private void TakeParameters(object[] parameters)
		{
			this.content = null;
			this.context = null;
			if (parameters != null && parameters.Length > 0 && parameters[0] != null)
			{
				this.content = parameters[0].ToString();
			}

			if (parameters != null && parameters.Length > 1)
			{
				this.context = parameters[1];
			}
		}
	}
}
