/*
 * A single resource cost, made of a resource name and an amount. It can be read from XML
 * attributes and element text, or written to and read from a binary stream. The XML string
 * property mirrors the StaticString resource name, and both binary methods go through it.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Simulation;

    public class ConstructionCost : IBinarySerializable, IConstructionCost
    {
        [XmlAttribute]
        public bool Instant
        {
            get;
            set;
        }

        [XmlAttribute]
        public bool InstantOnCompletion
        {
            get;
            set;
        }

        [XmlIgnore]
        public StaticString ResourceName
        {
            get;
            private set;
        }

        /// <summary>
        /// Lets XmlSerializer and the binary stream handle the name as a plain string while other
        /// code uses the StaticString.
        /// </summary>
        [XmlAttribute("ResourceName")]
        public string XmlSerializableResourceName
        {
            get
            {
                return (string)this.ResourceName;
            }

            set
            {
                this.ResourceName = value;
            }
        }

        /// <summary>
        /// The amount is the element's text content, and the flags and resource name are
        /// attributes.
        /// </summary>
        [XmlText]
        public float Value
        {
            get;
            set;
        }

        public ConstructionCost()
        {
            this.Instant = false;
            this.InstantOnCompletion = false;
        }

        public ConstructionCost(StaticString resourceName, float value, bool instant)
        {
            this.ResourceName = resourceName;
            this.Value = value;
            this.Instant = instant;
        }

        public IConstructionCost Clone()
        {
            return new ConstructionCost(this.ResourceName, this.Value, this.Instant) { InstantOnCompletion = this.InstantOnCompletion };
        }

        public float GetValue()
        {
            return this.Value;
        }

        public float GetValue(SimulationObject context)
        {
            // The context is ignored, and the stored amount is returned as it is.
            return this.Value;
        }

        /// <summary>
        /// Reads Instant, the name and the value in the order Serialize writes them.
        /// </summary>
        public void Deserialize(BinaryReader reader)
        {
            this.Instant = reader.ReadBoolean();
            this.XmlSerializableResourceName = reader.ReadString();
            this.Value = reader.ReadSingle();
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(this.Instant);
            writer.Write(this.XmlSerializableResourceName);
            writer.Write(this.Value);
        }
    }
