using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Cyrotor.Xml.Serialization;

namespace Cyrotor.Xml
{
    /// <summary>
    /// Reads what <see cref="XmlWriter"/> writes: attributes of the current element, start and end elements, element
    /// values and <see cref="IXmlSerializable"/> elements, over a System.Xml reader; values are converted with the
    /// invariant culture.
    /// </summary>
    public class XmlReader : IDisposable
    {
        #region Fields

        private readonly System.Xml.XmlReader reader;

        /// <summary>
        /// The name of the empty element that the last ReadStartElement went through (so it is closed already), or null.
        /// </summary>
        private string emptyElementName;

        #endregion

        #region Constructors

        public XmlReader(System.Xml.XmlReader reader)
        {
            this.reader = reader;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the underlying System.Xml reader.
        /// </summary>
        public System.Xml.XmlReader Reader
        {
            get { return this.reader; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a reader over the specified stream, which it leaves open.
        /// </summary>
        public static XmlReader Create(Stream stream)
        {
            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings
            {
                IgnoreWhitespace = true,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true
            };
            return new XmlReader(System.Xml.XmlReader.Create(stream, settings));
        }

        public void Dispose()
        {
            this.reader.Dispose();
        }

        /// <summary>
        /// Gets the attribute of the current element, or null if it has none of that name.
        /// </summary>
        public string GetAttribute(string name)
        {
            this.reader.MoveToContent();
            return this.reader.GetAttribute(name);
        }

        /// <summary>
        /// Gets the attribute of the current element converted to T, or default(T) if it has none of that name.
        /// </summary>
        public T GetAttribute<T>(string name)
        {
            string attributeValue = this.GetAttribute(name);
            return attributeValue == null ? default(T) : XmlReader.Convert<T>(attributeValue);
        }

        public int ReadVersionAttribute()
        {
            return this.GetAttribute<int>("Version");
        }

        public bool IsStartElement(string name = null)
        {
            return name == null ? this.reader.IsStartElement() : this.reader.IsStartElement(name);
        }

        public bool IsEmptyElement()
        {
            this.reader.MoveToContent();
            return this.reader.IsEmptyElement;
        }

        /// <summary>
        /// Steps into the current element (of the specified name, if one is given); an empty element is read whole.
        /// </summary>
        public void ReadStartElement(string name = null)
        {
            this.reader.MoveToContent();
            string elementName = this.reader.Name;
            bool empty = this.reader.IsEmptyElement;
            if (name == null)
            {
                this.reader.ReadStartElement();
            }
            else
            {
                this.reader.ReadStartElement(name);
            }

            this.emptyElementName = empty ? elementName : null;
        }

        /// <summary>
        /// Reads the end of the current element; after a ReadStartElement that went through an empty element (of the
        /// specified name, if one is given) there is nothing left to read.
        /// </summary>
        public void ReadEndElement(string name = null)
        {
            string emptyElementName = this.emptyElementName;
            this.emptyElementName = null;
            if (emptyElementName != null && (name == null || name == emptyElementName))
            {
                return;
            }

            this.reader.MoveToContent();
            if (name != null && this.reader.NodeType == System.Xml.XmlNodeType.EndElement && this.reader.Name != name)
            {
                throw new System.Xml.XmlException(string.Format("Expected the end of element '{0}', found the end of '{1}'.", name, this.reader.Name));
            }

            this.reader.ReadEndElement();
        }

        /// <summary>
        /// Reads the text of an element of the specified name, and the whole element.
        /// </summary>
        public string ReadElementString(string name)
        {
            this.emptyElementName = null;
            return this.reader.ReadElementString(name);
        }

        public T ReadElementString<T>(string name)
        {
            return XmlReader.Convert<T>(this.ReadElementString(name));
        }

        /// <summary>
        /// Reads the current element (of the specified name, if one is given) into a new T; returns default(T) and reads
        /// nothing if the reader is not on such an element.
        /// </summary>
        public T ReadElementSerializable<T>(string name = null) where T : IXmlSerializable
        {
            T value = default(T);
            this.ReadElementSerializable(name, ref value);
            return value;
        }

        public void ReadElementSerializable<T>(ref T value) where T : IXmlSerializable
        {
            this.ReadElementSerializable(null, ref value);
        }

        /// <summary>
        /// Reads the current element (of the specified name, if one is given) into value, created first if it is null;
        /// reads nothing if the reader is not on such an element.
        /// </summary>
        public void ReadElementSerializable<T>(string name, ref T value) where T : IXmlSerializable
        {
            this.emptyElementName = null;
            if (!this.IsStartElement(name))
            {
                return;
            }

            string elementName = this.reader.Name;
            bool empty = this.reader.IsEmptyElement;
            if (value == null)
            {
                value = XmlReader.Create<T>();
            }

            value.ReadXml(this);
            if (!empty)
            {
                this.ReadEndElement(elementName);
            }

            this.emptyElementName = null;
        }

        /// <summary>
        /// Skips the current element and its content.
        /// </summary>
        public void Skip()
        {
            this.emptyElementName = null;
            this.reader.MoveToContent();
            this.reader.Skip();
        }

        /// <summary>
        /// Skips the current element, which must have the specified name, and its content.
        /// </summary>
        public void Skip(string name)
        {
            if (!this.IsStartElement(name))
            {
                throw new System.Xml.XmlException(string.Format("Element '{0}' was not found.", name));
            }

            this.Skip();
        }

        #endregion

        #region Private Methods

        private static T Convert<T>(string text)
        {
            Type type = typeof(T);
            if (type == typeof(string))
            {
                return (T)(object)text;
            }

            if (type == typeof(StaticString))
            {
                return (T)(object)new StaticString(text);
            }

            if (type.IsEnum)
            {
                return (T)Enum.Parse(type, text);
            }

            return (T)System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a T with its parameterless constructor (public or not), or with none when it has no such constructor
        /// (ReadXml then sets its state).
        /// </summary>
        private static T Create<T>()
        {
            Type type = typeof(T);
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return (T)Activator.CreateInstance(type, true);
            }

            return (T)RuntimeHelpers.GetUninitializedObject(type);
        }

        #endregion
    }
}
