using System;
using System.Collections.Generic;
using System.IO;

namespace Cyrotor.IO.Riff
{
	/// <summary>
	/// Represents a Directory Chunk in a Riff stream.
	/// </summary>
	public class DirectoryChunk : Chunk
	{
		#region Fields

		/// <summary>
		/// The ID of the FourCC of this DirectoryChunk instance.
		/// </summary>
		private int headerID;

		/// <summary>
		/// The children of this DirectoryChunk instance.
		/// </summary>
		private List<Chunk> children;

		#endregion

		/// <summary>
		/// Initializes a new instance of the Chunk class using the specified FourCC string, header FourCC string and parent DirectoryChunk.
		/// </summary>
		/// <param name="fourCC">The four-character code of this Chunk instance.</param>
		/// <param name="headerFourCC">The ListType of this RootChunk instance.</param>
		/// <param name="parent">The parent DirectoryChunk instance of this Chunk instance.</param>
		public DirectoryChunk(string fourCC, string headerFourCC, DirectoryChunk parent)
			: base(fourCC, null, parent)
		{
			this.headerID = RiffHelper.FourCCToInt(headerFourCC);
			this.chunkSize += 4;
			this.children = new List<Chunk>();
		}

		/// <summary>
		/// Initializes a new instance of the Chunk class using the specified FourCC integer ID, header FourCC integer ID and parent DirectoryChunk.
		/// </summary>
		/// <param name="chunkID">The four-character code of this Chunk instance represented as a 32-bit signed integer.</param>
		/// <param name="parent">The parent DirectoryChunk instance of this Chunk instance.</param>
		public DirectoryChunk(int chunkID, DirectoryChunk parent)
			: base(chunkID, null, parent)
		{
			this.headerID = -1;
			this.chunkSize += 4;
			this.children = new List<Chunk>();
		}

		/// <summary>
		/// Gets a collection of Chunk instances that are contained by this Directory Chunk instance.
		/// </summary>
		public List<Chunk> Children
		{
			get
			{
				return children;
			}
		}

		/// <summary>
		/// Gets the header FourCC of this DirectoryChunk instance.
		/// </summary>
		public String HeaderFourCC
		{
			get
			{
				return RiffHelper.IntToFourCC(headerID);
			}
		}

		/// <summary>
		/// Adds the specified chunk to the current directory chunk, and updates these DataSize accordingly.
		/// </summary>
		/// <param name="subChunk">The subchunk to be contained by this Directory Chunk instance.</param>
		public void AddSubChunk(Chunk subChunk)
		{
			children.Add(subChunk);
			this.DataSize = this.DataSize + subChunk.Size;
		}

		/// <summary>
		/// Deserialises the header of this Chunk instance from the specified binary reader.
		/// </summary>
		/// <param name="reader">The binary reader to deserialise data from.</param>
		/// <remarks>This method lets the reader before the first byte of the data chunk (after the data chunk size).</remarks>
		/// <exception cref="RiffStreamReaderException">Stream is not of ChnkList type.</exception>
		/// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
		/// <exception cref="RiffStreamReaderException">
		/// ChunkID is not the same FourCC as the one specified when creating the current instance
		/// -or-
		/// Stream is not of Riff type.
		/// </exception>
		public override void DeserializeHeader(BinaryReader reader)
		{
			int sourceChunkID = reader.ReadInt32();
			if (sourceChunkID != RiffHelper.FourCCToInt(this.FourCC))
				throw new RiffStreamReaderException("The deserialized chunkdID and the field chunkID are not the same.");
			int dataSize = reader.ReadInt32();
			this.headerID = reader.ReadInt32();
			for (int i = 0; i < dataSize - 4; )
			{
				Chunk child = RiffHelper.DeserializeChunk(reader, this);
				child.DeserializeHeader(reader);
				this.children.Add(child);
				this.chunkSize += child.Size;
				i += child.Size;
			}
		}

		/// <summary>
		/// Deserialises the data of this Chunk instance from the specified binary reader.
		/// </summary>
		/// <param name="reader">The binary reader to deserialise data from.</param>
		/// <param name="deserializeChildren">This instance can have subchild Chunk instances.</param>
		/// <remarks>This method lets the reader before the first byte of the data chunk (after the data chunk size).</remarks>
		/// <exception cref="RiffStreamReaderException">Stream is not of ChnkList type.</exception>
		/// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
		/// <exception cref="RiffStreamReaderException">
		/// ChunkID is not the same FourCC as the one specified when creating the current instance
		/// -or-
		/// Stream is not of Riff type.
		/// </exception>
		public override void DeserializeData(BinaryReader reader, bool deserializeChildren)
		{
			reader.BaseStream.Seek(8, SeekOrigin.Current);

			reader.BaseStream.Seek(4, SeekOrigin.Current);
			if (deserializeChildren)
			{
				for (int i = 0; i < this.children.Count; ++i)
				{
					this.children[i].DeserializeData(reader, deserializeChildren);
				}
			}
		}

		/// <summary>
		/// Adds this Chunk instance and its subchildren to the specified list.
		/// </summary>
		/// <param name="chunks">The list that will retrieve this Chunk instance and its subchildren.</param>
		public override void GetChunksRecursively(ref List<Chunk> chunks)
		{
			base.GetChunksRecursively(ref chunks);
			for (int i = 0; i < children.Count; ++i)
				children[i].GetChunksRecursively(ref chunks);
		}

		/// <summary>
		/// Serialises this Chunk instance to the specified binary writer.
		/// </summary>
		/// <param name="writer">The binary writer to serialise data to.</param>
		/// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
			writer.Write(headerID);
			for (int i = 0; i < children.Count; ++i)
				children[i].Serialize(writer);
		}
	}
}
