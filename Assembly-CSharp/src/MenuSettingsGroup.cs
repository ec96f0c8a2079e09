/*
 * Fills one settings group panel from a list of option definitions. The first definition decides
 * the group's title, tooltip and large icon. One MenuSetting row is then reserved and initialized
 * per definition with the given client and method name. Later RefreshContent calls push either a
 * session or a plain key-value map down to every row.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class MenuSettingsGroup : MonoBehaviour
{
	public AgeTransform TitleFrame;
	public AgePrimitiveLabel GroupTitle;
	public AgePrimitiveImage GroupImage;
	public AgeTransform SettingsTable;
	public Transform SettingPrefab;

	/// <summary>
	/// Receives the truncated title from AgeUtils.TruncateString before it is copied to the label.
	/// </summary>
	private string temp = string.Empty;

	public void SetupAdvancedOptions(List<OptionDefinition> worldGeneratorOptionDefinitions, GameObject client, string method)
	{
		// Null or empty lists leave the group untouched, which also keeps the index-zero lookup
		// below from throwing.
		if (worldGeneratorOptionDefinitions == null || worldGeneratorOptionDefinitions.Count == 0)
		{
			return;
		}

		var guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		GuiElement guiElement;
		// The header lookup key joins the first definition with its SubCategory, so the whole list
		// shares that one header.
		if (guiPanelHelper.TryGetGuiElement(worldGeneratorOptionDefinitions[0] + worldGeneratorOptionDefinitions[0].SubCategory, out guiElement))
		{
			AgeUtils.TruncateString(AgeLocalizer.Instance.LocalizeString(guiElement.Title), this.GroupTitle, out this.temp, '.');
			this.GroupTitle.Text = this.temp;
			this.TitleFrame.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString(guiElement.Description);

			Texture2D icon;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out icon))
			{
				this.GroupImage.Image = icon;
			}
		}

		// Called once per reserved row; rows without a MenuSetting component are skipped.
		AgeTransform.RefreshTableItem<OptionDefinition> manageOptionInSettingsTableDelegate = delegate(AgeTransform tableItem, OptionDefinition worldGeneratorOptionDefinition, int index)
		{
			if (tableItem != null)
			{
				MenuSetting menuSetting = tableItem.GetComponent<MenuSetting>();
				if (menuSetting != null)
				{
					menuSetting.InitializeContent(worldGeneratorOptionDefinition, client, method);
				}
			}
		};
		this.SettingsTable.ReserveChildren(worldGeneratorOptionDefinitions.Count, this.SettingPrefab, "Item");
		this.SettingsTable.RefreshChildrenIList(worldGeneratorOptionDefinitions, manageOptionInSettingsTableDelegate, true, false);
	}

	public void RefreshContent(Session session)
	{
		// Every child row is expected to carry a MenuSetting, as placed by SetupAdvancedOptions.
		for (int i = 0; i < this.SettingsTable.GetChildren().Count; i++)
		{
			this.SettingsTable.GetChildren()[i].GetComponent<MenuSetting>().RefreshContent(session);
		}
	}

	public void RefreshContent(Dictionary<string, string> keyValuePairs)
	{
		for (int i = 0; i < this.SettingsTable.GetChildren().Count; i++)
		{
			this.SettingsTable.GetChildren()[i].GetComponent<MenuSetting>().RefreshContent(keyValuePairs);
		}
	}
}
