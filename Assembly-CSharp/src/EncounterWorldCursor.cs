/*
 * Handles the world cursor while an encounter is selected. It marks the encounter's world object
 * as selected, follows the encounter's state changes, and swaps to the deployment, battle or
 * targeting-phase cursor that the current state calls for. Activation finds the world encounter
 * from the cursor parameters or the cursor target, subscribes to the encounter's state-change
 * event and keeps only the active player's contenders; deactivation undoes the subscription and
 * the selection mark. A clicked battle unit is kept as the selection only when it belongs to a
 * contender of the active player's empire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Session;
using UnityEngine;


public class EncounterWorldCursor : WorldCursor
{
    /// <summary>
    /// Name of the layer whose objects this cursor picks; the constructor turns it into a one-bit
    /// layer mask.
    /// </summary>
    public static Cyrotor.StaticString LayerName = (Cyrotor.StaticString)"WorldEncounterCursorTarget";

    private WorldBattleUnitCursorTarget selectedworldBattleUnitCursorTarget;

    public EncounterWorldCursor()
    {
        this.IsAbleToBackOnLeftClick = true;
        this.IsAbleToBackOnRightClick = false;
        this.IsStatic = false;
        this.AllowSelection = false;
        // NameToLayer gives the layer index, and shifting 1 by it builds a mask with only that
        // layer set; a layer at index 9 gives 512.
        this.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(EncounterWorldCursor.LayerName);
        this.TooltipFilters = new StaticString[] { "nothing" };
    }

    /// <summary>
    /// Contenders of the active player's empire in the current encounter, filled on activation and
    /// set to null on deactivation.
    /// </summary>
    public Contender[] Contenders { get; private set; }

    public Encounter Encounter { get; private set; }

    public WorldEncounter WorldEncounter { get; private set; }

    [Cyrotor.Unity.Framework.Ancillary]
    protected IPlayerControllerRepositoryService PlayerControllerRepositoryService { get; private set; }

    /// <summary>
    /// Battle unit the player last picked; OnSelectionChanged sets it only to units owned by the
    /// active player's empire, and to null otherwise.
    /// </summary>
    protected virtual WorldBattleUnitCursorTarget Selection
    {
        get
        {
            return this.selectedworldBattleUnitCursorTarget;
        }

        set
        {
            if (this.selectedworldBattleUnitCursorTarget == value)
            {
                return;
            }

            this.selectedworldBattleUnitCursorTarget = value;
        }
    }

    /// <summary>
    /// Ignores a request to switch cursor for the encounter already held, so clicking the selected
    /// encounter again does not restart the cursor. Any other entity, or a different encounter,
    /// goes to the base class.
    /// </summary>
    protected override void ChangeCursor(System.Type cursorType, CursorTarget cursorTarget, IGameEntity gameEntity)
    {
        if (gameEntity is Encounter)
        {
            if (this.Encounter == gameEntity)
            {
                // This encounter is already selected, do nothing
                return;
            }
        }

        base.ChangeCursor(cursorType, cursorTarget, gameEntity);
    }

    /// <summary>
    /// The repository service is fetched whenever a game is set and cleared when the game goes
    /// away; activation and selection read the active player's empire through it.
    /// </summary>
    protected override void GameChange(IGame game)
    {
        base.GameChange(game);

        if (game != null)
        {
            this.PlayerControllerRepositoryService = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        }
        else
        {
            this.PlayerControllerRepositoryService = null;
        }
    }

    /// <summary>
    /// Runs the base activation without the parameters, then passes them to the activate overload
    /// or runs the deactivate cleanup.
    /// </summary>
    protected override void OnCursorActivate(bool activate, params object[] parameters)
    {
        base.OnCursorActivate(activate);

        if (activate)
        {
            this.OnCursorActivate(parameters);
        }
        else
        {
            this.OnCursorDeactivate();
        }
    }

    /// <summary>
    /// Clears the previous world encounter's selected flag first, so only the newly found one stays
    /// marked.
    /// </summary>
    protected virtual void OnCursorActivate(params object[] parameters)
    {
        if (this.WorldEncounter != null)
        {
            this.WorldEncounter.Selected = false;
        }

        this.WorldEncounter = null;
        this.Encounter = null;

        if (parameters != null)
        {
            // Matches by exact type, so subclasses of WorldEncounter or EncounterWorldCursorTarget
            // among the parameters are not picked up. CursorTarget is overwritten here even when
            // no match is found, leaving it null.
            this.WorldEncounter = parameters.FirstOrDefault(iterator => iterator != null && iterator.GetType() == typeof(WorldEncounter)) as WorldEncounter;
            this.CursorTarget = parameters.FirstOrDefault(iterator => iterator != null && iterator.GetType() == typeof(EncounterWorldCursorTarget)) as EncounterWorldCursorTarget;
        }

        // With no world encounter passed in, falls back to the WorldEncounter component on the
        // cursor target; without either, activation stops with Encounter left null.
        if (this.WorldEncounter == null)
        {
            if (this.CursorTarget == null)
            {
                return;
            }

            this.WorldEncounter = this.CursorTarget.GetComponent<WorldEncounter>();
            if (this.WorldEncounter == null)
            {
                return;
            }
        }

        if (this.WorldEncounter != null)
        {
            this.Encounter = this.WorldEncounter.Encounter;
            this.WorldEncounter.Selected = true;
        }

        // Subscribed on each activation that reaches an encounter; OnCursorDeactivate removes the
        // handler again, so the two calls must stay paired.
        this.Encounter.EncounterStateChange += this.Encounter_EncounterStateChange;

        // Keeps only contenders whose empire is the active player's. With none, no state-based
        // switch happens, though the subscription above stays in place.
        this.Contenders = this.Encounter.Contenders.FindAll(delegate(Contender iterator) {
            return iterator.Empire == this.PlayerControllerRepositoryService.ActivePlayerController.Empire;
        }).ToArray();

        if (this.Contenders == null || this.Contenders.Length == 0)
        {
            return;
        }

        // Applies the cursor for the encounter's current state now, since the event handler only
        // reacts to later changes.
        this.ChangeCursorFromEncounterState(this.Encounter.EncounterState);

        // Outside the targeting-phase cursor itself, only the first contender of the active
        // player's empire is checked. If it is in TargetingPhaseInProgress, the cursor switches to
        // the targeting-phase cursor; the loop stops after that contender either way.
        if ((this.Encounter != null) && (this is EncounterTargetingPhaseWorldCursor == false))
        {
            for (int i = 0; i < this.Encounter.Contenders.Count; i++)
            {
                if (this.Encounter.Contenders[i].Empire == PlayerControllerRepositoryService.ActivePlayerController.Empire)
                {
                    if (this.Encounter.Contenders[i].ContenderState == ContenderState.TargetingPhaseInProgress)
                    {
                        CursorService.ChangeCursor(typeof(EncounterTargetingPhaseWorldCursor), this.CursorTarget, this.WorldEncounter);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Undoes activation: drops the state-change handler, forgets the contenders and clears the
    /// selected flag on the world encounter.
    /// </summary>
    protected virtual void OnCursorDeactivate()
    {
        if (this.Encounter != null)
        {
            this.Encounter.EncounterStateChange -= this.Encounter_EncounterStateChange;
            this.Encounter = null;
        }

        this.Contenders = null;

        if (this.WorldEncounter != null)
        {
            this.WorldEncounter.Selected = false;
        }

        this.WorldEncounter = null;
    }

    /// <summary>
    /// Maps Deployment to the deployment cursor, BattleIsInProgress to the battle cursor, and
    /// BattleIsPending and BattleIsReporting to this class. BattleHasEnded and any state not listed
    /// leave the type null, which sends the cursor back.
    /// </summary>
    protected virtual void ChangeCursorFromEncounterState(EncounterState encounterState)
    {
        System.Type cursorType = null;

        switch (encounterState)
        {
            case EncounterState.Deployment:
                cursorType = typeof(EncounterDeploymentWorldCursor);
                break;

            case EncounterState.BattleIsPending:
                cursorType = typeof(EncounterWorldCursor);
                break;

            case EncounterState.BattleIsInProgress:
                cursorType = typeof(EncounterBattleWorldCursor);
                break;

            case EncounterState.BattleIsReporting:
                cursorType = typeof(EncounterWorldCursor);
                break;

            case EncounterState.BattleHasEnded:
                cursorType = null;
                break;
        }

        if (cursorType == null)
        {
            this.Back();
            return;
        }

        // Switches only when the mapped type differs from this instance's own type, then focuses
        // the view on the first contender's world position. For example, Deployment seen by an
        // EncounterWorldCursor switches to EncounterDeploymentWorldCursor, while BattleIsPending
        // seen by it changes nothing.
        if (this.GetType() != cursorType)
        {
            CursorService.ChangeCursor(cursorType, this.CursorTarget, this.WorldEncounter);

            if (this.Contenders != null && this.Contenders.Length > 0 && this.Contenders[0] != null)
            {
                this.Focus(this.Contenders[0].WorldPositionable, true);
            }
        }
    }

    protected override void OnSelectionChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> selectedCursorTarget)
    {
        base.OnSelectionChanged(cursorTargets, selectedCursorTarget);

        // Cleared first, so any click that fails the checks below leaves no unit selected.
        this.Selection = null;

        if (selectedCursorTarget.Count < 1)
        {
            return;
        }

        if (selectedCursorTarget[0] is EncounterWorldCursorTarget)
        {
            // clicked the encounter itself, do nothing
            this.Selection = null;
            return;
        }

        // Anything other than a battle unit target is ignored, leaving Selection null.
        WorldBattleUnitCursorTarget worldBattleUnitCursorTarget = selectedCursorTarget[0] as WorldBattleUnitCursorTarget;
        if (worldBattleUnitCursorTarget == null)
        {
            return;
        }

        // Make sure the selected unit is a local unit
        if (this.PlayerControllerRepositoryService != null && this.PlayerControllerRepositoryService.ActivePlayerController != null)
        {
            // The first contender whose garrison holds the unit decides: the unit is controllable
            // only if that contender's empire is the active player's. When the service or the
            // active controller is missing, this check is skipped and the unit is accepted.
            bool controllable = false;

            foreach (Contender contender in this.Encounter.Contenders)
            {
                if (contender.Garrison.Units.Contains(worldBattleUnitCursorTarget.WorldBattleUnit.Unit))
                {
                    if (contender.Empire == this.PlayerControllerRepositoryService.ActivePlayerController.Empire)
                    {
                        controllable = true;
                    }

                    break;
                }
            }

            if (controllable == false)
            {
                return;
            }
        }

        this.Selection = worldBattleUnitCursorTarget;
    }

    /// <summary>
    /// Re-evaluates the cursor on every encounter state change, so the cursor follows the encounter
    /// through deployment, battle and its end.
    /// </summary>
    private void Encounter_EncounterStateChange(object sender, EncounterStateChangeEventArgs e)
    {
        ChangeCursorFromEncounterState(e.EncounterState);
    }
}
