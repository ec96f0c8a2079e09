using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Xml.Serialization;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// The rows of one type, by name; <see cref="Load"/> fills it from a datatable file.
    /// </summary>
    /// <remarks>
    /// A datatable file holds one root element whose children are the rows. Each row element is read with
    /// System.Xml.Serialization.XmlSerializer into T, or into the type derived from T that the element names: the
    /// name of a type is its XmlRoot element name, else its XmlType name, else its class name.
    /// </remarks>
    public class Database<T> : IDatabase<T>
    {
        #region Fields

        private readonly Dictionary<StaticString, T> rows = new Dictionary<StaticString, T>();

        /// <summary>
        /// The serializers of the row types, by element name, each made when a row first needs it; filled on the first
        /// <see cref="Load"/>.
        /// </summary>
        private Dictionary<string, Lazy<XmlSerializer>> serializers;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the XML attribute overrides that serializers of this database's member trees apply (none by
        /// default).
        /// </summary>
        public XmlAttributeOverride[] Overrides { get; set; }

        #endregion

        #region Public Methods

        public bool ContainsKey(StaticString name)
        {
            return !object.ReferenceEquals(name, null) && this.rows.ContainsKey(name);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.rows.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public T GetValue(StaticString name)
        {
            T value;
            this.TryGetValue(name, out value);
            return value;
        }

        public T[] GetValues()
        {
            return this.rows.Values.ToArray();
        }

        /// <summary>
        /// Reads the rows of a datatable file and adds them by their <see cref="IDatatableElement.Name"/>; a row replaces
        /// the earlier row of the same name.
        /// </summary>
        public void Load(string fileName)
        {
            if (this.serializers == null)
            {
                this.serializers = Database<T>.CreateSerializers();
            }

            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(fileName, new System.Xml.XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true }))
            {
                reader.MoveToContent();
                if (reader.IsEmptyElement)
                {
                    return;
                }

                reader.ReadStartElement();
                while (reader.IsStartElement())
                {
                    Lazy<XmlSerializer> serializer;
                    if (!this.serializers.TryGetValue(reader.Name, out serializer))
                    {
                        throw new InvalidDataException(string.Format("{0}: '{1}' is no row type of the {2} database.", fileName, reader.Name, typeof(T).Name));
                    }

                    IDatatableElement row = serializer.Value.Deserialize(reader) as IDatatableElement;
                    if (row == null || StaticString.IsNullOrEmpty(row.Name))
                    {
                        throw new InvalidDataException(string.Format("{0}: a row of the {1} database has no name.", fileName, typeof(T).Name));
                    }

                    this.rows[row.Name] = (T)row;
                }
            }
        }

        public bool TryGetValue(StaticString name, out T value)
        {
            if (object.ReferenceEquals(name, null))
            {
                value = default(T);
                return false;
            }

            return this.rows.TryGetValue(name, out value);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Names the serializers of T and of every public type derived from T in the assemblies loaded so far.
        /// </summary>
        private static Dictionary<string, Lazy<XmlSerializer>> CreateSerializers()
        {
            Dictionary<string, Lazy<XmlSerializer>> serializers = new Dictionary<string, Lazy<XmlSerializer>>();
            string assemblyName = typeof(T).Assembly.GetName().Name;
            IEnumerable<Type> types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => assembly == typeof(T).Assembly || assembly.GetReferencedAssemblies().Any(reference => reference.Name == assemblyName))
                .SelectMany(assembly => assembly.GetExportedTypes())
                .Where(type => type != typeof(T) && typeof(T).IsAssignableFrom(type));
            foreach (Type type in new[] { typeof(T) }.Concat(types).Where(type => !type.IsAbstract))
            {
                XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(type, typeof(XmlRootAttribute));
                XmlTypeAttribute xmlType = (XmlTypeAttribute)Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute));
                string elementName = root != null && !string.IsNullOrEmpty(root.ElementName) ? root.ElementName : (xmlType != null && !string.IsNullOrEmpty(xmlType.TypeName) ? xmlType.TypeName : type.Name);
                if (!serializers.ContainsKey(elementName))
                {
                    serializers.Add(elementName, new Lazy<XmlSerializer>(() => new XmlSerializer(type, Database<T>.CreateSingleElementOverrides(type), new Type[0], new XmlRootAttribute(elementName), null)));
                }
            }

            return serializers;
        }

        /// <summary>
        /// Names the overrides that a member tree needs: a member holding one value (not an array) that reads the same
        /// type under several element names keeps the first name (XmlSerializer would need a choice identifier); a
        /// member of an interface type, or one with no public setter, is left out.
        /// </summary>
        private static XmlAttributeOverrides CreateSingleElementOverrides(Type rootType)
        {
            XmlAttributeOverrides overrides = new XmlAttributeOverrides();
            HashSet<Type> visited = new HashSet<Type>();
            Stack<Type> types = new Stack<Type>();
            types.Push(rootType);
            while (types.Count > 0)
            {
                Type type = types.Pop();
                if (type == null || type.IsPrimitive || type == typeof(string) || !visited.Add(type))
                {
                    continue;
                }

                foreach (System.Reflection.PropertyInfo property in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    XmlElementAttribute[] elements = (XmlElementAttribute[])Attribute.GetCustomAttributes(property, typeof(XmlElementAttribute));
                    Type memberType = property.PropertyType.IsArray ? property.PropertyType.GetElementType() : property.PropertyType;
                    if (memberType.IsInterface || (property.SetMethod == null && !typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType)) || (property.SetMethod != null && !property.SetMethod.IsPublic))
                    {
                        // XmlSerializer reads no member of an interface type nor one that it cannot set: the row is read without it.
                        overrides.Add(property.DeclaringType, property.Name, new XmlAttributes { XmlIgnore = true });
                        continue;
                    }

                    if (!property.PropertyType.IsArray && elements.Length > 1 && elements.All(element => (element.Type ?? property.PropertyType) == (elements[0].Type ?? property.PropertyType)))
                    {
                        XmlAttributes attributes = new XmlAttributes();
                        attributes.XmlElements.Add(elements[0]);
                        overrides.Add(property.DeclaringType, property.Name, attributes);
                    }

                    types.Push(property.PropertyType.IsArray ? property.PropertyType.GetElementType() : property.PropertyType);
                    foreach (XmlElementAttribute element in elements.Where(element => element.Type != null))
                    {
                        types.Push(element.Type);
                    }
                }

                types.Push(type.BaseType);
            }

            return overrides;
        }

        #endregion
    }
}
