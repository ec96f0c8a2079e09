/*
 * Tracks one diplomatic score modifier whose Value follows its definition's curve over turns,
 * scaled by a positive Multiplier, and saves or loads itself as XML. Each turn EndTurnUpdate first
 * calls RefreshTrend, which asks ComputeTheoricalTrend for the gap between the curve one step
 * ahead and the current Value, then scales that gap by the caller's trendRatio. EndTurnUpdate then
 * adds Trend to Value and advances CurveProgressionPercent by at most one step of
 * 1/MinimumTurnDuration. Once progression reaches 1, Value is pinned to the curve's end value.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class DiplomaticRelationScoreModifier : IXmlSerializable
{
	public static class Names
	{
		public static readonly StaticString Peaceful = "DiplomaticRelationScoreModifierPeaceful";
		public static readonly StaticString StateWar = "DiplomaticRelationScoreModifierStateWar";
		public static readonly StaticString StatePeace = "DiplomaticRelationScoreModifierStatePeace";
		public static readonly StaticString StateAlliance = "DiplomaticRelationScoreModifierStateAlliance";
		public static readonly StaticString LastWar = "DiplomaticRelationScoreModifierLastWar";
	}
	public float CurveProgressionPercent {
		get;
		protected set;
	}
	public DiplomaticRelationScoreModifierDefinition Definition {
		get;
		private set;
	}
	public int Id {
		get;
		protected set;
	}
	public bool IsFinished {
		get {
			// Both conditions are needed: a modifier whose curve ends at, say, -5 has finished
			// progressing but stays active because its value is still significant.
			return this.IsProgressionFinished && !this.IsTheValueSignificant;
		}
	}
	public bool IsProgressionFinished {
		get {
			return this.CurveProgressionPercent >= 1f;
		}
	}
	public bool IsTheValueSignificant {
		get {
			return Mathf.Abs(this.Value) >= 0.1f;
		}
	}
	public float Multiplier {
		get;
		protected set;
	}
	public float Trend {
		get;
		protected set;
	}
	public float Value {
		get;
		protected set;
	}
	public DiplomaticRelationScoreModifier(DiplomaticRelationScoreModifierDefinition definition, int id, float multiplier = 1f)
	{
		// Multiplier must be positive because EndTurnUpdate divides by it to recover the unscaled
		// value.
		if (multiplier <= 0f)
		{
			throw new ArgumentOutOfRangeException("multiplier");
		}
		this.Definition = definition;
		// A MinimumTurnDuration of zero or less starts the modifier at full progression, so the
		// constructor evaluates the curve at 1 and Trend stays 0.
		this.CurveProgressionPercent = ((this.Definition.MinimumTurnDuration <= 0) ? 1f : 0f);
		this.Multiplier = multiplier;
		this.Id = id;
		// Like the per-turn values, this initial value is scaled by Multiplier.
		this.Value = ((this.Definition.Curve == null) ? 0f : this.Definition.Curve.EvaluateAndUnnormalize((!this.IsProgressionFinished) ? 0f : 1f, this.Definition.ScoreAxisMinimumValue, this.Definition.ScoreAxisMaximumValue) * this.Multiplier);
		this.Trend = 0f;
	}
	public void ReadXml(XmlReader reader)
	{
		// The ID attribute has to be read before ReadStartElement moves past the start tag, and
		// the elements must be read in the same order WriteXml writes them.
		this.Id = reader.GetAttribute<int>("ID");
		reader.ReadStartElement();
		this.Multiplier = reader.ReadElementString<float>("Multiplier");
		this.CurveProgressionPercent = reader.ReadElementString<float>("CurveProgressionPercent");
		this.Trend = reader.ReadElementString<float>("Trend");
		this.Value = reader.ReadElementString<float>("Value");
		StaticString staticString = reader.ReadElementString<string>("DefinitionReference");
		IDatabase<DiplomaticRelationScoreModifierDefinition> database = Databases.GetDatabase<DiplomaticRelationScoreModifierDefinition>(false);
		DiplomaticRelationScoreModifierDefinition definition;
		// Only the definition's name is saved, so the definition is looked up again here by that
		// name.
		database.TryGetValue(staticString, out definition);
		this.Definition = definition;
	}
	public void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("ID", this.Id);
		writer.WriteElementString<float>("Multiplier", this.Multiplier);
		writer.WriteElementString<float>("CurveProgressionPercent", this.CurveProgressionPercent);
		writer.WriteElementString<float>("Trend", this.Trend);
		writer.WriteElementString<float>("Value", this.Value);
		writer.WriteElementString<string>("DefinitionReference", this.Definition.Name);
	}
	public float ComputeTheoricalTrend()
	{
		if (this.IsProgressionFinished)
		{
			return 0f;
		}
		// Example: MinimumTurnDuration 4 gives a step of 0.25, so from progression 0.5 the curve
		// is read at 0.75, multiplied by Multiplier, and the current Value is subtracted.
		float progressionStep = (this.Definition.MinimumTurnDuration <= 0) ? 0f : (1f / (float)this.Definition.MinimumTurnDuration);
		float nextValue = this.Definition.Curve.EvaluateAndUnnormalize(this.CurveProgressionPercent + progressionStep, this.Definition.ScoreAxisMinimumValue, this.Definition.ScoreAxisMaximumValue) * this.Multiplier;
		return nextValue - this.Value;
	}
	public void EndTurnUpdate(float trendRatio)
	{
		// Trend is refreshed before Value moves, so the value step below uses this turn's ratio.
		this.RefreshTrend(trendRatio);
		if (this.IsProgressionFinished)
		{
			// Once complete, the value snaps to the curve's end, scaled by Multiplier.
			this.Value = this.Definition.Curve.EvaluateAndUnnormalize(1f, this.Definition.ScoreAxisMinimumValue, this.Definition.ScoreAxisMaximumValue) * this.Multiplier;
		}
		else
		{
			float progressionStep = (this.Definition.MinimumTurnDuration <= 0) ? 0f : (1f / (float)this.Definition.MinimumTurnDuration);
			float progressionDelta = 0f;
			// With a reduced ratio, progression moves only as far as the value did. Value+Trend is
			// unscaled and normalized to the axis, and the curve is searched between the current
			// and next step for that point, with a tolerance of 0.002. Example: axis -10..10,
			// Multiplier 2 and Value+Trend 4 give 2, then percent 0.6.
			if (trendRatio < 1f)
			{
				float unscaledValue = (this.Value + this.Trend) / this.Multiplier;
				float percent = (unscaledValue - this.Definition.ScoreAxisMinimumValue) / (this.Definition.ScoreAxisMaximumValue - this.Definition.ScoreAxisMinimumValue);
				progressionDelta = this.Definition.Curve.FindNearestXValue(percent, this.CurveProgressionPercent, this.CurveProgressionPercent + progressionStep, 0.002f) - this.CurveProgressionPercent;
			}
			else
			{
				progressionDelta = progressionStep;
			}
			// The clamp keeps progression from going backwards or moving more than one step in a
			// turn.
			this.CurveProgressionPercent += Mathf.Clamp(progressionDelta, 0f, progressionStep);
			this.Value += this.Trend;
		}
	}
	public void RefreshTrend(float trendRatio)
	{
		if (this.IsProgressionFinished)
		{
			this.Trend = 0f;
		}
		else
		{
			float theoricalTrend = this.ComputeTheoricalTrend();
			// Example: a theoretical trend of 3 with a ratio of 0.5 gives a Trend of 1.5.
			this.Trend = theoricalTrend * trendRatio;
		}
	}
}
