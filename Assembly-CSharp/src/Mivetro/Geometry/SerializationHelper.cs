/*
 * Reads and writes arrays of ints, Vector3, Vector2 and Byte4 to binary streams. Each array is
 * stored as a record: element count, an int compression code, a quantization box min and max for
 * float vectors, the payload, and a trailing guard int. Float vectors can be quantized to 8 or 16
 * bits inside the box. Integer streams (indices, quantized components or Byte4 components) can be
 * delta coded against the previous value, with an escape marker for deltas that don't fit,
 * followed by the full value. Each Write*_DeltaEncoding* returns the value to pass as previous to
 * its next call, and the matching Read* returns the rebuilt value, so both sides keep the same
 * running previous per channel, starting at 0.
 */
using System;
using System.IO;

namespace Mivetro.Geometry
{
    /// <summary>
    /// All members are static and keep no state between calls; the only values shared across calls
    /// are the EncodingValues codes.
    /// </summary>
    public static class SerializationHelper
    {
        /// <summary>
        /// Codes stored in each record's compression field; serializers and deserializers compare
        /// against the same fields, so changing one changes the format for both sides. The fields
        /// are static but not readonly, so an assignment at run time also changes what is written
        /// and recognized.
        /// </summary>
        public static class EncodingValues
        {
            /// <summary>
            /// No branch in this class tests for this code, so it takes the uncompressed path like
            /// any other unmatched code.
            /// </summary>
            public static int NoCompression = 0;
            /// <summary>
            /// Written as an int after every array payload and read back at the end of the matching
            /// deserializer, so each record ends with the same four bytes.
            /// </summary>
            public static int Guard = 5674351;
            public static int Quantization8Bit = 0x01;
            public static int Quantization16Bit = 0x02;
            public static int Quantization16BitDeltaEncoding8Bit = 0x03;
            public static int Quantization16BitDeltaEncoding16Bit = 0x04;
            public static int Quantization8BitDeltaEncoding8Bit = 0x05;
            public static int Quantization32BitDeltaEncoding8Bit = 0x06;
            public static int Quantization32BitDeltaEncoding16Bit = 0x07;

            public static int Quantization16BitDeltaEncodingBestBetween8Or16Bit = 0x19;
            public static int Quantization32BitDeltaEncodingBestBetween8Or16Bit = 0x1a;
            /// <summary>
            /// Equals -32764. A 16-bit delta with exactly this value is treated as not fitting and
            /// is escaped, so a reader can always tell the marker from a real delta.
            /// </summary>
            public static short EscapeValue16Bit = short.MinValue + 4;
            /// <summary>
            /// A read sbyte equal to this is the escape marker, so a real delta of 92 is also
            /// escaped and costs the marker plus the full value.
            /// </summary>
            public static sbyte EscapeValue8Bit = 92;
        }

        /// <summary>
        /// Writes each char with BinaryWriter.Write(char), encoded with the writer's text encoding;
        /// DeserializeFourCC reads back exactly four chars, so four-char codes are expected here.
        /// </summary>
        public static void SerializeFourCC(BinaryWriter writer, char[] fourCC)
        {
            for (int i = 0; i < fourCC.Length; i++)
            {
                writer.Write(fourCC[i]);
            }
        }

        /// <summary>
        /// Replaces fourCC with a new array of up to four chars decoded with the reader's encoding;
        /// ReadChars returns fewer if the stream ends first.
        /// </summary>
        public static void DeserializeFourCC(BinaryReader reader, ref char[] fourCC)
        {
            fourCC = reader.ReadChars(4);
        }

