using Cyrotor.Unity.Messaging;

namespace Cyrotor.Unity.Networking
{
    /// <summary>
    /// A clock request (a member's send time) or answer (with the owner's time) between lobby members.
    /// </summary>
    public class TimeSynchronizationMessage : Message
    {
        public TimeSynchronizationMessage() : base(9001)
        {
        }

        public TimeSynchronizationMessage(double requestTime, double ownerTime) : base(9001)
        {
            this.RequestTime = requestTime;
            this.OwnerTime = ownerTime;
        }

        public double RequestTime { get; private set; }

        /// <summary>Zero in a request.</summary>
        public double OwnerTime { get; private set; }

        protected override void Pack(BinaryWriter writer)
        {
            base.Pack(writer);
            writer.Write(this.RequestTime);
            writer.Write(this.OwnerTime);
        }

        protected override void Unpack(BinaryReader reader)
        {
            base.Unpack(reader);
            this.RequestTime = reader.ReadDouble();
            this.OwnerTime = reader.ReadDouble();
        }
    }
}
