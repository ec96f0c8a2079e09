namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// The tooltip service (the game's interface adds the cursor tooltip anchor).
    /// </summary>
    public interface IGuiTooltipService
    {
    }
}
