namespace Cyrotor.IO
{
    /// <summary>
    /// This enumeration specifies the mode for an archive.
    /// </summary>
    public enum ArchiveMode
    {
        /// <summary>
        /// Opens a resource.
        /// </summary>
        Open,

        /// <summary>
        /// Opens a resource if it exists, or creates a new resource if not.
        /// </summary>
        OpenOrCreate
    }
}
