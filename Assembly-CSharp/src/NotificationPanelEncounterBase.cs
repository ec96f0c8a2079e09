/*
 * Base for panels that show a combat encounter notification. On show it takes the encounter from a
 * GuiNotificationEncounter and the player empire from the notification's raised event, then splits
 * the contenders into the player's allies and enemies. The two groups feed a pair of contender
 * panels and a strength bar that splits the width between the two sides. While the panel is shown,
 * RefreshContent runs again on every contender collection change; OnHide unsubscribes and clears
 * the contender lists.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelEncounterBase : NotificationPanelBase
{
	public ContenderPanel PlayerContenderPanel;

	public ContenderPanel EnemyContenderPanel;

	public AgeTransform PlayerStrengthGauge;

	public AgeTransform EnemyStrengthGauge;

	protected List<Contender> alliesContenders;

	protected List<Contender> enemiesContender;

	protected Empire playerEmpire;

	protected IPlayerControllerRepositoryService playerControllerRepositoryService;

	private GuiNotificationEncounter guiNotificationEncounter;

	public Encounter Encounter { get; private set; }

	/// <summary>
	/// First allied contender owned by the active player; First throws if there is none.
	/// </summary>
	protected Contender FirstPlayerContender => alliesContenders.First((Contender contender) => contender.Empire == playerControllerRepositoryService.ActivePlayerController.Empire);

	/// <summary>
	/// Fills the header, both contender panels and the title, then sizes the strength bar from each
	/// side's military power. With allied power 30 and enemy power 10, the player gauge gets
	/// ceil(100 * 30 / 40) = 75, and the enemy gauge starts at that same point.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			PlayerContenderPanel.BindContenders(alliesContenders);
			EnemyContenderPanel.BindContenders(enemiesContender);
			PlayerContenderPanel.RefreshContent();
			EnemyContenderPanel.RefreshContent();
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotification.GetGuiElementName(), out var guiElement))
			{
				Title.Text = guiNotificationEncounter.FormatDescription(guiElement.Description, base.GuiService);
			}
			PlayerStrengthGauge.AgePrimitive.TintColor = playerEmpire.Color;
			// The enemy side takes the color of the first enemy contender's empire.
			EnemyStrengthGauge.AgePrimitive.TintColor = enemiesContender.First().Empire.Color;
			float contendersMilitaryPower = GetContendersMilitaryPower(this.Encounter.GetAlliedContendersFromEmpire(playerEmpire));
			float contendersMilitaryPower2 = GetContendersMilitaryPower(this.Encounter.GetEnemiesContenderFromEmpire(playerEmpire));
			PlayerStrengthGauge.PercentRight = Mathf.Ceil(100f * contendersMilitaryPower / (contendersMilitaryPower + contendersMilitaryPower2));
			EnemyStrengthGauge.PercentLeft = PlayerStrengthGauge.PercentRight;
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		guiNotificationEncounter = guiNotification as GuiNotificationEncounter;
		if (guiNotificationEncounter != null)
		{
			Encounter = guiNotificationEncounter.Encounter;
			if (Encounter != null)
			{
				Encounter.ContenderCollectionChange += Encounter_ContenderCollectionChange;
				Encounter.LogLastSnapShot();
			}
			GameEvent gameEvent = guiNotificationEncounter.RaisedEvent as GameEvent;
			playerEmpire = gameEvent.Empire as Empire;
		}
		// The contender lists are built only when an encounter with contenders is present.
		if (Encounter != null && Encounter.Contenders != null)
		{
			alliesContenders = Encounter.GetAlliedContendersFromEmpire(playerEmpire).ToList();
			enemiesContender = Encounter.GetEnemiesContenderFromEmpire(playerEmpire).ToList();
		}
		PlayerContenderPanel.Show(parameters);
		EnemyContenderPanel.Show(parameters);
		RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		PlayerContenderPanel.UnbindContenders();
		EnemyContenderPanel.UnbindContenders();
		PlayerContenderPanel.Hide(instant);
		EnemyContenderPanel.Hide(instant);
		// The lists are cleared and dropped, so contender data exists only between show and hide.
		alliesContenders.Clear();
		alliesContenders = null;
		enemiesContender.Clear();
		enemiesContender = null;
		if (Encounter != null)
		{
			Encounter.ContenderCollectionChange -= Encounter_ContenderCollectionChange;
			Encounter = null;
		}
		guiNotificationEncounter = null;
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		IGameService service = Services.GetService<IGameService>();
		// The player controller service comes from the game's own service container rather than
		// the panel's.
		playerControllerRepositoryService = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
	}

	protected override void OnUnloadGame(IGame game)
	{
		playerControllerRepositoryService = null;
		base.OnUnloadGame(game);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		PlayerContenderPanel.Load();
		EnemyContenderPanel.Load();
	}

	protected override void OnUnload()
	{
		PlayerContenderPanel.Unload();
		EnemyContenderPanel.Unload();
		base.OnUnload();
	}

	protected void Encounter_ContenderCollectionChange(object sender, ContenderCollectionChangeEventArgs e)
	{
		RefreshContent();
	}

	/// <summary>
	/// Sums the MilitaryPower of living units in each contender's latest snapshot.
	/// </summary>
	private float GetContendersMilitaryPower(IEnumerable<Contender> oneSideContenders)
	{
		float totalMilitaryPower = 0f;
		foreach (Contender oneSideContender in oneSideContenders)
		{
			ContenderSnapShot contenderSnapShot = oneSideContender.ContenderSnapShots[oneSideContender.ContenderSnapShots.Count - 1];
			float contenderMilitaryPower = 0f;
			List<UnitSnapShot> unitSnapShots = contenderSnapShot.UnitSnapShots;
			// Units with health at or below zero are removed from the list before summing, and a
			// contender left with no units adds nothing.
			unitSnapShots.RemoveAll((UnitSnapShot unitSnapshot) => unitSnapshot.GetPropertyValue(SimulationProperties.Health) <= 0f);
			if (unitSnapShots.Count == 0)
			{
				continue;
			}
			for (int i = 0; i < unitSnapShots.Count; i++)
			{
				contenderMilitaryPower += unitSnapShots[i].GetPropertyValue(SimulationProperties.MilitaryPower);
			}
			// When a contender's first snapshot starts with a reinforcement unit, its power is
			// averaged over its living units instead of summed; three living units of 10, 20 and
			// 30 count as 20.
			if (oneSideContender.ContenderSnapShots.Count > 0 && oneSideContender.ContenderSnapShots[0].UnitSnapShots != null && oneSideContender.ContenderSnapShots[0].UnitSnapShots.Count > 0 && oneSideContender.ContenderSnapShots[0].UnitSnapShots[0].IsReinforcement)
			{
				contenderMilitaryPower /= unitSnapShots.Count;
			}
			totalMilitaryPower += contenderMilitaryPower;
		}
		return totalMilitaryPower;
	}
}
