/*
 * Defines a layered ambiance music entry read from XML, adding season prerequisites to the
 * inherited music definition.
 */
using System;
using System.Xml.Serialization;

using Cyrotor.Unity.Audio;

[XmlRoot("LayeredAmbianceMusic")]
[XmlType("LayeredAmbianceMusic")]
public class LayeredAmbianceMusicDefinition : LayeredMusicDefinition
{
    [XmlIgnore]
    public Cyrotor.StaticString[] SeasonPrerequisites { get; private set; }

    /// <summary>
    /// XML-facing proxy: each repeated SeasonPrerequisite element is one string, converted to and
    /// from the StaticString array; a null array maps to null in both directions.
    /// </summary>
    [XmlElement("SeasonPrerequisite")]
    public string[] XmlSerializableSeasonPrerequisites
    {
        get
        {
            if (this.SeasonPrerequisites == null)
            {
                return null;
            }

            return Array.ConvertAll(this.SeasonPrerequisites, element => element.ToString());
        }

        private set
        {
            if (value == null)
            {
                this.SeasonPrerequisites = null;
                return;
            }

            this.SeasonPrerequisites = Array.ConvertAll(value, element => new Cyrotor.StaticString(element));
        }
    }
}
