/*
 * Sets up one score-filter toggle from a score definition: label and tooltip come from its GUI
 * element when one is found, and switching calls the client's OnSwitchScoreFilterCB with the
 * definition as data.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ScoreFilterToggle : MonoBehaviour
{
	// Fields
	public AgeControlToggle Toggle;
	public AgePrimitiveLabel Title;

	// Methods
	public void RefreshContent(IGuiPanelHelper helper, GameScoreDefinition gameScoreDefinition, GameObject client)
	{
		GuiElement guiElement;
		if (helper.TryGetGuiElement(gameScoreDefinition.Name, out guiElement))
		{
			this.Title.Text = guiElement.Title;
			this.Toggle.AgeTransform.AgeTooltip.Content = guiElement.Description;
		}
		this.Toggle.OnSwitchMethod = "OnSwitchScoreFilterCB";
		this.Toggle.OnSwitchObject = client;
		this.Toggle.OnSwitchDataObject = gameScoreDefinition;
	}
}
