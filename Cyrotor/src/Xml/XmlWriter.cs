using System;
using System.Globalization;
using System.IO;
using Cyrotor.Xml.Serialization;

namespace Cyrotor.Xml
{
    /// <summary>
    /// Writes elements, attributes, element values and <see cref="IXmlSerializable"/> elements over a System.Xml
    /// writer, in the form that <see cref="XmlReader"/> reads; values are converted with the invariant culture.
    /// </summary>
    public class XmlWriter : IDisposable
    {
        #region Fields

        private readonly System.Xml.XmlWriter writer;

        #endregion

        #region Constructors

        public XmlWriter(System.Xml.XmlWriter writer)
        {
            this.writer = writer;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the underlying System.Xml writer.
        /// </summary>
        public System.Xml.XmlWriter Writer
        {
            get { return this.writer; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a writer into the specified stream, which it leaves open when it is disposed.
        /// </summary>
        public static XmlWriter Create(Stream stream)
        {
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings
            {
                Indent = true,
                CloseOutput = false
            };
            return new XmlWriter(System.Xml.XmlWriter.Create(stream, settings));
        }

        /// <summary>
        /// Closes the elements left open and flushes the writer.
        /// </summary>
        public void Dispose()
        {
            this.writer.Dispose();
        }

        public void WriteStartElement(string name)
        {
            this.writer.WriteStartElement(name);
        }

        public void WriteEndElement()
        {
            this.writer.WriteEndElement();
        }

        /// <summary>
        /// Writes an attribute of the current element; a null value writes none, so it reads back as null.
        /// </summary>
        public void WriteAttributeString<T>(string name, T value)
        {
            if (value != null)
            {
                this.writer.WriteAttributeString(name, XmlWriter.Convert(value));
            }
        }

        /// <summary>
        /// Writes the version attribute that <see cref="XmlReader.ReadVersionAttribute"/> reads, and returns the version.
        /// </summary>
        public int WriteVersionAttribute(int version)
        {
            this.WriteAttributeString("Version", version);
            return version;
        }

        public void WriteElementString<T>(string name, T value)
        {
            this.writer.WriteElementString(name, value == null ? null : XmlWriter.Convert(value));
        }

        public void WriteString<T>(T value)
        {
            if (value != null)
            {
                this.writer.WriteString(XmlWriter.Convert(value));
            }
        }

        /// <summary>
        /// Writes value as an element named after its type; a null value writes nothing.
        /// </summary>
        public void WriteElementSerializable<T>(ref T value) where T : IXmlSerializable
        {
            this.WriteElementSerializable(null, ref value);
        }

        /// <summary>
        /// Writes value as an element of the specified name (named after its type if name is null); a null value writes
        /// nothing.
        /// </summary>
        public void WriteElementSerializable<T>(string name, ref T value) where T : IXmlSerializable
        {
            if (value == null)
            {
                return;
            }

            this.writer.WriteStartElement(name ?? value.GetType().Name);
            value.WriteXml(this);
            this.writer.WriteEndElement();
        }

        #endregion

        #region Private Methods

        private static string Convert<T>(T value)
        {
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        #endregion
    }
}
