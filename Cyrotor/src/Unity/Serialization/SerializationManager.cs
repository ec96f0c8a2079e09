using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Serialization
{
    /// <summary>
    /// The manager that gives the serialization service: one XmlSerializer a type, made on first use and kept (a
    /// serializer is costly to make).
    /// </summary>
    public class SerializationManager : Manager, ISerializationService
    {
        private readonly Dictionary<Type, XmlSerializer> xmlSerializers = new Dictionary<Type, XmlSerializer>();

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            Services.AddService<ISerializationService>(this);
        }

        public XmlSerializer GetXmlSerializer<T>()
        {
            XmlSerializer xmlSerializer;
            lock (this.xmlSerializers)
            {
                if (!this.xmlSerializers.TryGetValue(typeof(T), out xmlSerializer))
                {
                    xmlSerializer = new XmlSerializer(typeof(T));
                    this.xmlSerializers.Add(typeof(T), xmlSerializer);
                }
            }

            return xmlSerializer;
        }
    }
}
