namespace Cyrotor.Xml.Serialization
{
    /// <summary>
    /// An object that reads and writes itself as the content of an XML element, through <see cref="XmlReader"/> and <see cref="XmlWriter"/>.
    /// </summary>
    public interface IXmlSerializable
    {
        /// <summary>
        /// Reads the attributes of the current element, then its start element and content (the caller reads its end element).
        /// </summary>
        void ReadXml(XmlReader reader);

        /// <summary>
        /// Writes the attributes and content of the element that the caller has started.
        /// </summary>
        void WriteXml(XmlWriter writer);
    }
}
