/*
 * Maps an Alteration XML element to an object: its Name, Prefab and Priority attributes plus
 * repeated IncompatibleAlteration and AnnulationAlteration child elements, each carrying a Name
 * attribute.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;
[Serializable, XmlType("Alteration")]
public class AlterationData : IDatatableElement
{
    [Serializable, XmlType("IncompatibleAlteration")]
    public class IncompatibleAlteration
    {
        /// <summary>
        /// Name is held as a StaticString and read from or written to XML through the string
        /// property below.
        /// </summary>
        [XmlIgnore]
        public StaticString Name { get; set; }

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
    }

    [Serializable, XmlType("AnnulationAlteration")]
    public class AnnulationAlteration
    {
        /// <summary>
        /// Unlike IncompatibleAlteration, this Name stays a plain string.
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; }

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
    }

	public AlterationData()
	{
	}

    [XmlIgnore]
    public StaticString Name { get; set; }
    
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
	[XmlAttribute("Prefab")]
	public string PrefabPath
	{
		get;
		set;
	}
	[XmlAttribute("Priority")]
	public int Priority
	{
		get;
		set;
	}

	/// <summary>
	/// With no XmlArray wrapper, each IncompatibleAlteration child element becomes one array item.
	/// </summary>
	[XmlElement("IncompatibleAlteration")]
	public AlterationData.IncompatibleAlteration[] IncompatibleAlterations
	{
		get;
		set;
	}

    [XmlElement("AnnulationAlteration")]
	public AlterationData.AnnulationAlteration[] AnnulationAlterations
	{
		get;
		set;
	}
}
