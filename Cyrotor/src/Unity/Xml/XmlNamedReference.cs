using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Xml
{
    /// <summary>
    /// The name of a database row, read from the Name attribute of an XML element.
    /// </summary>
    public class XmlNamedReference
    {
        public XmlNamedReference()
        {
        }

        public XmlNamedReference(StaticString name)
        {
            this.Name = name;
        }

        [XmlIgnore]
        public StaticString Name { get; private set; }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        /// <summary>
        /// Gets the rows that the references name in the database of T, once: the array is kept in instances, and
        /// names that no row has are left out.
        /// </summary>
        public static T[] GetInstancesFromXmlReferences<T>(XmlNamedReference[] references, ref T[] instances) where T : class
        {
            return XmlNamedReference.GetInstancesFromXmlReferences<T, T>(references, ref instances);
        }

        /// <summary>
        /// Gets the rows of type T that the references name in the database of TDatabase, once: the array is kept in
        /// instances, and names that no row (of type T) has are left out. Nothing is kept while that database is not
        /// there.
        /// </summary>
        public static T[] GetInstancesFromXmlReferences<T, TDatabase>(XmlNamedReference[] references, ref T[] instances) where T : class
        {
            if (instances != null)
            {
                return instances;
            }

            IDatabase<TDatabase> database = Databases.GetDatabase<TDatabase>(false);
            if (database == null)
            {
                return new T[0];
            }

            List<T> found = new List<T>();
            for (int index = 0; references != null && index < references.Length; index++)
            {
                TDatabase value;
                if (database.TryGetValue(references[index], out value) && value is T)
                {
                    found.Add(value as T);
                }
            }

            instances = found.ToArray();
            return instances;
        }

        public static implicit operator StaticString(XmlNamedReference reference)
        {
            return reference == null ? null : reference.Name;
        }

        public static implicit operator string(XmlNamedReference reference)
        {
            return reference == null ? null : (string)reference.Name;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
