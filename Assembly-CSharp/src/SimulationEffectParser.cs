/*
 * Builds tooltip effect lines for simulation descriptors and for a single property's current
 * modifiers. Descriptor parsing goes through the base parser, and ParseModifier adds turn counts
 * and upkeep display on top. For a property, ParseSimulationPropertyModifiers adds a base value
 * line first. It then sums composition children and modifier contributions into one shared
 * dictionary, and GenerateEffectDescriptionFromSummary turns each dictionary entry into one line.
 * The dictionary is cleared between the two passes, and the descriptor database is fetched lazily
 * and cached for later name lookups.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using SimulationModifierDescriptors = Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

public class SimulationEffectParser : Cyrotor.Unity.Gui.SimulationEffect.SimulationEffectParser, IGuiSimulationParser
{
    /// <summary>
    /// Null until the first lookup by name, then reused for every later call.
    /// </summary>
    private Cyrotor.Unity.Framework.IDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor> descriptorDatabase;

	/// <summary>
	/// Interface entry point that forwards all arguments unchanged to the base parser.
	/// </summary>
	void IGuiSimulationParser.ParseSimulationDescriptor(Cyrotor.Unity.Simulation.SimulationDescriptor descriptor, System.Collections.Generic.List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> effectDescriptions, Cyrotor.StaticString defaultClass, bool displayEmptyDescriptors, Cyrotor.Unity.Simulation.SimulationObject context, bool isContextTheSource)
	{
		base.ParseSimulationDescriptor(descriptor, effectDescriptions, defaultClass, displayEmptyDescriptors, context, isContextTheSource);
	}

    /// <summary>
    /// Runs every descriptor from the provider through the base parser with the provider's
    /// DefaultClass, hiding empty descriptors and treating the source as the context source. A null
    /// provider or a null descriptor sequence adds nothing.
    /// </summary>
    public void ParseSimulationDescriptor(IDescriptorEffectProvider descriptorEffectProvider, List<EffectDescription> effectDescriptions, SimulationObject source = null)
    {
        if (descriptorEffectProvider == null)
        {
            return;
        }

        IEnumerable<SimulationDescriptor> descriptors = descriptorEffectProvider.GetDescriptors();
        if (descriptors != null)
        {
            foreach (SimulationDescriptor descriptor in descriptors)
            {
                base.ParseSimulationDescriptor(descriptor, effectDescriptions, descriptorEffectProvider.DefaultClass, displayEmptyDescriptors: false, source, true);
            }
        }
    }

    public void ParseSimulationDescriptor(StaticString descriptorName, List<EffectDescription> effectDescriptions, StaticString defaultClass, SimulationObject source = null)
    {
        if (descriptorDatabase == null)
        {
            descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        }

        SimulationDescriptor descriptor;
        // An unknown name adds nothing to the list.
        if (descriptorDatabase.TryGetValue(descriptorName, out descriptor))
        {
            base.ParseSimulationDescriptor(descriptor, effectDescriptions, defaultClass, displayEmptyDescriptors: false, source, true);
        }
    }

    /// <summary>
    /// Running total for one summary line: Source is the text shown as From, Value is the summed
    /// contribution, and Timer is the remaining turns, where 0 means none are shown.
    /// </summary>
    private class TemporaryModifierData
    {
        public TemporaryModifierData(string source, float value, float timer)
        {
            this.Source = source;
            this.Value = value;
            this.Timer = timer;
        }

        public string Source { get; set; }
        public float Value { get; set; }
        public float Timer { get; set; }
    }

    /// <summary>
    /// Lines are appended in a fixed order: the base value, then composition classes, then modifier
    /// groups. With invertOperation, every shown value is negated.
    /// </summary>
    public void ParseSimulationPropertyModifiers(SimulationObject propertySource, StaticString propertyName, List<EffectDescription> effectDescriptions, bool invertOperation = false)
    {
        if (propertySource == null)
        {
            return;
        }

        SimulationProperty property = propertySource.GetProperty(propertyName);
        if (property == null)
        {
            return;
        }

        // Keyed by class name in the composition pass and by descriptor type in the modifier pass;
        // both lambdas write into it.
        Dictionary<string, TemporaryModifierData> valueByClasses = new Dictionary<string, TemporaryModifierData>();


        bool forcePercent = false;

        Cyrotor.Unity.Gui.GuiElement guiElement;
        // The tooltip settings for this property can hide it entirely (Ignore) or force percent
        // formatting.
        if (base.GuiService.GuiPanelHelper.TryGetGuiElement(propertyName, out guiElement) && guiElement is Cyrotor.Unity.Gui.ExtendedGuiElement)
        {
            var extendedGuiElement = guiElement as Cyrotor.Unity.Gui.ExtendedGuiElement;
            if (extendedGuiElement.TooltipElement != null)
            {
                if (extendedGuiElement.TooltipElement.Ignore)
                {
                    return;
                }

                forcePercent = extendedGuiElement.TooltipElement.Percent;
            }
        }

        // A base of zero or below never produces a line. With invertOperation, a base of 5 is
        // shown as -5.
        if (property.BaseValue > 0f)
        {
            Cyrotor.Unity.Gui.SimulationEffect.EffectDescription baseValueDescription = new Cyrotor.Unity.Gui.SimulationEffect.EffectDescription();

            bool isPercent = false;
            string formatProvider = string.Empty;
            string operatorToken = string.Empty;
            // The Flat operation supplies the operator token, format and factor; forcePercent then
            // replaces only the format string, while isPercent stays as returned.
            float factor = base.ComputeOperationTypeToken(SimulationModifierDescriptor.ModifierOperation.Flat, ref operatorToken, ref formatProvider, ref isPercent);
            if (forcePercent)
            {
                formatProvider = "#####0%";
            }

            {
                float baseValue = property.BaseValue;
                if (invertOperation)
                {
                    baseValue = -property.BaseValue;
                }

                baseValueDescription.Value = this.ComputeReadableFloat(baseValue, isPercent, formatProvider, factor);
                baseValueDescription.Operator = operatorToken;
                // For negative values the operator token is dropped, so the sign comes only from
                // the formatted value.
                if (baseValue < 0f)
                {
                    baseValueDescription.Operator = string.Empty;
                }
            }

            // An empty formatted value means there is nothing to show, so no line is added.
            if (baseValueDescription != null && !string.IsNullOrEmpty(baseValueDescription.Value))
            {
                baseValueDescription.Symbol = base.ComputePropertySymbol(propertyName);
                baseValueDescription.From = base.ComputeReadableString(property.Name, true);
                effectDescriptions.Add(baseValueDescription);
            }
        }

        SimulationPropertyRefreshContext context = SimulationPropertyRefreshContext.GetContext();
        // Only composed properties get a composition pass. Children are grouped only for Split
        // composition; other kinds leave the dictionary empty, so the summary call adds no lines.
        if (property.PropertyDescriptor.Composition != SimulationPropertyComposition.None)
        {
            context.CompositionProcess(
                property,
                propertySource,
                (child, intermediateValue) =>
                {
                    if (property.PropertyDescriptor.Composition == SimulationPropertyComposition.Split)
                    {
                        // Children are grouped by the descriptor name of their "Class" type, so
                        // two children of one class contributing 2 and 3 give a single entry of 5.
                        string valueClass = child.GetDescriptorNameFromType((StaticString)"Class");
                        if (valueByClasses.ContainsKey(valueClass))
                        {
                            valueByClasses[valueClass].Value += intermediateValue;
                        }
                        else
                        {
                            valueByClasses.Add(valueClass, new TemporaryModifierData(valueClass, intermediateValue, 0f));
                        }
                    }
                });

            GenerateEffectDescriptionFromSummary(propertyName, effectDescriptions, valueByClasses, invertOperation, forcePercent);
            // Emptied so the composition sums are not repeated in the modifier pass.
            valueByClasses.Clear();
        }

        context.Process(property,
            propertySource,
            false,
            (provider, intermediateValue) =>
            {
                // Modifiers with the Ignore operation add nothing.
                if (provider.ModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Ignore)
                {
                    return;
                }

                string valueType = provider.DescriptorHolder.Descriptor.Type;
                string valueName = provider.DescriptorHolder.Descriptor.Name;

                float remainingTimer = 0f;
                // Local modifiers are those held by the property's own object, or those not bound
                // on source. They are filtered and may be renamed; all other modifiers only record
                // a remaining turn count.
                if (provider.DescriptorHolder.Context == propertySource || !provider.ModifierDescriptor.IsBindOnSource)
                {
                    // Descriptor types in the exception list are hidden, but only for local
                    // modifiers.
                    if (this.LocalDescriptorTypeException != null && this.LocalDescriptorTypeException.Exists(match => match == provider.DescriptorHolder.Descriptor.Type))
                    {
                        return;
                    }

                    if (provider.ModifierDescriptor.Path.Length > 0)
                    {
                        // The modifier's path must match the source's tags at the provider's path
                        // index, or the modifier is skipped.
                        if (!provider.ModifierDescriptor.Path.ValidateTagsAt(propertySource.Tags, provider.PathIndex))
                        {
                            return;
                        }
                    }

                    // When the operand (the single value, or the left value of a binary modifier)
                    // is a precomputed StaticString, that string becomes both the grouping key and
                    // the label. Modifiers that refer to the same named value then merge into one
                    // line.
                    if (provider.ModifierDescriptor is SimulationModifierDescriptors.SingleSimulationModifierDescriptor)
                    {
                        SimulationModifierDescriptors.SingleSimulationModifierDescriptor sourceProvider = provider.ModifierDescriptor as SimulationModifierDescriptors.SingleSimulationModifierDescriptor;
                        if (sourceProvider.PrecomputedValue is StaticString)
                        {
                            valueType = (string)(sourceProvider.PrecomputedValue as StaticString);
                            valueName = valueType;
                        }
                    }
                    else if (provider.ModifierDescriptor is SimulationModifierDescriptors.BinarySimulationModifierDescriptor)
                    {
                        SimulationModifierDescriptors.BinarySimulationModifierDescriptor sourceProvider = provider.ModifierDescriptor as SimulationModifierDescriptors.BinarySimulationModifierDescriptor;
                        if (sourceProvider.LeftPrecomputedValue is StaticString)
                        {
                            valueType = (string)(sourceProvider.LeftPrecomputedValue as StaticString);
                            valueName = valueType;
                        }
                    }
                }
                else
                {
                    // The timer is read only when the holder context's ClassTimed descriptor is
                    // ClassTimedBonus; otherwise it stays 0.
                    StaticString classTimedType = provider.DescriptorHolder.Context.GetDescriptorNameFromType("ClassTimed");
                    if (classTimedType == (StaticString)"ClassTimedBonus")
                    {
                        remainingTimer = provider.DescriptorHolder.Context.GetPropertyValue(SimulationProperties.RemainingTime);
                    }
                }

                // Contributions of one type merge: +2 and +3 of type X give one line of 5. On a
                // merge, the label switches to the type and the timer is overwritten, so the last
                // visited modifier's turns are shown.
                if (valueByClasses.ContainsKey(valueType))
                {
                    valueByClasses[valueType].Value += intermediateValue;
                    valueByClasses[valueType].Source = valueType;
                    valueByClasses[valueType].Timer = remainingTimer;

                }
                else
                {
                    // A new entry keeps the descriptor name as its label, unless the precomputed
                    // value replaced it.
                    valueByClasses.Add(valueType, new TemporaryModifierData(valueName, intermediateValue, remainingTimer));
                }
            });

        GenerateEffectDescriptionFromSummary(propertyName, effectDescriptions, valueByClasses, invertOperation, forcePercent);
    }

    /// <summary>
    /// The base builds the line first; this method then adds remaining turns for timed bonus
    /// sources and shows city money upkeep as a subtraction.
    /// </summary>
    protected override void ParseModifier(SimulationModifierDescriptor modifierDescriptor, StaticString defaultClass, SimulationObject source, bool isContextSource, out EffectDescription effectMapperElementDescription)
    {
        base.ParseModifier(modifierDescriptor, defaultClass, source, isContextSource, out effectMapperElementDescription);

        if (effectMapperElementDescription != null && source != null)
        {
            StaticString classTimedType = source.GetDescriptorNameFromType("ClassTimed");
            if (classTimedType == (StaticString)"ClassTimedBonus")
            {
                float remainingTimer = source.GetPropertyValue(SimulationProperties.RemainingTime);
                // A timer of zero or less leaves TurnDuration unset.
                if (remainingTimer > 0f)
                {
                    effectMapperElementDescription.TurnDuration = this.ComputeReadableFloat(remainingTimer, true, "#####0.#", 0f);
                }
            }
        }

        if (effectMapperElementDescription != null && modifierDescriptor.TargetPropertyName == SimulationProperties.CityMoneyUpkeep)
        {
            // Upkeep always gets the "-" operator, whatever the value's sign. When target text is
            // present, it is cleared and the upkeep name moves into From.
            effectMapperElementDescription.Operator = "-";
            if (!string.IsNullOrEmpty(effectMapperElementDescription.On))
            {
                effectMapperElementDescription.On = string.Empty;
                effectMapperElementDescription.From = this.ComputeReadableString(SimulationProperties.CityMoneyUpkeep, true);
            }
        }
    }

    /// <summary>
    /// Emits one line per entry, in the dictionary's enumeration order, with the same formatting
    /// rules as the base value line. Entries whose value formats to empty are skipped.
    /// </summary>
    private void GenerateEffectDescriptionFromSummary(StaticString propertyName, List<EffectDescription> effectDescriptions, Dictionary<string, TemporaryModifierData> valueByClasses, bool invertOperation, bool forcePercent)
    {
        foreach (var pair in valueByClasses)
        {
            EffectDescription effectDescription = new EffectDescription();

            bool isPercent = false;
            string formatProvider = string.Empty;
            string operatorToken = string.Empty;
            float factor = base.ComputeOperationTypeToken(SimulationModifierDescriptor.ModifierOperation.Flat, ref operatorToken, ref formatProvider, ref isPercent);
            effectDescription.Operator = operatorToken;
            {
                float value = pair.Value.Value;
                if (invertOperation)
                {
                    value = -pair.Value.Value;
                }

                // Applied after ComputeOperationTypeToken, so it overrides whatever format that
                // call returned.
                if (forcePercent)
                {
                    formatProvider = "#####0%";
                }

                effectDescription.Value = this.ComputeReadableFloat(value, isPercent, formatProvider, factor);
                effectDescription.Operator = operatorToken;
                if (value < 0f)
                {
                    effectDescription.Operator = string.Empty;
                }
            }

            if (effectDescription != null && string.IsNullOrEmpty(effectDescription.Value))
            {
                continue;
            }

            effectDescription.Symbol = this.ComputePropertySymbol(propertyName);
            // Uses the entry's Source, which is the class name, type or descriptor name chosen
            // while summing.
            effectDescription.From = base.ComputeReadableString(pair.Value.Source, true);
            // Only a positive timer adds a turn count to the line.
            if (pair.Value.Timer > 0f)
            {
                effectDescription.TurnDuration = this.ComputeReadableFloat(pair.Value.Timer, true, "#####0.#", 0f);
            }

            effectDescriptions.Add(effectDescription);
        }
    }

	/// <summary>
	/// Forwards to the base scope lookup for a simulation path.
	/// </summary>
	void IGuiSimulationParser.GetScope(Cyrotor.Unity.Simulation.SimulationPath path, out string to)
	{
		base.GetScope(path, out to);
	}
	/// <summary>
	/// Forwards to the base scope lookup for path tokens.
	/// </summary>
	void IGuiSimulationParser.GetScope(Cyrotor.Path.PathTokens pathTokens, out string to)
	{
		base.GetScope(pathTokens, out to);
	}
	/// <summary>
	/// Exposes the same list that hides descriptor types from local modifiers in
	/// ParseSimulationPropertyModifiers.
	/// </summary>
	System.Collections.Generic.List<Cyrotor.StaticString> IGuiSimulationParser.LocalDescriptorTypeException
	{
		get
		{
			return this.LocalDescriptorTypeException;
		}
		set
		{
			this.LocalDescriptorTypeException = value;
		}
	}
}
