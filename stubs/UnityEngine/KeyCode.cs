// Stands in for the engine's UnityEngine.KeyCode: the keys the game asks Input about.
namespace UnityEngine
{
    /// <summary>
    /// A key of the keyboard.
    /// </summary>
    public enum KeyCode
    {
        None,
        Tab,
        G,
        KeypadMinus,
        KeypadPlus,
        PageUp,
        PageDown,
        F1,
        F2,
        F3,
        F4,
        F5,
        F6,
        LeftAlt,
        Escape,
    }
}
