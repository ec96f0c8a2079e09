/*
 * Describes a named, typed layer of weighted string samples read from XML and keeps the total of
 * their weights.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;

public class SimulationLayer
{
    [XmlIgnore]
    public StaticString Name { get; set; }

    [XmlIgnore]
    public StaticString Type { get; set; }

    [XmlElement("Sample")]
    public Sample[] Samples
    {
        get
        {
            return samples;
        }
        set
        {
            this.samples = value;

            // Weight is rebuilt only when a whole array is assigned; samples weighted 3 and 5 give
            // 8, and changing an element afterwards leaves Weight as it was.
            this.Weight = 0;
            for (int i = 0; i < samples.Length; i++)
            {
                this.Weight += samples[i].Weight;
            }
        }
    }

    [XmlIgnore]
    public int Weight { get; set; }

    #region Serialisation

    /// <summary>
    /// Name and Type are ignored by the serializer and reach XML through these string attributes
    /// instead.
    /// </summary>
    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get { return (string)Name; }
        set { Name = value; }
    }

    [XmlAttribute("Type")]
    public string XmlSerializableType
    {
        get { return (string)Type; }
        set { Type = value; }
    }

    #endregion

    #region Fields

    private Sample[] samples = new Sample[0];

    #endregion

    public class Sample
    {
        #region XmlSerialized

        [XmlText]
        public string Value { get; set; }

        [XmlAttribute("Weight")]
        public int Weight { get; set; }

        #endregion
    }
}
