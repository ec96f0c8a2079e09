/*
 * Lists the army actions that apply to the bound army and keeps that list current. RefreshActions
 * asks every action from the database whether it can run, supplying targets or the selected units
 * as each action needs. It drops only the actions that report themselves as hidden, then refills
 * the table of ArmyActionButton children. The Army, DepartmentOfTheTreasury and SeasonService
 * properties, along with the global event service, attach change handlers that call RefreshActions
 * again while the panel is visible. Hiding the panel unbinds it, so Bind has to be called again
 * after each show.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class ArmyControlPanel : GuiPanel
{
    // Fields
    public AgeTransform ActionsTable;
    public Transform ArmyActionPrefab;
    /// <summary>
    /// Actions shown in the table on the last refresh, rebuilt from scratch every time.
    /// </summary>
    private List<ArmyAction> availableActions = new List<ArmyAction>();
    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    private IDatabase<ArmyAction> armyActionDatabase;
    /// <summary>
    /// Snapshot of every ArmyAction in the database, taken in OnLoadGame. Every handler below
    /// assumes it is non-null between load and unload.
    /// </summary>
    private List<ArmyAction> allArmyActions;
    private AgeTransform.RefreshTableItem<ArmyAction> registerArmyActionDelegate;
    /// <summary>
    /// Reused scratch lists, cleared for each action, so that refreshing does not allocate per
    /// action.
    /// </summary>
    private List<StaticString> failures = new List<StaticString>();
    private List<IGameEntity> armyActionTargets = new List<IGameEntity>();
    private Army army;
    private DepartmentOfTheTreasury departmentOfTheTreasury;
    private ISeasonService seasonService;

    // Methods
    public void RefreshActions()
    {
        this.availableActions.Clear();
        if (this.Army == null)
        {
            return;
        }
        for (int i = 0; i < this.allArmyActions.Count; i++)
        {
            // Each action is asked in one of three ways. Target-selection actions first fill
            // armyActionTargets and are checked against them. Unit-selection actions are checked
            // against UnitListPanel's selection. All others get no extra arguments.
            bool canExecute = false;
            this.failures.Clear();
            if (this.allArmyActions[i] is IArmyActionWithTargetSelection)
            {
                this.armyActionTargets.Clear();
                (this.allArmyActions[i] as IArmyActionWithTargetSelection).FillTargets(this.Army, this.armyActionTargets, ref this.failures);
                canExecute = this.allArmyActions[i].CanExecute(this.Army, ref this.failures, new object[] { this.armyActionTargets });
            }
            else if (this.allArmyActions[i] is IArmyActionWithUnitSelection)
            {
                canExecute = this.allArmyActions[i].CanExecute(this.Army, ref this.failures, new object[] { this.UnitListPanel.SelectUnits });
            }
            else
            {
                canExecute = this.allArmyActions[i].CanExecute(this.Army, ref this.failures, new object[0]);
            }
            if (!canExecute)
            {
                // An action that cannot run is still listed unless its failures include
                // ArmyAction.Hidden. An action that fails only for another reason stays in the
                // table.
                if (this.failures.Contains(ArmyAction.Hidden))
                {
                    continue;
                }
                this.availableActions.Add(this.allArmyActions[i]);
                continue;
            }
            this.availableActions.Add(this.allArmyActions[i]);
        }
        // Children are reserved before the refresh so the table holds one button per listed
        // action; each is then bound through RegisterArmyAction.
        this.ActionsTable.ReserveChildren(this.availableActions.Count, this.ArmyActionPrefab, "Action");
        this.ActionsTable.RefreshChildrenIList<ArmyAction>(this.availableActions, this.registerArmyActionDelegate, true, true);
    }

    public void Bind(Army army)
    {
        // An army without an empire is ignored completely: no army is stored and no handlers are
        // attached.
        if (army.Empire == null)
        {
            return;
        }
        this.Army = army;
        // Setting the properties attaches the army and treasury handlers, so further changes
        // refresh the action list.
        this.DepartmentOfTheTreasury = this.Army.Empire.GetAgency<DepartmentOfTheTreasury>();
        IEventService eventService = Services.GetService<IEventService>();
        if (eventService != null)
        {
            eventService.EventRaise += new EventHandler<EventRaiseEventArgs>(this.EventService_EventRaise);
        }
        // Fills the table immediately, without waiting for a change event.
        this.RefreshActions();
    }

    public void Unbind()
    {
        this.failures.Clear();
        this.availableActions.Clear();
        // Each button is unbound before the army is cleared, so no button keeps a reference to it.
        for (int i = 0; i < this.ActionsTable.GetChildren().Count; i++)
        {
            this.ActionsTable.GetChildren()[i].GetComponent<ArmyActionButton>().Unbind();
        }
        IEventService eventService = Services.GetService<IEventService>();
        if (eventService != null)
        {
            eventService.EventRaise -= new EventHandler<EventRaiseEventArgs>(this.EventService_EventRaise);
        }
        // Assigning null through the properties detaches every army and treasury handler attached
        // by Bind.
        this.DepartmentOfTheTreasury = null;
        this.Army = null;
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // Hiding always drops the binding, and with it every subscription.
        this.Unbind();
        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
        this.armyActionDatabase = Databases.GetDatabase<ArmyAction>(false);
        // A copy of the database values, so clearing it on unload leaves the database untouched.
        this.allArmyActions = new List<ArmyAction>(this.armyActionDatabase.GetValues());
        // Assigning through the property subscribes to season changes.
        this.SeasonService = base.Game.Services.GetService<ISeasonService>();
        // Created once and reused for each table refresh.
        this.registerArmyActionDelegate = new AgeTransform.RefreshTableItem<ArmyAction>(this.RegisterArmyAction);
    }

    protected override void OnUnload()
    {
        this.ActionsTable.DestroyAllChildren();
        base.OnUnload();
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.registerArmyActionDelegate = null;
        // Setting it to null detaches the season handler.
        this.SeasonService = null;
        for (int i = 0; i < this.ActionsTable.GetChildren().Count; i++)
        {
            this.ActionsTable.GetChildren()[i].GetComponent<ArmyActionButton>().Unbind();
        }
        this.allArmyActions.Clear();
        this.allArmyActions = null;
        this.armyActionDatabase = null;
        this.playerControllerRepositoryService = null;
        base.OnUnloadGame(game);
    }

    private void Army_Refreshed(object sender)
    {
        if (base.IsVisible)
        {
            this.RefreshActions();
        }
    }

    private void Army_EncounterChange(object sender, EventArgs e)
    {
        if (base.IsVisible)
        {
            this.RefreshActions();
        }
    }

    private void Army_StandardUnitCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        if (base.IsVisible)
        {
            this.RefreshActions();
        }
    }

    private void Army_WorldPositionChange(object sender, ArmyWorldPositionChangeEventArgs e)
    {
        if (base.IsVisible)
        {
            this.RefreshActions();
        }
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        // Only BankAccount changes matter here, and only when at least one action depends on the
        // treasury for this army.
        if (base.IsVisible && (e.ResourcePropertyName == SimulationProperties.BankAccount))
        {
            for (int i = 0; i < this.allArmyActions.Count; i++)
            {
                if (this.allArmyActions[i].IsConcernedByTreasury(this.Army))
                {
                    this.RefreshActions();
                    // One refresh is enough however many actions are concerned, so the loop stops
                    // at the first match.
                    return;
                }
            }
        }
    }

    private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
    {
        if (!base.IsVisible)
        {
            return;
        }
        if (this.Army == null)
        {
            return;
        }
        if (this.Army.Empire == null)
        {
            return;
        }
        for (int i = 0; i < this.allArmyActions.Count; i++)
        {
            // The raised event is handed to each action in turn. The first action that reports it
            // as relevant triggers one refresh.
            if (this.allArmyActions[i].IsConcernedByEvent(e.RaisedEvent, this.Army))
            {
                this.RefreshActions();
                return;
            }
        }
    }

    private void RegisterArmyAction(AgeTransform actionTransform, ArmyAction armyAction, int index)
    {
        // The button gets the player controller service, the army, the action, this panel's
        // transform and object, its row index and the unit list panel for the selection.
        actionTransform.GetComponent<ArmyActionButton>().Bind(this.playerControllerRepositoryService, this.Army, armyAction, base.AgeTransform, base.gameObject, index, this.UnitListPanel);
    }

    private void SeasonService_SeasonChange(object sender, SeasonChangeEventArgs e)
    {
        if (!base.IsVisible)
        {
            return;
        }
        this.RefreshActions();
    }

    // Properties
    public UnitListPanel UnitListPanel { get; set; }

    /// <summary>
    /// The setter swaps four army event subscriptions from the old army to the new one. Every one
    /// of them leads to RefreshActions while the panel is visible.
    /// </summary>
    public Army Army
    {
        get
        {
            return this.army;
        }
        private set
        {
            if (this.army != null)
            {
                this.army.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Army_Refreshed);
                this.army.EncounterChange -= new EventHandler<EventArgs>(this.Army_EncounterChange);
                this.army.StandardUnitCollectionChange -= new CollectionChangeEventHandler(this.Army_StandardUnitCollectionChange);
                this.army.WorldPositionChange -= new EventHandler<ArmyWorldPositionChangeEventArgs>(this.Army_WorldPositionChange);
            }
            this.army = value;
            if (this.army != null)
            {
                this.army.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Army_Refreshed);
                this.army.EncounterChange += new EventHandler<EventArgs>(this.Army_EncounterChange);
                this.army.StandardUnitCollectionChange += new CollectionChangeEventHandler(this.Army_StandardUnitCollectionChange);
                this.army.WorldPositionChange += new EventHandler<ArmyWorldPositionChangeEventArgs>(this.Army_WorldPositionChange);
            }
        }
    }

    /// <summary>
    /// Subscribes to resource changes on the bound empire's treasury; set from Bind and cleared in
    /// Unbind.
    /// </summary>
    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get
        {
            return this.departmentOfTheTreasury;
        }
        set
        {
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange -= new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
            }
            this.departmentOfTheTreasury = value;
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange += new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
            }
        }
    }

    /// <summary>
    /// Subscribes to season changes for the panel's loaded lifetime; set in OnLoadGame and cleared
    /// in OnUnloadGame.
    /// </summary>
    [Service]
    private ISeasonService SeasonService
    {
        get
        {
            return this.seasonService;
        }
        set
        {
            if (this.seasonService != null)
            {
                this.seasonService.SeasonChange -= new EventHandler<SeasonChangeEventArgs>(this.SeasonService_SeasonChange);
            }
            this.seasonService = value;
            if (this.seasonService != null)
            {
                this.seasonService.SeasonChange += new EventHandler<SeasonChangeEventArgs>(this.SeasonService_SeasonChange);
            }
        }
    }
}
