using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A database row read from XML, named by the Name attribute of its element.
/// </summary>
public class DatatableElement : IDatatableElement
{
	[XmlIgnore]
	public StaticString Name { get; protected set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get { return this.Name; }
		set { this.Name = value; }
	}
}
