/*
 * Extends the engine's blackboard message, keyed by BlackboardLayerID, with a status that is saved
 * and loaded as an integer XML attribute named State next to the base class's data. A new message
 * has no controller and starts with status None.
 */
using Cyrotor.Unity.AI;
using Cyrotor.Xml;
using System;
using UnityEngine;

    public class BlackboardMessage : Cyrotor.Unity.AI.BlackboardMessage<BlackboardLayerID>
    {
        #region Fields
        StateValue state;
        String sender;
        #endregion

        #region Constructors
        public BlackboardMessage(BlackboardLayerID id)
            : base(id, ControllerID.Invalid)
        {
            this.State = StateValue.Message_None;
            this.sender = String.Empty;
        }

        ~BlackboardMessage()
        {
        }
        #endregion

        #region Properties
        public StateValue State
        {
            get
            {
                return this.state;
            }

            set
            {
                this.state = value;
            }
        }
        #endregion

        #region Methods
        public override void ReadXml(XmlReader reader)
        {
            // The stored integer is cast back without a range check, so any bit pattern, including
            // a combination, becomes the status.
            this.State = (StateValue)reader.GetAttribute<int>("State");
            base.ReadXml(reader);
        }

        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            writer.WriteAttributeString<int>("State", (int)this.State);
        }
        #endregion

        #region Nested Types
        [Flags]
        public enum StateValue
        {
            Message_None = 0,
            Message_Success = 0x01000000,
            Message_Failed = 0x02000000,
            /// <summary>
            /// Cancelled is the Success and Failed bits together (0x01000000 | 0x02000000 =
            /// 0x03000000), so a bitwise test for Success alone also matches a cancelled message.
            /// </summary>
            Message_Canceled = Message_Success | Message_Failed,
            Message_InProgress = 0x04000000
        }
        #endregion
    }
