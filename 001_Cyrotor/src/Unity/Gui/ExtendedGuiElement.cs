namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// A GUI element with tooltip settings.
    /// </summary>
    public class ExtendedGuiElement : GuiElement
    {
        public TooltipElement TooltipElement { get; set; }
    }
}
