/*
 * Describes a point-of-interest template loaded through XmlSerializer. The Name attribute maps to
 * a StaticString name, and each Property element maps to one entry of a string property
 * dictionary. The array property converts between that dictionary and StringObjectPair elements in
 * both directions.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class PointOfInterestTemplate : IDatatableElement
{
	[XmlIgnore]
	public StaticString Name {
		get;
		set;
	}

	[XmlIgnore]
	public Dictionary<StaticString, string> Properties {
		get {
			return this.properties;
		}
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return (string)this.Name;
		}
		set
		{
			this.Name = (StaticString)value;
		}
	}

	[XmlElement(Type = typeof(StringObjectPair), ElementName = "Property")]
	public StringObjectPair[] XmlSerializableProperties
	{
		get
		{
			StringObjectPair[] pairs = new StringObjectPair[this.properties.Count];
			int j = 0;
			using (var enumerator = this.properties.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<StaticString, string> kvp = enumerator.Current;
					pairs[j] = new StringObjectPair();
					pairs[j].Key = (string)kvp.Key;
					pairs[j].Value = kvp.Value;
					j++;
				}
			}
			return pairs;
		}
		// Adds to the existing entries without clearing them, so a property name repeated in the
		// XML, or already present, throws from Add.
		set
		{
			for (int j = 0; j < value.Length; j++)
			{
				this.properties.Add((StaticString)value[j].Key, value[j].Value);
			}
		}
	}

	public PointOfInterestTemplate()
	{
	}

	private Dictionary<StaticString, string> properties = new Dictionary<StaticString, string>();

	public class StringObjectPair
	{
		/// <summary>
		/// Key comes from the element's Name attribute and Value from its text content.
		/// </summary>
		[XmlAttribute("Name")]
		public string Key { get; set; }
		[XmlText]
		public string Value { get; set; }
		public StringObjectPair() { }
	}
}
