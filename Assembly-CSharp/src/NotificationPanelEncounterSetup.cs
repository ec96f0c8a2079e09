/*
 * Drives the encounter setup panel: the player picks one battle strategy and then chooses an
 * automatic or a manual battle. Both choices post strategy orders, then one ready-for-deployment
 * order per allied contender. A gauge fills toward the end of the setup phase. When the encounter
 * reaches Deployment, the panel hides and the camera centers on the encounter once its world
 * entity exists; the entity factory service is kept in step with the world view technique for that
 * check.
 */
using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelEncounterSetup : NotificationPanelEncounterBase
{
	public AgePrimitiveLabel ParticipationTitle;

	public AgeTransform TimeLimitGauge;

	public AgeControlToggle OffensiveToggle;

	public AgeControlToggle DefensiveToggle;

	public AgeControlToggle HoldPositionToggle;

	public AgeControlButton ButtonRetreat;

	public AgeControlButton ButtonAuto;

	public AgeControlButton ButtonManual;

	private StaticString selectedGlobalStrategy;

	private IWorldEntityFactoryService worldEntityFactoryService;

	private bool pauseCountdown;

	public override void RefreshContent()
	{
		base.RefreshContent();
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// The dismiss and retreat buttons are hidden for the whole life of the panel.
		dismissButton.AgeTransform.Visible = false;
		ButtonRetreat.AgeTransform.Visible = false;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		IViewService service = Services.GetService<IViewService>();
		if (service != null)
		{
			WorldView worldView = service.FindByType(typeof(WorldView)) as WorldView;
			if (worldView != null)
			{
				// The game is set before the world view takes it and loads its technique (at its focus), so the
				// factory service follows the technique's changes.
				worldView.WorldViewTechniqueChange += WorldView_WorldViewTechniqueChange;
				if (worldView.CurrentWorldViewTechnique != null)
				{
					worldEntityFactoryService = worldView.CurrentWorldViewTechnique.Services.GetService<IWorldEntityFactoryService>();
				}
			}
		}
	}

	protected override void OnUnloadGame(IGame game)
	{
		IViewService service = Services.GetService<IViewService>();
		WorldView worldView = (service != null) ? service.FindByType(typeof(WorldView)) as WorldView : null;
		if (worldView != null)
		{
			worldView.WorldViewTechniqueChange -= WorldView_WorldViewTechniqueChange;
		}
		worldEntityFactoryService = null;
		base.OnUnloadGame(game);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.Encounter.EncounterStateChange += Encounter_EncounterStateChange;
		TimeLimitGauge.Visible = false;
		// The countdown runs only if the setup phase still ends in the future.
		if (base.Encounter != null && base.Encounter.SetupPhaseTime.EndTime > global::Game.Time)
		{
			pauseCountdown = false;
			TimeLimitGauge.Visible = true;
			StartCoroutine(RunCountdown());
		}
		// Counts garrison units across allied contenders; manual battle is enabled only when the
		// count is above zero.
		int alliedUnitCount = 0;
		if (alliesContenders != null)
		{
			for (int i = 0; i < alliesContenders.Count; i++)
			{
				if (alliesContenders[i] != null && alliesContenders[i].Garrison != null)
				{
					alliedUnitCount += alliesContenders[i].Garrison.UnitsCount;
				}
			}
		}
		ButtonManual.AgeTransform.Enable = alliedUnitCount > 0;
		// The toggles start from the first player contender's strategy; a name that matches none
		// of the three leaves all of them off.
		selectedGlobalStrategy = FirstPlayerContender.Strategy;
		OffensiveToggle.State = selectedGlobalStrategy == "BattleTargetingStrategyOffense";
		DefensiveToggle.State = selectedGlobalStrategy == "BattleTargetingStrategyDefense";
		HoldPositionToggle.State = selectedGlobalStrategy == "BattleTargetingStrategyHoldPosition";
	}

	protected override IEnumerator OnHide(bool instant)
	{
		base.Encounter.EncounterStateChange -= Encounter_EncounterStateChange;
		yield return base.OnHide(instant);
	}

	/// <summary>
	/// The gauge shows the elapsed share of the setup phase: with a duration of 30 and 12 left,
	/// PercentLeft is (1 - 12 / 30) * 100 = 60. The loop ends after the update that finds no time
	/// left, or when pauseCountdown is set.
	/// </summary>
	private IEnumerator RunCountdown()
	{
		double setupEndtime = base.Encounter.SetupPhaseTime.EndTime;
		double delta = base.Encounter.SetupPhaseTime.EndTime - global::Game.Time;
		double baseDelta = base.Encounter.SetupPhaseTime.Duration;
		while (delta > 0.0)
		{
			delta = setupEndtime - global::Game.Time;
			TimeLimitGauge.PercentLeft = (float)(1.0 - delta / baseDelta) * 100f;
			if (pauseCountdown)
			{
				break;
			}
			yield return null;
		}
	}

	private void OnRetreatCB(GameObject obj)
	{
	}

	/// <summary>
	/// Strategy orders are posted before the ready orders, and the panel hides at once.
	/// </summary>
	private void OnAutoCB(GameObject obj)
	{
		ApplyGlobalStrategy();
		for (int i = 0; i < alliesContenders.Count; i++)
		{
			OrderReadyForDeployment order = new OrderReadyForDeployment(base.Encounter.GUID, alliesContenders[i].GUID, ContenderEncounterOptionChoice.Simulated);
			playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
		}
		pauseCountdown = true;
		Hide(false);
	}

	private void OnManualCB(GameObject obj)
	{
		// Instead of hiding, the panel is disabled until Encounter_EncounterStateChange sees
		// Deployment, re-enables it and hides it.
		AgeTransform.Enable = false;
		ApplyGlobalStrategy();
		for (int i = 0; i < alliesContenders.Count; i++)
		{
			OrderReadyForDeployment order = new OrderReadyForDeployment(base.Encounter.GUID, alliesContenders[i].GUID, ContenderEncounterOptionChoice.Manual);
			playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
		}
		pauseCountdown = true;
	}

	/// <summary>
	/// Each strategy toggle turns the other two off, so exactly one is on after any click.
	/// </summary>
	private void OnToggleOffensiveCB(GameObject obj)
	{
		OffensiveToggle.State = true;
		DefensiveToggle.State = false;
		HoldPositionToggle.State = false;
		selectedGlobalStrategy = "BattleTargetingStrategyOffense";
	}

	private void OnToggleDefensiveCB(GameObject obj)
	{
		OffensiveToggle.State = false;
		DefensiveToggle.State = true;
		HoldPositionToggle.State = false;
		selectedGlobalStrategy = "BattleTargetingStrategyDefense";
	}

	private void OnToggleHoldPositionCB(GameObject obj)
	{
		OffensiveToggle.State = false;
		DefensiveToggle.State = false;
		HoldPositionToggle.State = true;
		selectedGlobalStrategy = "BattleTargetingStrategyHoldPosition";
	}

	/// <summary>
	/// Only the player's own contenders whose strategy differs from the selection get a change
	/// order.
	/// </summary>
	private void ApplyGlobalStrategy()
	{
		foreach (Contender contender in base.Encounter.GetOwnContenderFromEmpire(playerControllerRepositoryService.ActivePlayerController.Empire as Empire))
		{
			if (contender.Strategy != selectedGlobalStrategy)
			{
				OrderChangeStrategy order = new OrderChangeStrategy(base.Encounter.GUID, contender.GUID, selectedGlobalStrategy);
				playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
		}
	}

	private void Encounter_EncounterStateChange(object sender, EncounterStateChangeEventArgs e)
	{
		// Any other encounter state leaves the panel as it is.
		if (e.EncounterState == EncounterState.Deployment)
		{
			StartCoroutine("TryToFocusOnEncounter");
			AgeTransform.Enable = true;
			Hide(false);
		}
	}

	private void WorldView_WorldViewTechniqueChange(object sender, WorldViewTechniqueChangeEventArgs e)
	{
		// The service is fetched when a technique loads and dropped on any other change.
		worldEntityFactoryService = (e.Action == WorldViewTechniqueChangeAction.Loaded) ? e.WorldViewTechnique.Services.GetService<IWorldEntityFactoryService>() : null;
	}

	/// <summary>
	/// Returns at once without the factory service or outside Deployment. Otherwise it waits frame
	/// by frame until the encounter's world entity exists, then selects and centers on it. The wait
	/// stops without focusing if Encounter is cleared.
	/// </summary>
	private IEnumerator TryToFocusOnEncounter()
	{
		if (worldEntityFactoryService == null || base.Encounter == null)
		{
			yield break;
		}
		if (base.Encounter.EncounterState != EncounterState.Deployment)
		{
			yield break;
		}
		while (base.Encounter != null && !worldEntityFactoryService.Contains(base.Encounter.GUID))
		{
			yield return null;
		}
		if (base.Encounter != null)
		{
			IViewService service = Services.GetService<IViewService>();
			service.SelectAndCenter(base.Encounter);
		}
	}
}
