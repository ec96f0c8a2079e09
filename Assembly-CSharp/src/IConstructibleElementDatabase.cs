/*
 * Lookup of constructible elements, either by name through TryGetValue or filtered by categories.
 * Filtered results come as a single array, as an enumerable, or through the out overload as a
 * jagged array of collections. The first and third forms take the categories as params.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Collections;
using System.Collections.Generic;

public interface IConstructibleElementDatabase
{
    DepartmentOfIndustry.ConstructibleElement[] GetAvailableConstructibleElements(params Cyrotor.StaticString[] categories);

    void GetAvailableConstructibleElements(Cyrotor.StaticString[] categories, out DepartmentOfIndustry.ConstructibleElement[][] collections);

    IEnumerable<DepartmentOfIndustry.ConstructibleElement> GetAvailableConstructibleElementsAsEnumerable(params Cyrotor.StaticString[] categories);

    bool TryGetValue(Cyrotor.StaticString constructibleElementName, out DepartmentOfIndustry.ConstructibleElement constructibleElement);
}