        /// <summary>
        /// Returns false on differing lengths before looking at contents, then true only if every
        /// position matches; two empty arrays compare equal.
        /// </summary>
        public static bool CompareFourCC(char[] fourCC1, char[] fourCC2)
        {
            if (fourCC1.Length != fourCC2.Length)
            {
                return false;
            }

            for (int i = 0; i < fourCC1.Length; i++)
            {
                if (fourCC1[i] != fourCC2[i])
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Only the three codes tested below delta code the values; any other code writes each
        /// value as a plain four-byte int.
        /// </summary>
        public static void SerializeIntArray(BinaryWriter writer, int compressionType, ref int[] indices)
        {
            writer.Write(indices.Length);
            // The code is stored even when no branch matches it, so DeserializeIntArray takes the
            // same plain-int path on reading.
            writer.Write(compressionType);

            if (compressionType == EncodingValues.Quantization16BitDeltaEncoding16Bit)
            {
                // The running previous starts at 0 on both sides, so the first delta is the first
                // value itself; for {5, 7, 6} the deltas written are 5, 2 and -1.
                int previousValue = 0;
                for (int i = 0; i < indices.Length; i++)
                {
                    previousValue = WriteQuantization16Bit_DeltaEncoding16Bit(writer, indices[i], previousValue);
                }
            }
            else if (compressionType == EncodingValues.Quantization16BitDeltaEncoding8Bit)
            {
                int previousValue = 0;
                for (int i = 0; i < indices.Length; i++)
                {
                    previousValue = WriteQuantization16Bit_DeltaEncoding8Bit(writer, indices[i], previousValue);
                }
            }
            else if (compressionType == EncodingValues.Quantization32BitDeltaEncoding8Bit)
            {
                int previousValue = 0;
                for (int i = 0; i < indices.Length; i++)
                {
                    previousValue = WriteQuantization32Bit_DeltaEncoding8Bit(writer, indices[i], previousValue);
                }
            }
            else
            {
                for (int i = 0; i < indices.Length; i++)
                {
                    writer.Write(indices[i]);
                }
            }

            writer.Write(EncodingValues.Guard);
        }

        /// <summary>
        /// Replaces indices with a new array sized by the stored length, which CheckElementCount
        /// validates first so a negative or oversized count throws InvalidDataException instead of
        /// allocating.
        /// </summary>
        public static void DeserializeIntArray(BinaryReader reader, ref int[] indices)
        {
            int arrayLength = reader.ReadInt32();
            int compressionType = reader.ReadInt32();

            CheckElementCount(reader, arrayLength);
            indices = new int[arrayLength];

            if (compressionType == EncodingValues.Quantization16BitDeltaEncoding16Bit)
            {
                int previousValue = 0;
                for (int i = 0; i < indices.Length; i++)
                {
                    // Each read returns the full rebuilt value, which is both stored and fed back
                    // as the previous value for the next element, mirroring the value the writer
                    // returned.
                    previousValue = ReadQuantization16Bit_DeltaEncoding16Bit(reader, previousValue);
                    indices[i] = previousValue;
                }
            }
            else if (compressionType == EncodingValues.Quantization16BitDeltaEncoding8Bit)
            {
                int previousValue = 0;
                for (int i = 0; i < indices.Length; i++)
                {
                    previousValue = ReadQuantization16Bit_DeltaEncoding8Bit(reader, previousValue);
                    indices[i] = previousValue;
                }
            }
            else if (compressionType == EncodingValues.Quantization32BitDeltaEncoding8Bit)
            {
                int previousValue = 0;
                for (int i = 0; i < indices.Length; i++)
                {
                    previousValue = ReadQuantization32Bit_DeltaEncoding8Bit(reader, previousValue);
                    indices[i] = previousValue;
                }
            }
            else
            {
                for (int i = 0; i < indices.Length; i++)
                {
                    indices[i] = reader.ReadInt32();
                }
            }

            // Consumes the guard so the stream is left just past this record for whatever is read
            // next.
            int guardValue = reader.ReadInt32();
        }

        /// <summary>
        /// Writes a one-byte delta when value - previousValue fits in an sbyte and is not the
        /// escape; otherwise writes the escape and then the value as one byte. For example,
        /// previous 10 and value 13 writes 3. Previous 10 and value 200 gives delta 190, which
        /// casts to -66, so the escape and 200 are written. Either way value is returned, so the
        /// caller's running previous is the real value.
        /// </summary>
        public static int WriteQuantization8Bit_DeltaEncoding8Bit(BinaryWriter writer, int value, int previousValue)
        {
            int valueDiff = value - previousValue;
            sbyte valueDiff8Bit = (sbyte)valueDiff;
            if ((valueDiff == valueDiff8Bit) && (valueDiff8Bit != EncodingValues.EscapeValue8Bit))
            {
                writer.Write(valueDiff8Bit);
            }
            else
            {
                writer.Write(EncodingValues.EscapeValue8Bit);
                writer.Write((byte)value);
            }
            return value;
        }
        /// <summary>
        /// A non-escape sbyte is added to previousValue; after the escape the next unsigned byte is
        /// the full value, returned as is in 0..255.
        /// </summary>
        public static int ReadQuantization8Bit_DeltaEncoding8Bit(BinaryReader reader, int previousValue)
        {
            sbyte valueDiff8Bit = reader.ReadSByte();
            if (valueDiff8Bit != EncodingValues.EscapeValue8Bit)
            {
                return previousValue + valueDiff8Bit;
            }
            return reader.ReadByte();
        }

        /// <summary>
        /// Same scheme with two-byte signed deltas and EscapeValue16Bit; escaped values are written
        /// as ushort, so they come back intact only in 0..65535. For example, previous 0 and value
        /// 40000 gives delta 40000, which casts to -25536, so the escape and 40000 are written:
        /// four bytes in all.
        /// </summary>
        public static int WriteQuantization16Bit_DeltaEncoding16Bit(BinaryWriter writer, int value, int previousValue)
        {
            int valueDiff = value - previousValue;
            short valueDiff16Bit = (short)valueDiff;
            if ((valueDiff == valueDiff16Bit) && (valueDiff16Bit != EncodingValues.EscapeValue16Bit))
            {
                writer.Write(valueDiff16Bit);
            }
            else
            {
                writer.Write(EncodingValues.EscapeValue16Bit);
                writer.Write((ushort)value);
            }
            return value;
        }
        /// <summary>
        /// A non-escape short is added to previousValue; after the escape the next ushort is the
        /// full value.
        /// </summary>
        public static int ReadQuantization16Bit_DeltaEncoding16Bit(BinaryReader reader, int previousValue)
        {
            short valueDiff16Bit = reader.ReadInt16();
            if (valueDiff16Bit != EncodingValues.EscapeValue16Bit)
            {
                return previousValue + valueDiff16Bit;
            }
            return reader.ReadUInt16();
        }

        /// <summary>
        /// One-byte deltas with two-byte escaped values: a step in -128..127 other than 92 costs
        /// one byte, a larger jump costs three, and escaped values must lie in 0..65535 to survive
        /// the ushort cast.
        /// </summary>
        public static int WriteQuantization16Bit_DeltaEncoding8Bit(BinaryWriter writer, int value, int previousValue)
        {
            int valueDiff = value - previousValue;
            sbyte valueDiff8Bit = (sbyte)valueDiff;
            if ((valueDiff == valueDiff8Bit) && (valueDiff8Bit != EncodingValues.EscapeValue8Bit))
            {
                writer.Write(valueDiff8Bit);
            }
            else
            {
                writer.Write(EncodingValues.EscapeValue8Bit);
                writer.Write((ushort)value);
            }
            return value;
        }
        /// <summary>
        /// The sbyte is widened to a short, so the escape comparison and the addition use the
        /// signed delta; after the escape the full value is the next ushort.
        /// </summary>
        public static int ReadQuantization16Bit_DeltaEncoding8Bit(BinaryReader reader, int previousValue)
        {
            short valueDiff8Bit = reader.ReadSByte();
            if (valueDiff8Bit != EncodingValues.EscapeValue8Bit)
            {
                return previousValue + valueDiff8Bit;
            }
            return reader.ReadUInt16();
        }

        /// <summary>
        /// One-byte deltas with the escaped value stored as a full int, so an escaped element costs
        /// five bytes. In the default unchecked context the subtraction here and the addition in
        /// the reader both wrap, so even a wrapped delta rebuilds the same int.
        /// </summary>
        public static int WriteQuantization32Bit_DeltaEncoding8Bit(BinaryWriter writer, int value, int previousValue)
        {
            int valueDiff = value - previousValue;
            sbyte valueDiff8Bit = (sbyte)valueDiff;
            if ((valueDiff == valueDiff8Bit) && (valueDiff8Bit != EncodingValues.EscapeValue8Bit))
            {
                writer.Write(valueDiff8Bit);
            }
            else
            {
                writer.Write(EncodingValues.EscapeValue8Bit);
                writer.Write(value);
            }
            return value;
        }
        /// <summary>
        /// After the escape the full value is a four-byte int, so any int comes back intact.
        /// </summary>
        public static int ReadQuantization32Bit_DeltaEncoding8Bit(BinaryReader reader, int previousValue)
        {
            short valueDiff8Bit = reader.ReadSByte();
            if (valueDiff8Bit != EncodingValues.EscapeValue8Bit)
            {
                return previousValue + valueDiff8Bit;
            }
            return reader.ReadInt32();
        }


        /// <summary>
        /// Layout: count, code, box min, box max, payload, guard. Components are not clamped to the
        /// box. A zero-width axis is widened to min + 1 so the Quantize*Bit helpers never divide by
        /// zero; every value on that axis then quantizes to 0 and reads back as min.
        /// </summary>
        public static void SerializeVector3Array(BinaryWriter writer, int compressionType, ref Vector3[] vectors, Vector3 quantizationBoxMin, Vector3 quantizationBoxMax)
        {
            if (quantizationBoxMin.X == quantizationBoxMax.X)
            {
                quantizationBoxMax.X = quantizationBoxMin.X + 1;
            }
            if (quantizationBoxMin.Y == quantizationBoxMax.Y)
            {
                quantizationBoxMax.Y = quantizationBoxMin.Y + 1;
            }
            if (quantizationBoxMin.Z == quantizationBoxMax.Z)
            {
                quantizationBoxMax.Z = quantizationBoxMin.Z + 1;
            }
            writer.Write(vectors.Length);
            writer.Write(compressionType);

            // The widened box is what gets written, so the reader unquantizes with the same box
            // the quantizer used.
            Vector3.Serialize(writer, quantizationBoxMin);
            Vector3.Serialize(writer, quantizationBoxMax);

            // Three bytes per vector, one quantized code per axis in X, Y, Z order.
            if (compressionType == EncodingValues.Quantization8Bit)
            {
                for (int i = 0; i < vectors.Length; i++)
                {
                    Vector3 vector = vectors[i];
                    byte lossyValueX = Quantize8Bit(vector.X, quantizationBoxMin.X, quantizationBoxMax.X);
                    byte lossyValueY = Quantize8Bit(vector.Y, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    byte lossyValueZ = Quantize8Bit(vector.Z, quantizationBoxMin.Z, quantizationBoxMax.Z);
                    writer.Write(lossyValueX);
                    writer.Write(lossyValueY);
                    writer.Write(lossyValueZ);
                }
            }
            else if (compressionType == EncodingValues.Quantization16Bit)
            {
                for (int i = 0; i < vectors.Length; i++)
                {
                    Vector3 vector = vectors[i];
                    ushort lossyValueX = Quantize16Bit(vector.X, quantizationBoxMin.X, quantizationBoxMax.X);
                    ushort lossyValueY = Quantize16Bit(vector.Y, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    ushort lossyValueZ = Quantize16Bit(vector.Z, quantizationBoxMin.Z, quantizationBoxMax.Z);
                    writer.Write(lossyValueX);
                    writer.Write(lossyValueY);
                    writer.Write(lossyValueZ);
                }
            }
            else if (compressionType == EncodingValues.Quantization16BitDeltaEncoding16Bit)
            {
                // Each axis keeps its own running previous, so deltas are taken between the same
                // component of consecutive vectors. In-box quantized values lie in 0..65535, the
                // range the ushort escape can hold.
                Vector3 vector = Vector3.Zero;
                int previousValueX = 0;
                int previousValueY = 0;
                int previousValueZ = 0;
                for (int i = 0; i < vectors.Length; i++)
                {
                    vector = vectors[i];
                    int currentValueX = Quantize16Bit(vector.X, quantizationBoxMin.X, quantizationBoxMax.X);
                    int currentValueY = Quantize16Bit(vector.Y, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    int currentValueZ = Quantize16Bit(vector.Z, quantizationBoxMin.Z, quantizationBoxMax.Z);
                    previousValueX = WriteQuantization16Bit_DeltaEncoding16Bit(writer, currentValueX, previousValueX);
                    previousValueY = WriteQuantization16Bit_DeltaEncoding16Bit(writer, currentValueY, previousValueY);
                    previousValueZ = WriteQuantization16Bit_DeltaEncoding16Bit(writer, currentValueZ, previousValueZ);
                }
            }
            else if (compressionType == EncodingValues.Quantization8BitDeltaEncoding8Bit)
            {
                // 8-bit quantized codes are delta coded with one-byte steps, and escaped values
                // are written as one byte, matching the 0..255 code range.
                Vector3 vector = Vector3.Zero;
                int previousValueX = 0;
                int previousValueY = 0;
                int previousValueZ = 0;
                for (int i = 0; i < vectors.Length; i++)
                {
                    vector = vectors[i];
                    int currentValueX = Quantize8Bit(vector.X, quantizationBoxMin.X, quantizationBoxMax.X);
                    int currentValueY = Quantize8Bit(vector.Y, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    int currentValueZ = Quantize8Bit(vector.Z, quantizationBoxMin.Z, quantizationBoxMax.Z);
                    previousValueX = WriteQuantization8Bit_DeltaEncoding8Bit(writer, currentValueX, previousValueX);
                    previousValueY = WriteQuantization8Bit_DeltaEncoding8Bit(writer, currentValueY, previousValueY);
                    previousValueZ = WriteQuantization8Bit_DeltaEncoding8Bit(writer, currentValueZ, previousValueZ);
                }
            }
            else
            {
                // Any other code, including NoCompression, stores full vectors with
                // Vector3.Serialize and skips quantization, so the box is written but unused.
                for (int i = 0; i < vectors.Length; i++)
                {
                    Vector3.Serialize(writer, vectors[i]);
                }
            }

            writer.Write(EncodingValues.Guard);
        }
        /// <summary>
        /// Reads in the order SerializeVector3Array wrote: count and code, then the box, then the
        /// payload chosen by the code, then the guard. The count is checked before the box is read.
        /// </summary>
        public static void DeserializeVector3Array(BinaryReader reader, ref Vector3[] vectors)
        {
            int vectorCount = reader.ReadInt32();
            int compressionType = reader.ReadInt32();

            CheckElementCount(reader, vectorCount);
            vectors = new Vector3[vectorCount];

            Vector3 quantizationBoxMin = Vector3.Deserialize(reader);
            Vector3 quantizationBoxMax = Vector3.Deserialize(reader);

            if (compressionType == EncodingValues.Quantization8Bit)
            {
                Vector3 v = Vector3.Zero;
                for (int i = 0; i < vectors.Length; i++)
                {
                    // Three unsigned bytes per vector in X, Y, Z order, matching the writer.
                    byte lossyValueX = reader.ReadByte();
                    byte lossyValueY = reader.ReadByte();
                    byte lossyValueZ = reader.ReadByte();
                    v.X = Unquantize8Bit(lossyValueX, quantizationBoxMin.X, quantizationBoxMax.X);
                    v.Y = Unquantize8Bit(lossyValueY, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    v.Z = Unquantize8Bit(lossyValueZ, quantizationBoxMin.Z, quantizationBoxMax.Z);
                    vectors[i] = v;
                }
            }
            else if (compressionType == EncodingValues.Quantization16Bit)
            {
                Vector3 v = Vector3.Zero;
                for (int i = 0; i < vectors.Length; i++)
                {
                    ushort lossyValueX = reader.ReadUInt16();
                    ushort lossyValueY = reader.ReadUInt16();
                    ushort lossyValueZ = reader.ReadUInt16();
                    v.X = Unquantize16Bit(lossyValueX, quantizationBoxMin.X, quantizationBoxMax.X);
                    v.Y = Unquantize16Bit(lossyValueY, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    v.Z = Unquantize16Bit(lossyValueZ, quantizationBoxMin.Z, quantizationBoxMax.Z);
                    vectors[i] = v;
                }
            }
            else if (compressionType == EncodingValues.Quantization16BitDeltaEncoding16Bit)
            {
                int previousValueX = 0;
                int previousValueY = 0;
                int previousValueZ = 0;
                Vector3 v = Vector3.Zero;
                for (int i = 0; i < vectors.Length; i++)
                {
                    previousValueX = ReadQuantization16Bit_DeltaEncoding16Bit(reader, previousValueX);
                    previousValueY = ReadQuantization16Bit_DeltaEncoding16Bit(reader, previousValueY);
                    previousValueZ = ReadQuantization16Bit_DeltaEncoding16Bit(reader, previousValueZ);
                    // The delta reader returns an int; the ushort cast gives back the quantized
                    // code that Quantize16Bit produced.
                    v.X = Unquantize16Bit((ushort)previousValueX, quantizationBoxMin.X, quantizationBoxMax.X);
                    v.Y = Unquantize16Bit((ushort)previousValueY, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    v.Z = Unquantize16Bit((ushort)previousValueZ, quantizationBoxMin.Z, quantizationBoxMax.Z);
                    vectors[i] = v;
                }
            }
            else if (compressionType == EncodingValues.Quantization8BitDeltaEncoding8Bit)
            {
                int previousValueX = 0;
                int previousValueY = 0;
                int previousValueZ = 0;
                Vector3 v = Vector3.Zero;
                for (int i = 0; i < vectors.Length; i++)
                {
                    previousValueX = ReadQuantization8Bit_DeltaEncoding8Bit(reader, previousValueX);
                    previousValueY = ReadQuantization8Bit_DeltaEncoding8Bit(reader, previousValueY);
                    previousValueZ = ReadQuantization8Bit_DeltaEncoding8Bit(reader, previousValueZ);
                    // The byte cast gives back the 0..255 code produced by Quantize8Bit.
                    v.X = Unquantize8Bit((byte)previousValueX, quantizationBoxMin.X, quantizationBoxMax.X);
                    v.Y = Unquantize8Bit((byte)previousValueY, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    v.Z = Unquantize8Bit((byte)previousValueZ, quantizationBoxMin.Z, quantizationBoxMax.Z);
                    vectors[i] = v;
                }
            }
            else
            {
                for (int i = 0; i < vectors.Length; i++)
                {
                    vectors[i] = Vector3.Deserialize(reader);
                }
            }

            int guardValue = reader.ReadInt32();
        }

        /// <summary>
        /// Same layout and branches as SerializeVector3Array with two components. The count and
        /// code are written before the widening, which doesn't change the output, since only the
        /// box written afterwards depends on it.
        /// </summary>
        public static void SerializeVector2Array(BinaryWriter writer, int compressionType, ref Vector2[] vectors, Vector2 quantizationBoxMin, Vector2 quantizationBoxMax)
        {
            writer.Write(vectors.Length);
            writer.Write(compressionType);

            if (quantizationBoxMin.X == quantizationBoxMax.X)
            {
                quantizationBoxMax.X = quantizationBoxMin.X + 1;
            }
            if (quantizationBoxMin.Y == quantizationBoxMax.Y)
            {
                quantizationBoxMax.Y = quantizationBoxMin.Y + 1;
            }
            Vector2.Serialize(writer, quantizationBoxMin);
            Vector2.Serialize(writer, quantizationBoxMax);

            if (compressionType == EncodingValues.Quantization8Bit)
            {
                for (int i = 0; i < vectors.Length; i++)
                {
                    Vector2 vector = vectors[i];
                    byte lossyValueX = Quantize8Bit(vector.X, quantizationBoxMin.X, quantizationBoxMax.X);
                    byte lossyValueY = Quantize8Bit(vector.Y, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    writer.Write(lossyValueX);
                    writer.Write(lossyValueY);
                }
            }
            else if (compressionType == EncodingValues.Quantization16Bit)
            {
                for (int i = 0; i < vectors.Length; i++)
                {
                    Vector2 vector = vectors[i];
                    ushort lossyValueX = Quantize16Bit(vector.X, quantizationBoxMin.X, quantizationBoxMax.X);
                    ushort lossyValueY = Quantize16Bit(vector.Y, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    writer.Write(lossyValueX);
                    writer.Write(lossyValueY);
                }
            }
            else if (compressionType == EncodingValues.Quantization16BitDeltaEncoding16Bit)
            {
                Vector2 vector = Vector2.Zero;
                int previousValueX = 0;
                int previousValueY = 0;
                for (int i = 0; i < vectors.Length; i++)
                {
                    vector = vectors[i];
                    int currentValueX = Quantize16Bit(vector.X, quantizationBoxMin.X, quantizationBoxMax.X);
                    int currentValueY = Quantize16Bit(vector.Y, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    previousValueX = WriteQuantization16Bit_DeltaEncoding16Bit(writer, currentValueX, previousValueX);
                    previousValueY = WriteQuantization16Bit_DeltaEncoding16Bit(writer, currentValueY, previousValueY);
                }
            }
            else if (compressionType == EncodingValues.Quantization8BitDeltaEncoding8Bit)
            {
                Vector2 vector = Vector2.Zero;
                int previousValueX = 0;
                int previousValueY = 0;
                for (int i = 0; i < vectors.Length; i++)
                {
                    vector = vectors[i];
                    int currentValueX = Quantize8Bit(vector.X, quantizationBoxMin.X, quantizationBoxMax.X);
                    int currentValueY = Quantize8Bit(vector.Y, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    previousValueX = WriteQuantization8Bit_DeltaEncoding8Bit(writer, currentValueX, previousValueX);
                    previousValueY = WriteQuantization8Bit_DeltaEncoding8Bit(writer, currentValueY, previousValueY);
                }
            }
            else
            {
                for (int i = 0; i < vectors.Length; i++)
                {
                    Vector2.Serialize(writer, vectors[i]);
                }
            }

            writer.Write(EncodingValues.Guard);
        }
        /// <summary>
        /// Unlike the Vector3 reader, this one reads the box before CheckElementCount, so the
        /// remaining-bytes check is made after the box has been consumed.
        /// </summary>
        public static void DeserializeVector2Array(BinaryReader reader, ref Vector2[] vectors)
        {
            int vectorCount = reader.ReadInt32();
            int compressionType = reader.ReadInt32();

            Vector2 quantizationBoxMin = Vector2.Deserialize(reader);
            Vector2 quantizationBoxMax = Vector2.Deserialize(reader);
            CheckElementCount(reader, vectorCount);
            vectors = new Vector2[vectorCount];

            if (compressionType == EncodingValues.Quantization8Bit)
            {
                Vector2 v = Vector2.Zero;
                for (int i = 0; i < vectors.Length; i++)
                {
                    byte lossyValueX = reader.ReadByte();
                    byte lossyValueY = reader.ReadByte();
                    v.X = Unquantize8Bit(lossyValueX, quantizationBoxMin.X, quantizationBoxMax.X);
                    v.Y = Unquantize8Bit(lossyValueY, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    vectors[i] = v;
                }
            }
            else if (compressionType == EncodingValues.Quantization16Bit)
            {
                Vector2 v = Vector2.Zero;
                for (int i = 0; i < vectors.Length; i++)
                {
                    ushort lossyValueX = reader.ReadUInt16();
                    ushort lossyValueY = reader.ReadUInt16();
                    v.X = Unquantize16Bit(lossyValueX, quantizationBoxMin.X, quantizationBoxMax.X);
                    v.Y = Unquantize16Bit(lossyValueY, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    vectors[i] = v;
                }
            }
            else if (compressionType == EncodingValues.Quantization16BitDeltaEncoding16Bit)
            {
                int previousValueX = 0;
                int previousValueY = 0;
                Vector2 v = Vector2.Zero;
                for (int i = 0; i < vectors.Length; i++)
                {
                    previousValueX = ReadQuantization16Bit_DeltaEncoding16Bit(reader, previousValueX);
                    previousValueY = ReadQuantization16Bit_DeltaEncoding16Bit(reader, previousValueY);
                    v.X = Unquantize16Bit((ushort)previousValueX, quantizationBoxMin.X, quantizationBoxMax.X);
                    v.Y = Unquantize16Bit((ushort)previousValueY, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    vectors[i] = v;
                }
            }
            else if (compressionType == EncodingValues.Quantization8BitDeltaEncoding8Bit)
            {
                int previousValueX = 0;
                int previousValueY = 0;
                Vector2 v = Vector2.Zero;
                for (int i = 0; i < vectors.Length; i++)
                {
                    previousValueX = ReadQuantization8Bit_DeltaEncoding8Bit(reader, previousValueX);
                    previousValueY = ReadQuantization8Bit_DeltaEncoding8Bit(reader, previousValueY);
                    v.X = Unquantize8Bit((byte)previousValueX, quantizationBoxMin.X, quantizationBoxMax.X);
                    v.Y = Unquantize8Bit((byte)previousValueY, quantizationBoxMin.Y, quantizationBoxMax.Y);
                    vectors[i] = v;
                }
            }
            else
            {
                for (int i = 0; i < vectors.Length; i++)
                {
                    vectors[i] = Vector2.Deserialize(reader);
                }
            }

            int guardValue = reader.ReadInt32();
        }

        /// <summary>
        /// Components are delta coded directly with WriteQuantization8Bit_DeltaEncoding8Bit, with
        /// no quantization box; every other code writes each element with Byte4.Serialize.
        /// </summary>
        public static void SerializeByte4Array(BinaryWriter writer, int compressionType, ref Byte4[] vectors)
        {
            writer.Write(vectors.Length);
            writer.Write(compressionType);

            if (compressionType == EncodingValues.Quantization8BitDeltaEncoding8Bit)
            {
                Byte4 vector = Byte4.Zero;
                int previousValueX = 0;
                int previousValueY = 0;
                int previousValueZ = 0;
                int previousValueW = 0;
                for (int i = 0; i < vectors.Length; i++)
                {
                    vector = vectors[i];
                    previousValueX = WriteQuantization8Bit_DeltaEncoding8Bit(writer, vector.X, previousValueX);
                    previousValueY = WriteQuantization8Bit_DeltaEncoding8Bit(writer, vector.Y, previousValueY);
                    previousValueZ = WriteQuantization8Bit_DeltaEncoding8Bit(writer, vector.Z, previousValueZ);
                    previousValueW = WriteQuantization8Bit_DeltaEncoding8Bit(writer, vector.W, previousValueW);
                }
            }
            else
            {
                for (int i = 0; i < vectors.Length; i++)
                {
                    Byte4.Serialize(writer, vectors[i]);
                }
            }

            writer.Write(EncodingValues.Guard);
        }

        /// <summary>
        /// Layout: count, code, payload, guard; there is no box to read, unlike the float vector
        /// readers.
        /// </summary>
        public static void DeserializeByte4Array(BinaryReader reader, ref Byte4[] vectors)
        {
            int vectorCount = reader.ReadInt32();
            int compressionType = reader.ReadInt32();

            CheckElementCount(reader, vectorCount);
            vectors = new Byte4[vectorCount];

            if (compressionType == EncodingValues.Quantization8BitDeltaEncoding8Bit)
            {
                int previousValueX = 0;
                int previousValueY = 0;
                int previousValueZ = 0;
                int previousValueW = 0;
                Byte4 v = Byte4.Zero;
                for (int i = 0; i < vectors.Length; i++)
                {
                    previousValueX = ReadQuantization8Bit_DeltaEncoding8Bit(reader, previousValueX);
                    previousValueY = ReadQuantization8Bit_DeltaEncoding8Bit(reader, previousValueY);
                    previousValueZ = ReadQuantization8Bit_DeltaEncoding8Bit(reader, previousValueZ);
                    previousValueW = ReadQuantization8Bit_DeltaEncoding8Bit(reader, previousValueW);
                    // Each rebuilt int is cast back to byte per component, undoing the one-byte
                    // delta chain.
                    v.X = (byte)previousValueX;
                    v.Y = (byte)previousValueY;
                    v.Z = (byte)previousValueZ;
                    v.W = (byte)previousValueW;
                    vectors[i] = v;
                }
            }
            else
            {
                for (int i = 0; i < vectors.Length; i++)
                {
                    vectors[i] = Byte4.Deserialize(reader);
                }
            }

            int guardValue = reader.ReadInt32();
        }


        /// <summary>
        /// Estimates payload bytes for two pairs of encodings in one pass. The 32-bit pair is
        /// always counted: one-byte or two-byte deltas, each with four-byte escapes. The 16-bit
        /// pair, with two-byte escapes, is counted only while every index so far fits in 16 bits.
        /// </summary>
        public static int ChooseBestCompressionTypeForSerializeIntArray(ref int[] indices)
        {
            int previousIndex = 0;
            int byteNeededForEncoding8Bit = 0;
            int byteNeededForEncoding16Bit = 0;
            int byteNeededForEncoding16Bit_16BitPackingOnly = 0;
            int byteNeededForEncoding16Bit_16BitPackingOnly1 = 0;
            bool everyn16Bit = true;

            for (int i = 0; i < indices.Length; i++)
            {
                int index = indices[i];
                CountByteNeededForQuantization32Bit_DeltaEncoding8Or16Bit(index, previousIndex, ref byteNeededForEncoding8Bit, ref byteNeededForEncoding16Bit);
                // index == (ushort)index holds only for 0..65535. Once it is false the && keeps it
                // false, so later indices are not added to the 16-bit counts, which are then
                // ignored.
                everyn16Bit = everyn16Bit && (index == (ushort)index);
                if (everyn16Bit)
                {
                    CountByteNeededForQuantization16Bit_DeltaEncoding8Or16Bit(index, previousIndex, ref byteNeededForEncoding16Bit_16BitPackingOnly, ref byteNeededForEncoding16Bit_16BitPackingOnly1);
                }
                // previousIndex follows the raw sequence, as the writers chain their returned
                // values, so the counted deltas equal the ones SerializeIntArray would write.
                previousIndex = index;
            }

            // Ties go to the two-byte-delta code; an empty array counts 0 against 0 and returns
            // Quantization16BitDeltaEncoding16Bit. For example, {0, 1, 2, 300} has deltas 0, 1, 1
            // and 298, so the one-byte cost is 1 + 1 + 1 + 3 = 6 against 8, giving
            // Quantization16BitDeltaEncoding8Bit.
            if (everyn16Bit)
            {
                return (byteNeededForEncoding16Bit_16BitPackingOnly < byteNeededForEncoding16Bit_16BitPackingOnly1) ?
                    EncodingValues.Quantization16BitDeltaEncoding8Bit : EncodingValues.Quantization16BitDeltaEncoding16Bit;
            }

            // Reached when some index is outside 0..65535; ties again pick the two-byte-delta
            // code, Quantization32BitDeltaEncoding16Bit.
            return (byteNeededForEncoding8Bit < byteNeededForEncoding16Bit) ?
                EncodingValues.Quantization32BitDeltaEncoding8Bit : EncodingValues.Quantization32BitDeltaEncoding16Bit;
        }

        /// <summary>
        /// Throws InvalidDataException for a negative count. On seekable streams it also throws
        /// when the count exceeds the bytes left, since each element in the shown delta and
        /// quantized paths takes at least one byte. Non-seekable streams get only the sign check.
        /// </summary>
        private static void CheckElementCount(BinaryReader reader, int count)
        {
            if (count < 0)
            {
                throw new InvalidDataException("Negative element count.");
            }
            Stream stream = reader.BaseStream;
            if (stream.CanSeek && count > stream.Length - stream.Position)
            {
                throw new InvalidDataException("Element count exceeds remaining data.");
            }
        }

        /// <summary>
        /// Maps value linearly from [minValue, maxValue] onto 0..255 and rounds with Math.Round's
        /// default to-even rule. For example, value 5 in [0, 10] gives 0.5 * 255 = 127.5, which
        /// rounds to 128. In the default unchecked context the cast keeps only the low 8 bits, so a
        /// normalized 1.2 gives 306 and is stored as 50.
        /// </summary>
        static private byte Quantize8Bit(float value, float minValue, float maxValue)
        {
            float normalizedValue = (value - minValue) / (maxValue - minValue);
            int lossyValue = (int)Math.Round(normalizedValue * (float)byte.MaxValue);

            return (byte)lossyValue;
        }
        /// <summary>
        /// Same mapping onto 0..65535; value 5 in [0, 10] gives 32767.5, which rounds to the even
        /// 32768.
        /// </summary>
        static private ushort Quantize16Bit(float value, float minValue, float maxValue)
        {
            float normalizedValue = (value - minValue) / (maxValue - minValue);
            int lossyValue = (int)Math.Round(normalizedValue * (float)ushort.MaxValue);

            return (ushort)lossyValue;
        }
        /// <summary>
        /// Inverse mapping written as a lerp, so code 0 returns minValue and 255 returns maxValue
        /// exactly; code 128 in [0, 10] gives about 5.02 for an original 5.
        /// </summary>
        static private float Unquantize8Bit(byte value, float minValue, float maxValue)
        {
            float normalizedValue = ((float)value / (float)byte.MaxValue);
            float realValue = minValue * (1 - normalizedValue) + maxValue * normalizedValue;

            return realValue;
        }
        /// <summary>
        /// Same lerp over 0..65535. Each code step is (maxValue - minValue) / 65535, which is why
        /// the 16-bit modes lose less precision than the 8-bit ones.
        /// </summary>
        static private float Unquantize16Bit(ushort value, float minValue, float maxValue)
        {
            float normalizedValue = ((float)value / (float)ushort.MaxValue);
            float realValue = minValue * (1 - normalizedValue) + maxValue * normalizedValue;

            return realValue;
        }


        /// <summary>
        /// Adds the bytes one element would cost to each ref counter, using the writers'
        /// fit-and-not-escape tests. One-byte deltas cost 1 byte, or 1 plus a four-byte escaped
        /// int; two-byte deltas cost 2 bytes, or 2 plus 4.
        /// </summary>
        private static int CountByteNeededForQuantization32Bit_DeltaEncoding8Or16Bit(int value, int previousValue, ref int byteNeededForEncoding8Bit, ref int byteNeededForEncoding16Bit)
        {
            int valueDiff = value - previousValue;
            sbyte valueDiff8Bit = (sbyte)valueDiff;
            if ((valueDiff == valueDiff8Bit) && (valueDiff8Bit != EncodingValues.EscapeValue8Bit))
            {
                byteNeededForEncoding8Bit += 1; // sizeof(sbyte)
            }
            else
            {
                byteNeededForEncoding8Bit += sizeof(sbyte) + sizeof(int);
            }
            short valueDiff16Bit = (short)valueDiff;
            if ((valueDiff == valueDiff16Bit) && (valueDiff16Bit != EncodingValues.EscapeValue16Bit))
            {
                byteNeededForEncoding16Bit += sizeof(short);
            }
            else
            {
                byteNeededForEncoding16Bit += sizeof(short) + sizeof(int);
            }

            return value;
        }
        /// <summary>
        /// Same tests with two-byte escaped values: one-byte deltas cost 1 or 3 bytes and two-byte
        /// deltas cost 2 or 4. These match WriteQuantization16Bit_DeltaEncoding8Bit and
        /// WriteQuantization16Bit_DeltaEncoding16Bit.
        /// </summary>
        private static int CountByteNeededForQuantization16Bit_DeltaEncoding8Or16Bit(int value, int previousValue, ref int byteNeededForEncoding8Bit, ref int byteNeededForEncoding16Bit)
        {
            int valueDiff = value - previousValue;
            sbyte valueDiff8Bit = (sbyte)valueDiff;
            if ((valueDiff == valueDiff8Bit) && (valueDiff8Bit != EncodingValues.EscapeValue8Bit))
            {
                byteNeededForEncoding8Bit += 1; // sizeof(sbyte)
            }
            else
            {
                byteNeededForEncoding8Bit += sizeof(sbyte) + sizeof(ushort);
            }
            short valueDiff16Bit = (short)valueDiff;
            if ((valueDiff == valueDiff16Bit) && (valueDiff16Bit != EncodingValues.EscapeValue16Bit))
            {
                byteNeededForEncoding16Bit += sizeof(short);
            }
            else
            {
                byteNeededForEncoding16Bit += sizeof(short) + sizeof(ushort);
            }

            return value;
        }
    }
}
