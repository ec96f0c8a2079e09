/*
 * Describes a resource read from XML, with its category, optional location variants and simulation
 * effects, and resolves its name for a simulation context. For Alias resources, the first location
 * whose path yields objects in that context supplies the name. Otherwise the definition's own name
 * is used.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class ResourceDefinition : DatatableElement
{
    public ResourceDefinition()
    {
        this.SimulationEffects = null;
    }

    [XmlElement(ElementName = "ResourceLocation", Type = typeof(ResourceLocationDefinition))]
    public ResourceLocationDefinition[] ResourceLocationDefinitions { get; set; }

    [XmlAttribute("Type")]
    public Type ResourceType { get; private set; }

    [XmlElement(Type = typeof(SimulationEffect), ElementName = "SimulationEffect")]
    public SimulationEffect[] SimulationEffects { get; private set; }

    public StaticString GetName(SimulationObject context)
    {
        // Only Alias resources search locations. For them, ResourceLocationDefinitions must be
        // non-null, or reading its Length fails.
        if (this.ResourceType == Type.Alias)
        {
            for (int i = 0; i < this.ResourceLocationDefinitions.Length; i++)
            {
                ResourceLocationDefinition resourceLocationDefinition = this.ResourceLocationDefinitions[i];
                SimulationObject[] objects = resourceLocationDefinition.LocationPath.GetValidatedObjects(context);
                // Entries are tried in array order, so the earliest match wins. If none match,
                // control falls through to Name.
                if (objects.Length > 0)
                {
                    return resourceLocationDefinition.Name;
                }
            }
        }
        return this.Name;
    }

    /// <summary>
    /// Inside this class, Type names this nested enum rather than System.Type.
    /// </summary>
    public enum Type
    {
        Common,
        Strategic,
        Luxury,
        Alias
    }
}
