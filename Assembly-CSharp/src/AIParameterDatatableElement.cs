/*
 * Holds named sets of AI parameters read from XML. Each parameter's value is stored as a float
 * when its text parses as a number, and as the raw text otherwise. String attribute properties
 * connect the serializer to the StaticString names and the typed value, converting both ways with
 * the invariant culture.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;

using Cyrotor.Unity.Framework;

public class AIParameterDatatableElement : IDatatableElement
{
	public AIParameterDatatableElement()
	{
	}

	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlElement(Type = typeof(AIParameter), ElementName = "AIParameter")]
	public AIParameter[] AIParameters { get; set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	public class AIParameter
	{
		public AIParameter()
		{
		}

		[XmlIgnore]
		public StaticString Name { get; private set; }

		[XmlIgnore]
		public object Value { get; private set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}
			set
			{
				this.Name = value;
			}
		}

		[XmlAttribute("Value")]
		public string XmlSerializableValue
		{
			get
			{
				// A value that is neither a float nor a string, including null, serializes as an
				// empty string.
				if (this.Value is float)
				{
					return ((float)this.Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
				}
				if (this.Value is string)
				{
					return this.Value as string;
				}
				return string.Empty;
			}
			set
			{
				float valueFloat = 0;
				// With NumberStyles.Any and the invariant culture, "0.5" becomes 0.5f and "1,000"
				// becomes 1000f. "SomeExpression" fails to parse and is kept as text.
				if (float.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out valueFloat))
				{
					this.Value = valueFloat;
				}
				else
				{
					this.Value = value;
				}
			}
		}
	}
}
