/*
 * Reads the localization texts once, while services are bound, and only then offers itself as the
 * localization service, so every lookup sees the finished table. Localize returns any text that
 * does not start with '%' unchanged; for a key it returns the stored text, else the fallback, else
 * the key.
 */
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
                    // When two String elements have the same Name, the later one wins.
                    this.texts[(string)element.Attribute("Name")] = element.Value;
                }
            }
            else
            {
                Diagnostics.Diagnostics.LogError("[LocalizationManager] No localization file at {0}; keys read back as keys.", path);
            }

            // This also runs when the file is missing, so lookups then fall back as Localize
            // describes.
            Services.AddService<ILocalizationService>(this);
        }

        public string Localize(string key, string fallback = null)
        {
            string text;
            // For example, "Food" comes back as is, while "%FoodTitle" is looked up.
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
