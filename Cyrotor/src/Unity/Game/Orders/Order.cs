using System;
using System.IO;

namespace Cyrotor.Unity.Game.Orders
{
    /// <summary>
    /// An order of an empire: posted by a player controller, checked by the server's preprocessor, then processed on
    /// every peer. It crosses the wire by Pack and Unpack (the receiver makes it without running a constructor).
    /// </summary>
    public abstract class Order
    {
        protected Order()
        {
        }

        protected Order(int empireIndex)
        {
            this.EmpireIndex = empireIndex;
        }

        /// <summary>
        /// How a field of an order flows between the peers, and who sets it; marks the order's properties.
        /// </summary>
        [Flags]
        public enum Control : long
        {
            None = 0,
            User = 1L << 0,
            Client = 1L << 1,
            Server = 1L << 2,
            GameServer = 1L << 3,
            Local = 1L << 4,
            Network = 1L << 5,
            ClientToServer = 1L << 6,
            ServerToClient = 1L << 7,
            ClientToServerAndServerToClient = ClientToServer | ServerToClient,
            AllPlayers = 1L << 8,
            All = 1L << 9,
            Relayed = 1L << 10,
            Replication = 1L << 11,
            SetByClient = 1L << 12,
            SetByServer = 1L << 13,
            Authority = 1L << 14,
            Core = 1L << 15,
            Data = 1L << 16,
            Parameter = 1L << 17,
            Custom = 1L << 18,
            Read = 1L << 19,
            Write = 1L << 20,
            Editable = 1L << 21,
            Immutable = 1L << 22,
            Locked = 1L << 23,
            Optional = 1L << 24,
            Mandatory = 1L << 25,
            Persistent = 1L << 26,
            Permanent = 1L << 27,
            Volatile = 1L << 28,
            Deductible = 1L << 29,
            NeedResource = 1L << 30,
            ConsumeResource = 1L << 31,
            Cancellable = 1L << 32,
            PostPone = 1L << 33,
            Planning = 1L << 34,
            Process = 1L << 35,
            ResultRetrievable = 1L << 36,
            Spontaneous = 1L << 37,
            IndexChecksum = 1L << 38,
            ReferentialIntegrity = 1L << 39,
            Golem = 1L << 40,
            Full = 1L << 41,
        }

        /// <summary>
        /// The key that the server checks the order's right against: "Owner/OrderName".
        /// </summary>
        public abstract StaticString Path { get; }

        public int EmpireIndex { get; set; }

        /// <summary>
        /// The number of the ticket that traces the order back to its poster.
        /// </summary>
        public ulong TicketNumber { get; set; }

        public virtual void Pack(BinaryWriter writer)
        {
            writer.Write(this.EmpireIndex);
            writer.Write(this.TicketNumber);
        }

        public virtual void Unpack(BinaryReader reader)
        {
            this.EmpireIndex = reader.ReadInt32();
            this.TicketNumber = reader.ReadUInt64();
        }

        public override string ToString()
        {
            return string.Format("{0} (empire #{1}, ticket #{2})", this.GetType().Name, this.EmpireIndex, this.TicketNumber);
        }

        /// <summary>
        /// Tells how the property it marks flows (Order.Control).
        /// </summary>
        [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
        public class FlowAttribute : Attribute
        {
            public FlowAttribute(Control control)
            {
                this.Control = control;
            }

            public Control Control { get; private set; }
        }
    }
}
