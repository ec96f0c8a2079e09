/*
 * One line of the players status tooltip: an empire's colour, faction logo and name, and its
 * diplomatic relation state with the observing empire (blank on the observer's own line).
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Status line of one empire, as seen by another.
/// </summary>
public class FeaturePlayerStatusItem : MonoBehaviour
{
	public AgePrimitiveImage EmpireColor;

	public AgePrimitiveImage FactionLogo;

	public AgePrimitiveLabel EmpireName;

	public AgePrimitiveLabel RelationState;

	public AgeTransform AgeTransform
	{
		get
		{
			return base.GetComponent<AgeTransform>();
		}
	}

	public void RefreshContent(Empire empire, Empire observer, IGuiPanelHelper guiPanelHelper)
	{
		this.EmpireColor.TintColor = empire.Color;
		this.EmpireName.Text = empire.LocalizedName;
		GuiElement guiElement;
		Texture2D image;
		if (empire.Faction != null && empire.Faction.Affinity != null && guiPanelHelper.TryGetGuiElement(empire.Faction.Affinity.Name, out guiElement) && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
		{
			this.FactionLogo.Image = image;
		}
		this.RelationState.Text = string.Empty;
		if (observer != null && observer != empire)
		{
			DiplomaticRelation relation = observer.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(empire);
			if (relation != null && relation.State != null)
			{
				this.RelationState.Text = guiPanelHelper.TryGetGuiElement(relation.State.Name, out guiElement) ? AgeLocalizer.Instance.LocalizeString(guiElement.Title) : relation.State.Name.ToString();
			}
		}
		this.AgeTransform.Enable = true;
	}
}
