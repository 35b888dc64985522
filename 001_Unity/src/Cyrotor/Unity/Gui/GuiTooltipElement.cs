namespace Cyrotor.Unity.Gui
{
	using System.Xml.Serialization;

	/// <summary>
	/// How tooltips show the effects on a GUI element's property: not at all (Ignore), as a
	/// percentage, or with a text of their own (EffectOverride, a localization key).
	/// </summary>
	public class GuiTooltipElement
	{
		[XmlAttribute]
		public bool Ignore { get; set; }

		[XmlAttribute]
		public bool Percent { get; set; }

		[XmlAttribute]
		public string EffectOverride { get; set; }
	}
}
