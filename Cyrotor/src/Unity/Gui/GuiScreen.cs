namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// A full screen panel; one screen is the current one at a time (the last shown).
    /// </summary>
    public class GuiScreen : GuiPanel
    {
        public static GuiScreen CurrentScreen { get; private set; }

        public override void Show(params object[] parameters)
        {
            if (GuiScreen.CurrentScreen != null && GuiScreen.CurrentScreen != this && GuiScreen.CurrentScreen.IsVisible)
            {
                GuiScreen.CurrentScreen.Hide(false);
            }

            GuiScreen.CurrentScreen = this;
            base.Show(parameters);
        }

        public override void Hide(bool instant)
        {
            if (GuiScreen.CurrentScreen == this)
            {
                GuiScreen.CurrentScreen = null;
            }

            base.Hide(instant);
        }
    }
}
