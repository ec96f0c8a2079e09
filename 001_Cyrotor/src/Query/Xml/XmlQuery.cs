namespace Cyrotor.Query.Xml
{
    /// <summary>
    /// A query read from XML (the From element): the path of what it selects, such as "X.$LocalizedName".
    /// </summary>
    public class XmlQuery : IQuery
    {
        /// <summary>
        /// Gets or sets the path of what the query selects.
        /// </summary>
        public string XmlSerializableSource { get; set; }
    }
}
