using System.Xml.Serialization;

namespace Cyrotor.Unity.Audio
{
    /// <summary>
    /// A layered event played as music: of the music playing, only the one of the best priority is heard.
    /// </summary>
    [XmlRoot("LayeredMusic")]
    [XmlType("LayeredMusic")]
    public class LayeredMusicDefinition : LayeredEventDefinition
    {
    }
}
