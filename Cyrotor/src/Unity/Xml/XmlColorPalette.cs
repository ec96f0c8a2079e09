namespace Cyrotor.Unity.Xml
{
    /// <summary>
    /// The base of the colour palettes read from XML.
    /// </summary>
    public class XmlColorPalette
    {
    }
}
