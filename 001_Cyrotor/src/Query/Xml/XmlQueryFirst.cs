namespace Cyrotor.Query.Xml
{
    /// <summary>
    /// The query of the First element.
    /// </summary>
    public class XmlQueryFirst : XmlQuery
    {
    }
}
