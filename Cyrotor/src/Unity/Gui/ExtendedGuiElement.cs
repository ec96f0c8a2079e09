using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// A GUI element with tooltip settings, a tint colour, the symbol shown after its values and the sounds
    /// played for it (by key: OnLoadEvent, OnShow...).
    /// </summary>
    public class ExtendedGuiElement : GuiElement
    {
        private SoundTable sounds;

        public TooltipElement TooltipElement { get; set; }

        [XmlIgnore]
        public Color Color { get; set; }

        /// <summary>
        /// Gets or sets the colour as read, "R,G,B[,A]" from 0 to 255.
        /// </summary>
        [XmlElement("Color")]
        public string XmlSerializableColor
        {
            get
            {
                Color color = this.Color;
                return string.Format("{0},{1},{2},{3}", Mathf.RoundToInt(color.r * 255f), Mathf.RoundToInt(color.g * 255f), Mathf.RoundToInt(color.b * 255f), Mathf.RoundToInt(color.a * 255f));
            }

            set
            {
                string[] parts = (value ?? string.Empty).Split(',');
                float[] channels = new float[] { 255f, 255f, 255f, 255f };
                for (int index = 0; index < parts.Length && index < 4; index++)
                {
                    float.TryParse(parts[index], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out channels[index]);
                }

                this.Color = new Color(channels[0] / 255f, channels[1] / 255f, channels[2] / 255f, channels[3] / 255f);
            }
        }

        [XmlElement("SymbolString")]
        public string SymbolString { get; set; }

        [XmlElement("Sound")]
        public GuiElementSound[] XmlSerializableSounds { get; set; }

        /// <summary>
        /// Gets the sound of each key; a key without a sound reads as empty.
        /// </summary>
        [XmlIgnore]
        public SoundTable Sounds
        {
            get
            {
                if (this.sounds == null)
                {
                    this.sounds = new SoundTable();
                    foreach (GuiElementSound sound in this.XmlSerializableSounds ?? new GuiElementSound[0])
                    {
                        this.sounds.Paths[sound.Key] = sound.Path;
                    }
                }

                return this.sounds;
            }
        }

        /// <summary>
        /// The sounds by key; a key without a sound reads as empty.
        /// </summary>
        public class SoundTable
        {
            public readonly Dictionary<string, string> Paths = new Dictionary<string, string>();

            public string this[string key]
            {
                get
                {
                    string path;
                    return key != null && this.Paths.TryGetValue(key, out path) ? path : string.Empty;
                }
            }
        }
    }
}
