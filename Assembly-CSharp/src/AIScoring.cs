/*
 * A named scoring value read from the XML attributes Name and Value.
 */
using System.Xml.Serialization;

public class AIScoring
{

	[XmlAttribute]
	public string Name { get; set; }

	[XmlAttribute]
	public float Value { get; set; }

    public AIScoring()
    {
    }
}
