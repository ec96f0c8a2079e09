namespace Cyrotor.Unity.View
{
    /// <summary>
    /// The view shown out of a game (the menus); the menu screens are not part of the code, so it holds
    /// nothing more than a view does.
    /// </summary>
    public class OutGameView : View
    {
    }
}
