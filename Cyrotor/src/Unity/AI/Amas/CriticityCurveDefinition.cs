using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// A row of the criticity curve database that <see cref="Agent.LoadCurve"/> names: points (X a normalized agent
    /// value, Y the criticity intensity), evaluated piecewise linearly and held flat beyond the ends.
    /// </summary>
    public class CriticityCurveDefinition : IDatatableElement
    {
        [XmlIgnore]
        public StaticString Name { get; private set; }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        [XmlElement("Key")]
        public Key[] Keys { get; set; }

        public float Evaluate(float x)
        {
            if (this.Keys == null || this.Keys.Length == 0)
            {
                return x;
            }

            if (x <= this.Keys[0].X)
            {
                return this.Keys[0].Y;
            }

            for (int index = 1; index < this.Keys.Length; index++)
            {
                Key from = this.Keys[index - 1];
                Key to = this.Keys[index];
                if (x <= to.X)
                {
                    return to.X <= from.X ? to.Y : from.Y + ((x - from.X) / (to.X - from.X) * (to.Y - from.Y));
                }
            }

            return this.Keys[this.Keys.Length - 1].Y;
        }

        /// <summary>
        /// A point of the curve.
        /// </summary>
        public class Key
        {
            [XmlAttribute]
            public float X { get; set; }

            [XmlAttribute]
            public float Y { get; set; }
        }
    }
}
