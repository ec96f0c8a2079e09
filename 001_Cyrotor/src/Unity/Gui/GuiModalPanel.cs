using System.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// A panel shown above the others: the modal manager keeps the shown modals in a stack.
    /// </summary>
    public class GuiModalPanel : GuiPanel
    {
        public override void Show(params object[] parameters)
        {
            GuiModalManager modalManager = Services.GetService<GuiModalManager>();
            if (!this.IsVisible && modalManager != null)
            {
                modalManager.OnModalShow(this);
            }

            base.Show(parameters);
        }

        public override void Hide(bool instant)
        {
            GuiModalManager modalManager = Services.GetService<GuiModalManager>();
            if (this.IsVisible && modalManager != null)
            {
                modalManager.OnModalHide(this);
            }

            base.Hide(instant);
        }
    }
}
