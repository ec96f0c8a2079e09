/*
 * Fills a level-up notification row for one unit: its truncated name, small portrait, new level
 * shown one-based, and the army or city holding it. The name and portrait share a "Unit" tooltip.
 * The select button is wired to call OnUnitLevelUpClickCB on the given client object, passing the
 * unit's GUID as a string.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class UnitLevelUpLine : MonoBehaviour
{
	public AgeControlButton SelectButton;
	public AgePrimitiveImage UnitIcon;
	public AgePrimitiveLabel UnitName;
	public AgePrimitiveLabel LevelValue;
	public AgePrimitiveLabel AssignmentValue;
	/// <summary>
	/// Scratch buffer that receives each truncated string before it is assigned to its label.
	/// </summary>
	private string temp = string.Empty;

	public void RefreshContent(Unit unit, GameObject client)
	{
		IGuiPanelHelper GuiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;

		AgeUtils.TruncateString(unit.UnitDesign.LocalizedName, this.UnitName, out this.temp, '.');
		this.UnitName.Text = this.temp;

		Texture2D texture2D;
		if (GuiPanelHelper.TryGetTextureFromIcon((unit as IGuiEntity).Gui, GuiPanel.IconSize.Small, out texture2D))
		{
			this.UnitIcon.Image = texture2D;
		}

		this.LevelValue.Text = (unit.Level + 1).ToString();

		// A unit held by neither an army nor a city gets an empty assignment line.
		if (unit.Garrison is Army)
		{
			AgeUtils.TruncateStringWithSubst("%NotifcationUnitLevelUpAssignmentArmyFormat", "$Army", (unit.Garrison as Army).LocalizedName, this.AssignmentValue, ref this.temp, '.');
			this.AssignmentValue.Text = this.temp;
		}
		else if (unit.Garrison is City)
		{
			AgeUtils.TruncateStringWithSubst("%NotifcationUnitLevelUpAssignmentCityFormat", "$City", (unit.Garrison as City).LocalizedName, this.AssignmentValue, ref this.temp, '.');
			this.AssignmentValue.Text = this.temp;
		}
		else
		{
			this.AssignmentValue.Text = string.Empty;
		}

		// Unit name ageTooltip.
		AgeTooltip ageTooltip = this.UnitName.AgeTransform.AgeTooltip;
		ageTooltip.Class = "Unit";
		ageTooltip.ClientData = unit;
		ageTooltip.Content = unit.UnitDesign.UnitBodyDefinitionReference;

		// Portrait ageTooltip.
		this.UnitIcon.AgeTransform.AgeTooltip.Copy(ageTooltip);

		// Click event
		this.SelectButton.OnActivateMethod = "OnUnitLevelUpClickCB";
		this.SelectButton.OnActivateObject = client;
		// The GUID is passed in its string form.
		this.SelectButton.OnActivateData = unit.GUID.ToString();
	}

	public void Clear()
	{
		this.SelectButton.OnActivateDataObject = null;
	}
}
