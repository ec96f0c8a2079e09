namespace Cyrotor
{
    /// <summary>
    /// A service whose state can be taken as bytes (to be carried to the clients, or compared between peers).
    /// </summary>
    public interface IDumpable
    {
        byte[] DumpAsBytes();
    }
}
