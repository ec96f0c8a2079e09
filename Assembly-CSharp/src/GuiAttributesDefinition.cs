/*
 * Describes one attribute layout read from XML data: the Class attribute becomes the lookup key,
 * and each Attribute element becomes one row, which the attributes panel copies into its table in
 * order.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class GuiAttributesDefinition : IDatatableElement
{
    [XmlIgnore]
    public StaticString Name { get; set; }

    [XmlElement(Type = typeof(PanelFeatureAttributeDescription), ElementName = "Attribute")]
    public PanelFeatureAttributeDescription[] Attributes { get; set; }

    /// <summary>
    /// Serializer-facing string mirror of Name, which XML ignores; reading and writing convert
    /// through StaticString in both directions.
    /// </summary>
    [XmlAttribute("Class")]
    public string XmlSerializableName
    {
        get
        {
            return this.Name;
        }
        set
        {
            this.Name = value;
        }
    }

    public class PanelFeatureAttributeDescription
    {
        [XmlIgnore]
        public StaticString Value { get; set; }

        [XmlIgnore]
        public StaticString MaximumValue { get; set; }

        /// <summary>
        /// Value and MaximumValue reach FeatureItemAttribute.SetContent unchanged; these string
        /// properties only bridge them to XML attributes.
        /// </summary>
        [XmlAttribute("Value")]
        public string XmlSerializableValue
        {
            get
            {
                return this.Value;
            }
            set
            {
                this.Value = value;
            }
        }

        [XmlAttribute("MaximumValue")]
        public string XmlSerializableMaximumValue
        {
            get
            {
                return this.MaximumValue;
            }
            set
            {
                this.MaximumValue = value;
            }
        }
    }
}
