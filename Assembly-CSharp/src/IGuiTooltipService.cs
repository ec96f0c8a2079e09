/*
 * Extends the framework tooltip service with a cursor tooltip anchor and its mode.
 */
using Cyrotor.Unity.Framework;

public interface IGuiTooltipService : Cyrotor.Unity.Gui.IGuiTooltipService, IService
{
    AgeTransform GetCursorTooltipAnchor();

    AgeTooltipAnchorMode GetCursorTooltipAnchorMode();
}
