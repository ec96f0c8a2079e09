/*
 * Maps a terrain type to a colour, a draw priority, a tile atlas cell and weighted simulation
 * layers, all read from XML.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

public class TerrainTypeMapping : DatatableElement
{
    #region XmlSerialized

    [XmlElement("Color")]
    public XmlColor Color { get; set; }

    [XmlElement("Layer")]
    public SimulationLayer[] Layers { get; set; }

    [XmlElement("Priority")]
    public int Priority { get; set; }

    [XmlElement("TileAtlasIndex")]
    public XmlTileAtlasIndex TileAtlasIndex { get; set; }

    #endregion

    public TerrainTypeMapping()
    {
        // The serializer runs this constructor first, so these values stand wherever the XML omits
        // an element; Layers is empty, never null.
        Color = new XmlColor() { Red = 255, Green = 0, Blue = 255, Alpha = 255 };
        Priority = 100;
        Layers = new SimulationLayer[0];
    }

    public class XmlTileAtlasIndex
    {
        [XmlAttribute("X")]
        public short X { get; set; }

        [XmlAttribute("Y")]
        public short Y { get; set; }
    }
}
