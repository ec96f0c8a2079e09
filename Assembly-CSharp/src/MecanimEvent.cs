/*
 * Describes one timed animation event and the animator conditions that gate it. Each MecanimEvent
 * carries a type whose text becomes its name, a normalized clip time, one typed parameter, an
 * optional set of condition entries and a per-instance context. EventCondition.Test reads animator
 * parameters to decide whether the event passes. The context is attached with SetContext and later
 * published to the shared static Context through SetCurrentContext, so code handling the event can
 * learn which controller, layer and state raised it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
[Serializable]
public class MecanimEvent
{
	public enum MecanimEventTypes
	{
		Alteration_DefaultFx,
		Alteration_FootStep,
		Alteration_Death,
		Alteration_Hit,
		Alteration_WeaponTrail_Start,
		Alteration_WeaponTrail_Stop,
		Alteration_DeathEnd,
		Alteration_Projectile,
		Alteration_AttackEnd
	}
	public enum MecanimEventParamTypes
	{
		None,
		Int32,
		Float,
		String,
		Boolean
	}
	public enum EventConditionModes
	{
		Equal,
		NotEqual,
		GreaterThan,
		LessThan,
		GreaterEqualThan,
		LessEqualThan
	}
	public enum EventConditionParamTypes
	{
		Int,
		Float,
		Boolean
	}
	[Serializable]
	public class EventConditionEntry
	{
		public string ConditionParam;
		public MecanimEvent.EventConditionParamTypes ConditionParamType;
		public MecanimEvent.EventConditionModes ConditionMode;
		public float FloatValue;
		public int IntValue;
		public bool BoolValue;
	}
	/// <summary>
	/// Groups condition entries that must all hold; an empty list, or entries with no parameter
	/// name, impose nothing.
	/// </summary>
	[Serializable]
	public class EventCondition
	{
		public List<MecanimEvent.EventConditionEntry> Conditions = new List<MecanimEvent.EventConditionEntry>();
        /// <summary>
        /// Checks each entry against the animator's current parameter value and returns false on
        /// the first mismatch, so the entries combine as a logical AND. Example: an Int entry with
        /// GreaterThan and IntValue 2 fails when the animator holds 2, because 2 &lt;= 2.
        /// </summary>
        public bool Test(Animator animator)
        {
            if(this.Conditions.Count == 0)
            {
                return true;
            }

            for(int i = 0; i < this.Conditions.Count; ++i)
            {
                var entry = this.Conditions[i];
                // An entry without a parameter name is skipped rather than read from the animator.
                if(string.IsNullOrEmpty(entry.ConditionParam))
                {
                    continue;
                }

                switch(entry.ConditionParamType)
                {
                    case EventConditionParamTypes.Int:
                        var animatorIntParamValue = animator.GetInteger(entry.ConditionParam);
                        switch(entry.ConditionMode)
                        {
                            case EventConditionModes.Equal:
                                if(animatorIntParamValue != entry.IntValue)
                                {
                                    return false;
                                }

                                break;
                            case EventConditionModes.NotEqual:
                                if(animatorIntParamValue == entry.IntValue)
                                {
                                    return false;
                                }

                                break;
                            case EventConditionModes.GreaterThan:
                                if(animatorIntParamValue <= entry.IntValue)
                                {
                                    return false;
                                }

                                break;
                            case EventConditionModes.LessThan:
                                if(animatorIntParamValue >= entry.IntValue)
                                {
                                    return false;
                                }

                                break;
                            case EventConditionModes.GreaterEqualThan:
                                if(animatorIntParamValue < entry.IntValue)
                                {
                                    return false;
                                }

                                break;
                            case EventConditionModes.LessEqualThan:
                                if(animatorIntParamValue > entry.IntValue)
                                {
                                    return false;
                                }

                                break;
                        }

                        break;
                    case EventConditionParamTypes.Float:
                        var animatorFloatParamValue = animator.GetFloat(entry.ConditionParam);
                        // Only GreaterThan and LessThan are tested for floats; any other mode
                        // leaves the entry passing.
                        switch(entry.ConditionMode)
                        {
                            case EventConditionModes.GreaterThan:
                                if(animatorFloatParamValue <= entry.FloatValue)
                                {
                                    return false;
                                }

                                break;
                            case EventConditionModes.LessThan:
                                if(animatorFloatParamValue >= entry.FloatValue)
                                {
                                    return false;
                                }

                                break;
                        }

                        break;
                    case MecanimEvent.EventConditionParamTypes.Boolean:
                        // Boolean entries ignore ConditionMode and always test for equality with
                        // BoolValue.
                        var animatorBoolParam = animator.GetBool(entry.ConditionParam);
                        if(animatorBoolParam != entry.BoolValue)
                        {
                            return false;
                        }

                        break;
                }
            }

            return true;
       }
	}
	/// <summary>
	/// Identifies where an event was raised: controller id, layer, state and tag hashes, plus the
	/// event itself in Current.
	/// </summary>
	public struct EventContext
	{
		public int ControllerId;
		public int Layer;
		public int StateHash;
		public int TagHash;
		public MecanimEvent Current;
	}
	
	public string EventName;
	public StaticString EventStaticName;
	public MecanimEvent.MecanimEventTypes EventType;
	public float NormalizedTime;
	public MecanimEvent.MecanimEventParamTypes ParamType;
	public int IntParam;
	public float FloatParam;
	public string StringParam;
	public bool BoolParam;
	public StaticString StaticStringParam;
	public MecanimEvent.EventCondition Condition;
	public bool Critical;
	/// <summary>
	/// Per-instance context, left at its default until SetContext is called.
	/// </summary>
	private MecanimEvent.EventContext context;
    /// <summary>
    /// Shared across all events; holds the context of whichever event was last passed to
    /// SetCurrentContext.
    /// </summary>
    public static MecanimEvent.EventContext Context { get; protected set; }

	/// <summary>
	/// Returns the field that matches ParamType, boxed, or null when ParamType is None.
	/// </summary>
	public object Parameter
	{
		get
		{
			switch (this.ParamType)
			{
			case MecanimEvent.MecanimEventParamTypes.Int32:
				return this.IntParam;
			case MecanimEvent.MecanimEventParamTypes.Float:
				return this.FloatParam;
			case MecanimEvent.MecanimEventParamTypes.String:
				return this.StringParam;
			case MecanimEvent.MecanimEventParamTypes.Boolean:
				return this.BoolParam;
			default:
				return null;
			}
		}
	}
	/// <summary>
	/// New events default to Alteration_DefaultFx, with EventName and EventStaticName built from
	/// that type's text so the name stays tied to the type.
	/// </summary>
	public MecanimEvent()
	{
		this.Condition = new MecanimEvent.EventCondition();
		this.EventType = MecanimEvent.MecanimEventTypes.Alteration_DefaultFx;
		this.EventName = this.EventType.ToString();
		this.EventStaticName = new StaticString(this.EventName);
	}
	/// <summary>
	/// Copies an event. The name is rebuilt from other's EventType rather than copied, and only the
	/// parameter field selected by ParamType is taken, so the others stay at their defaults;
	/// StaticStringParam is built from StringParam, which is set only for String parameters. The
	/// condition list is a new list but holds the same entry objects, and the context is not
	/// copied.
	/// </summary>
	public MecanimEvent(MecanimEvent other)
	{
		this.NormalizedTime = other.NormalizedTime;
		this.EventType = other.EventType;
		this.EventName = other.EventType.ToString();
		this.EventStaticName = new StaticString(this.EventName);
		this.ParamType = other.ParamType;
		switch (this.ParamType)
		{
		case MecanimEvent.MecanimEventParamTypes.Int32:
			this.IntParam = other.IntParam;
			break;
		case MecanimEvent.MecanimEventParamTypes.Float:
			this.FloatParam = other.FloatParam;
			break;
		case MecanimEvent.MecanimEventParamTypes.String:
			this.StringParam = other.StringParam;
			break;
		case MecanimEvent.MecanimEventParamTypes.Boolean:
			this.BoolParam = other.BoolParam;
			break;
		}
		this.StaticStringParam = new StaticString(this.StringParam);
		this.Condition = new MecanimEvent.EventCondition();
		this.Condition.Conditions = new List<MecanimEvent.EventConditionEntry>(other.Condition.Conditions);
		this.Critical = other.Critical;
	}
	/// <summary>
	/// Publishes e's stored context as the static Context; if SetContext was never called on e,
	/// Current there is null.
	/// </summary>
	public static void SetCurrentContext(MecanimEvent e)
	{
		MecanimEvent.Context = e.context;
	}
	/// <summary>
	/// Stores a copy of the context struct and points its Current at this event, so the published
	/// context refers back to this event.
	/// </summary>
	public void SetContext(MecanimEvent.EventContext context)
	{
		this.context = context;
		this.context.Current = this;
	}
}
