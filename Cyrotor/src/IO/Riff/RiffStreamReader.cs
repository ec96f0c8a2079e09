using System;
using System.Collections.Generic;
using System.IO;

namespace Cyrotor.IO.Riff
{
	/// <summary>
	/// Represents a RIFF-compliant stream, that allows scanning of the file using integers and strings to seek or <see cref="DirectoryChunk"/> instances to read data in sub-streams.
	/// </summary>
	/// <remarks>
	/// This class handles any .NET Stream instances.
	/// </remarks>
	public class RiffStreamReader : IDisposable
	{
		#region Fields

		/// <summary>
		/// The stream to read Riff data from.
		/// </summary>
		private BinaryReader binaryStream;

		/// <summary>
		/// The list of Chunk instances retrieved from the Riff stream.
		/// </summary>
		private Chunk[] chunks;

		/// <summary>
		/// This is the index of the next Chunk instance to read when calling <see cref="ReadChunk"/>.
		/// </summary>
		private int readingChunkIndex;

		/// <summary>
		/// The root DirectoryChunk instance of this Riff stream.
		/// </summary>
		private DirectoryChunk root;

		#endregion

		#region Constructors

		/// <summary>
		/// Initialises a new instance of the RiffStreamReader class based on the specified stream, it doesn't require a fourCC specifier.
		/// </summary>
		/// <param name="inputStream">The stream to be read on.</param>
		/// <exception cref="System.ArgumentNullException">inputStream is null.</exception>
		/// <exception cref="RiffStreamReaderException">Stream is not rightly formatted.</exception>
		public RiffStreamReader(Stream inputStream)
		{
			if (inputStream == null)
				throw new ArgumentNullException("inputStream can't be null.");

			binaryStream = new BinaryReader(inputStream);
			chunks = null;
			readingChunkIndex = -1;
			root = null;
			
			if (!RiffHelper.CheckStreamRiffCompliance(binaryStream))
				throw new RiffStreamReaderException("Unable to read. Corrupt RIFF stream.");

			DeserializeHeaders();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the stream underlying the BinaryReader.
		/// </summary>
		virtual public Stream BaseStream
		{
			get
			{
				if (binaryStream != null)
					return binaryStream.BaseStream;
				return null;
			}
		}

		/// <summary>
		/// Gets the length in bytes of the stream.
		/// </summary>
		public long Length
		{
			get
			{
				return binaryStream.BaseStream.Length;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Closes the current BinaryReader and the underlying stream.
		/// </summary>
		public void Close()
		{
			if (binaryStream == null)
				return;

			binaryStream.Close();
			binaryStream = null;
			chunks = null;
			readingChunkIndex = -1;
			root = null;
		}

		/// <summary>
		/// Releases all resources used by the current instance of the BinaryReader class.
		/// </summary>
		public void Dispose()
		{
			this.Close();
		}

		/// <summary>
		/// Reads a subset of bytes in the current RIFF-compliant stream with a specified maximum elements count, and advance the subset of chunks passed as parameter.
		/// </summary>
		/// <param name="buffer">The subset of Chunk instances whose elements are replaced by the Riff chunks.</param>
		/// <param name="offset">The byte offset in buffer at which to begin reading.</param>
		/// <param name="count">The maximum number of elements to read.</param>
		/// <returns>The number of elements that were read. The number ranges from zero to the specified value of the count parameter.</returns>
		/// <exception cref="System.ArgumentNullException">buffer is null.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">offset or count is negative.</exception>
		/// <exception cref="System.ArgumentException">The specified subset of Chunk instances is out of range.</exception>
		/// <exception cref="System.ObjectDisposedException">The current stream instance is closed.</exception>
		/// <exception cref="RiffStreamReaderException">Stream is not rightly formatted.</exception>
		public int Read(ref Chunk[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer must be a valid Chunk array.");
			if (offset < 0 || count < 0)
				throw new ArgumentOutOfRangeException("offset or count must be positive.");
			if ((buffer.Length - offset) < count)
				throw new ArgumentException("offset subtracted from the buffer length is less than count.");
			if (binaryStream == null)
				throw new ObjectDisposedException("The current stream instance is closed.");
			if (readingChunkIndex < 0)
				throw new RiffStreamReaderException("Unable to read data. You need to Deserialize Header before.");
			if (readingChunkIndex >= chunks.Length)
				return 0;

			// Start reading...

			for (int i = 0; i < count; i++)
			{
				if (readingChunkIndex >= chunks.Length)
				{
					return i;
				}
				buffer[offset + i] = chunks[readingChunkIndex];
				buffer[offset + i].DeserializeData(binaryStream, false);
				++readingChunkIndex;
			}

			// All data are read
			return count;
		}

		/// <summary>
		/// Reads full stream data and returns the root chunk.
		/// </summary>
		/// <returns>The root chunk.</returns>
		public Chunk RealAll()
		{
			if (root == null || root.FourCC != RiffHelper.RiffFourCC)
				throw new RiffStreamReaderException("Unable to deserialized data. You need to Deserialize Header before.");

			binaryStream.BaseStream.Seek(0, SeekOrigin.Begin);
			root.DeserializeData(binaryStream, true);

			return root;
		}

		/// <summary>
		/// Reads a chunk in the current RIFF-compliant stream.
		/// </summary>
		/// <returns>A Chunk instance created by deserializing the loaded data.</returns>
		/// <exception cref="System.ObjectDisposedException">The current stream instance is closed.</exception>
		/// <exception cref="RiffStreamReaderException">Stream is not rightly formatted.</exception>
		public Chunk ReadChunk()
		{
			if (binaryStream == null)
				throw new ObjectDisposedException("The current stream instance is closed.");
			if (readingChunkIndex < 0)
				throw new RiffStreamReaderException("Unable to read data. You need to Deserialize Header before.");
			if (readingChunkIndex >= chunks.Length)
				return null;

			Chunk readingChunk = chunks[readingChunkIndex];
			readingChunk.DeserializeData(binaryStream, false);
			++readingChunkIndex;
			return readingChunk;
		}

		/// <summary>
		/// Seeks the specified chunk.
		/// </summary>
		/// <param name="fourCC">The FourCC to locate in the chunks of the RIFF-compliant stream.</param>
		/// <param name="loc">A value of type SeekOrigin indicating the reference point used to obtain the new position.</param>
		/// <returns>
		/// If a Chunk instance with the specified FourCC has been found, this function returns this Chunk instance ; otherwise this Chunk returns null.
		/// Note: The return value is a Chunk instance cast to a DirectoryChunk instance if ReadChunk() reads a ListChunk.
		/// </returns>
		public Chunk Seek(string fourCC, SeekOrigin loc = SeekOrigin.Current)
		{
			switch (loc)
			{
				case SeekOrigin.Begin:
					this.Seek(0, SeekOrigin.Begin);
					break;
				case SeekOrigin.End:
					throw new ArgumentOutOfRangeException("loc can't be to the End value.");
			}
			Chunk chunk = null;
			DirectoryChunk directChunk;
			do
			{
				chunk = this.ReadChunk();
				directChunk = chunk as DirectoryChunk;
				if (directChunk != null && directChunk.HeaderFourCC == fourCC)
					break;
			}
			while (chunk != null && chunk.FourCC != fourCC);
			return chunk;
		}

		/// <summary>
		/// Sets the position within the current RIFF-compliant stream.
		/// </summary>
		/// <param name="chunkOffset">A chunk offset relative to the loc parameter.</param>
		/// <param name="loc">A value of type SeekOrigin indicating the reference point used to obtain the new position.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// chunkOffset is out of range of the stream chunks
		/// -or-
		/// loc is an invalid SeekOrigin value.
		/// </exception>
		public void Seek(int chunkOffset, SeekOrigin loc)
		{
			int pos = 0;
			switch (loc)
			{
				case SeekOrigin.Begin:
					pos = chunkOffset;
					break;
				case SeekOrigin.Current:
					pos = this.readingChunkIndex + chunkOffset;
					break;
				case SeekOrigin.End:
					pos = this.chunks.Length - 1 + chunkOffset;
					break;
			}
			if (pos < 0 || pos >= this.chunks.Length)
				throw new ArgumentOutOfRangeException("chunkOffset has incorrect value.");

			long seekingPosition = 0;
			for (int i = 0; i < pos; ++i)
				seekingPosition += (chunks[i] is DirectoryChunk ? 12 : chunks[i].Size);

			readingChunkIndex = pos;
			binaryStream.BaseStream.Seek(seekingPosition, SeekOrigin.Begin);
		}

		/// <summary>
		/// Deserializes all the chunk headers and set the reader at the beginning of the first chunk.
		/// </summary>
		/// <exception cref="System.ObjectDisposedException">The current stream instance is closed.</exception>
		/// <exception cref="RiffStreamReaderException">Stream is not rightly formatted.</exception>
		private void DeserializeHeaders()
		{
			if (binaryStream == null)
				throw new ObjectDisposedException("The current stream instance is closed.");

			// Load RIFF stream headers
			binaryStream.BaseStream.Seek(0, SeekOrigin.Begin);
			root = RiffHelper.DeserializeChunk(binaryStream, null) as DirectoryChunk;
			if (root == null || root.FourCC != RiffHelper.RiffFourCC)
				throw new RiffStreamReaderException("Unable to read. Corrupt RIFF stream.");
			root.DeserializeHeader(binaryStream);

			List<Chunk> deserializedChunks = new List<Chunk>();
			root.GetChunksRecursively(ref deserializedChunks);
			chunks = deserializedChunks.ToArray();
			readingChunkIndex = 0;
			binaryStream.BaseStream.Seek(0, SeekOrigin.Begin);
		}

		#endregion
	}
}
