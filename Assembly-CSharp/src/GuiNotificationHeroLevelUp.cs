/*
 * Hero notification that opens the hero update panel. Its description fills the localized format
 * with the hero unit's design name as {0} and its displayed level as {1}.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiNotificationHeroLevelUp : GuiNotificationHeroBase
{
	public GuiNotificationHeroLevelUp()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelHeroUpdate);
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationHeroLevelUp;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventHeroLevelUp eventHeroLevelUp = base.RaisedEvent as EventHeroLevelUp;
		if (eventHeroLevelUp != null && base.HeroGuid != (GameEntityGUID)0UL)
		{
			IGameEntity gameEntity;
			// A hero GUID that is not in the repository, or that does not resolve to a Unit, gives
			// an empty text.
			if (!this.gameEntityRepositoryService.TryGetValue(this.HeroGuid, out gameEntity))
			{
				return string.Empty;
			}
			if (!(gameEntity is Unit))
			{
				return string.Empty;
			}
			Unit unit = gameEntity as Unit;
			// The displayed level is stored as a float and rounded to the nearest integer, so 3.6
			// shows as 4.
			int level = Mathf.RoundToInt(unit.GetPropertyValue(SimulationProperties.LevelDisplayed));
			return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), unit.UnitDesign.LocalizedName, level);
		}
		return "Invalid hero";
	}
}
