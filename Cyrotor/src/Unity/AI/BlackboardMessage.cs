using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

namespace Cyrotor.Unity.AI
{
    /// <summary>
    /// A message on a <see cref="Blackboard{TLayer, TMessage}"/>: its layer, the controller that posted it, the ID the
    /// blackboard gave it and its time-out (turns it stays after its last refresh; negative, as a new message's: it
    /// never times out).
    /// </summary>
    /// <remarks>
    /// WriteXml writes the base attributes only; ReadXml reads them and steps into the element, so that a subclass
    /// reads its own attributes before the base call and its child elements after it.
    /// </remarks>
    public abstract class BlackboardMessage<TLayer> : IXmlSerializable
    {
        private bool released;

        protected BlackboardMessage(TLayer layerID, ControllerID sender)
        {
            this.LayerID = layerID;
            this.Sender = sender;
            this.TimeOut = -1;
        }

        /// <summary>
        /// Gets the ID the blackboard gave the message (0 before it is added).
        /// </summary>
        public ulong ID { get; internal set; }

        public TLayer LayerID { get; private set; }

        public ControllerID Sender { get; private set; }

        public int TimeOut { get; set; }

        /// <summary>
        /// Frees what the message holds; true the first time, false once it is released already.
        /// </summary>
        public virtual bool Release()
        {
            if (this.released)
            {
                return false;
            }

            this.released = true;
            return true;
        }

        public virtual void ReadXml(XmlReader reader)
        {
            this.ID = reader.GetAttribute<ulong>("ID");
            this.LayerID = reader.GetAttribute<TLayer>("LayerID");
            this.Sender = new ControllerID(reader.GetAttribute<ulong>("Sender"));
            this.TimeOut = reader.GetAttribute<int>("TimeOut");
            reader.ReadStartElement();
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString<ulong>("ID", this.ID);
            writer.WriteAttributeString<TLayer>("LayerID", this.LayerID);
            writer.WriteAttributeString<ulong>("Sender", this.Sender.Value);
            writer.WriteAttributeString<int>("TimeOut", this.TimeOut);
        }
    }
}
