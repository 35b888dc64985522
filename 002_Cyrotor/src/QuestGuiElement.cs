/*
 * Describes a quest's GUI text as XML: an Objective, an Outcome and an array of Step elements.
 */
using System;
using System.Xml.Serialization;

using Cyrotor.Unity.Gui;

public class QuestGuiElement : GuiElement
{
	#region Constructors

	public QuestGuiElement()
	{
	}

	#endregion

	#region Serialized properties

	[XmlElement("Objective")]
	public string Objective
	{
		get;
		set;
	}

	[XmlElement("Outcome")]
	public string Outcome
	{
		get;
		set;
	}

    [XmlArray("Steps")]
    [XmlArrayItem(ElementName = "Step", Type = typeof(StepGuiElement))]
    public StepGuiElement[] Steps
    {
        get;
        set;
    }

	#endregion

	#region Nested types

	public class StepGuiElement
	{
		#region Constructors

        public StepGuiElement()
        {
        }

		#endregion

		#region Serialized properties

		/// <summary>
		/// The step's wording is the element's inner text, not an attribute or a child element.
		/// </summary>
		[XmlText]
		public string Text
		{
			get;
			set;
		}

		[XmlAttribute("Tooltip")]
		public string Tooltip
		{
			get;
			set;
		}

		/// <summary>
		/// Lets a step be used where a string is expected; the result is its Text, and the Tooltip
		/// is dropped.
		/// </summary>
		public static implicit operator string(StepGuiElement stepGuiElement)
		{
			return stepGuiElement.Text;
		}

		#endregion
	}

	#endregion
}
