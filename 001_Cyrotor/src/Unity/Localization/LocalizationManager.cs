using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Localization
{
    /// <summary>
    /// The manager that gives the localization service. It reads the texts from Localization/english.xml in the data
    /// folder: <c>&lt;Localization&gt;&lt;String Name="%Key"&gt;Text&lt;/String&gt;...&lt;/Localization&gt;</c>.
    /// </summary>
    public class LocalizationManager : Manager, ILocalizationService
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            string path = System.IO.Path.Combine(UnityEngine.Application.dataPath, "Localization", "english.xml");
            if (File.Exists(path))
            {
                foreach (XElement element in XDocument.Load(path).Root.Elements("String"))
                {
                    this.texts[(string)element.Attribute("Name")] = element.Value;
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("No localization file at " + path + "; keys read back as keys.");
            }

            Services.AddService<ILocalizationService>(this);
        }

        public string Localize(string key, string fallback = null)
        {
            string text;
            if (string.IsNullOrEmpty(key) || key[0] != '%')
            {
                return key;
            }

            if (this.texts.TryGetValue(key, out text))
            {
                return text;
            }

            return fallback ?? key;
        }
    }
}
