/*
 * Describes an ambiance event read from XML. The repeated SeasonPrerequisite and StatisticName
 * elements are held as StaticString arrays, which the audio manager uses to match the current
 * season and to sum screen statistics. A null prerequisite list places no season restriction; a
 * null statistic list gives zero occupation.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Audio;

[XmlRoot("LayeredAmbiance")]
[XmlType("LayeredAmbiance")]
public class LayeredAmbianceDefinition : LayeredEventDefinition
{
    #region Properties

    [XmlIgnore]
    public StaticString[] SeasonPrerequisites { get; private set; }

    [XmlIgnore]
    public StaticString[] StatisticNames { get; private set; }

    [XmlElement("SeasonPrerequisite")]
    public string[] XmlSerializableSeasonPrerequisites
    {
        get
        {
            if (this.SeasonPrerequisites == null)
            {
                return null;
            }

            // Converts back to plain strings so the arrays can be written as XML; null maps to
            // null in both directions.
            return Array.ConvertAll(this.SeasonPrerequisites, element => element.ToString());
        }
        private set
        {
            if (value == null)
            {
                this.SeasonPrerequisites = null;
                return;
            }

            this.SeasonPrerequisites = Array.ConvertAll(value, element => new StaticString(element));
        }
    }

    [XmlElement("StatisticName")]
    public string[] XmlSerializableStatisticNames
    {
        get
        {
            if (this.StatisticNames == null)
            {
                return null;
            }

            return Array.ConvertAll(this.StatisticNames, element => element.ToString());
        }
        private set
        {
            if (value == null)
            {
                this.StatisticNames = null;
                return;
            }

            this.StatisticNames = Array.ConvertAll(value, element => new StaticString(element));
        }
    }

    #endregion
}
