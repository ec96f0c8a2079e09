using System.IO;
using Cyrotor.IO;

namespace Cyrotor.Utilities.Maps
{
    /// <summary>
    /// A table of rows, by index; in binary, the number of rows, then each row as it serializes itself.
    /// </summary>
    /// <typeparam name="T">The type of the rows.</typeparam>
    public class Map<T> : IMap where T : IBinarySerializable, new()
    {
        public Map(StaticString id)
        {
            this.ID = id;
            this.Data = new T[0];
        }

        public StaticString ID { get; private set; }

        /// <summary>
        /// Gets the rows, by index.
        /// </summary>
        public T[] Data { get; private set; }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(this.Data.Length);
            for (int index = 0; index < this.Data.Length; index++)
            {
                this.Data[index].Serialize(writer);
            }
        }

        public void Deserialize(BinaryReader reader)
        {
            T[] data = new T[reader.ReadInt32()];
            for (int index = 0; index < data.Length; index++)
            {
                T row = new T();
                row.Deserialize(reader);
                data[index] = row;
            }

            this.Data = data;
        }
    }
}
