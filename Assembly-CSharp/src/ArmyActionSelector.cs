/*
 * One row of the army action modal panel. Bind stores the army, the action and the right-click
 * target, points the button at the panel's OnArmyActionCB, shows the action's title and icon, and
 * enables the button only when the action can execute on that target; the tooltip lists the
 * action with the army as its context. Unbind clears the row so it holds no army.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class ArmyActionSelector : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgeControlButton ActionButton;

	public AgePrimitiveImage ActionImage;

	public AgePrimitiveLabel ActionLabel;

	private List<StaticString> failures = new List<StaticString>();

	public Army Army { get; private set; }

	public ArmyAction ArmyAction { get; private set; }

	public void Bind(Army army, ArmyAction armyAction, GameObject client, int index, IGameEntityWithWorldPosition target)
	{
		this.Army = army;
		this.ArmyAction = armyAction;
		this.ActionButton.OnActivateObject = client;
		this.ActionButton.OnActivateMethod = "OnArmyActionCB";
		this.ActionButton.OnActivateData = index.ToString();
		IGuiPanelHelper helper = Services.GetService<IGuiService>().GuiPanelHelper;
		GuiElement guiElement;
		Texture2D image;
		if (helper.TryGetGuiElement(armyAction.Name, out guiElement))
		{
			this.ActionLabel.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
			if (helper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.ActionImage.Image = image;
			}
		}
		else
		{
			this.ActionLabel.Text = armyAction.Name;
		}
		this.failures.Clear();
		this.ActionButton.AgeTransform.Enable = armyAction.CanExecute(army, ref this.failures, target);
		this.AgeTransform.AgeTooltip.Class = armyAction.TooltipClass;
		this.AgeTransform.AgeTooltip.Content = armyAction.Name;
		this.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(army.Empire, army, armyAction);
		this.AgeTransform.Visible = true;
	}

	public void Unbind()
	{
		this.Army = null;
		this.ArmyAction = null;
		this.ActionButton.OnActivateObject = null;
		this.AgeTransform.AgeTooltip.ClientData = null;
		this.AgeTransform.Visible = false;
	}
}
