namespace Cyrotor.IO.Riff
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// This helper class provides supplemental functionality for processing RIFF file streams.
    /// </summary>
    public static class RiffHelper
    {
        /// <summary>
        /// Gets the "Riff" ID.
        /// </summary>
        public static readonly string RiffFourCC;

        /// <summary>
        /// Gets the "Rifx" ID.
        /// </summary>
        public static readonly string RifxFourCC;

        /// <summary>
        /// Gets the "List" ID.
        /// </summary>
        public static readonly string ListFourCC;

        /// <summary>
        /// Gets the "Riff" ID as an integer.
        /// </summary>
        public static readonly int RiffID;

        /// <summary>
        /// Gets the "Rifx" ID as an integer.
        /// </summary>
        public static readonly int RifxID;

        /// <summary>
        /// Gets the "List" ID as an integer.
        /// </summary>
        public static readonly int ListID;

        /// <summary>
        /// Initializes static members of the <see cref="RiffHelper"/> class.
        /// </summary>
        static RiffHelper()
        {
            RiffHelper.RiffFourCC = "RIFF";
            RiffHelper.RifxFourCC = "RIFX";
            RiffHelper.ListFourCC = "LIST";
            // The strings must be assigned before the IDs because each ID is computed from its
            // string. BitConverter uses machine byte order, so on little-endian hardware the first
            // character becomes the low byte and matches what ReadInt32 returns for those bytes in
            // a file.
            RiffHelper.RiffID = FourCCToInt(RiffFourCC);
            RiffHelper.RifxID = FourCCToInt(RifxFourCC);
            RiffHelper.ListID = FourCCToInt(ListFourCC);
        }

        /// <summary>
        /// converts an int to a four character code(string).
        /// </summary>
        /// <param name="id">The integer ID.</param>
        /// <returns>A new four character code.</returns>
        public static string IntToFourCC(int id)
        {
            byte[] bytes = BitConverter.GetBytes(id);
            // This reverses FourCCToInt for ASCII codes. Bytes above 0x7F are not valid
            // single-byte UTF-8, so such codes do not decode back to the same four characters.
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Converts a four character code to an Int32.
        /// </summary>
        /// <param name="fourCC">The four character code.</param>
        /// <returns>An int from the four character code.</returns>
        public static int FourCCToInt(string fourCC)
        {
            // A string shorter than four characters throws here, and any characters after the
            // fourth are ignored.
            var chars = fourCC.ToCharArray(0, 4);
            var data = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                // A character above 255 does not fit in a byte, so Convert.ToByte throws for it.
                data[i] = Convert.ToByte(chars[i]);
            }

            return BitConverter.ToInt32(data, 0);
        }

        /// <summary>
        /// Validates a RIFF file stream for compliance.
        /// </summary>
        /// <param name="reader">
        /// The reader for a RIFF file stream.
        /// </param>
        /// <returns>
        /// A flag indicating whether or not the stream is RIFF compliant.
        /// </returns>
        /// <exception cref="RiffStreamReaderException">
        /// Thrown when there is a problem accessing the RIFF file stream.
        /// </exception>
        public static bool CheckStreamRiffCompliance(BinaryReader reader)
        {
            long length;          // Length of the stream data
            int chunkId;          // ID of first chunk in RIFF file
            int chunkLength;      // Length of contents of first chunk

            // Can't check a null stream
            if (reader == null)
            {
                throw new ArgumentNullException("reader must be a valid binary reader.");
            }

            try
            {
                // If the total stream length isn't 8 bytes or greater
                // then there isn't even enough data to represent a single
                // valid chunk.  Return non-compliant.
                if (reader.BaseStream.Length < 8)
                {
                    return false;
                }

                // Back to the start of the stream
                reader.BaseStream.Seek(0, SeekOrigin.Begin);

                // Read the first two fields of the first chunk
                chunkId     = reader.ReadInt32();
                chunkLength = reader.ReadInt32();

                // Back again to the start of the stream
                reader.BaseStream.Seek(0, SeekOrigin.Begin);

                // The length of the first chunk should be exactly 8 bytes
                // less than the length of the total stream
                length = reader.BaseStream.Length;
                // The first chunk's length excludes its own 8-byte header. A 100-byte stream must
                // declare 92; any other value is treated as non-compliant.
                if (chunkLength != length - 8)
                {
                    return false;
                }

                // Riff Reader does not currently support Rifx files
                if (chunkId == RifxID)
                {
                   // This test comes before the RIFF test so that a RIFX header returns false
                   // instead of throwing.
                   return false;
                }

                // If the first chunk is not a Riff chunk, throw an exception.
                if (chunkId != RiffID)
                {
                    // This exception is caught by the handler below and wrapped again, so callers
                    // see it as the inner exception.
                    throw new RiffStreamReaderException("Unable to read. First chunk must have a \"Riff\" ID.");
                }
            }
            catch (Exception e)
            {
                // Read or seek failures, such as a non-seekable stream, surface as
                // RiffStreamReaderException with the original as the inner exception.
                throw new RiffStreamReaderException("Problem accessing RIFF stream.", e);
            }

            // On a true result, the reader is back at position 0, ready to read the first chunk.
            return(true);
        }

        /// <summary>
        /// Validates a RIFF memory stream for compliance.
        /// </summary>
        /// <param name="stream">
        /// The RIFF memory stream.
        /// </param>
        /// <returns>
        /// A flag indicating whether or not the stream is RIFF compliant.
        /// </returns>
        /// <exception cref="RiffStreamReaderException">
        /// Thrown when there is a problem accessing the RIFF memory stream.
        /// </exception>
        public static bool CheckStreamRiffCompliance(MemoryStream stream)
        {
            bool isValid = false;

            // The BinaryReader leaves the caller's MemoryStream open, so the stream can be
            // reused after this check.
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                isValid = CheckStreamRiffCompliance(reader);
            }

            return(isValid);
        }

        /// <summary>
        /// Deserializes the current chunk from the RIFF file stream based on its ID.
        /// </summary>
        /// <param name="reader">
        /// The reader for a RIFF file stream.
        /// </param>
        /// <param name="currentParent">
        /// Current parent of a chunk.
        /// </param>
        /// <returns>
        /// A <see cref="Chunk">Chunk</see>, depending on its ID.
        /// </returns>
        /// <exception cref="RiffStreamReaderException">
        /// Thrown when there is a problem accessing the RIFF file stream.
        /// </exception>
        public static Chunk DeserializeChunk(BinaryReader reader, DirectoryChunk currentParent)
        {
            int chunkId;    // The ID of the current chunk

            // Can't check a null stream
            if (reader == null)
            {
                throw new ArgumentNullException("reader must be a valid BinaryReader.");
            }

            try
            {
                // This tests the total stream length, not the bytes remaining from the current
                // position, so a read near the end can still fail below.
                if (reader.BaseStream.Length < 8)
                {
                    throw new RiffStreamReaderException("Unable to read. Corrupt RIFF stream.");
                }

                // Peek at the id of this chunk, then go back to where we started.
                chunkId = reader.ReadInt32();
                // This peek needs a seekable stream. It leaves the position at the chunk start so
                // the returned chunk can read its own header.
                reader.BaseStream.Seek(-4, SeekOrigin.Current);

                if (chunkId == RiffID)
                {
                    // A RIFF chunk is always a root, so it never takes currentParent.
                    return new DirectoryChunk(chunkId, null);
                }
                else if (chunkId == ListID)
                {
                    return new DirectoryChunk(chunkId, currentParent);
                }
                else if (chunkId == RifxID)
                {
                    throw new RiffStreamReaderException("Unable to read. Rifx format unsupported.");
                }
                else
                {
                    // Every ID other than RIFF, LIST and RIFX is read as a plain data chunk under
                    // the current parent.
                    return new Chunk(chunkId, null, currentParent);
                }
            }
            catch (Exception e)
            {
                throw new RiffStreamReaderException("Problem accessing RIFF stream.", e);
            }
        }
    }
}
