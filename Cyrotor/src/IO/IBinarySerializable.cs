namespace Cyrotor.IO
{
    /// <summary>
    /// This interface specifies the capability for an object
    /// to be serialized and deserialized in binary format.
    /// </summary>
    public interface IBinarySerializable
    {
        /// <summary>
        /// Serializes this instance in binary.
        /// </summary>
        /// <param name="writer">
        /// The binary writer.
        /// </param>
        /// <exception cref="System.IO.IOException">
        /// Thrown if there is a problem writing to the I/O stream.
        /// </exception>
        void Serialize(System.IO.BinaryWriter writer);

        /// <summary>
        /// Deserializes this instance in binary.
        /// </summary>
        /// <param name="reader">
        /// The binary reader.
        /// </param>
        /// <exception cref="System.IO.IOException">
        /// Thrown if there is a problem reading from the I/O stream.
        /// </exception>
        void Deserialize(System.IO.BinaryReader reader);
    }
}
