/*
 * Holds one season's definition and turn span, and supplies its simulation descriptors to the
 * effect system. The constructor resolves a duration curve only when the definition names both a
 * following season and a curve reference. Setting StartTurn rolls a fresh duration through
 * ComputeDuration and derives EndTurn from it, so each assignment can give a different span.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class Season : IDescriptorEffectProvider
{
	public Season(SeasonDefinition seasonDefinition)
	{
		this.SeasonDefinition = seasonDefinition;
		AnimationCurve durationCurve = null;
		// If either value is missing, DurationCurve stays null and ComputeDuration returns
		// int.MaxValue.
		if (!string.IsNullOrEmpty(this.SeasonDefinition.FollowingSeason) && !StaticString.IsNullOrEmpty(this.SeasonDefinition.SeasonDurationCurveReference))
		{
			IDatabase<AnimationCurve> database = Databases.GetDatabase<AnimationCurve>(false);
			if (database != null)
			{
				if (!database.TryGetValue(this.SeasonDefinition.SeasonDurationCurveReference, out durationCurve))
				{
				}
			}
			else
			{
			}
		}
		this.DurationCurve = durationCurve;
	}

	StaticString IDescriptorEffectProvider.DefaultClass
	{
		get { return SeasonDefinition.DefaultClass; }
	}

	IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
	{
		List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		// A missing descriptor database gives an empty list, and references that do not resolve
		// are skipped below.
		if (database == null) return descriptors;
		List<SimulationDescriptorReference> descriptorReferences = this.SeasonDefinition.GetSimulationDescriptorReferences(null);
		if (descriptorReferences != null)
		{
			for (int i = 0; i < descriptorReferences.Count; i++)
			{
				SimulationDescriptor sd;
				if (database.TryGetValue(descriptorReferences[i], out sd)) descriptors.Add(sd);
			}
		}
		return descriptors;
	}

	~Season()
	{
	}

	public SeasonDefinition SeasonDefinition { get; set; }
	public int StartTurn
	{
		get
		{
			return this.startTurn;
		}
		set
		{
			this.startTurn = value;
                this.CurrentDuration = ComputeDuration(value);
			this.EndTurn = (int)Math.Min((long)this.startTurn + this.CurrentDuration + 1, int.MaxValue);
		}
	}
	public int CurrentDuration { get; set; }
	public int EndTurn { get; set; }
	public int EstimatedStartTurn { get; set; }

	protected AnimationCurve DurationCurve { get; set; }

	public int ComputeDuration(int startingTurn)
	{
		if (this.DurationCurve == null) return int.MaxValue;
		System.Random rand = Season.durationRandom;
		// rand.Next(2R) - R lies in [-R, R-1] before scaling, so Randomness 10 gives a factor
		// offset from -0.10 to 0.09.
		float rnd = (float)(rand.Next(this.SeasonDefinition.Randomness * 2) - this.SeasonDefinition.Randomness) / 100f;
		float duration = this.DurationCurve.Curve.Evaluate(startingTurn);
		// The cast truncates, so a curve value of 20 with rnd 0.09 gives 21.8, stored as 21.
		int result = (int)((float)duration * (1f + rnd));
		return Math.Max(result, 1);
	}

	protected int startTurn;

	private static readonly System.Random durationRandom = new System.Random();
}
