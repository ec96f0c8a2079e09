using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.IO;

namespace Cyrotor.Utilities.Maps
{
    /// <summary>
    /// Holds maps by identifier, each of the type registered for its identifier. In binary: the number of maps, then
    /// for each one its identifier and its content; reading makes each map of the type registered for its identifier.
    /// </summary>
    public class Atlas : IBinarySerializable
    {
        private readonly Dictionary<StaticString, Type> mapTypesByID = new Dictionary<StaticString, Type>();

        private readonly Dictionary<StaticString, IMap> mapsByID = new Dictionary<StaticString, IMap>();

        /// <summary>
        /// Adds a map, which replaces the map of the same identifier.
        /// </summary>
        /// <exception cref="ArgumentException">The map's identifier is not registered, or for another type.</exception>
        public void AddMap(IMap map)
        {
            Type type;
            if (!this.mapTypesByID.TryGetValue(map.ID, out type) || !type.IsInstanceOfType(map))
            {
                throw new ArgumentException(string.Format("The map type {0} is not registered for the id '{1}'.", map.GetType(), map.ID));
            }

            this.mapsByID[map.ID] = map;
        }

        /// <summary>
        /// Gets the map of the specified identifier, or null if the atlas holds none.
        /// </summary>
        public IMap GetMap(StaticString id)
        {
            IMap map;
            this.mapsByID.TryGetValue(id, out map);
            return map;
        }

        public bool IsMapIDRegistered(StaticString id)
        {
            return this.mapTypesByID.ContainsKey(id);
        }

        /// <summary>
        /// Registers the type of the map that the specified identifier names.
        /// </summary>
        /// <typeparam name="T">The map type; it has a constructor that takes the identifier.</typeparam>
        public void RegisterMapType<T>(StaticString id) where T : IMap
        {
            this.mapTypesByID[id] = typeof(T);
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(this.mapsByID.Count);
            foreach (IMap map in this.mapsByID.Values)
            {
                writer.Write((string)map.ID);
                map.Serialize(writer);
            }
        }

        public void Deserialize(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int index = 0; index < count; index++)
            {
                StaticString id = reader.ReadString();
                Type type;
                if (!this.mapTypesByID.TryGetValue(id, out type))
                {
                    throw new InvalidDataException(string.Format("No map type is registered for the id '{0}'.", id));
                }

                IMap map = (IMap)Activator.CreateInstance(type, id);
                map.Deserialize(reader);
                this.mapsByID[id] = map;
            }
        }
    }
}
