/*
 * Holds one data-driven modifier definition read through XmlSerializer attributes: the curve
 * reference, the minimum number of turns and the score axis bounds.
 * DiplomaticRelationScoreModifier reads these values each turn. The curve is resolved from the
 * AnimationCurve database the first time it is needed.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml.Serialization;

[XmlTypeAttribute("DiplomaticRelationScoreModifier")]
[XmlRootAttribute("DiplomaticRelationScoreModifier")]
public class DiplomaticRelationScoreModifierDefinition : DatatableElement
{
	private AnimationCurve animationCurve;
	[XmlIgnore]
	public virtual StaticString Category {
		get;
		protected set;
	}
	/// <summary>
	/// Category is stored as a StaticString, and this string property lets XmlSerializer read and
	/// write it as an attribute.
	/// </summary>
	[XmlAttribute("Category")]
	public string XmlSerializableCategory {
		get {
			return this.Category;
		}
		set {
			this.Category = value;
		}
	}
	[XmlIgnore]
	public AnimationCurve Curve {
		get {
			// Once found, the curve is cached. A failed lookup leaves the field null, so the next
			// read tries the database again.
			if (this.animationCurve != null) {
				return this.animationCurve;
			}
			IDatabase<AnimationCurve> database = Databases.GetDatabase<AnimationCurve>(false);
			database.TryGetValue(this.CurveReference, out this.animationCurve);
			return this.animationCurve;
		}
	}
	[XmlElement]
	public XmlNamedReference CurveReference {
		get;
		private set;
	}
	[XmlElement]
	public float MaximumCumulativeTrendValue {
		get;
		private set;
	}
	[XmlElement]
	public float MaximumCumulativeValue {
		get;
		private set;
	}
	[XmlElement]
	public float MinimumCumulativeTrendValue {
		get;
		private set;
	}
	[XmlElement]
	public float MinimumCumulativeValue {
		get;
		private set;
	}
	[XmlElement]
	public int MinimumTurnDuration {
		get;
		private set;
	}
	/// <summary>
	/// The modifier divides by the difference between the two axis bounds, so they must not be
	/// equal.
	/// </summary>
	[XmlElement]
	public float ScoreAxisMaximumValue {
		get;
		private set;
	}
	[XmlElement]
	public float ScoreAxisMinimumValue {
		get;
		private set;
	}
}
