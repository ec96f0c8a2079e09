namespace Cyrotor.Query.Xml
{
    /// <summary>
    /// The query of the Last element.
    /// </summary>
    public class XmlQueryLast : XmlQuery
    {
    }
}
