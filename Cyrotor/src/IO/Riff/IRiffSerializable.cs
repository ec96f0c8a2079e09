namespace Cyrotor.IO.Riff
{
    /// <summary>
    /// This interface specifies the capability for an object
    /// to be serialized and deserialized in RIFF format.
    /// </summary>
    public interface IRiffSerializable
    {
        /// <summary>
        /// Serializes this instance in RIFF format.
        /// </summary>
        /// <param name="writer">
        /// The RIFF stream writer.
        /// </param>
        /// <exception cref="System.IO.IOException">
        /// Thrown if there is a problem writing to the RIFF stream.
        /// </exception>
        void Serialize(RiffStreamWriter writer);

        /// <summary>
        /// Deserializes this instance in RIFF format.
        /// </summary>
        /// <param name="reader">
        /// The RIFF stream reader.
        /// </param>
        /// <exception cref="System.IO.IOException">
        /// Thrown if there is a problem reading from the RIFF stream.
        /// </exception>
        void Deserialize(RiffStreamReader reader);
    }
}
