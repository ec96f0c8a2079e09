namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// The tooltip service (the game's interface adds the cursor tooltip anchor).
    /// </summary>
    public interface IGuiTooltipService
    {
        /// <summary>
        /// Shows the tooltip of a class (its content and the object it describes) at an anchor.
        /// </summary>
        void ShowTooltip(StaticString tooltipClass, string content, object context, AgeTransform anchor, AgeTooltipAnchorMode anchorMode, float delay, bool instant);

        void HideTooltip();
    }
}
