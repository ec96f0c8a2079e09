/*
 * Shows the battle action of an IBattleActionProvider context as a title and a small icon, both
 * carrying a tooltip keyed by the action name. A provider with no matching GUI element gets the
 * localized "none" title and no icon.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureBattleAction : GuiPanelFeature
{
    public AgePrimitiveImage ActionIcon;

    public AgePrimitiveLabel ActionName;

    public override StaticString InternalName
    {
        get
        {
            return "BattleAction";
        }
        protected set
        {
        }
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        GuiElement guiElement = null;
        if (this.context is IBattleActionProvider)
        {
            IBattleActionProvider battleActionProvider = this.context as IBattleActionProvider;
            // When a named action has no GUI element, the name is stored in content instead, and
            // the labels below take the "none" branch.
            if (battleActionProvider.BattleActionName != null && !this.GuiService.GuiPanelHelper.TryGetGuiElement(battleActionProvider.BattleActionName, out guiElement))
            {
                this.content = battleActionProvider.BattleActionName;
            }

            if (guiElement != null)
            {
                this.ActionName.Text = guiElement.Title;
                this.ActionName.AgeTransform.AgeTooltip.Content = battleActionProvider.BattleActionName;
                this.ActionName.AgeTransform.AgeTooltip.ClientData = null;

                Texture2D texture;
                // The icon's image and its copy of the name label's tooltip are set only when a
                // small texture is found for the element.
                if (this.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
                {
                    this.ActionIcon.Image = texture;
                    this.ActionIcon.AgeTransform.AgeTooltip.Copy(this.ActionName.AgeTransform.AgeTooltip);
                }
            }
            else
            {
                this.ActionName.Text = AgeLocalizer.Instance.LocalizeString("%FeatureBattleActionNoneTitle");
                this.ActionIcon.Image = null;
            }
        }
    }
}
