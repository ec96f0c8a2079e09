/*
 * One action button of the army control panel. Bind stores the army, the action and the unit list
 * whose selection the action applies to, shows the action's icon, and enables the button only when
 * the action can execute with the selected units (an action on units; none for another); the tooltip
 * lists the action with the army as its context. A click executes the action for the active player
 * controller with the same parameters, then refreshes the control panel. Unbind clears the button so it holds no army.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ArmyActionButton : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgeControlButton ActionButton;

	public AgePrimitiveImage ActionImage;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	private UnitListPanel unitListPanel;

	private GameObject client;

	private List<StaticString> failures = new List<StaticString>();

	public Army Army { get; private set; }

	public ArmyAction ArmyAction { get; private set; }

	public void Bind(IPlayerControllerRepositoryService playerControllerRepositoryService, Army army, ArmyAction armyAction, AgeTransform anchor, GameObject client, int index, UnitListPanel unitListPanel)
	{
		this.playerControllerRepositoryService = playerControllerRepositoryService;
		this.Army = army;
		this.ArmyAction = armyAction;
		this.client = client;
		this.unitListPanel = unitListPanel;
		this.ActionButton.OnActivateObject = base.gameObject;
		this.ActionButton.OnActivateMethod = "OnActionCB";
		this.ActionButton.OnActivateData = index.ToString();
		IGuiPanelHelper helper = Services.GetService<IGuiService>().GuiPanelHelper;
		GuiElement guiElement;
		Texture2D image;
		if (helper.TryGetGuiElement(armyAction.Name, out guiElement) && helper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
		{
			this.ActionImage.Image = image;
		}
		this.failures.Clear();
		this.ActionButton.AgeTransform.Enable = armyAction.CanExecute(army, ref this.failures, this.Parameters());
		this.AgeTransform.AgeTooltip.Class = armyAction.TooltipClass;
		this.AgeTransform.AgeTooltip.Content = armyAction.Name;
		this.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(army.Empire, army, armyAction);
		this.AgeTransform.AgeTooltip.Anchor = anchor;
	}

	public void Unbind()
	{
		this.Army = null;
		this.ArmyAction = null;
		this.client = null;
		this.unitListPanel = null;
		this.playerControllerRepositoryService = null;
		this.ActionButton.OnActivateObject = null;
		this.AgeTransform.AgeTooltip.ClientData = null;
	}

	private void OnActionCB(GameObject obj)
	{
		if (this.Army == null || this.ArmyAction == null)
		{
			return;
		}
		this.ArmyAction.Execute(this.Army, this.playerControllerRepositoryService.ActivePlayerController, this.Parameters());
		this.client.GetComponent<ArmyControlPanel>().RefreshContent();
	}

	/// <summary>
	/// The parameters the control panel checks the action with: the selected units for an action on units, none else.
	/// </summary>
	private object[] Parameters()
	{
		return (this.ArmyAction is IArmyActionWithUnitSelection) ? new object[] { this.unitListPanel.SelectUnits } : new object[0];
	}
}
