/*
 * Abstract battle effect read from XML. Its attributes set stacking, conflict priority,
 * application method, realization timing and duration. Subclasses implement ApplyEffect, and
 * RemoveEffect does nothing unless a subclass overrides it.
 */
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;

public abstract class BattleEffect : IDatatableElement
{
	public enum BattleEffectApplicationMethod
	{
		Additive,
		Override
	}

	public enum BattleEffectRealizationApplicationMethod
	{
		Instant,
		OnHit,
		OnVisualEffectEnd,
		OnUnitActionEnd
	}

	public enum State
	{
		Disable,
		Enable,
		InProgress,
		Finished,
	}

    #region XML serialization
	[XmlAttribute("IsPermanentEffect")]
	public bool IsPermanentEffect { get; set; }

	[XmlAttribute("IsCumulable")]
	public bool IsCumulable { get; protected set; }

	[XmlAttribute("ConflictPriority")]
	public int ConflictPriority { get; protected set; }

	[XmlAttribute("ApplicationMethod")]
	public BattleEffectApplicationMethod ApplicationMethod { get; protected set; }

	[XmlAttribute("RealizationApplicationMethod")]
	public BattleEffectRealizationApplicationMethod RealizationApplicationMethod { get; protected set; }

	[XmlAttribute("RealizationApplicationData")]
	public string RealizationApplicationData { get; protected set; }

	[XmlAttribute("RealizationApplicationIgnoreTarget")]
	public bool RealizationApplicationIgnoreTarget { get; protected set; }

	/// <summary>
	/// Duration is stored in DurationPeriod rather than in a field of its own.
	/// </summary>
	[XmlAttribute("Duration")]
	public int Duration
	{
		get
		{
			// Without a period, the duration reads as 0.
			if (this.DurationPeriod == null)
				return 0;

			return this.DurationPeriod.RoundDuration;
		}
		protected set
		{
			// The period is created on the first assignment, using BattlePeriod.Duration.
			if (this.DurationPeriod == null)
				this.DurationPeriod = new BattlePeriod(BattlePeriod.Duration);

			this.DurationPeriod.RoundDuration = value;
		}
	}
	#endregion
    #region IDatatableElement
    [XmlIgnore]
	public BattlePeriod DurationPeriod { get; private set; }

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			if (null != (StaticString)this.Name)
			{
				return this.Name.ToString();
			}
			return string.Empty;
		}
		set { this.Name = new StaticString(value); }
	}
    #endregion

    public abstract void ApplyEffect(BattleEffectContext battleEffectContext);

	/// <summary>
	/// Setting Duration first creates DurationPeriod, so every constructed effect has a period of 1
	/// round until the data overrides it. The other defaults are not cumulable, permanent,
	/// additive, priority 0 and instant realization.
	/// </summary>
	protected BattleEffect()
	{
		this.Duration = 1;
		this.IsCumulable = false;
		this.IsPermanentEffect = true;
		this.ApplicationMethod = BattleEffectApplicationMethod.Additive;
		this.ConflictPriority = 0;
		this.RealizationApplicationMethod = BattleEffectRealizationApplicationMethod.Instant;
		this.RealizationApplicationIgnoreTarget = false;
	}

	/// <summary>
	/// The base version is empty, and subclasses may override it.
	/// </summary>
	public virtual void RemoveEffect(BattleEffectContext battleEffectContext)
	{
	}
}
