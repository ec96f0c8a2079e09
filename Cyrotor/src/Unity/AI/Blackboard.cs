using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.AI
{
    /// <summary>
    /// The messages that AI controllers share, by ID, each on a layer. A cancelled message stays readable until the
    /// next <see cref="Update"/>; a message times out when its TimeOut counts down to 0 without being refreshed.
    /// </summary>
    public class Blackboard<TLayer, TMessage> where TMessage : BlackboardMessage<TLayer>
    {
        private readonly List<TMessage> messages = new List<TMessage>();

        private ulong nextID = 1;

        /// <summary>
        /// Puts the message on the board (once) and returns its ID: the one it has (a message read from a save) unless
        /// it has none or another message holds it.
        /// </summary>
        public ulong AddMessage(TMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            if (!this.messages.Contains(message))
            {
                if (message.ID == 0 || this.GetMessage(message.ID) != null)
                {
                    message.ID = this.nextID;
                }

                this.nextID = System.Math.Max(this.nextID, message.ID + 1);
                this.messages.Add(message);
            }

            return message.ID;
        }

        /// <summary>
        /// Gets the message of that ID, or null when none is on the board.
        /// </summary>
        public TMessage GetMessage(ulong id)
        {
            return id == 0 ? null : this.messages.Find(message => message.ID == id);
        }

        public IEnumerable<T> GetMessages<T>(TLayer layer) where T : TMessage
        {
            return this.GetMessages<T>(layer, null);
        }

        /// <summary>
        /// Gets the messages of type T on the layer that match, in the order they were added (a copy: the caller may
        /// cancel while it goes through them).
        /// </summary>
        public IEnumerable<T> GetMessages<T>(TLayer layer, Func<T, bool> match) where T : TMessage
        {
            List<T> result = new List<T>();
            foreach (TMessage message in this.messages)
            {
                if (message is T && EqualityComparer<TLayer>.Default.Equals(message.LayerID, layer) && (match == null || match((T)message)))
                {
                    result.Add((T)message);
                }
            }

            return result;
        }

        /// <summary>
        /// Cancels a message of the board: it times out at the next <see cref="Update"/>. False if it is not on the board.
        /// </summary>
        public virtual bool CancelMessage(TMessage message)
        {
            if (message == null || !this.messages.Contains(message))
            {
                return false;
            }

            message.TimeOut = 0;
            return true;
        }

        /// <summary>
        /// Releases and removes every message.
        /// </summary>
        public void Clear()
        {
            foreach (TMessage message in this.messages)
            {
                message.Release();
            }

            this.messages.Clear();
        }

        /// <summary>
        /// One AI turn has passed: removes (and releases) the messages whose TimeOut is 0, then counts the positive
        /// time-outs down.
        /// </summary>
        public void Update()
        {
            for (int index = this.messages.Count - 1; index >= 0; index--)
            {
                TMessage message = this.messages[index];
                if (message.TimeOut == 0)
                {
                    this.messages.RemoveAt(index);
                    message.Release();
                }
                else if (message.TimeOut > 0)
                {
                    message.TimeOut--;
                }
            }
        }
    }
}
