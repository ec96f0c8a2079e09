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

        /// <summary>
        /// The serializers of the elements of the members that XmlSerializer cannot set, by type and element name.
        /// </summary>
        private static readonly Dictionary<string, Lazy<XmlSerializer>> elementSerializers = new Dictionary<string, Lazy<XmlSerializer>>();

        private XmlAttributeOverride[] overrides;

        /// <summary>
        /// The row of a value type being read: the serializer hands each event a new copy of the struct, so the members
        /// that it cannot set are set on the first copy, then copied onto the row that it returns.
        /// </summary>
        [ThreadStatic]
        private static object valueRow;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the XML attribute overrides that serializers of this database's member trees apply (none by
        /// default): each names a member whose elements also hold its extra types. Set before the rows are loaded.
        /// </summary>
        public XmlAttributeOverride[] Overrides
        {
            get { return this.overrides; }
            set { this.overrides = value; this.serializers = null; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a row by its <see cref="IDatatableElement.Name"/>, in place of the row of the same name.
        /// </summary>
        public void Add(T row)
        {
            this.rows[((IDatatableElement)row).Name] = row;
        }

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
                this.serializers = Database<T>.CreateSerializers(this.overrides);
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

                    Database<T>.valueRow = null;
                    object value = serializer.Value.Deserialize(reader);
                    foreach (System.Reflection.PropertyInfo property in Database<T>.valueRow == null || Database<T>.valueRow.GetType() != value.GetType() ? new System.Reflection.PropertyInfo[0] : value.GetType().GetProperties().Where(property => Database<T>.GetUnsettableElements(property) != null || Database<T>.IsUnsettableAttribute(property)))
                    {
                        property.SetValue(value, property.GetValue(Database<T>.valueRow));
                    }

                    IDatatableElement row = value as IDatatableElement;
                    if (row == null || StaticString.IsNullOrEmpty(row.Name))
                    {
                        throw new InvalidDataException(string.Format("{0}: a row of the {1} database has no name.", fileName, typeof(T).Name));
                    }

                    this.Add((T)row);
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
        private static Dictionary<string, Lazy<XmlSerializer>> CreateSerializers(XmlAttributeOverride[] databaseOverrides)
        {
            Dictionary<string, Lazy<XmlSerializer>> serializers = new Dictionary<string, Lazy<XmlSerializer>>();
            string assemblyName = typeof(T).Assembly.GetName().Name;
            IEnumerable<Type> types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => assembly == typeof(T).Assembly || assembly.GetReferencedAssemblies().Any(reference => reference.Name == assemblyName))
                .SelectMany(assembly => assembly.GetExportedTypes())
                .Where(type => type != typeof(T) && typeof(T).IsAssignableFrom(type));
            foreach (Type type in new[] { typeof(T) }.Concat(types).Where(type => !type.IsAbstract))
            {
                XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(type, typeof(XmlRootAttribute), false);
                XmlTypeAttribute xmlType = (XmlTypeAttribute)Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute), false);
                string elementName = root != null && !string.IsNullOrEmpty(root.ElementName) ? root.ElementName : (xmlType != null && !string.IsNullOrEmpty(xmlType.TypeName) ? xmlType.TypeName : type.Name);
                if (!serializers.ContainsKey(elementName))
                {
                    serializers.Add(elementName, new Lazy<XmlSerializer>(() => Database<T>.CreateSerializer(type, elementName, databaseOverrides)));
                }
            }

            return serializers;
        }

        /// <summary>
        /// Makes the serializer of a type read from elements of the given name; it reads the elements of the members
        /// that XmlSerializer cannot set through <see cref="ReadUnsettableElement"/>.
        /// </summary>
        private static XmlSerializer CreateSerializer(Type type, string elementName, XmlAttributeOverride[] databaseOverrides = null)
        {
            XmlSerializer serializer = new XmlSerializer(type, Database<T>.CreateSingleElementOverrides(type, databaseOverrides), new Type[0], new XmlRootAttribute(elementName), null);
            serializer.UnknownElement += Database<T>.ReadUnsettableElement;
            serializer.UnknownAttribute += Database<T>.ReadUnsettableAttribute;
            return serializer;
        }

        /// <summary>
        /// Gets the elements of a member that XmlSerializer refuses to set (typed by an interface or an array of it, or
        /// with a non-public setter): its XmlElement attributes, or one named after the member; null for another member.
        /// </summary>
        private static XmlElementAttribute[] GetUnsettableElements(System.Reflection.PropertyInfo property)
        {
            Type memberType = property.PropertyType.IsArray ? property.PropertyType.GetElementType() : property.PropertyType;
            if (property.SetMethod == null || (property.SetMethod.IsPublic && !memberType.IsInterface) || Attribute.IsDefined(property, typeof(XmlIgnoreAttribute)) || Attribute.IsDefined(property, typeof(XmlAttributeAttribute)) || Attribute.IsDefined(property, typeof(XmlArrayAttribute)))
            {
                return null;
            }

            XmlElementAttribute[] elements = (XmlElementAttribute[])Attribute.GetCustomAttributes(property, typeof(XmlElementAttribute));
            return elements.Length > 0 ? elements : new[] { new XmlElementAttribute() };
        }

        /// <summary>
        /// Gets whether a member is read from an XML attribute and has a non-public setter (XmlSerializer refuses it).
        /// </summary>
        private static bool IsUnsettableAttribute(System.Reflection.PropertyInfo property)
        {
            return property.SetMethod != null && !property.SetMethod.IsPublic && Attribute.IsDefined(property, typeof(XmlAttributeAttribute));
        }

        /// <summary>
        /// Gets the object that an event sets the members of: the object being read, or for a struct its first copy.
        /// </summary>
        private static object GetTarget(object objectBeingDeserialized)
        {
            return !objectBeingDeserialized.GetType().IsValueType ? objectBeingDeserialized : (Database<T>.valueRow = Database<T>.valueRow ?? objectBeingDeserialized);
        }

        /// <summary>
        /// Sets the member with a non-public setter that the XML attribute of that name is read into.
        /// </summary>
        private static void ReadUnsettableAttribute(object sender, XmlAttributeEventArgs e)
        {
            object target = Database<T>.GetTarget(e.ObjectBeingDeserialized);
            foreach (System.Reflection.PropertyInfo property in target.GetType().GetProperties())
            {
                XmlAttributeAttribute attribute = (XmlAttributeAttribute)Attribute.GetCustomAttribute(property, typeof(XmlAttributeAttribute));
                if (Database<T>.IsUnsettableAttribute(property) && (string.IsNullOrEmpty(attribute.AttributeName) ? property.Name : attribute.AttributeName) == e.Attr.Name)
                {
                    // A float is read as XmlSerializer reads it (an impassable tile's cost is "INF").
                    property.SetValue(target, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, e.Attr.Value) : property.PropertyType == typeof(float) ? System.Xml.XmlConvert.ToSingle(e.Attr.Value) : Convert.ChangeType(e.Attr.Value, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
                    return;
                }
            }
        }

        /// <summary>
        /// Reads an element of a member that XmlSerializer cannot set into the type that the member's XmlElement
        /// attribute of that name gives (else the member's type), and sets it (or adds it at the end of the array).
        /// </summary>
        private static void ReadUnsettableElement(object sender, XmlElementEventArgs e)
        {
            object target = Database<T>.GetTarget(e.ObjectBeingDeserialized);
            foreach (System.Reflection.PropertyInfo property in target.GetType().GetProperties())
            {
                Type memberType = property.PropertyType.IsArray ? property.PropertyType.GetElementType() : property.PropertyType;
                XmlElementAttribute element = (Database<T>.GetUnsettableElements(property) ?? new XmlElementAttribute[0]).FirstOrDefault(attribute => (string.IsNullOrEmpty(attribute.ElementName) ? property.Name : attribute.ElementName) == e.Element.Name);
                if (element == null)
                {
                    continue;
                }

                Lazy<XmlSerializer> serializer;
                lock (Database<T>.elementSerializers)
                {
                    string key = (element.Type ?? memberType).AssemblyQualifiedName + "/" + e.Element.Name;
                    if (!Database<T>.elementSerializers.TryGetValue(key, out serializer))
                    {
                        serializer = new Lazy<XmlSerializer>(() => Database<T>.CreateSerializer(element.Type ?? memberType, e.Element.Name));
                        Database<T>.elementSerializers.Add(key, serializer);
                    }
                }

                object value = serializer.Value.Deserialize(new System.Xml.XmlNodeReader(e.Element));
                if (property.PropertyType.IsArray)
                {
                    Array values = (Array)property.GetValue(target) ?? Array.CreateInstance(memberType, 0);
                    Array longer = Array.CreateInstance(memberType, values.Length + 1);
                    values.CopyTo(longer, 0);
                    longer.SetValue(value, values.Length);
                    value = longer;
                }

                property.SetValue(target, value);
                return;
            }
        }

        /// <summary>
        /// Names the overrides that a member tree needs: a member holding one value (not an array) that reads the same
        /// type under several element names keeps the first name (XmlSerializer would need a choice identifier); a
        /// member that XmlSerializer cannot set is ignored (its elements are read by <see cref="ReadUnsettableElement"/>);
        /// a nested type's XML type name is prefixed with its declaring type's (DepartmentOfScience.ConstructibleElement
        /// and the global ConstructibleElement would both be named ConstructibleElement); a member that a database
        /// override names also reads its extra types, each under its name (else its type's name).
        /// </summary>
        private static XmlAttributeOverrides CreateSingleElementOverrides(Type rootType, XmlAttributeOverride[] databaseOverrides)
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

                if (type.IsNested && !Attribute.IsDefined(type, typeof(XmlTypeAttribute)) && !Attribute.IsDefined(type, typeof(XmlRootAttribute)))
                {
                    overrides.Add(type, new XmlAttributes { XmlType = new XmlTypeAttribute(type.DeclaringType.Name + "." + type.Name) });
                }

                foreach (System.Reflection.PropertyInfo property in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    XmlElementAttribute[] elements = (XmlElementAttribute[])Attribute.GetCustomAttributes(property, typeof(XmlElementAttribute));
                    XmlAttributeOverride extra = (databaseOverrides ?? new XmlAttributeOverride[0]).FirstOrDefault(match => match.DataType == property.DeclaringType && match.Name == property.Name);
                    if (extra != null)
                    {
                        XmlAttributes attributes = new XmlAttributes();
                        foreach (XmlElementAttribute element in elements)
                        {
                            attributes.XmlElements.Add(element);
                        }

                        foreach (XmlExtraType extraType in extra.ExtraTypes)
                        {
                            attributes.XmlElements.Add(new XmlElementAttribute(extraType.Name ?? extraType.DataType.Name, extraType.DataType));
                            types.Push(extraType.DataType);
                        }

                        overrides.Add(property.DeclaringType, property.Name, attributes);
                    }
                    else if (Database<T>.GetUnsettableElements(property) != null || Database<T>.IsUnsettableAttribute(property))
                    {
                        overrides.Add(property.DeclaringType, property.Name, new XmlAttributes { XmlIgnore = true });
                    }
                    else if (!property.PropertyType.IsArray && elements.Length > 1 && elements.All(element => (element.Type ?? property.PropertyType) == (elements[0].Type ?? property.PropertyType)))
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
