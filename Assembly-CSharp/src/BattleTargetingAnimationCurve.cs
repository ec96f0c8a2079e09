/*
 * Pairs a weight name with an AnimationCurve as a datatable element; WeightName is the XML
 * attribute and is stored in Name, which the serializer skips.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;
using AnimationCurve = UnityEngine.AnimationCurve;

public class BattleTargetingAnimationCurve : IDatatableElement
{
	public BattleTargetingAnimationCurve()
	{
	}

	public BattleTargetingAnimationCurve(string weightName, AnimationCurve curve)
	{
		this.WeightName = weightName;
		this.Curve = curve;
	}

	[XmlAttribute("WeightName")]
	public string WeightName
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

	[XmlElement("Curve")]
	public AnimationCurve Curve { get; set; }

	[XmlIgnore]
	public StaticString Name { get; set; }
}
