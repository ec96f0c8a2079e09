/*
 * Presents a world-map battle between contenders. Once ignited with an Encounter game entity, it
 * subscribes to the encounter's events and builds one WorldContender per contender, each holding
 * spawned WorldBattleUnit objects. It then drives their moves, cursor changes and zone highlights
 * as the encounter goes from deployment through battle and report to its end. Round and targeting
 * reports go to a WorldBattleDirector that this class creates and releases, and orders such as
 * deployment finished or ready for next round are posted through the active player controller.
 * Ignite must run before any event handler, since it fetches the services they use; Release undoes
 * the subscriptions and destroys the spawned objects.
 */
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Extensions;
using Cyrotor.Xml;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WorldEncounter : WorldEntity
{
	private const float ContenderDeploymentZoneColorAlpha = 0.8f;

	/// <summary>
	/// Shader property id for the status vector, resolved on the first Ignite of any instance; -1
	/// marks it as not yet looked up. Being static, the id is shared by all instances.
	/// </summary>
	private static string statusShaderParamName = "_Status";

	private static int statusShaderParamId = -1;


	/// <summary>
	/// Prefab instantiated once per deployed unit in ContenderAdded; it must carry a
	/// WorldBattleUnit component.
	/// </summary>
	public GameObject WorldBattleUnitPrefab;

	private IGameEntityRepositoryService gameEntityRepositoryService;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	private IWorldEntityFactoryService worldEntityFactoryService;

	private IPathfindingService pathfindingService;

	private global::Cyrotor.Unity.Framework.IServiceProvider serviceProvider;

	private IWorldPositionningService worldPositionningService;

	private IGlobalPositionningService globalPositionningService;

	private IVisibilityRendererService visibilityRendererService;

	/// <summary>
	/// Root of the battle-zone ghost. Reinforcement banners are parented to it, so destroying it
	/// removes them too.
	/// </summary>
	private GameObject battleZoneGameObject;

	/// <summary>
	/// Boundary outline mesh. It is created on the first GenerateBattleZoneGhost, after that only
	/// refilled or hidden, and destroyed only by Release.
	/// </summary>
	private GameObject battleBoundaryGameObject;

	private GameObject battleDeploymentGameObject;

	/// <summary>
	/// Deployment-area objects, one per contender, indexed like WorldContenders and reused across
	/// GenerateBattleDeploymentZoneGhost calls.
	/// </summary>
	private List<GameObject> battleDeploymentSubGameObject;

	/// <summary>
	/// Tiles this instance registered with the visibility renderer, kept so that exactly those can
	/// be removed again.
	/// </summary>
	private List<WorldPosition> battleZoneHexAdded;

	private bool selected;

	/// <summary>
	/// Whether the boundary should show; passed as the visible flag to SetMaterialSelectionStatus.
	/// </summary>
	private bool boundaryIsVisible;

	/// <summary>
	/// Units still walking to their deployment tiles; when it empties while the battle is pending,
	/// deployment is reported finished.
	/// </summary>
	private List<WorldBattleUnit> deploymentMovingUnits = new List<WorldBattleUnit>();

	/// <summary>
	/// Raised only through the public OnUnitsRoundRankingRefreshed.
	/// </summary>
	public event EventHandler UnitsRoundRankingRefreshed;

	public Encounter Encounter
	{
		get;
		private set;
	}

	public WorldBattleDirector WorldBattleDirector
	{
		get;
		private set;
	}

	public List<WorldContender> WorldContenders
	{
		get;
		private set;
	}

	/// <summary>
	/// Assigning a different value refreshes the boundary material; assigning the current value
	/// does nothing.
	/// </summary>
	public bool Selected
	{
		get
		{
			return this.selected;
		}
		set
		{
			if (this.selected != value)
			{
				this.selected = value;
				this.OnSelectedChange();
			}
		}
	}

	/// <summary>
	/// Coroutine that ignites the base entity first and stores the Encounter before anything else,
	/// so Release can unsubscribe even when the rest is skipped.
	/// </summary>
	public override IEnumerator Ignite(IGameEntity gameEntity, global::Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
	{
		yield return base.Ignite(gameEntity, serviceProvider);
		if (statusShaderParamId == -1)
		{
			statusShaderParamId = Shader.PropertyToID(statusShaderParamName);
		}
		this.Encounter = (gameEntity as Encounter);
		// Instant or simulated encounters stop here, leaving WorldBattleDirector, WorldContenders
		// and every service field null; Release null-checks each of them.
		if (this.Encounter.OrderCreateEncounter.Instant || this.Encounter.OrderCreateEncounter.Simulated)
		{
			yield break;
		}
		this.WorldBattleDirector = new WorldBattleDirector();
		yield return this.WorldBattleDirector.Ignite(this, serviceProvider);
		this.WorldContenders = new List<WorldContender>();
		IGameService gameService = Services.GetService<IGameService>();
		// Repository, positioning and pathfinding services come from the running game's provider;
		// visibility, entity factory and global positioning come from the provider passed in.
		this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		this.playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		this.visibilityRendererService = serviceProvider.GetService<IVisibilityRendererService>();
		this.pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		this.serviceProvider = serviceProvider;
		this.worldEntityFactoryService = serviceProvider.GetService<IWorldEntityFactoryService>();
		this.globalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
		this.Encounter.ContenderCollectionChange += this.Encounter_ContenderCollectionChange;
		this.Encounter.ContenderStateChange += this.Encounter_ContenderStateChange;
		this.Encounter.ContenderDeploymentChange += this.Encounter_ContenderDeploymentChange;
		this.Encounter.EncounterStateChange += this.Encounter_EncounterStateChange;
		this.Encounter.RoundUpdate += this.Encounter_RoundUpdate;
		this.Encounter.TargetingPhaseStart += this.Encounter_TargetingPhaseStart;
		this.Encounter.RoundEnd += this.Encounter_RoundEnd;
		// Contenders present before the subscription are replayed as Add events, so each gets a
		// WorldContender the same way later arrivals do; each replay starts its own ContenderAdded
		// coroutine.
		for (int contenderIndex = 0; contenderIndex < this.Encounter.Contenders.Count; contenderIndex++)
		{
			Contender contender = this.Encounter.Contenders[contenderIndex];
			this.Encounter_ContenderCollectionChange(this, new ContenderCollectionChangeEventArgs(ContenderCollectionChangeAction.Add, this.Encounter, contender));
		}
		yield break;
	}

	/// <summary>
	/// Every part is null-checked, so this also runs after an Ignite that stopped early. Removing a
	/// handler that was never added leaves a C# event unchanged.
	/// </summary>
	public override void Release()
	{
		base.Release();
		if (this.Encounter != null)
		{
			this.Encounter.ContenderCollectionChange -= this.Encounter_ContenderCollectionChange;
			this.Encounter.ContenderDeploymentChange -= this.Encounter_ContenderDeploymentChange;
			this.Encounter.ContenderStateChange -= this.Encounter_ContenderStateChange;
			this.Encounter.EncounterStateChange -= this.Encounter_EncounterStateChange;
			this.Encounter.RoundUpdate -= this.Encounter_RoundUpdate;
			this.Encounter.RoundEnd -= this.Encounter_RoundEnd;
			this.Encounter.TargetingPhaseStart -= this.Encounter_TargetingPhaseStart;
			this.Encounter = null;
		}
		if (this.WorldBattleDirector != null)
		{
			this.WorldBattleDirector.Release();
			this.WorldBattleDirector = null;
		}
		if (this.WorldContenders != null)
		{
			// Battle units are unlinked from this encounter and then destroyed immediately rather
			// than at the end of the frame.
			foreach (WorldContender worldContender in this.WorldContenders)
			{
				if (worldContender.WorldBattleUnits != null)
				{
					foreach (WorldBattleUnit worldBattleUnit in worldContender.WorldBattleUnits)
					{
						worldBattleUnit.WorldEncounter = null;
						UnityEngine.Object.DestroyImmediate(worldBattleUnit.gameObject);
					}
					worldContender.WorldBattleUnits.Clear();
					worldContender.WorldBattleUnits = null;
				}
			}
			this.WorldContenders.Clear();
			this.WorldContenders = null;
		}
		// The boundary is destroyed here because ClearBattleZoneGhostIFN below only deactivates
		// it.
		if (this.battleBoundaryGameObject != null)
		{
			UnityEngine.Object.DestroyImmediate(this.battleBoundaryGameObject, true);
			this.battleBoundaryGameObject = null;
		}
		this.ClearBattleDeploymentZoneGhostIFN(true);
		this.ClearBattleZoneGhostIFN();
		this.serviceProvider = null;
		this.gameEntityRepositoryService = null;
		this.playerControllerRepositoryService = null;
		this.worldPositionningService = null;
		this.pathfindingService = null;
		this.worldEntityFactoryService = null;
		this.globalPositionningService = null;
		this.visibilityRendererService = null;
	}

	/// <summary>
	/// Raises UnitsRoundRankingRefreshed with empty arguments if any handler is attached.
	/// </summary>
	public void OnUnitsRoundRankingRefreshed()
	{
		if (this.UnitsRoundRankingRefreshed != null)
		{
			this.UnitsRoundRankingRefreshed(this, new EventArgs());
		}
	}

	/// <summary>
	/// Posts one OrderReadyForNextRound for each contender of the active player's empire;
	/// lesser-empire contenders are readied in Encounter_RoundUpdate instead.
	/// </summary>
	public void RoundExecutionDone()
	{
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			if (this.WorldContenders[i].Contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire)
			{
				OrderReadyForNextRound order = new OrderReadyForNextRound(this.Encounter.GUID, this.WorldContenders[i].Contender.GUID);
				this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
		}
	}

	/// <summary>
	/// The Contains check keeps a unit from being listed or subscribed twice, so each registration
	/// gets a single AllEventsFinished callback.
	/// </summary>
	private void AddDeploymentMovingUnit(WorldBattleUnit unit)
	{
		if (!this.deploymentMovingUnits.Contains(unit))
		{
			this.deploymentMovingUnits.Add(unit);
			unit.AllEventsFinished += this.WorldBattleUnit_AllEventsFinished;
		}
	}

	/// <summary>
	/// Marks visibility dirty and shows only units standing on a valid world position, hiding the
	/// rest, then lets the director start the battle.
	/// </summary>
	private void BattleStart()
	{
		this.Encounter.VisibilityDirty = true;
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			for (int j = 0; j < this.WorldContenders[i].WorldBattleUnits.Count; j++)
			{
				this.WorldContenders[i].WorldBattleUnits[j].gameObject.SetActive(this.WorldContenders[i].WorldBattleUnits[j].WorldPosition.IsValid);
			}
		}
		this.WorldBattleDirector.OnBattleStart();
	}

	/// <summary>
	/// For each garrison that still has a world entity, armies regain line of sight and the entity
	/// object is reactivated. The zone ghost and the deployment objects are then torn down for
	/// good, since destroyObject is true.
	/// </summary>
	private void BattleEnd()
	{
		this.Encounter.VisibilityDirty = true;
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			if (this.WorldContenders[i].Contender.Garrison.GUID.IsValid && this.worldEntityFactoryService.Contains(this.WorldContenders[i].Contender.Garrison.GUID))
			{
				if (this.WorldContenders[i].Contender.Garrison is Army)
				{
					(this.WorldContenders[i].Contender.Garrison as Army).LineOfSightActive = true;
				}
				GameObject armyGameObject = this.worldEntityFactoryService[this.WorldContenders[i].Contender.Garrison.GUID];
				if (armyGameObject != null)
				{
					armyGameObject.SetActive(true);
				}
			}
		}
		this.ClearBattleZoneGhostIFN();
		this.ClearBattleDeploymentZoneGhostIFN(true);
	}

	/// <summary>
	/// Sends each contender's units back to its deployment-area center and fades out all pawns.
	/// </summary>
	private void BattleReport()
	{
		for (int contenderIndex = 0; contenderIndex < this.WorldContenders.Count; contenderIndex++)
		{
			Contender contender = this.WorldContenders[contenderIndex].Contender;
			bool allUnitsDead = true;
			for (int i = 0; i < this.WorldContenders[contenderIndex].WorldBattleUnits.Count; i++)
			{
				WorldBattleUnit worldBattleUnit = this.WorldContenders[contenderIndex].WorldBattleUnits[i];
				// A unit on a valid tile gets the BattleEnd alteration event. If a path is found
				// it gets a queued walk back, ending in the contender's orientation, followed by
				// deactivation; without a path it is hidden at once.
				if (worldBattleUnit.WorldPosition.IsValid)
				{
					worldBattleUnit.AlterationController.NotifyEvent(Alteration.Events.BattleEnd, new object[0]);
					// Armies, cities, closed borders, encounter areas, fog of war, zones of
					// control and POIs are all ignored, so none of them blocks the walk; every
					// path in this class uses this same flag set.
					PathfindingResult result = this.pathfindingService.FindPath(worldBattleUnit.Unit, worldBattleUnit.WorldPosition, contender.Deployment.DeploymentArea.Center, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreClosedBorders | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnorePOI, null);
					if (result != null)
					{
						WorldPosition[] controlPoints = null;
						// int.MaxValue puts no cap on the number of control points.
						result.ComputeControlPoints(int.MaxValue, out controlPoints);
						WorldBattleEventMove worldBattleEventMove = new WorldBattleEventMove(worldBattleUnit, controlPoints);
						worldBattleEventMove.FinalOrientation = contender.WorldOrientation;
						worldBattleUnit.Enqueue(worldBattleEventMove);
						WorldBattleEventActive worldBattleEventActive = new WorldBattleEventActive(worldBattleUnit, false);
						worldBattleUnit.Enqueue(worldBattleEventActive);
					}
					else
					{
						this.WorldContenders[contenderIndex].WorldBattleUnits[i].gameObject.SetActive(false);
					}
					// allUnitsDead turns false only for a living unit with a valid position, so a
					// contender with no positioned units keeps it true.
					if (!worldBattleUnit.Dead)
					{
						allUnitsDead = false;
					}
				}
				else
				{
					this.WorldContenders[contenderIndex].WorldBattleUnits[i].gameObject.SetActive(false);
				}
				// Runs for every unit, positioned or not: each pawn gets a fade-out component and
				// has its own event queue emptied.
				for (int j = 0; j < worldBattleUnit.WorldPawns.Length; j++)
				{
					WorldBattlePawn worldBattlePawn = worldBattleUnit.WorldPawns[j];
					WorldPawnFadeIn worldPawnFadeIn = worldBattlePawn.gameObject.AddComponent<WorldPawnFadeIn>();
					worldPawnFadeIn.FadeOut = true;
					worldBattlePawn.ClearWorldBattleEventQueue();
				}
			}
			// The army entity is reactivated here only if some unit survived; BattleEnd later does
			// the same without that condition.
			if (!allUnitsDead && this.WorldContenders[contenderIndex].Contender.Garrison is Army && this.WorldContenders[contenderIndex].Contender.Garrison.GUID.IsValid && this.worldEntityFactoryService.Contains(this.WorldContenders[contenderIndex].Contender.Garrison.GUID))
			{
				GameObject armyGameObject = this.worldEntityFactoryService[this.WorldContenders[contenderIndex].Contender.Garrison.GUID];
				(this.WorldContenders[contenderIndex].Contender.Garrison as Army).LineOfSightActive = true;
				if (armyGameObject != null)
				{
					armyGameObject.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// Coroutine started per added contender. It spawns one WorldBattleUnit per UnitDeployment
	/// entry and yields on each unit's Ignite. Only after all units are ignited does it bind them
	/// and add the WorldContender to WorldContenders, so until then the handlers that look up this
	/// contender find nothing and return early. A contender without a deployment gets no
	/// WorldContender, and an error is logged only if it participates.
	/// </summary>
	private IEnumerator ContenderAdded(Encounter encounter, Contender contender)
	{
		if (contender.Deployment == null)
		{
			if (contender.IsParticipating)
			{
				Diagnostics.LogError("[{0}] Contender '{1}' ({2}) deployment is null.", new object[]
				{
					this,
					contender.GetType().Name,
					contender.GUID
				});
				yield break;
			}
			yield break;
		}
		else
		{
			WorldContender worldContender = new WorldContender(contender);
			// An empty unit list is asserted and logged but does not stop the method; the loop
			// below still runs once per UnitDeployment entry.
			Diagnostics.Assert(contender.EncounterUnits.Count != 0);
			if (contender.EncounterUnits.Count == 0)
			{
				Diagnostics.LogError("[{0}] Contender '{1}' doesn't have a single unit to deploy on the battle report ! Deployment is wrong", new object[]
				{
					this,
					contender.GetType().Name
				});
			}
			// isSpectator holds only in Smart spectator mode; either flag lets the local viewer
			// watch the units walk into position.
			bool isLocalPlayer = contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire;
			bool isSpectator = this.playerControllerRepositoryService.ActivePlayerController.SpectatorMode == SpectatorMode.Smart;
			List<WorldBattleUnit> deployedWorldBattleUnits = new List<WorldBattleUnit>();
			IEnumerable<EncounterUnit> allUnits = contender.EncounterUnits;
			// allUnits shrinks on each pass. The loop picks the first not-yet-chosen encounter
			// unit whose GUID appears anywhere in UnitDeployment, then filters that unit out, so
			// the unit chosen at index i follows EncounterUnits order rather than the order of
			// UnitDeployment.
			for (int i = 0; i < contender.Deployment.UnitDeployment.Length; i++)
			{
				Unit selectedUnit = null;
				IEnumerator<EncounterUnit> enumerator = allUnits.GetEnumerator();
				while (enumerator.MoveNext())
				{
					Unit unitIterator = enumerator.Current.Unit;
					if (contender.Deployment.UnitDeployment.Any((UnitDeployment match) => match.UnitGUID == unitIterator.GUID))
					{
						selectedUnit = unitIterator;
						allUnits = allUnits.Where((EncounterUnit match) => match.Unit.GUID != unitIterator.GUID);
						break;
					}
				}
				Diagnostics.Assert(selectedUnit != null);
				// Each unit object is parented to this encounter and starts at the contender's own
				// position before any move.
				GameObject worldBattleUnit = UnityEngine.Object.Instantiate(this.WorldBattleUnitPrefab) as GameObject;
				worldBattleUnit.transform.parent = this.transform;
				WorldBattleUnit current = worldBattleUnit.GetComponent<WorldBattleUnit>();
				UnitDeployment unitDeployment = contender.Deployment.UnitDeployment[i];
				EncounterUnit encounterUnit = contender.EncounterUnits.FirstOrDefault((EncounterUnit match) => match.Unit.GUID == selectedUnit.GUID);
				current.WorldEncounter = this;
				current.WorldContender = worldContender;
				current.Encounter = this.Encounter;
				current.EncounterUnit = encounterUnit;
				current.Unit = selectedUnit;
				current.WorldPosition = contender.WorldPosition;
				// Retreating units get the returning stage and units with a squadron type above
				// zero get the flying stage; all others keep the prefab's default state.
				if (encounterUnit.WasRetreating)
				{
					current.UnitState = WorldBattleUnitState.StageReturning;
				}
				else if (selectedUnit.GetModifiableValue(DepartmentOfScience.Attributes.SquadronType) > 0f)
				{
					current.UnitState = WorldBattleUnitState.StageFlying;
				}
				// Orientation comes from the deployment when it is defined. Otherwise the first
				// unit takes the contender's orientation, and each later unit's orientation is
				// computed from its deployment tile and the first unit's current position.
				if (contender.Deployment.WorldOrientation != WorldOrientation.Undefined)
				{
					current.WorldOrientation = contender.Deployment.WorldOrientation;
				}
				else if (i == 0)
				{
					current.WorldOrientation = worldContender.Contender.WorldOrientation;
				}
				else
				{
					WorldPosition positionNeighbourhood = unitDeployment.WorldPosition;
					current.WorldOrientation = this.worldPositionningService.GetOrientation(positionNeighbourhood, deployedWorldBattleUnits[0].WorldPosition);
				}
				deployedWorldBattleUnits.Add(current);
				yield return current.Ignite(encounterUnit, this.serviceProvider);
				// Moves are shown only to the owning player or a Smart spectator, and only for a
				// participating contender with a valid deployment tile; other units stay at the
				// contender's position. A valid InitialPosition places the unit directly, without
				// pathing.
				if ((isLocalPlayer || isSpectator) && contender.IsParticipating && unitDeployment.WorldPosition.IsValid)
				{
					if (encounterUnit.InitialPosition.IsValid)
					{
						current.OnWorldPositionChange(encounterUnit.InitialPosition);
					}
					else
					{
						PathfindingResult result = this.pathfindingService.FindPath(current.Unit, current.WorldPosition, unitDeployment.WorldPosition, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreClosedBorders | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnorePOI, null);
						if (result != null)
						{
							WorldPosition[] controlPoints = null;
							result.ComputeControlPoints(int.MaxValue, out controlPoints);
							// A retreating contender's unit walks the path and then deactivates.
							// Other units enter the Move state with the control points, their
							// orientation and the point count as a float. With no path, the unit
							// only takes the contender's orientation.
							if (contender.IsRetreating)
							{
								WorldBattleEventMove worldBattleEventMove = new WorldBattleEventMove(current, controlPoints);
								worldBattleEventMove.FinalOrientation = current.WorldOrientation;
								current.Enqueue(worldBattleEventMove);
								WorldBattleEventActive worldBattleEventActive = new WorldBattleEventActive(current, false);
								current.Enqueue(worldBattleEventActive);
							}
							else
							{
								current.PostStateChange(typeof(WorldBattleUnitState_Move), new object[]
								{
									controlPoints,
									current.WorldOrientation,
									(float)controlPoints.Length
								});
							}
						}
						else
						{
							current.WorldOrientation = contender.WorldOrientation;
						}
					}
				}
			}
			// Materials are refreshed now that a contender exists, with the deployment object
			// marked not visible. Either object may still be null, which
			// SetMaterialSelectionStatus ignores.
			worldContender.Bind(deployedWorldBattleUnits);
			this.WorldContenders.Add(worldContender);
			this.SetMaterialSelectionStatus(this.battleBoundaryGameObject, this.selected, this.boundaryIsVisible, false);
			this.SetMaterialSelectionStatus(this.battleDeploymentGameObject, this.selected, false, false);
			// During deployment the local player's cursor switches to the encounter cursor. A
			// participating contender also gets ReadyForBattleTimer, and this coroutine waits for
			// it to run its full length.
			if ((isLocalPlayer || isSpectator) && this.Encounter.EncounterState == EncounterState.Deployment)
			{
				if (isLocalPlayer)
				{
					ICursorService cursorService = Services.GetService<ICursorService>();
					if (cursorService != null)
					{
						cursorService.ChangeCursor(typeof(EncounterWorldCursor), new object[]
						{
							null,
							this
						});
					}
				}
				if (contender.IsParticipating)
				{
					yield return this.ReadyForBattleTimer(contender);
				}
			}
			yield break;
		}
	}

	/// <summary>
	/// Posts OrderSetDeploymentFinished for each of the active player's contenders once the
	/// deployment moves are over.
	/// </summary>
	private void DeployementExecutionDone()
	{
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			if (this.WorldContenders[i].Contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire)
			{
				OrderSetDeploymentFinished order = new OrderSetDeploymentFinished(this.Encounter.GUID, this.WorldContenders[i].Contender.GUID);
				this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
		}
	}

	/// <summary>
	/// Only Add is handled; other actions are ignored. The view is built by a coroutine, so the
	/// WorldContender appears some frames later.
	/// </summary>
	private void Encounter_ContenderCollectionChange(object sender, ContenderCollectionChangeEventArgs e)
	{
		switch (e.Action)
		{
		case ContenderCollectionChangeAction.Add:
			Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.ContenderAdded(e.Encounter, e.Contender), null);
			// If the added contender belongs to the active player and its garrison army is among
			// the selected cursor targets, the cursor switches to the encounter cursor bound to
			// this encounter.
			if (this.playerControllerRepositoryService != null && e.Contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire)
			{
				ICursorTargetService cursorTargetService = Services.GetService<ICursorTargetService>();
				if (cursorTargetService != null)
				{
					CursorTarget cursorTarget = System.Linq.Enumerable.FirstOrDefault<CursorTarget>(cursorTargetService.SelectedCursorTargets.OfType<CursorTarget>(), (CursorTarget iterator) => iterator is ArmyWorldCursorTarget && (iterator as ArmyWorldCursorTarget).WorldArmy.Army.GUID == e.Contender.Garrison.GUID);
					if (cursorTarget != null)
					{
						ICursorService cursorService = Services.GetService<ICursorService>();
						if (cursorService != null)
						{
							cursorService.ChangeCursor(typeof(EncounterWorldCursor), new object[]
							{
								null,
								this
							});
						}
					}
				}
			}
			break;
		}
	}

	/// <summary>
	/// Animates a deployment change by pathing each unit to its new tile. A unit already moving
	/// gets a fresh Move state so it reroutes, while an idle unit gets a queued move event; both
	/// are then tracked in deploymentMovingUnits. Without a path, the unit is placed on its tile
	/// directly.
	/// </summary>
	private void Encounter_ContenderDeploymentChange(object sender, ContenderDeploymentChangeEventArgs e)
	{
		Contender contender = e.Contender;
		WorldContender worldContender = this.WorldContenders.Find((WorldContender match) => match.Contender == contender);
		// No view yet means ContenderAdded has not finished; the change is dropped here.
		if (worldContender == null)
		{
			return;
		}
		bool isLocalPlayer = contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire;
		// isSpectator is set to true, so the local-player test does not gate the branch below and
		// every contender's units are animated.
		bool isSpectator = true;
		for (int i = 0; i < contender.Deployment.UnitDeployment.Length; i++)
		{
			WorldBattleUnit worldBattleUnit = worldContender.WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == contender.Deployment.UnitDeployment[i].UnitGUID);
			// A unit missing from the view ends the whole method, leaving later entries
			// unprocessed.
			if (worldBattleUnit == null)
			{
				return;
			}
			if (isLocalPlayer || isSpectator)
			{
				PathfindingResult result = this.pathfindingService.FindPath(worldBattleUnit.Unit, worldBattleUnit.WorldPosition, contender.Deployment.UnitDeployment[i].WorldPosition, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreClosedBorders | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnorePOI, null);
				if (result != null)
				{
					WorldPosition[] controlPoints = null;
					result.ComputeControlPoints(int.MaxValue, out controlPoints);
					if (worldBattleUnit.IsMoving)
					{
						worldBattleUnit.PostStateChange(typeof(WorldBattleUnitState_Move), new object[]
						{
							controlPoints,
							contender.WorldOrientation,
							(float)controlPoints.Length
						});
					}
					else
					{
						WorldBattleEventMove worldBattleEventMove = new WorldBattleEventMove(worldBattleUnit, controlPoints);
						worldBattleEventMove.FinalOrientation = contender.WorldOrientation;
						worldBattleUnit.Enqueue(worldBattleEventMove);
					}
					worldBattleUnit.SetActiveForDeployment();
					this.AddDeploymentMovingUnit(worldBattleUnit);
				}
				else
				{
					worldBattleUnit.WorldOrientation = contender.WorldOrientation;
					worldBattleUnit.OnWorldPositionChange(contender.Deployment.UnitDeployment[i].WorldPosition);
				}
			}
			else
			{
				worldBattleUnit.WorldOrientation = contender.WorldOrientation;
				worldBattleUnit.OnWorldPositionChange(contender.Deployment.UnitDeployment[i].WorldPosition);
			}
			// With isSpectator true, this keeps each unit's current active state.
			worldBattleUnit.gameObject.SetActive(worldBattleUnit.gameObject.activeSelf && (isLocalPlayer || isSpectator));
		}
	}

	/// <summary>
	/// Maps the contender's new state to a cursor type. ReadyForBattle snaps units into place
	/// through ValidateActor and leaves the cursor alone; the round and next-phase states pick the
	/// battle cursor, and the targeting phase picks its own cursor.
	/// </summary>
	private void Encounter_ContenderStateChange(object sender, ContenderStateChangeEventArgs e)
	{
		Type type = null;
		switch (e.ContenderState)
		{
		case ContenderState.ReadyForBattle:
			this.ValidateActor(e.Contender);
			break;
		case ContenderState.ReadyForNextPhase:
		case ContenderState.RoundInProgress:
			type = typeof(EncounterBattleWorldCursor);
			break;
		case ContenderState.TargetingPhaseInProgress:
			type = typeof(EncounterTargetingPhaseWorldCursor);
			break;
		}
		if (this.playerControllerRepositoryService != null && e.Contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire)
		{
			ICursorService cursorService = Services.GetService<ICursorService>();
			if (cursorService != null)
			{
				EncounterWorldCursor encounterWorldCursor = cursorService.CurrentCursor as EncounterWorldCursor;
				// The cursor is swapped only while an encounter cursor for this encounter is
				// current and its type differs, so a cursor bound elsewhere, or already of the
				// right type, is left as is.
				if (encounterWorldCursor != null && encounterWorldCursor.WorldEncounter == this && type != null && type != cursorService.CurrentCursor.GetType())
				{
					cursorService.ChangeCursor(type, new object[]
					{
						null,
						this
					});
				}
			}
		}
	}

	/// <summary>
	/// BattleIsPending reports deployment finished now if no unit is walking; otherwise
	/// WorldBattleUnit_AllEventsFinished reports it when the last unit stops. The deployment areas
	/// are then set hidden but kept, and the battle starts. BattleIsReporting has the director
	/// report, sends units back, hides the boundary with a fresh fade timer and removes the zone
	/// tiles from the visibility renderer. BattleHasEnded restores armies and destroys the ghosts.
	/// </summary>
	private void Encounter_EncounterStateChange(object sender, EncounterStateChangeEventArgs e)
	{
		switch (e.EncounterState)
		{
		case EncounterState.BattleIsPending:
			if (this.deploymentMovingUnits.Count == 0)
			{
				this.DeployementExecutionDone();
			}
			this.ClearBattleDeploymentZoneGhostIFN(false);
			this.BattleStart();
			break;
		case EncounterState.BattleIsReporting:
			this.WorldBattleDirector.Report();
			this.BattleReport();
			this.boundaryIsVisible = false;
			this.SetBoundaryMaterialSelectionStatus(true);
			this.RemoveBattleZoneHexToVisibilityService();
			break;
		case EncounterState.BattleHasEnded:
			this.BattleEnd();
			break;
		}
	}

	/// <summary>
	/// Lesser-empire contenders are readied for the next round automatically through the active
	/// player's controller, so the round does not wait on them; the round report then goes to the
	/// director.
	/// </summary>
	private void Encounter_RoundUpdate(object sender, RoundUpdateEventArgs e)
	{
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			if (this.WorldContenders[i].Contender.Empire is LesserEmpire)
			{
				OrderReadyForNextRound order = new OrderReadyForNextRound(this.Encounter.GUID, this.WorldContenders[i].Contender.GUID);
				this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
		}
		RoundReport roundReport = e.RoundReport;
		this.WorldBattleDirector.ParseRoundReport(roundReport);
	}

	/// <summary>
	/// Works like Encounter_RoundUpdate for the targeting phase: lesser empires are marked ready
	/// for the next phase and the director parses the targeting report.
	/// </summary>
	private void Encounter_TargetingPhaseStart(object sender, TargetingPhaseStartEventArgs e)
	{
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			if (this.WorldContenders[i].Contender.Empire is LesserEmpire)
			{
				OrderReadyForNextPhase order = new OrderReadyForNextPhase(this.Encounter.GUID, this.WorldContenders[i].Contender.GUID);
				this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
		}
		RoundReport report = e.Report;
		this.WorldBattleDirector.ParseRoundReportTargeting(report);
	}

	private void Encounter_RoundEnd(object sender, EventArgs e)
	{
		this.WorldBattleDirector.OnRoundEnd();
	}

	/// <summary>
	/// Gives the contender 20 seconds. If it has not reached ReadyForBattle by then,
	/// OrderReadyForBattle is posted for it through the active player's controller.
	/// </summary>
	private IEnumerator ReadyForBattleTimer(Contender contender)
	{
		yield return Cyrotor.Coroutine.WaitForSeconds(20.0f);
		if (contender.ContenderState != ContenderState.ReadyForBattle)
		{
			OrderReadyForBattle order = new OrderReadyForBattle(this.Encounter.GUID, contender.GUID);
			this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
		}
		yield break;
	}

	/// <summary>
	/// Once the contender is ready for battle, places each unit on its deployment tile without
	/// animation, then builds the battle-zone ghost. A missing view or a missing unit returns
	/// early, and in either case no ghost is built.
	/// </summary>
	private void ValidateActor(Contender contender)
	{
		WorldContender worldContender = this.WorldContenders.Find((WorldContender match) => match.Contender == contender);
		if (worldContender == null)
		{
			return;
		}
		bool isLocalPlayer = contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire;
		bool isSpectator = true;
		for (int i = 0; i < contender.Deployment.UnitDeployment.Length; i++)
		{
			WorldBattleUnit worldBattleUnit = worldContender.WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == contender.Deployment.UnitDeployment[i].UnitGUID);
			if (worldBattleUnit == null)
			{
				return;
			}
			worldBattleUnit.OnWorldPositionChange(contender.Deployment.UnitDeployment[i].WorldPosition);
			worldBattleUnit.gameObject.SetActive(worldBattleUnit.gameObject.activeSelf && (isLocalPlayer || isSpectator));
		}
		this.GenerateBattleZoneGhost();
	}

	/// <summary>
	/// Removes every tile this instance registered and empties the list; does nothing if no tile
	/// was ever registered.
	/// </summary>
	private void RemoveBattleZoneHexToVisibilityService()
	{
		if (this.battleZoneHexAdded != null)
		{
			for (int i = 0; i < this.battleZoneHexAdded.Count; i++)
			{
				this.visibilityRendererService.RemoveBattleZoneHex(this.battleZoneHexAdded[i]);
			}
			this.battleZoneHexAdded.Clear();
		}
	}

	/// <summary>
	/// Rebuilds the battle-zone ghost from scratch. The old ghost is cleared, the boundary outline
	/// is refilled, each area tile is highlighted, and a banner is placed at every reinforcement
	/// point of every contender. The first area position picks the world patch that anchors the
	/// meshes, so the area must hold at least one position.
	/// </summary>
	private void GenerateBattleZoneGhost()
	{
		this.ClearBattleZoneGhostIFN();
		WorldPosition worldPosition = this.Encounter.WorldArea.WorldPositions[0];
		WorldPatch worldPatch = this.globalPositionningService.GetWorldPatch(worldPosition);
		// The zone root is created without a parent, 0.02 above the origin.
		if (this.battleZoneGameObject == null)
		{
			this.battleZoneGameObject = new GameObject("BattleArea");
			this.battleZoneGameObject.transform.localPosition = new Vector3(0f, 0.02f, 0f);
		}
		if (this.battleBoundaryGameObject == null)
		{
			// The boundary is instantiated once and reused; later calls only refill its mesh.
			this.battleBoundaryGameObject = this.InstantiateGameObjectFromPrefabNameAndInitMeshFilter("Prefabs/Encounters/WorldEncounterBoundary", worldPatch.RootedTransform, false);
		}
		if (this.battleBoundaryGameObject != null)
		{
			MeshFilter meshFilter = this.battleBoundaryGameObject.GetComponent<MeshFilter>();
			float size = 0.3f;
			Vector3 absoluteWorldPosition2D = worldPatch.AbsoluteWorldPosition2D;
			int stopDepth = 11;
			// Vertices are offset by minus the patch's absolute 2D position, so the mesh is
			// relative to the patch it is parented to just below.
			HexagonGraphicsHelpers.FillMeshBoundary(meshFilter.mesh, this.worldPositionningService.World, worldPosition, this.Encounter.WorldArea.WorldPositions, size, 4, Color.white, -absoluteWorldPosition2D, this.globalPositionningService, stopDepth);
			this.battleBoundaryGameObject.transform.parent = worldPatch.RootedTransform;
			this.battleBoundaryGameObject.transform.localPosition = new Vector3(0f, 0.03f, 0f);
			// The fade timer is reset so the outline fades in starting now.
			this.boundaryIsVisible = true;
			this.SetBoundaryMaterialSelectionStatus(true);
			this.battleBoundaryGameObject.SetActive(true);
		}
		if (this.battleZoneHexAdded == null)
		{
			this.battleZoneHexAdded = new List<WorldPosition>();
		}
		for (int j = 0; j < this.Encounter.WorldArea.WorldPositions.Count; j++)
		{
			WorldPosition areaPosition = this.Encounter.WorldArea.WorldPositions[j];
			// Tiles are normalized through the world parameters; any that come out invalid are
			// neither highlighted nor recorded.
			WorldPosition validPosition = global::WorldPosition.GetValidPosition(areaPosition, this.worldPositionningService.World.WorldParameters);
			if (validPosition.IsValid)
			{
				this.visibilityRendererService.AddBattleZoneHex(validPosition);
				this.battleZoneHexAdded.Add(validPosition);
			}
		}
		IWorldEntityMappingService worldEntityMappingService = null;
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null && viewService.CurrentView != null)
		{
			WorldView worldView = viewService.CurrentView as WorldView;
			if (worldView != null)
			{
				worldEntityMappingService = worldView.CurrentWorldViewTechnique.GetService<IWorldEntityMappingService>();
			}
		}
		// The loaded prefab only gates the banner loop; the banners themselves come from the
		// world-entity mapping service of the current world view.
		GameObject reinforcementPointPrefab = Resources.Load("Prefabs/Encounters/BattleReinforcementPoint") as GameObject;
		if (reinforcementPointPrefab != null)
		{
			for (int i = 0; i < this.WorldContenders.Count; i++)
			{
				WorldContender worldContender = this.WorldContenders[i];
				InterpreterContext interpreterContext = new InterpreterContext(worldContender.Contender.Empire.SimulationObject);
				if (worldContender.Contender.Empire != null)
				{
					// Registers the faction's affinity mapping name with every occurrence of
					// AffinityMapping removed; for example, XAffinityMapping becomes X.
					interpreterContext.Register("BesiegingAffinityMapping", worldContender.Contender.Empire.Faction.AffinityMapping.Name.ToString().Replace("AffinityMapping", string.Empty));
				}
				for (int j = 0; j < worldContender.Contender.Deployment.ReinforcementPoints.Length; j++)
				{
					WorldPosition reinforcementPoint = worldContender.Contender.Deployment.ReinforcementPoints[j];
					Vector3 bannerPosition = this.globalPositionningService.Get3DPosition(reinforcementPoint);
					GameObject banner = worldEntityMappingService.Instantiate(worldContender.Contender.Garrison, "Banner", interpreterContext);
					// Banners are parented to the zone root, so ClearBattleZoneGhostIFN removes
					// them. They are scaled to twice their size and tinted in the empire color.
					banner.transform.parent = this.battleZoneGameObject.transform;
					banner.transform.position = bannerPosition;
					banner.transform.localScale = new Vector3(2f, 2f, 2f);
					this.RefreshBannerColor(banner, worldContender.Contender.Empire.Color);
				}
			}
		}
		else
		{
			Diagnostics.LogError("[{0}] Missing Prefab: '{1}'", new object[]
			{
				this,
				"Prefabs/Encounters/BattleReinforcementPoint"
			});
		}
	}

	/// <summary>
	/// Clears what GenerateBattleZoneGhost built, except the boundary, which is only deactivated so
	/// it can be refilled. With nothing built, it does nothing.
	/// </summary>
	private void ClearBattleZoneGhostIFN()
	{
		if (this.battleZoneGameObject != null)
		{
			UnityEngine.Object.DestroyImmediate(this.battleZoneGameObject, true);
			this.battleZoneGameObject = null;
		}
		if (this.battleZoneHexAdded != null && this.battleZoneHexAdded.Count > 0)
		{
			this.RemoveBattleZoneHexToVisibilityService();
		}
		if (this.battleBoundaryGameObject != null)
		{
			this.battleBoundaryGameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Draws one colored area per contender, reusing the sub-object at the same index when one
	/// exists. Tiles already drawn for an earlier contender are excluded, so overlaps go to the
	/// lower index: if contender 0 covers A and B and contender 1 covers B and C, contender 1's
	/// mesh holds only C.
	/// </summary>
	private void GenerateBattleDeploymentZoneGhost()
	{
		this.ClearBattleDeploymentZoneGhostIFN(false);
		WorldPosition worldPosition = this.Encounter.WorldArea.WorldPositions[0];
		WorldPatch worldPatch = this.globalPositionningService.GetWorldPatch(worldPosition);
		List<WorldPosition> list = new List<WorldPosition>();
		if (this.battleDeploymentGameObject == null)
		{
			this.battleDeploymentGameObject = new GameObject("BattleDeploymentArea");
			this.battleDeploymentGameObject.transform.parent = worldPatch.RootedTransform;
			this.battleDeploymentGameObject.transform.localPosition = new Vector3(0f, 0.005f, 0f);
			this.battleDeploymentSubGameObject = new List<GameObject>();
		}
		for (int i = 0; i < this.WorldContenders.Count; i++)
		{
			WorldContender worldContender = this.WorldContenders[i];
			GameObject deploymentAreaGameObject = null;
			if (i >= this.battleDeploymentSubGameObject.Count)
			{
				deploymentAreaGameObject = this.InstantiateGameObjectFromPrefabNameAndInitMeshFilter("Prefabs/Encounters/WorldEncounterDeploymentArea", this.battleDeploymentGameObject.transform, false);
				this.battleDeploymentSubGameObject.Add(deploymentAreaGameObject);
				deploymentAreaGameObject.transform.parent = this.battleDeploymentGameObject.transform;
				deploymentAreaGameObject.transform.localPosition = new Vector3(0f, 0.005f, 0f);
			}
			else
			{
				deploymentAreaGameObject = this.battleDeploymentSubGameObject[i];
			}
			MeshRenderer meshRenderer = deploymentAreaGameObject.GetComponent<MeshRenderer>();
			MeshFilter meshFilter = deploymentAreaGameObject.GetComponent<MeshFilter>();
			Color color = worldContender.Contender.Empire.Color;
			// The area uses the empire color at alpha 0.8.
			color.a = 0.8f;
			meshRenderer.material.color = color;
			WorldPosition[] worldPositions = System.Linq.Enumerable.ToArray<WorldPosition>(System.Linq.Enumerable.Where<WorldPosition>(worldContender.Contender.Deployment.DeploymentArea.GetWorldPositions(this.worldPositionningService.World.WorldParameters), (WorldPosition position) => !list.Contains(position)));
			HexagonGraphicsHelpers.FillMesh(meshFilter.mesh, this.worldPositionningService.World, worldPatch, worldPositions, worldPositions.Length, this.globalPositionningService);
			list.AddRange(worldPositions);
			// Each area is set visible with a fresh fade timer.
			this.SetMaterialSelectionStatus(deploymentAreaGameObject, this.selected, true, true);
		}
	}

	/// <summary>
	/// Loads a prefab from Resources and instantiates it under parentTransform, returning null if
	/// the prefab is missing and logging that unless allowNull is set. A new empty Mesh is assigned
	/// so later filling does not write into the prefab's mesh; the prefab must carry a MeshFilter.
	/// </summary>
	private GameObject InstantiateGameObjectFromPrefabNameAndInitMeshFilter(string prefabName, Transform parentTransform, bool allowNull)
	{
		UnityEngine.Object original = Resources.Load(prefabName);
		if (original == null)
		{
			if (!allowNull)
			{
				Diagnostics.LogError("[{0}] Missing Prefab: '{1}'", new object[]
				{
					this,
					prefabName
				});
			}
			return null;
		}
		GameObject instance = UnityEngine.Object.Instantiate(original) as GameObject;
		MeshRenderer meshRenderer = instance.GetComponent<MeshRenderer>();
		MeshFilter meshFilter = instance.GetComponent<MeshFilter>();
		meshFilter.mesh = new Mesh();
		instance.transform.parent = parentTransform;
		return instance;
	}

	/// <summary>
	/// With destroyObject, the deployment root and its per-contender objects are destroyed and the
	/// list dropped. Without it, the objects stay and each is set not visible with a fresh timer,
	/// which lets the shader fade them. Nothing happens if the root was never built.
	/// </summary>
	private void ClearBattleDeploymentZoneGhostIFN(bool destroyObject)
	{
		if (this.battleDeploymentGameObject != null)
		{
			if (destroyObject)
			{
				UnityEngine.Object.DestroyImmediate(this.battleDeploymentGameObject, true);
				this.battleDeploymentGameObject = null;
				this.battleDeploymentSubGameObject.Clear();
				this.battleDeploymentSubGameObject = null;
			}
			else
			{
				for (int i = 0; i < this.battleDeploymentSubGameObject.Count; i++)
				{
					this.SetMaterialSelectionStatus(this.battleDeploymentSubGameObject[i], this.selected, false, true);
				}
			}
		}
	}

	/// <summary>
	/// Only the boundary reflects the selection change right away, and its visibility timer is not
	/// reset.
	/// </summary>
	private void OnSelectedChange()
	{
		this.SetBoundaryMaterialSelectionStatus(false);
	}

	/// <summary>
	/// Sets _FactionColor on every material of every child renderer that has that property; other
	/// materials are left alone. Reading Renderer.materials gives each renderer its own material
	/// instances, so the tint does not reach other objects that share the material.
	/// </summary>
	private void RefreshBannerColor(GameObject bannerGameObject, Color color)
	{
		Renderer[] componentsInChildren = bannerGameObject.GetComponentsInChildren<Renderer>();
		if (componentsInChildren != null && componentsInChildren.Length > 0)
		{
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				Renderer renderer = componentsInChildren[i];
				Material[] materials = renderer.materials;
				for (int j = 0; j < materials.Length; j++)
				{
					if (materials[j].HasProperty("_FactionColor"))
					{
						materials[j].SetColor("_FactionColor", color);
					}
				}
			}
		}
	}

	private void SetBoundaryMaterialSelectionStatus(bool resetVisibilityTimer)
	{
		this.SetMaterialSelectionStatus(this.battleBoundaryGameObject, this.selected, this.boundaryIsVisible, resetVisibilityTimer);
	}

	/// <summary>
	/// Writes the status vector on each material that has it. x is the target level (1 selected,
	/// 0.5 visible but unselected, 0 hidden), y the fade start, z the 1-second duration, and w the
	/// visibility timer start, either set to now or kept from before. y is back-dated from the old
	/// fade's progress: if a fade started at 10.0 and it is now 10.25, progress is 0.25 and
	/// remainingFade 0.75, so y becomes 9.5. A finished fade gives y equal to now. Null objects or
	/// renderers are ignored.
	/// </summary>
	private void SetMaterialSelectionStatus(GameObject gameObject, bool selected, bool visible, bool resetVisibilityTimer)
	{
		if (gameObject != null)
		{
			MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
			if (meshRenderer != null)
			{
				bool statusFound = false;
				float time = Time.time;
				float duration = 1f;
				for (int i = 0; i < meshRenderer.materials.Length; i++)
				{
					Material material = meshRenderer.materials[i];
					if (material.HasProperty(WorldEncounter.statusShaderParamId))
					{
						statusFound = true;
						Vector4 status = material.GetVector(WorldEncounter.statusShaderParamId);
						float visibilityTimerStart = (!resetVisibilityTimer) ? status.w : time;
						float selectedValue = 1f;
						float unselectedValue = 0.5f;
						float hiddenValue = 0f;
						float w = (!visible) ? hiddenValue : ((!selected) ? unselectedValue : selectedValue);
						float remainingFade = 1f - Math.Max(0f, Math.Min(1f, (time - status.y) / duration));
						material.SetVector(WorldEncounter.statusShaderParamId, new Vector4(w, time - remainingFade * duration, duration, visibilityTimerStart));
					}
				}
			}
		}
	}

	/// <summary>
	/// Drops the finished unit and its subscription. The last unit to finish while the battle is
	/// pending triggers DeployementExecutionDone; if the state is not yet BattleIsPending, that
	/// state's handler reports instead when it finds the list empty.
	/// </summary>
	private void WorldBattleUnit_AllEventsFinished(object sender, WorldBattleUnitActionsFinishedEventArgs e)
	{
		this.deploymentMovingUnits.Remove(e.BattleUnit);
		e.BattleUnit.AllEventsFinished -= this.WorldBattleUnit_AllEventsFinished;
		if (this.deploymentMovingUnits.Count == 0 && this.Encounter.EncounterState == EncounterState.BattleIsPending)
		{
			this.DeployementExecutionDone();
		}
	}
}
