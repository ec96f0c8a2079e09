using System;
using System.Text;
using System.IO;

namespace Cyrotor.IO.Riff
{
	/// <summary>
	/// Represents a RIFF-compliant stream, that allows writing the file with integers and strings to seek or <see cref="DirectoryChunk"/> instances to write data in sub-streams.
	/// </summary>
	/// <remarks>
	/// This class handles any .NET Stream instances.
	/// </remarks>
	public class RiffStreamWriter : IDisposable
	{
		#region Fields

		/// <summary>
		/// The stream to write Riff data to.
		/// </summary>
		private BinaryWriter binaryStream;

		/// <summary>
		/// The current root node to attach new chunks to.
		/// </summary>
		private DirectoryChunk currentRoot;

		/// <summary>
		/// The root chunk.
		/// </summary>
		private DirectoryChunk root;

		#endregion

		#region Constructors

		/// <summary>
		/// Initialises a new instance of the RiffStreamWriter class based on the specified stream, by specifying the FourCC type of this Riff stream.
		/// </summary>
		/// <param name="outputStream">The stream to write Riff data to.</param>
		/// <param name="fourCCFileType">The FourCC representing the Riff stream.</param>
		/// <exception cref="System.ArgumentNullException">outputStream is null.</exception>
		/// <exception cref="System.ArgumentException">fourCCFileType is not a four-char-long string.</exception>
		public RiffStreamWriter(Stream outputStream, string fourCCFileType)
		{
			if (outputStream == null)
				throw new ArgumentNullException("outputStream can't be null.");
			if (fourCCFileType.Length != 4)
				throw new ArgumentException("fourCCFileType must have 4 characters.");

			binaryStream = new BinaryWriter(outputStream);
			root = new DirectoryChunk(RiffHelper.RiffFourCC, fourCCFileType, null);
			currentRoot = root;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the stream underlying the BinaryWriter.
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
		/// Closes the current BinaryWriter and the underlying stream.
		/// </summary>
		public void Close()
		{
			if (binaryStream == null)
				return;

			binaryStream.Close();
			this.currentRoot = null;
			this.root = null;
			this.binaryStream = null;
		}

		/// <summary>
		/// Releases all resources used by the current instance of the BinaryWriter class.
		/// </summary>
		public void Dispose()
		{
			this.Close();
		}

		/// <summary>
		/// Seeks at the beginning of the underlying stream and writes all chunks of the current writer to it.
		/// </summary>
		public virtual void Flush()
		{
			if (binaryStream == null)
				throw new ObjectDisposedException("The current stream instance is closed.");

			binaryStream.Seek(0, SeekOrigin.Begin);
			root.Serialize(this.binaryStream);
		}

		/// <summary>
		/// Adds new data to the current chunk.
		/// </summary>
		/// <param name="fourCC">The FourCC of the chunk to write data in.</param>
		/// <param name="data">The array of Data to write to the current Chunk.</param>
		/// <exception cref="System.ArgumentNullException">data is null.</exception>
		/// <exception cref="RiffStreamWriterException">No chunk matching the specified FourCC could be found or no current chunk is defined.</exception>
		public void Write(string fourCC, byte[] data)
		{
			if (binaryStream == null)
				throw new ObjectDisposedException("The current stream instance is closed.");
			if (data == null)
				throw new ArgumentNullException("data must be a non-null array of bytes.");
			if (currentRoot == null)
				throw new RiffStreamWriterException("Can't write, there is no current chunk in stream writer.");
			if (currentRoot.Children.Count == 0)
				throw new RiffStreamWriterException("Can't write, the current chunk is a directory chunk.");

			Chunk currentChunk = currentRoot.Children[currentRoot.Children.Count - 1];
			if (currentChunk.FourCC != fourCC)
				throw new RiffStreamWriterException("Current chunk fourCC (" + currentChunk.FourCC + ") is not equals to the specified fourCC in parameters (" + fourCC + ").");

			currentChunk.AddData(data);
		}

		/// <summary>
		/// Writes a new chunk to the current chunk.
		/// </summary>
		/// <param name="fourCC">The FourCC of the chunk to write data in.</param>
		/// <param name="data">The array of Data to write to the current Chunk.</param>
		/// <exception cref="System.ObjectDisposedException">The current stream instance is closed.</exception>
		/// <exception cref="System.ArgumentException">fourCC is not a four-char-long string.</exception>
		public void WriteChunk(string fourCC, byte[] data)
		{
			if (binaryStream == null)
				throw new ObjectDisposedException("The current stream instance is closed.");
			if (fourCC.Length != 4)
				throw new ArgumentException("fourCC must have 4 characters.");

			Chunk c = new Chunk(fourCC, data, currentRoot);
			currentRoot.AddSubChunk(c);
		}

		/// <summary>
		/// Writes a new chunk to the current chunk.
		/// </summary>
		/// <param name="fourCC">The FourCC of the chunk to write data in.</param>
		/// <param name="data">The array of Data to write to the current Chunk.</param>
		/// <exception cref="System.ObjectDisposedException">The current stream instance is closed.</exception>
		/// <exception cref="System.ArgumentException">fourCC is not a four-char-long string.</exception>
		/// <exception cref="System.ArgumentNullException">data is null.</exception>
		public void WriteChunk(string fourCC, string data)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			UTF8Encoding stringDataChunkEncoder = new UTF8Encoding();
			byte[] arrData = stringDataChunkEncoder.GetBytes(data);
			this.WriteChunk(fourCC, arrData);
		}
		
		/// <summary>
		/// Writes a new directory chunk to the current chunk, and sets it as the current one.
		/// </summary>
		/// <param name="headerFourCC">The FourCC of the LIST chunk.</param>
		/// <exception cref="System.ObjectDisposedException">The current stream instance is closed.</exception>
		/// <exception cref="System.ArgumentException">fourCC is not a four-char-long string.</exception>
		public void WriteDirectoryChunk(string headerFourCC)
		{
			if (binaryStream == null)
				throw new ObjectDisposedException("The current stream instance is closed.");
			if (headerFourCC.Length != 4)
				throw new ArgumentException("headerFourCC must have 4 characters.");

			DirectoryChunk l = new DirectoryChunk(RiffHelper.ListFourCC, headerFourCC, currentRoot);
			currentRoot.AddSubChunk(l);
			currentRoot = l;
		}

		/// <summary>
		/// Ends a directory chunk specified by the parameter, letting the current parent chunk as the current one.
		/// </summary>
		/// <param name="headerFourCC">The FourCC of the LIST chunk to end.</param>
		/// <exception cref="System.ArgumentException">fourCC is not a four-char-long string or a matching chunk could not be found.</exception>
		/// <exception cref="System.ObjectDisposedException">The current stream instance is closed.</exception>
		/// <exception cref="Cyrotor.IO.Riff.RiffStreamWriterException">Attempted to end the root chunk, which is normally impossible.</exception>
		public void EndDirectoryChunk(string headerFourCC)
		{
			if (binaryStream == null)
				throw new ObjectDisposedException("The current stream instance is closed.");
			if (headerFourCC.Length != 4)
				throw new ArgumentException("headerFourCC must have 4 characters.");
			if (currentRoot.HeaderFourCC != headerFourCC)
				throw new ArgumentException("headerFourCC is not the currentRoot chunk.");
			if (currentRoot.Parent == null)
				throw new RiffStreamWriterException("Can't end root chunk.");

			currentRoot = currentRoot.Parent;
		}

		#endregion
	}
}
