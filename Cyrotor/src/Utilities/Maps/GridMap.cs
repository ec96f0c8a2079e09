using System;
using System.IO;

namespace Cyrotor.Utilities.Maps
{
    /// <summary>
    /// A value for each hexagon of the world, by row and column. In binary: the width (columns) and the height (rows),
    /// then, for a primitive value type, the values row after row; the cells of other types (the entities that stand
    /// on a tile) are not written, since the entities put themselves back on the map.
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    public class GridMap<T> : IMap
    {
        public GridMap(StaticString id) : this(id, 0, 0)
        {
        }

        public GridMap(StaticString id, int width, int height)
        {
            this.ID = id;
            this.Width = width;
            this.Height = height;
            this.Data = new T[width * height];
        }

        public StaticString ID { get; private set; }

        /// <summary>
        /// Gets the number of columns.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Gets the number of rows.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Gets the values, row after row.
        /// </summary>
        public T[] Data { get; private set; }

        public T GetValue(int row, int column)
        {
            return this.Data[this.GetIndex(row, column)];
        }

        public void SetValue(int row, int column, T value)
        {
            this.Data[this.GetIndex(row, column)] = value;
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(this.Width);
            writer.Write(this.Height);
            if (typeof(T).IsPrimitive)
            {
                byte[] bytes = new byte[Buffer.ByteLength(this.Data)];
                Buffer.BlockCopy(this.Data, 0, bytes, 0, bytes.Length);
                writer.Write(bytes);
            }
        }

        public void Deserialize(BinaryReader reader)
        {
            this.Width = reader.ReadInt32();
            this.Height = reader.ReadInt32();
            this.Data = new T[this.Width * this.Height];
            if (typeof(T).IsPrimitive)
            {
                int length = Buffer.ByteLength(this.Data);
                byte[] bytes = reader.ReadBytes(length);
                if (bytes.Length != length)
                {
                    throw new EndOfStreamException();
                }

                Buffer.BlockCopy(bytes, 0, this.Data, 0, length);
            }
        }

        private int GetIndex(int row, int column)
        {
            if (row < 0 || row >= this.Height || column < 0 || column >= this.Width)
            {
                throw new ArgumentOutOfRangeException(string.Format("({0},{1}) lies outside the {2}x{3} map {4}.", row, column, this.Height, this.Width, this.ID));
            }

            return row * this.Width + column;
        }
    }
}
