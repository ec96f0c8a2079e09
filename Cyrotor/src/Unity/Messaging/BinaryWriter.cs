using System.IO;

namespace Cyrotor.Unity.Messaging
{
    /// <summary>
    /// Writes the fields of a message; it is a <see cref="System.IO.BinaryWriter"/>, so the orders that a message carries
    /// pack themselves with it.
    /// </summary>
    public class BinaryWriter : System.IO.BinaryWriter
    {
        public BinaryWriter(Stream output) : base(output)
        {
        }
    }
}
