using System.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// A panel shown above the others: the modal manager keeps the shown modals in a stack.
    /// </summary>
    public class GuiModalPanel : GuiPanel
    {
        /// <summary>
        /// A shown modal handles the cancel request (Escape, its Close button) by hiding itself; the GUI service offers
        /// it to the topmost modal first.
        /// </summary>
        public override bool HandleCancelRequest()
        {
            if (!this.IsVisible)
            {
                return false;
            }

            if (!this.IsHiding)
            {
                this.Hide(false);
            }

            return true;
        }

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
