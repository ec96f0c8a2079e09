/*
 * Fills the post-battle panel: the title comes from the player's result (defeat, draw or victory)
 * with the empire name inserted, and the experience line is shown unless the player was defeated.
 */
using System.Collections;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelEncounterEnded : NotificationPanelEncounterBase
{
	public AgeTransform XpGainedGroup;

	public AgePrimitiveLabel XpGainedLabel;

	public override void RefreshContent()
	{
		base.RefreshContent();
		// Without an encounter and its contenders, only the base content is shown.
		if (base.Encounter == null || base.Encounter.Contenders == null)
		{
			return;
		}
		string value = string.Empty;
		EncounterResult encounterResultForEmpire = base.Encounter.GetEncounterResultForEmpire(playerEmpire);
		switch (encounterResultForEmpire)
		{
		case EncounterResult.Defeat:
			AgeLocalizer.Instance.LocalizeString("%BattleReportDefeatDescription", ref value);
			break;
		case EncounterResult.Draw:
			AgeLocalizer.Instance.LocalizeString("%BattleReportDrawDescription", ref value);
			break;
		case EncounterResult.Victory:
			AgeLocalizer.Instance.LocalizeString("%BattleReportVictoryDescription", ref value);
			break;
		}
		// Replaces the $Empire placeholder in the localized text with the player empire's name.
		Title.Text = value.Replace("$Empire", playerEmpire.LocalizedName);
		if (encounterResultForEmpire != EncounterResult.Defeat)
		{
			XpGainedGroup.Visible = true;
			XpGainedLabel.Text = GuiFormater.FormatGui(GetXpGainedByOneRandomUnit());
		}
		else
		{
			XpGainedGroup.Visible = false;
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
	}

	/// <summary>
	/// Uses the first non-hero unit still alive in the player contender's latest snapshot and finds
	/// the same unit by GUID in the first snapshot. It returns the difference in accumulated
	/// experience, so 40 before and 65 after gives 25. If no such unit is found in either snapshot,
	/// it returns 0.
	/// </summary>
	private float GetXpGainedByOneRandomUnit()
	{
		if (FirstPlayerContender.ContenderSnapShots.Count > 0)
		{
			ContenderSnapShot lastSampleContenderSnapshot = FirstPlayerContender.ContenderSnapShots[FirstPlayerContender.ContenderSnapShots.Count - 1];
			ContenderSnapShot firstSampleContenderSnapshot = FirstPlayerContender.ContenderSnapShots[0];
			UnitSnapShot lastSampleUnitSnapshot = lastSampleContenderSnapshot.UnitSnapShots.Find((UnitSnapShot unitSnapshot) => unitSnapshot.RankName != "UnitRankHero" && unitSnapshot.GetPropertyValue(SimulationProperties.Health) > 0f);
			if (lastSampleUnitSnapshot != null)
			{
				UnitSnapShot unitSnapShot = firstSampleContenderSnapshot.UnitSnapShots.Find((UnitSnapShot unitSnapshot) => unitSnapshot.UnitGUID == lastSampleUnitSnapshot.UnitGUID);
				if (unitSnapShot != null)
				{
					return lastSampleUnitSnapshot.GetPropertyValue(SimulationProperties.UnitAccumulatedExperience) - unitSnapShot.GetPropertyValue(SimulationProperties.UnitAccumulatedExperience);
				}
			}
		}
		return 0f;
	}
}
