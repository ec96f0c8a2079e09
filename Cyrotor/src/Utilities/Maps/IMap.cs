using Cyrotor.IO;

namespace Cyrotor.Utilities.Maps
{
    /// <summary>
    /// A map of an atlas: a grid of values or a table of rows, known by its identifier, that writes and reads itself in
    /// binary.
    /// </summary>
    public interface IMap : IBinarySerializable
    {
        /// <summary>
        /// Gets the identifier of the map in its atlas.
        /// </summary>
        StaticString ID { get; }
    }
}
