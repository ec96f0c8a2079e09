namespace Cyrotor.IO
{
    /// <summary>
    /// This enumeration specifies the compression method of an
    /// archived resource.
    /// </summary>
    public enum CompressionMethod
    {
        /// <summary>
        /// Resource is compressed.
        /// </summary>
        Compressed,

        /// <summary>
        /// Resource is not compressed.
        /// </summary>
        Uncompressed
    }
}
