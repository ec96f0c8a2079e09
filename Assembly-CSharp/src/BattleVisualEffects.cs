/*
 * XML datatable entry that groups BattleVisualEffect elements under one name. The Name attribute
 * round-trips through XmlSerializableName, and an unset Name serializes as an empty string.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor;
using System.Runtime;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

public class BattleVisualEffects : IDatatableElement
{
	[XmlElement("BattleVisualEffect")]
	public BattleVisualEffect[] BattleVisualEffect
	{
		get;
		protected set;
	}

	[XmlIgnore]
	public StaticString Name
	{
		get;
		set;
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			if (this.Name != null)
			{
				return this.Name.ToString();
			}
			return string.Empty;
		}
		set
		{
			this.Name = new StaticString(value);
		}
	}

	protected BattleVisualEffects()
	{
	}
}
