using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// Keeps the stack of shown modal panels; the top one is the current modal panel and gets the
    /// cancel requests first.
    /// </summary>
    public class GuiModalManager : Manager
    {
        private readonly List<GuiModalPanel> modalPanels = new List<GuiModalPanel>();

        public GuiModalPanel CurrentModalPanel
        {
            get { return this.modalPanels.Count > 0 ? this.modalPanels[this.modalPanels.Count - 1] : null; }
        }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            Services.AddService<GuiModalManager>(this);
        }

        public virtual void OnModalShow(GuiModalPanel modalPanel)
        {
            this.modalPanels.Remove(modalPanel);
            this.modalPanels.Add(modalPanel);
        }

        public virtual void OnModalHide(GuiModalPanel modalPanel)
        {
            this.modalPanels.Remove(modalPanel);
        }
    }
}
