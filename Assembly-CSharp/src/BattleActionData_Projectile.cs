/*
 * Projectile settings for a battle action, read from XML attributes, with defaults set in the
 * constructor. The two offset vectors are not serialized directly: string proxies carry them as
 * "x,y,z" text under the attribute names LocalOriginOffset and LocalTargetOffset.
 * IsValidForRangeType lets a caller filter projectiles by the requested range.
 */
using System.Globalization;
using System.Xml.Serialization;
using UnityEngine;

public class BattleActionData_Projectile : BattleActionData
{
	#region Constructors

	public BattleActionData_Projectile()
	{
		// AccelerationDistance, BrakingDistance and SpeedReductionFactorMax stay at 0 and the bone
		// names stay null unless the XML sets them.
		this.AssetPath = string.Empty;
		this.Trajectory = TrajectoryType.parabolic;
		this.RangeRestriction = RangeRestrictionType.None;
		this.Angle = 60f;
		this.Speed = 5f;
		this.ProgressionRatioBeforeFadeOut = 1f;
	}

	#endregion

	#region Enumerations

	public enum TrajectoryType
	{
		linear,
		parabolic
	}

	public enum RangeRestrictionType
	{
		None = 0,
		CloseRange,
		LongRange
	}

	#endregion

	#region Properties

	[XmlAttribute]
	public string AssetPath { get; set; }

	[XmlAttribute]
	public float Angle { get; set; }

	[XmlAttribute]
	public float Speed { get; set; }

	[XmlAttribute]
	public float ProgressionRatioBeforeFadeOut { get; set; }

	[XmlAttribute]
	public float AccelerationDistance { get; set; }

	[XmlAttribute]
	public float BrakingDistance { get; set; }

	[XmlAttribute]
	public float SpeedReductionFactorMax { get; set; }

	[XmlAttribute]
	public RangeRestrictionType RangeRestriction { get; set; }

	[XmlAttribute]
	public TrajectoryType Trajectory { get; set; }

	[XmlAttribute]
	public string OriginBoneName { get; set; }

	[XmlAttribute]
	public string TargetBoneName { get; set; }

	[XmlIgnore]
	public Vector3 LocalOriginOffset { get; private set; }

	[XmlIgnore]
	public Vector3 LocalTargetOffset { get; private set; }


	[XmlAttribute("LocalOriginOffset")]
	public string XmlSerializableLocalOriginOffset
	{
		get
		{
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", LocalOriginOffset.x, LocalOriginOffset.y, LocalOriginOffset.z);
		}
		set
		{
			// Null or empty text, or text without exactly three comma-separated parts, leaves the
			// current offset unchanged, which is zero if it was never set.
			if (!string.IsNullOrEmpty(value))
			{
				var values = value.Split(new[] { ',' });

				if (values.Length == 3)
				{
					float temp;

					// TryParse yields 0 on failure, so a bad component becomes 0: "1,abc,2" gives
					// (1, 0, 2).
					float.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out temp);

					var x = temp;

					float.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out temp);

					var y = temp;

					float.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out temp);

					var z = temp;

					LocalOriginOffset = new Vector3(x, y, z);
				}
			}
		}
	}

	[XmlAttribute("LocalTargetOffset")]
	public string XmlSerializableLocalTargetOffset
	{
		get
		{
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", LocalTargetOffset.x, LocalTargetOffset.y, LocalTargetOffset.z);
		}
		set
		{
			// Same parsing rules as the origin offset.
			if (!string.IsNullOrEmpty(value))
			{
				var values = value.Split(new[] { ',' });

				if (values.Length == 3)
				{
					float temp;

					float.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out temp);

					var x = temp;

					float.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out temp);

					var y = temp;

					float.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out temp);

					var z = temp;

					LocalTargetOffset = new Vector3(x, y, z);
				}
			}
		}
	}
	#endregion

	#region Methods

	public bool IsValidForRangeType(BattleActionData_Projectile.RangeRestrictionType requestedRange)
	{
		// None matches every request; otherwise only an exact match passes, so CloseRange data
		// asked for LongRange returns false.
		if (this.RangeRestriction == RangeRestrictionType.None)
		{
			// Available for all requests..
			return true;
		}
		return (this.RangeRestriction == requestedRange);
	}
	#endregion
}
