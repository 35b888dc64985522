namespace Cyrotor.Unity.Gui
{
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// How a named thing of the game is shown: its title and description (localization keys) and
	/// its icons, one for each size. Read from the GUI's data files.
	/// </summary>
	public class GuiElement : DatatableElement
	{
		public GuiElement()
		{
			this.Icons = new GuiElementIconCollection();
		}

		[XmlElement]
		public string Title { get; set; }

		[XmlElement]
		public string Description { get; set; }

		[XmlElement("Icons")]
		public GuiElementIconCollection Icons { get; set; }
	}
}
