/*
 * Contract exposing a category and a subcategory as static strings.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;

public interface ICategoryProvider
{
    StaticString Category
    {
        get;
    }

    StaticString SubCategory
    {
        get;
    }
}
