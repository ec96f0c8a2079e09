using System.IO;

namespace Cyrotor.Unity.Messaging
{
    /// <summary>
    /// Reads the fields of a message; it is a <see cref="System.IO.BinaryReader"/>, so the orders that a message carries
    /// unpack themselves with it.
    /// </summary>
    public class BinaryReader : System.IO.BinaryReader
    {
        public BinaryReader(Stream input) : base(input)
        {
        }
    }
}
