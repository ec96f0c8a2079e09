/*
 * Exposes the GUI element of an entity.
 */
using Cyrotor.Unity.Gui;

public interface IGuiEntity
{
    GuiElement Gui { get; }
}
