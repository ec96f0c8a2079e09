/*
 * Contract for reading a float attribute value by its name.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public interface IAttributeFeatureProvider
{
    float GetAttributeValue(Cyrotor.StaticString attributeName);
}
