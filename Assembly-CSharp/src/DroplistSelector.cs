/*
 * Selector for a drop list; Weighted is an alias that shares Default's value 0.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public enum DroplistSelector
{
    Default,

    TechnologyEraNumber,

    Weighted = Default
}
