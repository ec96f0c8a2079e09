namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// The state a manager reports with its last message.
    /// </summary>
    public enum ManagerError
    {
        None,
        Exception,
    }
}
