/*
 * Empire-layer blackboard message that carries research weights. WriteXml saves them as a
 * ResearchWeights element with a Count attribute and one Value child per weight. ReadXml rebuilds
 * the array from exactly that layout.
 */
using Cyrotor.Xml.Serialization;
using XmlReader = Cyrotor.Xml.XmlReader;
using XmlWriter = Cyrotor.Xml.XmlWriter;

public class AmasEmpireDataMessage : BlackboardMessage
{
    public AmasEmpireDataMessage() : base(BlackboardLayerID.Empire)
    {
    }

    public float[] ResearchWeights { get; set; }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);

        // Count is an attribute of ResearchWeights, so it must be read before ReadStartElement
        // moves past it. The array is sized from it, and exactly Count Value elements are read.
        var count = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("ResearchWeights");
        {
            this.ResearchWeights = new float[count];
            for (var i = 0; i < this.ResearchWeights.Length; i++)
            {
                this.ResearchWeights[i] = reader.ReadElementString<float>("Value");
            }
        }
        reader.ReadEndElement("ResearchWeights");
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        writer.WriteStartElement("ResearchWeights");
        {
            // A null array is written as Count 0 with no values, so it reads back as an empty
            // array rather than null.
            var count = this.ResearchWeights != null ? this.ResearchWeights.Length : 0;
            writer.WriteAttributeString("Count", count);
            for (var i = 0; i < count; i++)
            {
                writer.WriteElementString("Value", this.ResearchWeights[i]);
            }
        }
        writer.WriteEndElement();
    }
}
