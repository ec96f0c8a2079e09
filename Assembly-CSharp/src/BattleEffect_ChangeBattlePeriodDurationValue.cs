/*
 * Changes the remaining round count of the active periods of one type on the effect's target by a
 * value computed from a formula. The formula is tokenized once, when the InterpreterFormula
 * attribute is set. It is evaluated at apply time against the target unit, with the initiator and
 * the initiator's unit target registered as extra named objects. The numeric result is floored to
 * whole rounds and then added, subtracted or assigned to each matching period according to
 * Operation.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;

public class BattleEffect_ChangeBattlePeriodDurationValue : BattleEffect
{
	/// <summary>
	/// Raw formula text, kept only so the attribute can be written back out; interpreterTokens
	/// holds the parsed form used at runtime.
	/// </summary>
	private string initialValue;
	private object[] interpreterTokens;

	public BattleEffect_ChangeBattlePeriodDurationValue()
	{
		// Make the attribute cumulable by default
		this.IsCumulable = true;

		this.Operation = OperationType.Addition;
	}

	[XmlAttribute()]
	public string InterpreterFormula
	{
		get
		{
			return this.initialValue;
		}
		set
		{
			this.initialValue = value;
			// Parsing in the setter means the formula is tokenized once at load time rather than
			// on each application; ApplyEffect does nothing while the tokens are null.
			this.interpreterTokens = Interpreter.InfixTransform(value);
		}
	}

	[XmlAttribute()]
	public OperationType Operation
	{
		get;
		set;
	}

	[XmlIgnore()]
	public StaticString PeriodType
	{
		get;
		set;
	}

	[XmlAttribute("PeriodType")]
	public string XmlSerializablePeriodType
	{
		get
		{
			if (null != this.PeriodType)
			{
				return this.PeriodType.ToString();
			}
			return string.Empty;
		}
		set
		{
			// Any attribute value produces a StaticString, so PeriodType is null only when the
			// attribute was absent.
			this.PeriodType = new StaticString(value);
		}
	}

	public override void ApplyEffect(BattleEffectContext battleEffectContext)
	{
		if (battleEffectContext == null)
		{
			throw new ArgumentNullException("battleEffectContext");
		}

		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}
		if (this.interpreterTokens == null)
		{
			return;
		}

		InterpreterContext interpreterContext = new InterpreterContext(battleEffectContext.Target.Unit.SimulationObject);
		if (battleEffectContext.Initiator != null)
		{
			interpreterContext.Register("Initiator", battleEffectContext.Initiator.SimulationObject);
			BattleSimulationTarget unitTarget = battleEffectContext.Initiator.GetUnitTarget();
			if (unitTarget.Unit != null)
			{
				interpreterContext.Register("InitiatorTarget", unitTarget.Unit.SimulationObject);
			}
		}
		object result = Interpreter.Execute(this.interpreterTokens, interpreterContext);

		float parsedValue;
		// The interpreter may return text; it is parsed with the invariant culture, so "2.5" reads
		// the same on any locale, and any result that is still not a float aborts the effect.
		if (result is string && float.TryParse((string)result, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue))
		{
			result = parsedValue;
		}
		if (result == null || !(result is float))
		{
			return;
		}
		// FloorToInt rounds toward negative infinity: 2.7 gives 2 rounds and -0.5 gives -1.
		int roundDelta = UnityEngine.Mathf.FloorToInt((float)result);
		foreach (ActivePeriod activePeriode in battleEffectContext.Simulation.GetTargetActivePeriods(battleEffectContext.Target))
		{
			// Only periods whose type equals the configured PeriodType are changed; the rest are
			// left as they are.
			if (activePeriode.Period.Type != PeriodType)
			{
				continue;
			}
			// Operation values other than the three listed match no case and change nothing.
			switch(Operation)
			{
			case OperationType.Addition:
				activePeriode.RemainingRound += roundDelta;
				break;
			case OperationType.Affectation:
				activePeriode.RemainingRound = roundDelta;
				break;
			case OperationType.Subtraction:
				activePeriode.RemainingRound -= roundDelta;
				break;
			}
		}
	}

	public enum OperationType
	{
		Addition,
		Subtraction,
		Affectation
	}
}
