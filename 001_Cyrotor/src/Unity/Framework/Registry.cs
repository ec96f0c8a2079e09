using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Named values read with a default. Keys are paths ("Settings/Audio/Volume"); the values may come
    /// from an XML file whose elements below the root spell those paths, each leaf holding its value.
    /// </summary>
    public class Registry
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// Makes a registry with the values of the file, or none when there is no such file.
        /// </summary>
        public Registry(string path)
        {
            if (File.Exists(path))
            {
                XmlDocument document = new XmlDocument();
                document.Load(path);
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    this.Read(node, node.Name);
                }
            }
        }

        public string GetValue(string key)
        {
            return this.GetValue<string>(key);
        }

        public T GetValue<T>(string key)
        {
            return this.GetValue(key, default(T));
        }

        public T GetValue<T>(string key, T initialValue)
        {
            string text;
            if (!this.values.TryGetValue(key, out text))
            {
                return initialValue;
            }

            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        public void SetValue<T>(string key, T value)
        {
            this.values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private void Read(XmlNode node, string key)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                return;
            }

            bool leaf = true;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    leaf = false;
                    this.Read(child, key + "/" + child.Name);
                }
            }

            if (leaf)
            {
                this.values[key] = node.InnerText;
            }
        }
    }
}
