using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Cyrotor.IO.Riff
{
	/// <summary>
	/// Represents a Chunk of a Riff stream.
	/// </summary>
	public class Chunk
	{
		#region Fields

		/// <summary>
		/// The size (in bytes) of the data of this Chunk instance.
		/// </summary>
		protected int chunkSize;

		/// <summary>
		/// The ID of the FourCC of this Chunk instance in an Int32 (high dword = 0, low dword = this.FourCC).
		/// </summary>
		private int chunkID;

		/// <summary>
		/// The data of this Chunk instance.
		/// </summary>
		private byte[] chunkData;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the Chunk class using the specified FourCC string, data and parent DirectoryChunk.
		/// </summary>
		/// <param name="fourCC">The four-character code of this Chunk instance.</param>
		/// <param name="data">The data of this Chunk instance.</param>
		/// <param name="parent">The parent DirectoryChunk instance of this Chunk instance.</param>
		public Chunk(string fourCC, byte[] data, DirectoryChunk parent)
		{
			this.chunkID = RiffHelper.FourCCToInt(fourCC);
			this.Data = data;
			this.Parent = parent;
		}

		/// <summary>
		/// Initializes a new instance of the Chunk class using the specified FourCC integer ID, data and parent DirectoryChunk.
		/// </summary>
		/// <param name="chunkID">The four-character code of this Chunk instance represented as a 32-bit signed integer.</param>
		/// <param name="data">The data of this Chunk instance.</param>
		/// <param name="parent">The parent DirectoryChunk instance of this Chunk instance.</param>
		public Chunk(int chunkID, byte[] data, DirectoryChunk parent)
		{
			this.chunkID = chunkID;
			this.Data = data;
			this.Parent = parent;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the array of bytes of this Chunk instance.
		/// </summary>
		public byte[] Data
		{
			get
			{
				return chunkData;
			}
			protected set
			{
				if (value == null)
				{
					this.DataSize = 0;
					chunkData = null;
				}
				else
				{
					this.DataSize = value.Length;
					chunkData = new byte[this.DataSize];
					if (this.DataSize > 0)
						chunkData[this.DataSize - 1] = (byte)'\0';

					for (int i = 0; i < value.Length; ++i)
					{
						chunkData[i] = value[i];
					}
				}
			}
		}

		/// <summary>
		/// Gets the size (in bytes) of the array of bytes of the Chunk instance.
		/// </summary>
		public int DataSize
		{
			get
			{
				return chunkSize;
			}
			protected set
			{
				if (this.Parent != null)
					this.Parent.DataSize = this.Parent.DataSize + (value + value % 2) - (chunkSize + chunkSize % 2);
				chunkSize = value;
			}
		}

		/// <summary>
		/// Gets the FourCC of this Chunk instance.
		/// </summary>
		public string FourCC
		{
			get
			{
				return RiffHelper.IntToFourCC(chunkID);
			}
		}

		/// <summary>
		/// Gets the parent DirectoryChunk instance of this Chunk instance.
		/// </summary>
		public DirectoryChunk Parent { get; private set; }

		/// <summary>
		/// Gets the size required for the serialisation of this Chunk instance to a memory stream.
		/// </summary>
		/// <returns>The required size for the serialisation of this Chunk instance to a memory stream.</returns>
		public virtual int Size
		{
			get
			{
				return (8 + this.DataSize + this.DataSize % 2);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Adds the specified array of bytes to the actual content of this Chunk instance, and updates its DataSize and the parent's DataSize accordingly.
		/// </summary>
		/// <param name="data">The array of bytes to add to the actual content of this Chunk instance.</param>
		/// <exception cref="System.ArgumentNullException">data is null.</exception>
		public void AddData(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data must be a non-null array of bytes.");

			int currentDataLength = (chunkData != null ? chunkData.Length : 0);
			int totalLength = data.Length + currentDataLength;
			byte[] newData = new byte[totalLength];

			for (int i = 0; chunkData != null && i < chunkData.Length; ++i)
				newData[i] = chunkData[i];
			for (int i = 0; i < data.Length; ++i)
				newData[currentDataLength + i] = data[i];
			this.Data = newData;
		}

		/// <summary>
		/// Deserialises the header of this Chunk instance from the specified binary reader.
		/// </summary>
		/// <param name="reader">The binary reader to deserialise data from.</param>
		/// <remarks>This method lets the reader before the first byte of the data chunk (after the data chunk size).</remarks>
		/// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
		/// <exception cref="RiffStreamReaderException">
		/// ChunkID is not the same FourCC as the one specified when creating the current instance
		/// -or-
		/// Stream is not of Riff type.
		/// </exception>
		public virtual void DeserializeHeader(BinaryReader reader)
		{
			int sourceChunkID = reader.ReadInt32();
			if (sourceChunkID != chunkID)
				throw new RiffStreamReaderException("The deserialized chunkdID and the field chunkID are not the same.");
			int sourceChunkSize = reader.ReadInt32();
			if (sourceChunkSize < 0 || sourceChunkSize > reader.BaseStream.Length - reader.BaseStream.Position)
				throw new RiffStreamReaderException("The deserialized chunk size is out of the bounds of the stream.");
			chunkSize = sourceChunkSize;
			reader.BaseStream.Seek(chunkSize + chunkSize % 2, SeekOrigin.Current);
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
		public virtual void DeserializeData(BinaryReader reader, bool deserializeChildren)
		{
			reader.BaseStream.Seek(8, SeekOrigin.Current);
			if (chunkSize > 0)
				chunkData = reader.ReadBytes(chunkSize);
			reader.BaseStream.Seek(chunkSize % 2, SeekOrigin.Current);
		}

		/// <summary>
		/// Adds this Chunk instance to the specified list.
		/// </summary>
		/// <param name="chunks">The list that will retrieve this Chunk instance.</param>
		public virtual void GetChunksRecursively(ref List<Chunk> chunks)
		{
			chunks.Add(this);
		}

		/// <summary>
		/// Gets the actual contents of this Chunk instance using the UTF-8 encoding.
		/// </summary>
		/// <returns>The actual contents of this Chunk instance by decoding its data using the UTF-8 encoding.</returns>
		/// <remarks>Contents may be null beforehand, this is why you need to check the actual contents after you called <see cref="DeserializeData"/>.</remarks>
		public virtual string GetDataHasString()
		{
			UTF8Encoding stringDataChunkEncoder = new UTF8Encoding();
			if (this.Data == null || this.Data.Length == 0)
				return string.Empty;
			int byteCount = (this.Data[this.Data.Length - 1] == 0 ? this.Data.Length - 1 : this.Data.Length);
			return stringDataChunkEncoder.GetString(this.Data, 0, byteCount);
		}

		/// <summary>
		/// Serialises this Chunk instance to the specified binary writer.
		/// </summary>
		/// <param name="writer">The binary writer to serialise data to.</param>
		/// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
		public virtual void Serialize(BinaryWriter writer)
		{
			writer.Write(chunkID);
			writer.Write(chunkSize);
			if (chunkData != null)
				writer.Write(chunkData);
			if (chunkSize % 2 != 0)
				writer.Write((byte)0);
		}

		#endregion
	}
}
