/*
 * Extends the framework GUI service with a simulation parser and cursor changes by name.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IGuiService : IService, Cyrotor.Unity.Gui.IGuiService
{
    IGuiSimulationParser GuiSimulationParser { get; }

    void ChangeCursor(StaticString cursorName);

    void ChangeCursorToDefault();
}
