/*
 * Describes, for XML loading, one change to an empire's diplomatic abilities: whether to add or
 * remove it, and which ability by name.
 */
using Cyrotor;
using Cyrotor.Xml.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;

public class DiplomaticAbilityChange
{
	#region Properties

	public enum AbilityOperation
	{
		Add,
		Remove,
	}

	[DefaultValue(AbilityOperation.Add)]
	[XmlAttribute("Operation")]
	public AbilityOperation Operation { get; private set; }

	[XmlIgnore]
	public StaticString DiplomaticAbilityReference { get; private set; }

	/// <summary>
	/// Bridges the StaticString property to an XML attribute string through conversions in both
	/// directions.
	/// </summary>
	[XmlAttribute("DiplomaticAbilityReference")]
	public string XmlSerializableDiplomaticAbilityReference
	{
		get
		{
			return this.DiplomaticAbilityReference;
		}
		set
		{
			this.DiplomaticAbilityReference = value;
		}
	}

	#endregion
}
