/*
 * Changes the base value of a sealed simulation property on the target unit by a formula result
 * and undoes the change on removal. ApplyEffect evaluates the pre-tokenized formula with the
 * target unit as context, plus the initiator and its unit target. It then writes a new base value
 * derived from the current value according to Operation. What RemoveEffect needs to undo this is
 * stored in BattleEffectContextData: the applied amount for addition and subtraction, or the
 * previous value for assignment. RemoveEffect reads that float back and applies the inverse, so
 * the same context object must reach both calls.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;

public class BattleEffect_ChangeSealedPropertyValue : BattleEffect
{
	private string initialValue;
	private object[] interpreterTokens;

	public BattleEffect_ChangeSealedPropertyValue()
	{
		// Make the attribute cumulable by default
		this.IsCumulable = true;

		this.IsPermanentEffect = false;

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
	public StaticString PropertyName
	{
		get;
		set;
	}

	[XmlAttribute("PropertyName")]
	public string XmlSerializablePropertyName
	{
		get
		{
			if (null != this.PropertyName)
			{
				return this.PropertyName.ToString();
			}
			return string.Empty;
		}
		set
		{
			this.PropertyName = new StaticString(value);
		}
	}

	public override void ApplyEffect(BattleEffectContext battleEffectContext)
	{
		if (battleEffectContext == null)
		{
			throw new System.ArgumentNullException("battleEffectContext");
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
		// A text result is parsed with the invariant culture; anything that is still not a float
		// ends the effect before the property is touched.
		if (result is string && float.TryParse((string)result, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue))
		{
			result = parsedValue;
		}
		if (result == null || !(result is float))
		{
			return;
		}

		SimulationProperty property = battleEffectContext.Target.Unit.SimulationObject.GetProperty(this.PropertyName);
		// Properties that do not exist or have no descriptor are left alone, and so are properties
		// that are not sealed.
		if (property == null || property.PropertyDescriptor == null)
		{
			return;
		}
		if (!property.PropertyDescriptor.IsSealed)
		{
			return;
		}

		// The unit is refreshed before the current value is read, and the new base value is
		// computed from that current value rather than from the previous base value.
		battleEffectContext.Target.Unit.Refresh(false);
		float currentValue = battleEffectContext.Target.Unit.GetCurrentPropertyValue(this.PropertyName);
		switch(this.Operation)
		{
		case OperationType.Addition:
			// Example: with a current value of 10 and a result of 3, the base becomes 13 and 3 is
			// stored for removal.
			battleEffectContext.BattleEffectContextData = result;
			battleEffectContext.Target.Unit.SetPropertyBaseValue(this.PropertyName, (float)(currentValue + (float)result), true);
			break;
		case OperationType.Affectation:
			// Assignment stores the old current value, not the result, so removal can put it back:
			// current 10, result 4 sets the base to 4 and stores 10.
			battleEffectContext.BattleEffectContextData = currentValue;
			battleEffectContext.Target.Unit.SetPropertyBaseValue(this.PropertyName, (float)result, true);
			break;
		case OperationType.Subtraction:
			battleEffectContext.BattleEffectContextData = result;
			battleEffectContext.Target.Unit.SetPropertyBaseValue(this.PropertyName, (float)(currentValue - (float)result), true);
			break;
		}
	}

	public override void RemoveEffect(BattleEffectContext battleEffectContext)
	{
		if (battleEffectContext == null)
		{
			throw new System.ArgumentNullException("battleEffectContext");
		}

		base.RemoveEffect(battleEffectContext);

		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}

		// With no float stored, ApplyEffect stopped before changing anything, so there is nothing
		// to undo.
		if (!(battleEffectContext.BattleEffectContextData is float))
		{
			return;
		}

		float value = (float)battleEffectContext.BattleEffectContextData;
		battleEffectContext.Target.Unit.Refresh(false);
		float currentValue = battleEffectContext.Target.Unit.GetCurrentPropertyValue(this.PropertyName);
		switch(this.Operation)
		{
		case OperationType.Addition:
			// The undo works from the current value at removal time, so other changes made
			// meanwhile are kept: if the value reached 15 after adding 3, the base becomes 12.
			battleEffectContext.Target.Unit.SetPropertyBaseValue(this.PropertyName, (float)(currentValue - value), true);
			break;
		case OperationType.Affectation:
			// Assignment is undone by restoring the stored previous value outright, which also
			// discards any change made to the property since.
			battleEffectContext.Target.Unit.SetPropertyBaseValue(this.PropertyName, (float)value, true);
			break;
		case OperationType.Subtraction:
			battleEffectContext.Target.Unit.SetPropertyBaseValue(this.PropertyName, (float)(currentValue + value), true);
			break;
		}

		// The unit is refreshed again so that its derived values reflect the restored base value.
		battleEffectContext.Target.Unit.Refresh(false);
	}

	public enum OperationType
	{
		Addition,
		Subtraction,
		Affectation
	}
}
