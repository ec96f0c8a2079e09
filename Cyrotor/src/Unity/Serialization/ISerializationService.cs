using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Serialization
{
    /// <summary>
    /// Gives the XML serializers of the data types, made once a type.
    /// </summary>
    public interface ISerializationService : IService
    {
        XmlSerializer GetXmlSerializer<T>();
    }
}
