using System;

namespace Cyrotor.Xml.Serialization
{
    /// <summary>
    /// Names a member of a type (DataType.Name) whose XML elements may also hold the extra types.
    /// </summary>
    public class XmlAttributeOverride
    {
        public Type DataType { get; set; }

        public XmlExtraType[] ExtraTypes { get; set; }

        public string Name { get; set; }
    }
}
