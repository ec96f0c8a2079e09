using System;
using System.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// The tooltip service's base: gives itself under each tooltip service interface it implements and
    /// follows the loading of the GUI scene.
    /// </summary>
    public class GuiTooltipManager : Manager, IGuiTooltipService
    {
        protected IGuiService GuiService { get; private set; }

        /// <summary>
        /// The tooltip shown (class, content, context, anchor), or null when none is.
        /// </summary>
        public AgeTooltip CurrentTooltip { get; private set; }

        public void ShowTooltip(StaticString tooltipClass, string content, object context, AgeTransform anchor, AgeTooltipAnchorMode anchorMode, float delay, bool instant)
        {
            this.CurrentTooltip = new AgeTooltip { Class = tooltipClass, Content = content, ClientData = context, Anchor = anchor, AnchorMode = anchorMode };
        }

        public void HideTooltip()
        {
            this.CurrentTooltip = null;
        }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            Services.AddServices(this, typeof(IGuiTooltipService));
            this.StartCoroutine(this.BindGuiService());
        }

        protected virtual void OnGuiSceneLoaded()
        {
        }

        protected virtual void OnGuiSceneUnloaded()
        {
        }

        /// <summary>
        /// Follows the GUI scene once the GUI service is there, without holding up the start.
        /// </summary>
        private IEnumerator BindGuiService()
        {
            yield return this.BindService<IGuiService>(service => this.GuiService = service);
            this.GuiService.GuiSceneStateChange += this.GuiService_GuiSceneStateChange;
            if (this.GuiService.IsGuiSceneLoaded)
            {
                this.OnGuiSceneLoaded();
            }
        }

        private void GuiService_GuiSceneStateChange(object sender, EventArgs e)
        {
            if (this.GuiService.IsGuiSceneLoaded)
            {
                this.OnGuiSceneLoaded();
            }
            else
            {
                this.OnGuiSceneUnloaded();
            }
        }
    }
}
