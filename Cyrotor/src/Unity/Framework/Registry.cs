using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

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
                foreach (XElement leaf in XDocument.Load(path).Root.Descendants().Where(element => !element.HasElements))
                {
                    this.values[string.Join("/", leaf.AncestorsAndSelf().Reverse().Skip(1).Select(element => element.Name.LocalName))] = leaf.Value;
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
    }
}
