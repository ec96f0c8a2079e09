/*
 * Builds one button for each distinct unit body among the player's contenders, keeping a body only
 * if its first battle action is a user action and at least one eligible unit with that body is on
 * the field. Clicking a button posts an order to play that action. Bind subscribes to the
 * encounter's round-update and action-state events, and the handlers and OnShow rebuild the table
 * through RefreshContent. RefreshContent fills rows through SetupUnitAction and then
 * UpdateActions. A clicked action's name is kept in a waiting list so its button reads Selected
 * until the encounter reports a state change for it. The table stays dimmed and disabled until the
 * first round update sets Synchronized.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleActionsPanel : GuiPanel
{
    public bool Synchronized { get; set; }
    public Encounter Encounter { get; private set; }
    public List<Contender> PlayerContenders { get; private set; }
    public BattleStrategyPanel BattleStrategyPanel;
    public AgeTransform BattleActionsTable;
    public Transform BattleActionGroupPrefab;

    /// <summary>
    /// Names of actions whose orders were posted but whose state change has not yet arrived; a name
    /// here makes its button show Selected. Bind creates the list and Unbind sets it to null, so it
    /// is null whenever no encounter is bound. OnActionCB adds names without checking for
    /// duplicates, and the RemoveAll in the state handler drops every copy.
    /// </summary>
    public List<StaticString> BattleActionsWaitingForBattleActionStateChange;

    /// <summary>
    /// Panel width taken from the layout in OnLoad; RefreshContent never makes the panel narrower
    /// than this, and OnApplyHighDefinition rescales it.
    /// </summary>
    private float minWidth;

    /// <summary>
    /// Created in OnLoadGame and cleared in OnUnloadGame; RefreshChildrenIList calls it for each
    /// row, so RefreshContent depends on OnLoadGame having run.
    /// </summary>
    private AgeTransform.RefreshTableItem<UnitActionInfo> setupUnitActionDelegate;

    /// <summary>
    /// Unbinding the previous encounter first keeps its handlers from staying subscribed alongside
    /// the new ones. Synchronized and the waiting list are reset before the first refresh.
    /// </summary>
    public void Bind(Encounter encounter, List<Contender> playerContenders)
    {
        if (this.Encounter != null)
        {
            Unbind();
        }
        this.Encounter = encounter;
        this.PlayerContenders = playerContenders;
        this.Encounter.RoundUpdate += new EventHandler<RoundUpdateEventArgs>(Encounter_RoundUpdate);
        this.Encounter.BattleActionStateChange += new EventHandler<BattleActionStateChangeEventArgs>(Encounter_BattleActionStateChange);

        this.Synchronized = false;
        this.BattleActionsWaitingForBattleActionStateChange = new List<StaticString>();

        this.RefreshContent();
    }
    /// <summary>
    /// Everything sits under the null check, so a second call, such as OnHide after an explicit
    /// Unbind, does nothing.
    /// </summary>
    public void Unbind()
    {
        if (this.Encounter != null)
        {
            this.Encounter.RoundUpdate -= new EventHandler<RoundUpdateEventArgs>(Encounter_RoundUpdate);
            this.Encounter.BattleActionStateChange -= new EventHandler<BattleActionStateChangeEventArgs>(Encounter_BattleActionStateChange);
            this.PlayerContenders = null;
            this.Encounter = null;

            this.BattleActionsWaitingForBattleActionStateChange.Clear();
            this.BattleActionsWaitingForBattleActionStateChange = null;
        }
    }
    /// <summary>
    /// Returns with the table untouched while no contenders are bound.
    /// </summary>
    public override void RefreshContent()
    {
        if (this.PlayerContenders == null)
        {
            return;
        }

        // Get useful databases.
        IDatabase<UnitBodyDefinition> unitBodyDefinitionDatabase = Databases.GetDatabase<UnitBodyDefinition>(false);
        IDatabase<BattleAction> battleActionDatabase = Databases.GetDatabase<BattleAction>(false);

        // Prepare list of actions.
        List<UnitActionInfo> unitActionsInfo = new List<UnitActionInfo>();
        for (int index = 0; index < this.PlayerContenders.Count; index++)
        {
            Contender playerContender = this.PlayerContenders[index];
            foreach (Unit unit in playerContender.Garrison.Units)
            {
                // Check if the action isn't already present.
                XmlNamedReference unitBodyDefinitionReference = unit.UnitDesign.UnitBodyDefinitionReference;
                // A body is listed once even when several contenders field it. A body that failed
                // a later check is not in the list, so the next unit with that body is tested
                // again.
                if (unitActionsInfo.Count((UnitActionInfo action) => { return action.UnitBodyDefinition.Name == unitBodyDefinitionReference.Name; }) > 0)
                {
                    continue;
                }

                // Check if the unit has body with an action.
                UnitBodyDefinition unitBodyDefinition;
                if (!unitBodyDefinitionDatabase.TryGetValue(unit.UnitDesign.UnitBodyDefinitionReference, out unitBodyDefinition))
                {
                    continue;
                }
                if (unitBodyDefinition.UnitBodyBattleParameters == null || unitBodyDefinition.UnitBodyBattleParameters.BattleActionUserReferences == null || unitBodyDefinition.UnitBodyBattleParameters.BattleActionUserReferences.Length == 0)
                {
                    continue;
                }

                // Get the battle action of the body.
                BattleAction battleAction;
                // Only the first entry of BattleActionUserReferences is considered; any later
                // references get no button.
                if (!battleActionDatabase.TryGetValue(unitBodyDefinition.UnitBodyBattleParameters.BattleActionUserReferences[0], out battleAction))
                {
                    continue;
                }

                // Check if the unit is present in the battle.
                int count = (from unitIterator in playerContender.EncounterUnits
                             where
                                unitIterator.WorldPosition.IsValid &&
                                (0.0f < unitIterator.Unit.GetPropertyValue(SimulationProperties.Health) || battleAction.CanBeAppliedByDeadUnit) &&
                                unitIterator.Unit.UnitDesign.UnitBodyDefinition.Name == unitBodyDefinition.Name
                             select unitIterator).Count();
                // Counts units of this body that have a valid world position and are alive, or are
                // dead when the action allows dead users. If all such units have 0 health and
                // CanBeAppliedByDeadUnit is false, the count is 0 and no button is made.
                if (count == 0)
                {
                    continue;
                }

                // Check if the action is a user battle action.
                BattleActionUser battleActionUser = battleAction as BattleActionUser;
                // A body whose action is not a user action gets no button; the scan goes on.
                if (battleActionUser == null)
                {
                    continue;
                }

                // Create data.
                var contenders = from contender in this.PlayerContenders
                                 where contender.Group == playerContender.Group
                                 select contender;
                // The contenders value is a deferred query over the current PlayerContenders list
                // filtered to this contender's Group. It is re-evaluated each time the button
                // enumerates it, so one button acts for all allied contenders in that group.
                unitActionsInfo.Add(new UnitActionInfo(contenders, unitBodyDefinition, battleActionUser));
            }
        }

        // Refresh UI.
        this.BattleActionsTable.ReserveChildren(unitActionsInfo.Count, BattleActionGroupPrefab, "BattleActionGroup");
        this.BattleActionsTable.RefreshChildrenIList<UnitActionInfo>(unitActionsInfo, this.setupUnitActionDelegate, true, false);

        // Reapplies the Selected or None state from the waiting list to the visible rows after
        // setup.
        this.UpdateActions();

        int visibleCount = this.BattleActionsTable.ComputeVisibleChildren();
        // Width is both side insets plus the visible children and the gaps between them. For
        // example, X = 10, child width 80, 3 visible and spacing 5 give 20 + 240 + 10 = 270.
        float width = 2f * this.BattleActionsTable.X;
        if (visibleCount > 0)
        {
            width += this.BattleActionsTable.GetChildren()[0].Width * (float)visibleCount;
            width += (float)(visibleCount - 1) * this.BattleActionsTable.HorizontalSpacing;
        }
        // Reserved children past the visible count, left over from a longer earlier list, are
        // hidden.
        for (int index = 0; index < this.BattleActionsTable.GetChildren().Count; ++index)
        {
            this.BattleActionsTable.GetChildren()[index].Visible = index < visibleCount;
        }
        base.AgeTransform.Width = (double)width <= (double)this.minWidth ? this.minWidth : width;

        AgeTransform ageTransform = this.BattleStrategyPanel.GetComponent<AgeTransform>();
        // Places this panel just to the right of the strategy panel, separated by this panel's
        // bottom margin, so the strategy panel's width must already be current.
        base.AgeTransform.PixelOffsetLeft = ageTransform.PixelOffsetLeft + ageTransform.Width + base.AgeTransform.PixelMarginBottom;
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // Unbinding before the base hide stops encounter events from refreshing a hidden panel.
        this.Unbind();
        yield return (object)base.OnHide(instant);
    }

    protected override IEnumerator OnLoad()
    {
        yield return (object)base.OnLoad();
        // Read after the base load so the width is the one the layout set.
        this.minWidth = base.AgeTransform.Width;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return (object)base.OnLoadGame();
        this.setupUnitActionDelegate = new AgeTransform.RefreshTableItem<UnitActionInfo>(this.SetupUnitAction);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return (object)base.OnShow(parameters);
        if (!this.Synchronized)
        {
            // Until the first round update, the buttons are shown faint and ignore input.
            this.BattleActionsTable.Alpha = 0.2f;
            this.BattleActionsTable.Enable = false;
        }

        for (int index = 0; index < this.BattleActionsTable.GetChildren().Count; ++index)
        {
            AgeTransform child = this.BattleActionsTable.GetChildren()[index];
            // Only rows that are already shown restart their fade-in and reset; hidden leftovers
            // are skipped.
            if (child.Alpha > 0f)
            {
                child.GetComponent<AgeModifierAlpha>().StartAnimation();
                child.GetComponent<BattleActionGroup>().Reset();
            }
        }
        this.RefreshContent();
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.setupUnitActionDelegate = null;
        this.BattleActionsTable.DestroyAllChildren();
        base.OnUnloadGame(game);
    }

    /// <summary>
    /// Updates the visible button whose action name matches the event. The waiting list is checked
    /// before the RemoveAll below, so a button that was waiting is marked Selected on this event.
    /// Once its name is removed, later UpdateActions calls mark it None.
    /// </summary>
    private void Encounter_BattleActionStateChange(object sender, BattleActionStateChangeEventArgs e)
    {
        List<AgeTransform> children = BattleActionsTable.GetChildren();
        for (int index = 0; index < children.Count; index++)
        {
            AgeTransform child = children[index];
            if (child.Alpha > 0f)
            {
                BattleActionGroup battleActionGroup = child.GetComponent<BattleActionGroup>();
                if (battleActionGroup.BattleActionUser.Name == e.BattleActionName)
                {
                    if (BattleActionsWaitingForBattleActionStateChange.Contains(battleActionGroup.BattleActionUser.Name))
                    {
                        battleActionGroup.UpdateActionState(child, BattleAction.State.Selected);
                    }
                    else
                    {
                        battleActionGroup.UpdateActionState(child, BattleAction.State.None);
                    }
                }
            }
        }

        // Remove the battle action waiting for its state change.
        BattleActionsWaitingForBattleActionStateChange.RemoveAll(delegate(StaticString match)
        {
            return match == e.BattleActionName;
        });
    }

    private void Encounter_RoundUpdate(object sender, RoundUpdateEventArgs e)
    {
        // The first round update unlocks the table; every round then rebuilds the list, since unit
        // health and positions may have changed.
        if (!Synchronized)
        {
            this.Synchronized = true;
            this.BattleActionsTable.Alpha = 1f;
            this.BattleActionsTable.Enable = true;
        }
        this.RefreshContent();
    }

    private void OnApplyHighDefinition(float scale)
    {
        // Rescales the width floor; for example, scale 1.5 turns 200 into 300.
        this.minWidth = UnityEngine.Mathf.Round(scale * this.minWidth);
    }

    private void UpdateActions()
    {
        if (BattleActionsWaitingForBattleActionStateChange == null)
        {
            // Null only while unbound, when there is nothing to update.
            return;
        }

        // For each child.
        List<AgeTransform> children = BattleActionsTable.GetChildren();
        for (int index = 0; index < children.Count; index++)
        {
            AgeTransform child = children[index];
            if (child.Alpha > 0f)
            {
                BattleActionGroup battleActionGroup = child.GetComponent<BattleActionGroup>();
                if (battleActionGroup == null)
                {
                    // Leaves the whole method, so visible rows after the first one without a
                    // BattleActionGroup keep their previous state.
                    return;
                }

                // Update state.
                if (BattleActionsWaitingForBattleActionStateChange.Contains(battleActionGroup.BattleActionUser.Name))
                {
                    battleActionGroup.UpdateActionState(child, BattleAction.State.Selected);
                }
                else
                {
                    battleActionGroup.UpdateActionState(child, BattleAction.State.None);
                }
            }
        }
    }

    /// <summary>
    /// Reads the BattleActionGroup that the clicked button carries as its activation data.
    /// </summary>
    private void OnActionCB(GameObject obj)
    {
        // Get datas.
        BattleActionGroup actionGroup = obj.GetComponent<AgeControlButton>().OnActivateDataObject as BattleActionGroup;
        if (actionGroup.BattleActionUser == null)
        {
            return;
        }

        // Get contenders able to use the battle action.
        IEnumerable<Contender> contenders = from contender in actionGroup.Contenders
                                            where
                                                contender.EncounterUnits.Exists(delegate(EncounterUnit unit)
                                                {
                                                    // Keeps contenders that have at least one encounter
                                                    // unit whose design provides an action with this
                                                    // name.
                                                    return ((IBattleActionProvider)unit.Unit.UnitDesign).BattleActionName != null && ((IBattleActionProvider)unit.Unit.UnitDesign).BattleActionName.Name == actionGroup.BattleActionUser.Name;
                                                })
                                            select contender;

        // Post OrderPlayBattleAction.
        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepository;
        playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // Posts one OrderPlayBattleAction for each qualifying contender through the active player
        // controller.
        foreach (Contender contender in contenders)
        {
            OrderPlayBattleAction order = new OrderPlayBattleAction(this.Encounter.GUID, contender.GUID, actionGroup.BattleActionUser, actionGroup.UnitBodyDefinition);
            playerControllerRepository.ActivePlayerController.PostOrder(order);
        }

        // Remember the name of battle action until its state is updated.
        if (contenders.Count() > 0)
        {
            // Reached only when at least one order was posted. The name stays in the list until
            // the encounter reports a state change for it, and the clicked row is marked Selected
            // right away.
            this.BattleActionsWaitingForBattleActionStateChange.Add(actionGroup.BattleActionUser.Name);
            List<AgeTransform> children = BattleActionsTable.GetChildren();
            for (int index = 0; index < children.Count; index++)
            {
                AgeTransform child = children[index];
                BattleActionGroup battleActionGroup = child.GetComponent<BattleActionGroup>();
                if (battleActionGroup != null && battleActionGroup == actionGroup)
                {
                    actionGroup.UpdateActionState(child, BattleAction.State.Selected);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Staggers the fade-in so each row starts 0.1 s after the previous one, following the panel's
    /// own fade. With a duration of 0.3, row 2 starts after 0.5 s. The Selected check reads the
    /// action already held by the reused item, before SetupAction installs the reference's action.
    /// </summary>
    private void SetupUnitAction(AgeTransform tableitem, UnitActionInfo reference, int index)
    {
        // Setup modifier.
        tableitem.GetComponent<AgeModifierAlpha>().StartDelay = (base.GetComponent<AgeModifierAlpha>().Duration + 0.1f * (float)index);

        // Setup group action.
        BattleActionGroup battleActionGroup = tableitem.GetComponent<BattleActionGroup>();
        BattleAction.State state = BattleAction.State.None;
        if (battleActionGroup != null && battleActionGroup.BattleActionUser != null && this.BattleActionsWaitingForBattleActionStateChange.Contains(battleActionGroup.BattleActionUser.Name))
        {
            state = BattleAction.State.Selected;
        }
        battleActionGroup.SetupAction(tableitem, reference.Contenders, reference.UnitBodyDefinition, reference.BattleAction, base.gameObject, state);
    }

    /// <summary>
    /// One table row: the body, its user action and the deferred query of the contenders in the
    /// group that can order it.
    /// </summary>
    public struct UnitActionInfo
    {
        public IEnumerable<Contender> Contenders;
        public UnitBodyDefinition UnitBodyDefinition;
        public BattleActionUser BattleAction;

        public UnitActionInfo(IEnumerable<Contender> contenders, UnitBodyDefinition unitBodyDefinition, BattleActionUser battleActionUser)
        {
            this.Contenders = contenders;
            this.UnitBodyDefinition = unitBodyDefinition;
            this.BattleAction = battleActionUser;
        }
    }
}
