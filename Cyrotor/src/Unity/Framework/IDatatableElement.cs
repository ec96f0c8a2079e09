namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// A row of a database, found by its name.
    /// </summary>
    public interface IDatatableElement
    {
        StaticString Name { get; }
    }
}
