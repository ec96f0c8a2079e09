namespace Cyrotor.Query
{
    /// <summary>
    /// A query that a definition carries, read from its XML element (only the XML form exists so far).
    /// </summary>
    public interface IQuery
    {
    }
}
