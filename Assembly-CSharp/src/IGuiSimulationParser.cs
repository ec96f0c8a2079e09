/*
 * Turns simulation descriptors, descriptor providers and property modifiers into EffectDescription
 * entries put in a list the caller supplies. It also resolves a simulation path or path tokens
 * into a scope string through an out parameter.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;

public interface IGuiSimulationParser
{
    /// <summary>
    /// A settable list of StaticString values.
    /// </summary>
    List<StaticString> LocalDescriptorTypeException { get; set; }

    void GetScope(SimulationPath path, out string to);

    void GetScope(Cyrotor.Path.PathTokens pathTokens, out string to);

    void ParseSimulationDescriptor(IDescriptorEffectProvider descriptorEffectProvider, List<EffectDescription> effectDescriptions, SimulationObject source = null);

    /// <summary>
    /// Empty descriptors are described only when displayEmptyDescriptors is set, and
    /// contextIsTheSource defaults to true.
    /// </summary>
    void ParseSimulationDescriptor(SimulationDescriptor descriptor, List<EffectDescription> effectDescriptions, StaticString defaultClass, bool displayEmptyDescriptors = false, SimulationObject context = null, bool contextIsTheSource = true);

    void ParseSimulationDescriptor(StaticString descriptorName, List<EffectDescription> effectDescriptions, StaticString defaultClass, SimulationObject source = null);

    /// <summary>
    /// Setting invertOperation describes the modifiers with their operation inverted.
    /// </summary>
    void ParseSimulationPropertyModifiers(SimulationObject propertySource, StaticString propertyName, List<EffectDescription> effectDescriptions, bool invertOperation = false);
}
