/*
 * Skill display settings: sector, angle and radius read as XML attributes, plus a Color child
 * element.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;

public class UnitSkillGuiElement : GuiElement
{
	[XmlAttribute]
	public float Sector { get; set; }

	[XmlAttribute]
	public float Angle { get; set; }

	[XmlAttribute]
	public float Radius { get; set; }

	[XmlElement("Color")]
	public XmlColor Color { get; set; }
}
