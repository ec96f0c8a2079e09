namespace Cyrotor.Unity.View
{
    /// <summary>
    /// The mouse buttons, numbered as the engine's Input numbers them.
    /// </summary>
    public enum MouseButton
    {
        Left = 0,
        Right = 1,
        Middle = 2,
    }
}
