/*
 * Holds one profile's names, read from repeated Name elements in XML.
 */
using System.Xml.Serialization;

public class UnitProfileNames : DatatableElement
{
	[XmlElement("Name")]
	public string[] Names;
}
