/*
 * Drives one targeting-strategy toggle on the battle screen. SetupStrategy wires the toggle so
 * that switching calls the given method on the client, passing the strategy name. The tooltip and
 * small icon come from the strategy's gui element and are left unchanged when none is found.
 * Engage starts the icon's alpha animation. Reset stops it and restores full opacity.
 */
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

[Tag("Gui")]
public class BattleStrategyGroup : MonoBehaviour
{
    // Fields
    public AgeTransform AgeTransform;
    public AgeControlToggle Toggle;
    public AgePrimitiveImage StrategyIcon;
    public AgeModifierAlpha IconModifier;

    // Methods
    public void SetupStrategy(Cyrotor.StaticString targettingStrategy, GameObject client, string method)
    {
        IGuiPanelHelper guiPanelHelper = ((IGuiService)Services.GetService<IGuiService>()).GuiPanelHelper;
        this.Toggle.OnSwitchObject = client;
        this.Toggle.OnSwitchMethod = method;
        this.Toggle.OnSwitchData = (string)targettingStrategy;
        Cyrotor.Unity.Gui.GuiElement guiElement;
        if (guiPanelHelper.TryGetGuiElement(targettingStrategy, out guiElement))
        {
            this.AgeTransform.AgeTooltip.Content = guiElement.Description;
            Texture2D texture;
            if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
            {
                this.StrategyIcon.Image = texture;
            }
        }
    }

    public void Engage()
    {
        this.IconModifier.StartAnimation();
    }

    public void Reset()
    {
        this.IconModifier.Reset();
        this.StrategyIcon.AgeTransform.Alpha = 1f;
    }

    protected void OnDestroy()
    {
        // Clears the client reference so the toggle can't call back into it after destruction.
        this.Toggle.OnSwitchObject = null;
    }
}
