/*
 * Quest text for the interface, read from XML: an objective, an outcome and a list of steps, each
 * with its text and an optional tooltip.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

public class QuestGuiElement : GuiElement
{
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

	public class StepGuiElement
	{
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
		/// Lets a step be used where a string is expected, giving its text without the tooltip.
		/// </summary>
		public static implicit operator string(StepGuiElement stepGuiElement)
		{
			return stepGuiElement.Text;
		}
	}
}
