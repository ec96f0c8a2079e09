namespace Cyrotor.Query.Xml
{
    /// <summary>
    /// The query of the Any element.
    /// </summary>
    public class XmlQueryAny : XmlQuery
    {
    }
}
