using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Cyrotor.Unity.Messaging
{
    /// <summary>
    /// The base of the network messages: a message packs its identifier, then its own fields; bytes are unpacked into a
    /// new message of the type that carries the identifier they begin with.
    /// </summary>
    public abstract class Message : IMessage
    {
        /// <summary>
        /// The message types by identifier: the concrete messages with a public parameterless constructor found so far in
        /// the loaded assemblies.
        /// </summary>
        private static readonly Dictionary<short, Type> typesByID = new Dictionary<short, Type>();

        protected Message(short id)
        {
            this.ID = id;
        }

        /// <summary>
        /// Gets the identifier of the message type.
        /// </summary>
        public short ID { get; private set; }

        /// <summary>
        /// Creates the message that the specified bytes hold.
        /// </summary>
        /// <param name="bytes">The bytes that <see cref="ToBytes"/> made.</param>
        /// <exception cref="InvalidDataException">No message type carries the identifier that the bytes begin with.</exception>
        public static Message FromBytes(byte[] bytes)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes, false)))
            {
                short id = reader.ReadInt16();
                Message message = (Message)Activator.CreateInstance(Message.GetMessageType(id));
                reader.BaseStream.Position = 0;
                message.Unpack(reader);
                return message;
            }
        }

        /// <summary>
        /// Packs this message into bytes.
        /// </summary>
        public byte[] ToBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    this.Pack(writer);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes the identifier; a derived message writes its fields after calling this.
        /// </summary>
        protected virtual void Pack(BinaryWriter writer)
        {
            writer.Write(this.ID);
        }

        /// <summary>
        /// Reads the identifier; a derived message reads its fields, in the order it wrote them, after calling this.
        /// </summary>
        protected virtual void Unpack(BinaryReader reader)
        {
            this.ID = reader.ReadInt16();
        }

        private static Type GetMessageType(short id)
        {
            lock (Message.typesByID)
            {
                Type type;
                if (!Message.typesByID.TryGetValue(id, out type))
                {
                    // Looks again through every assembly that can hold messages, those loaded since the last look too.
                    string name = typeof(Message).Assembly.GetName().Name;
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (assembly.IsDynamic || assembly != typeof(Message).Assembly && !assembly.GetReferencedAssemblies().Any(reference => reference.Name == name))
                        {
                            continue;
                        }

                        foreach (Type candidate in assembly.GetTypes())
                        {
                            if (!candidate.IsAbstract && typeof(Message).IsAssignableFrom(candidate) && candidate.GetConstructor(Type.EmptyTypes) != null)
                            {
                                Message message = (Message)Activator.CreateInstance(candidate);
                                Message.typesByID[message.ID] = candidate;
                            }
                        }
                    }

                    if (!Message.typesByID.TryGetValue(id, out type))
                    {
                        throw new InvalidDataException(string.Format("Unknown message id {0}.", id));
                    }
                }

                return type;
            }
        }
    }
}
