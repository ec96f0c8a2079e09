using System;

namespace Cyrotor.Xml.Serialization
{
    /// <summary>
    /// A type that an XML member may hold besides its declared ones, with the element name that stands for it.
    /// </summary>
    public class XmlExtraType
    {
        public Type DataType { get; set; }

        public string Name { get; set; }
    }
}
