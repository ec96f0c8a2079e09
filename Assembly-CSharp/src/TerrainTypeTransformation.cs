/*
 * Maps terrain type names to replacement names through a list of From/To pairs read from XML,
 * where each Transformation element gives its names as string attributes that convert to and from
 * StaticString. Transform and TryTransform both scan the pairs in order and return the To of the
 * first pair whose From matches.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class TerrainTypeTransformation : DatatableElement
{
	[XmlElement("Transformation")]
	public Transformation[] Transformations { get; set; }

	public TerrainTypeTransformation()
	{
		// Starts as an empty array, so a lookup on an element with no pairs finds no match.
		Transformations = new Transformation[0];
	}

	public StaticString Transform(StaticString terrainTypeName)
	{
		for (int i = 0; i < Transformations.Length; i++)
		{
			if (Transformations[i].From == terrainTypeName)
			{
				return Transformations[i].To;
			}
		}
		// With no match, Transform returns StaticString.Empty; TryTransform reports that case
		// through its false result instead.
		return StaticString.Empty;
	}

	public bool TryTransform(StaticString terrainTypeName, out StaticString result)
	{
		for (int i = 0; i < Transformations.Length; i++)
		{
			if (Transformations[i].From == terrainTypeName)
			{
				result = Transformations[i].To;
				return true;
			}
		}
		result = StaticString.Empty;
		return false;
	}

	public struct Transformation
	{
		[XmlIgnore]
		public StaticString From { get; set; }

		[XmlIgnore]
		public StaticString To { get; set; }

		[XmlAttribute("From")]
		public string XmlSerializableFrom
		{
			get
			{
				return (string)From;
			}
			set
			{
				From = (StaticString)value;
			}
		}

		[XmlAttribute("To")]
		public string XmlSerializableTo
		{
			get
			{
				return (string)To;
			}
			set
			{
				To = (StaticString)value;
			}
		}
	}
}
