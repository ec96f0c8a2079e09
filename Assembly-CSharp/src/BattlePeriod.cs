/*
 * BattlePeriod describes a period loaded from XML through its Duration, Infinite and Type
 * attributes. ActivePeriod tracks a running period by counting rounds against it. Each call to
 * OnRoundStart adds one round, and IsFinished becomes true once that count reaches the period's
 * duration.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class ActivePeriod
{
	public ActivePeriod(object context, BattlePeriod period, int startedRoundDurationValue = 0)
	{
		if (period == null)
		{
			throw new ArgumentNullException("period");
		}

		this.Context = context;
		this.Period = period;
		this.CurrentRoundDuration = startedRoundDurationValue;
	}

	public object Context { get; private set; }
	public BattlePeriod Period { get; private set; }

	public int CurrentRoundDuration { get; private set; }

	public bool IsFinished
	{
		get
		{
			// For a three-round period that starts at zero, this becomes true after the third
			// OnRoundStart.
			return this.CurrentRoundDuration >= this.Period.RoundDuration;
		}
	}

	public int RemainingRound
	{
		get
		{
			return this.Period.RoundDuration - this.CurrentRoundDuration;
		}
		set
		{
			// Setting the remaining rounds moves the count: with a duration of 5, setting 2 makes
			// the count 3.
			this.CurrentRoundDuration = this.Period.RoundDuration - value;
		}
	}

	public void OnRoundStart()
	{
		this.CurrentRoundDuration++;
	}
}

[XmlRoot("Period")]
[XmlType("Period")]
public class BattlePeriod
{
	public static StaticString Cooldown = new StaticString("Cooldown");

	public static StaticString Duration = new StaticString("Duration");

	public static StaticString Incantation = new StaticString("Incantation");

	public BattlePeriod()
	{
	}

	public BattlePeriod(StaticString type)
	{
		this.Type = type;
	}

	[XmlIgnore]
	public StaticString Type { get; set; }

	[XmlAttribute]
	public bool Infinite { get; set; }

	[XmlAttribute("Duration")]
	public int RoundDuration
	{
		get
		{
			// Infinite overrides the stored value, so the duration reads as int.MaxValue whatever
			// Duration held.
			if (this.Infinite)
			{
				return int.MaxValue;
			}
			return this.roundDuration;
		}
		set
		{
			this.roundDuration = value;
		}
	}

	[XmlAttribute("Type")]
	public string XmlSerializableType
	{
		get
		{
			// Type is skipped by XML and goes through this string instead, and a null Type gives
			// an empty attribute.
			if (null != this.Type)
			{
				return this.Type.ToString();
			}
			return string.Empty;
		}
		set
		{
			this.Type = new StaticString(value);
		}
	}

	private int roundDuration;
}
