namespace Cyrotor.Query.Xml
{
    /// <summary>
    /// The query of the Limit element.
    /// </summary>
    public class XmlQueryLimit : XmlQuery
    {
    }
}
