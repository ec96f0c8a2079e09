/*
 * Hosts the battle interface and switches between its deployment, targeting and resolution views
 * as the bound encounter changes state. Bind reads the encounter at index 0 and a world encounter
 * at index 2 and keeps the player's contenders. While no game exists, Bind defers itself through
 * BindAsync. The Encounter setter keeps the state, contender-collection and contender-state events
 * attached to the current encounter only. Each of those events feeds RefreshContent, which picks a
 * view that shows, initialises and hides the sub-panels; an ended battle is handed to ParentObject
 * instead. Two unit cards, one per side, are created on load. Showing locks end turn and hides map
 * labels; hiding undoes both and unbinds.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
using Cyrotor.Unity.Audio;

public class MetaPanelBattle : MetaPanel
{
    public Encounter Encounter
    {
        get
        {
            return encounter;
        }
        private set
        {
            if (encounter != null)
            {
                encounter.ContenderStateChange -= Encounter_ContenderStateChange;
                encounter.ContenderCollectionChange -= Encounter_ContenderCollectionChange;
                encounter.EncounterStateChange -= Encounter_EncounterStateChange;
            }

            encounter = value;

            if (encounter != null)
            {
                encounter.EncounterStateChange += Encounter_EncounterStateChange;
                encounter.ContenderCollectionChange += Encounter_ContenderCollectionChange;
                encounter.ContenderStateChange += Encounter_ContenderStateChange;
            }
        }
    }

    public List<Contender> PlayerContenders { get; private set; }

    private WorldEncounter WorldEncounter { get; set; }

    public override void Bind(params object[] parameters)
    {
        // The base bind runs on every call, even when the method returns early below.
        base.Bind(parameters);

        var encounter = parameters.Length > 0 ? parameters[0] as Encounter : null;
        if (this.Encounter != null)
        {
            // Rebinding the same encounter does nothing. A different encounter first fully unbinds
            // the old one, which hides all sub-panels instantly.
            if (encounter == this.Encounter)
            {
                return;
            }

            Unbind();
        }

        if (parameters.Length == 0)
        {
            return;
        }

        if (encounter == null)
        {
            return;
        }

        // Before a game exists the bind is deferred: BindAsync waits for Game and replays Bind
        // with the latest stored encounter and world encounter. Only one deferred bind runs at a time.
        if (Game == null)
        {
            bindingEncounter = encounter;
            bindingWorldEncounter = parameters.Length > 2 ? parameters[2] as WorldEncounter : null;
            if (binding == null)
            {
                binding = UnityCoroutine.StartCoroutine(this, BindAsync());
                // If the returned coroutine already reports finished, the handle is cleared so a
                // later deferred bind can start a new one.
                if (binding.IsFinished)
                {
                    binding = null;
                }
            }
            return;
        }

        // From here on, the service set in OnLoadGame is needed. The encounter's events are
        // attached through the setter even if no player contender is found below.
        this.Encounter = encounter;

        this.PlayerContenders = new List<Contender>();
        if (playerControllerRepositoryService.ActivePlayerController != null)
        {
            foreach (var contender in encounter.Contenders)
            {
                if (contender.Empire == playerControllerRepositoryService.ActivePlayerController.Empire)
                {
                    PlayerContenders.Add(contender);
                }
            }
        }

        // With no contender for the active player, the state message panel is not bound and
        // WorldEncounter keeps its previous value.
        if (PlayerContenders.Count == 0)
        {
            return;
        }

        this.BattleStateMessagePanel.Bind(this.Encounter);

        // Index 2 carries the world encounter that is later handed to the units queue panel; index
        // 1 is not read here.
        if (parameters.Length > 2)
        {
            this.WorldEncounter = parameters[2] as WorldEncounter;
        }
    }

    public override AgeTransform GetTooltipAnchor()
    {
        return TooltipAnchor;
    }

    public override AgeTooltipAnchorMode GetTooltipAnchorMode()
    {
        return (AgeTooltipAnchorMode)12;
    }

    public override bool HandleCancelRequest()
    {
        // Only the deployment panel takes part, and it always reports the request handled;
        // otherwise the request passes on.
        if (this.BattleDeploymentPanel.IsVisible)
        {
            return this.BattleDeploymentPanel.HandleCancelRequest();
        }

        return false;
    }

    public override void Unbind()
    {
        if (this.Encounter != null)
        {
            // HideAllPanels runs before the setter clears the encounter, so the sub-panels are
            // unbound while it is still set.
            this.HideAllPanels(true);
            this.Encounter = null;
        }

        base.Unbind();
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        if (this.Encounter != null)
        {

            // BattleIsPending and any other unlisted state fall to default and hide the sub-panels
            // with animation. Within Deployment or BattleIsInProgress, a failed sub-phase check
            // leaves the current view as it is.
            switch (this.Encounter.EncounterState)
            {
                case EncounterState.Deployment:
                    if (this.Encounter.IsInDeploymentPhase())
                    {
                        this.ShowDeploymentView();
                    }
                    break;

                case EncounterState.BattleIsInProgress:
                    if (this.Encounter.IsInTargetingPhase())
                    {
                        this.ShowTargetingView();
                    }
                    else if (this.Encounter.IsInResolutionPhaseStart())
                    {
                        this.ShowResolutionView();
                    }
                    break;
                default:
                    this.HideAllPanels();
                    break;
            }
        }
    }

    public void SelectBattleUnit(WorldBattleUnit worldBattleUnit)
    {
        // The side is decided by comparing the unit's garrison empire with the active player's
        // empire. A different unit replaces the card on that side and is highlighted in the queue;
        // selecting the same unit again changes nothing.
        Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        if (worldBattleUnit.Unit.Garrison.Empire == empire)
        {
            if (this.myBattleUnitCard.WorldBattleUnit != worldBattleUnit)
            {
                this.InstantHideUnitCard(this.myBattleUnitCard);
                this.ShowUnitCard(this.myBattleUnitCard, worldBattleUnit);

                this.BattleUnitsQueuePanel.ToggleMyBattleUnit(worldBattleUnit, true);
            }
        }
        else
        {
            if (this.theirBattleUnitCard.WorldBattleUnit != worldBattleUnit)
            {
                this.InstantHideUnitCard(this.theirBattleUnitCard);
                this.ShowUnitCard(this.theirBattleUnitCard, worldBattleUnit);

                this.BattleUnitsQueuePanel.ToggleTheirBattleUnit(worldBattleUnit, true);
            }
        }
    }

    public void UnselectBattleUnit(WorldBattleUnit worldBattleUnit)
    {
        Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        if (worldBattleUnit.Unit.Garrison.Empire == empire)
        {
            if (this.myBattleUnitCard.WorldBattleUnit == worldBattleUnit)
            {
                this.InstantHideUnitCard(this.myBattleUnitCard);
            }

            // The queue highlight is cleared even when the card on that side shows another unit.
            this.BattleUnitsQueuePanel.ToggleMyBattleUnit(worldBattleUnit, false);
        }
        else
        {
            if (this.theirBattleUnitCard.WorldBattleUnit == worldBattleUnit)
            {
                this.InstantHideUnitCard(this.theirBattleUnitCard);
            }

            this.BattleUnitsQueuePanel.ToggleTheirBattleUnit(worldBattleUnit, false);
        }
    }

    public void ShowBattleUnitCard(WorldBattleUnit worldBattleUnit)
    {
        // Uses the same side choice as SelectBattleUnit but changes only the card; the queue is
        // left alone.
        Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        if (worldBattleUnit.Unit.Garrison.Empire == empire)
        {
            if (this.myBattleUnitCard.WorldBattleUnit != worldBattleUnit)
            {
                this.InstantHideUnitCard(this.myBattleUnitCard);
                this.ShowUnitCard(this.myBattleUnitCard, worldBattleUnit);
            }
        }
        else
        {
            if (this.theirBattleUnitCard.WorldBattleUnit != worldBattleUnit)
            {
                this.InstantHideUnitCard(this.theirBattleUnitCard);
                this.ShowUnitCard(this.theirBattleUnitCard, worldBattleUnit);
            }
        }
    }

    public void HideBattleUnitCard(WorldBattleUnit worldBattleUnit)
    {
        Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        if (worldBattleUnit.Unit.Garrison.Empire == empire)
        {
            if (this.myBattleUnitCard.WorldBattleUnit == worldBattleUnit)
            {
                this.InstantHideUnitCard(this.myBattleUnitCard);
            }
        }
        else
        {
            if (this.theirBattleUnitCard.WorldBattleUnit == worldBattleUnit)
            {
                this.InstantHideUnitCard(this.theirBattleUnitCard);
            }
        }
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // Releases the end-turn lock set in OnShow before the sub-panels hide.
        base.GuiService.GetGuiPanel<EndTurnPanel>().UserBattleLock = false;

        this.BattleStateMessagePanel.Hide(instant);
        this.BattleDeploymentPanel.Hide(instant);
        this.BattleTargetingPanel.Hide(instant);
        this.BattleUnitsQueuePanel.Hide(instant);
        this.BattleResolutionPanel.Hide(instant);
        this.myBattleUnitCard.Hide(instant);
        this.theirBattleUnitCard.Hide(instant);

        // Restores the empire banner that OnShow hid, passing the Full parameter.
        base.GuiService.Show(typeof(EmpireBannerPanel), new object[] { EmpireBannerPanel.Full });

        this.Unbind();

        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        this.BattleStateMessagePanel.Load();
        this.BattleDeploymentPanel.Load();
        this.BattleTargetingPanel.Load();
        this.BattleUnitsQueuePanel.Load();
        this.BattleResolutionPanel.Load();

        // Both cards come from one prefab, one under each anchor. They are fetched and loaded only
        // if both instances exist.
        AgeTransform myBattleUnitCardTransform = this.MyBattleUnitCardAnchor.InstanciateChild(this.BattleUnitCardPrefab, "BattleUnitCard");
        AgeTransform theirBattleUnitCardTransform = this.TheirBattleUnitCardAnchor.InstanciateChild(this.BattleUnitCardPrefab, "BattleUnitCard");

        if (myBattleUnitCardTransform != null && theirBattleUnitCardTransform != null)
        {
            myBattleUnitCard = myBattleUnitCardTransform.GetComponent<BattleUnitCard>();
            theirBattleUnitCard = theirBattleUnitCardTransform.GetComponent<BattleUnitCard>();

            myBattleUnitCard.Load();
            theirBattleUnitCard.Load();
            // Only the enemy card is switched to the right side.
            theirBattleUnitCard.SetRightSide();

            myBattleUnitCard.Hide(true);
            theirBattleUnitCard.Hide(true);
        }
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        var gameService = Services.GetService<IGameService>();
        // Bind and the unit-card methods read this service, so they depend on a game having been
        // loaded.
        this.playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        this.GuiService.Show(typeof(CurrentQuestPanel));

        GuiService.Hide(typeof(CityLabelLayerPanel));
        GuiService.Hide(typeof(VillageLabelLayerPanel));
        GuiService.Hide(typeof(ArmyLabelLayerPanel));
        GuiService.Hide(typeof(CurrentQuestPanel));
        GuiService.Hide(typeof(EmpireBannerPanel));

        // Clears any selected map region while the battle view is up.
        WorldCursor.SelectedRegion = null;

        // Locks end turn while the battle view is shown; OnHide releases the lock.
        this.GuiService.GetGuiPanel<EndTurnPanel>().UserBattleLock = true;

        this.RefreshContent();
    }

    protected override void OnUnload()
    {
        // Unbinds first so the sub-panels are hidden and unbound before they are unloaded.
        this.Unbind();

        this.BattleDeploymentPanel.Unload();
        this.BattleTargetingPanel.Unload();
        this.BattleUnitsQueuePanel.Unload();
        this.BattleResolutionPanel.Unload();
        this.BattleStateMessagePanel.Unload();

        this.myBattleUnitCard.Unload();
        this.theirBattleUnitCard.Unload();

        base.OnUnload();
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.Unbind();

        // Dropped along with the game it was taken from.
        this.playerControllerRepositoryService = null;

        base.OnUnloadGame(game);
    }

    private IEnumerator BindAsync()
    {
        // Polls once per frame until a game exists.
        while (Game == null)
        {
            yield return null;
        }

        // Cleared before replaying, so the replayed Bind can start a new coroutine if it has to
        // defer again.
        binding = null;

        if (bindingEncounter != null)
        {
            // Replays with the layout Bind expects: encounter at index 0, nothing at 1, world
            // encounter at 2. Only the latest stored pair is used.
            Bind(bindingEncounter, null, bindingWorldEncounter);
            bindingEncounter = null;
            bindingWorldEncounter = null;
        }
    }

    private void Encounter_ContenderCollectionChange(object sender, ContenderCollectionChangeEventArgs e)
    {
        // Rebuilds the list as a new object from the encounter's contenders, keeping only the
        // active player's. Sub-panels initialised earlier still hold the list they were given.
        this.PlayerContenders = new List<Contender>(e.Encounter.Contenders);
        this.PlayerContenders.RemoveAll(delegate(Contender match)
        {
            return match.Empire != playerControllerRepositoryService.ActivePlayerController.Empire;
        });
        RefreshContent();
    }

    private void Encounter_ContenderStateChange(object sender, ContenderStateChangeEventArgs e)
    {
        RefreshContent();
    }

    private void Encounter_EncounterStateChange(object sender, EncounterStateChangeEventArgs e)
    {
        // An ended battle is not refreshed; ParentObject is sent the OnShutdownBattle message
        // instead.
        if (e.EncounterState != EncounterState.BattleHasEnded)
        {
            this.RefreshContent();
        }
        else
        {
            this.ParentObject.SendMessage("OnShutdownBattle");
        }
    }

    private void InstantHideUnitCard(BattleUnitCard battleUnitCard)
    {
        // Only a visible card is hidden and unbound, so calling this on a hidden card does
        // nothing.
        if (battleUnitCard.IsVisible)
        {
            battleUnitCard.Hide(true);
            battleUnitCard.Unbind();
        }
    }

    private void HideAllPanels(bool instant = false)
    {
        // Each visible sub-panel is unbound before it is hidden. The state message panel is not
        // touched here.
        if (this.BattleDeploymentPanel.IsVisible)
        {
            this.BattleDeploymentPanel.Unbind();
            this.BattleDeploymentPanel.Hide(instant);
        }

        if (this.BattleTargetingPanel.IsVisible)
        {
            this.BattleTargetingPanel.Unbind();
            this.BattleTargetingPanel.Hide(instant);
        }

        if (this.BattleResolutionPanel.IsVisible)
        {
            this.BattleResolutionPanel.Unbind();
            this.BattleResolutionPanel.Hide(instant);
        }

        if (this.BattleUnitsQueuePanel.IsVisible)
        {
            this.BattleUnitsQueuePanel.Unbind();
            this.BattleUnitsQueuePanel.Hide(instant);
        }

        if (this.myBattleUnitCard.IsVisible)
        {
            this.myBattleUnitCard.Unbind();
            this.myBattleUnitCard.Hide(instant);
        }

        if (this.theirBattleUnitCard.IsVisible)
        {
            this.theirBattleUnitCard.Unbind();
            this.theirBattleUnitCard.Hide(instant);
        }
    }

    private void ShowDeploymentView()
    {

        this.BattleStateMessagePanel.Show();
        this.BattleStateMessagePanel.RefreshContent();

        // Init and Show run only when the panel is not already visible, so repeated refreshes
        // during deployment just refresh its content.
        if (this.BattleDeploymentPanel.IsVisible == false)
        {
            this.BattleDeploymentPanel.Init(this.Encounter, this.PlayerContenders);
            this.BattleDeploymentPanel.Show();
        }
        this.BattleDeploymentPanel.RefreshContent();

        if (this.BattleTargetingPanel.IsVisible)
        {
            this.BattleTargetingPanel.Unbind();
            this.BattleTargetingPanel.Hide();
        }

        if (this.BattleResolutionPanel.IsVisible)
        {
            this.BattleResolutionPanel.Unbind();
            this.BattleResolutionPanel.Hide();
        }

        if (this.BattleUnitsQueuePanel.IsVisible)
        {
            this.BattleUnitsQueuePanel.Unbind();
            this.BattleUnitsQueuePanel.Hide();
        }

        if (this.myBattleUnitCard.IsVisible)
        {
            this.myBattleUnitCard.Unbind();
            this.myBattleUnitCard.Hide();
        }

        if (this.theirBattleUnitCard.IsVisible)
        {
            this.theirBattleUnitCard.Unbind();
            this.theirBattleUnitCard.Hide();
        }
    }

    private void ShowTargetingView()
    {
        this.BattleStateMessagePanel.Show();
        this.BattleStateMessagePanel.RefreshContent();

        if (this.BattleDeploymentPanel.IsVisible)
        {
            this.BattleDeploymentPanel.Unbind();
            this.BattleDeploymentPanel.Hide();
        }

        if (this.BattleTargetingPanel.IsVisible == false)
        {
            this.BattleTargetingPanel.Init(this.Encounter, this.PlayerContenders);
            this.BattleTargetingPanel.Show();
        }
        this.BattleTargetingPanel.RefreshContent();

        if (this.BattleResolutionPanel.IsVisible)
        {
            this.BattleResolutionPanel.Unbind();
            this.BattleResolutionPanel.Hide();
        }

        // The queue is bound to the world encounter and to this panel. It is editable during
        // targeting, while the resolution view makes it read-only.
        if (this.BattleUnitsQueuePanel.IsVisible == false)
        {
            this.BattleUnitsQueuePanel.Bind(this.WorldEncounter, this);
            this.BattleUnitsQueuePanel.Show();
        }
        this.BattleUnitsQueuePanel.RefreshContent();
        this.BattleUnitsQueuePanel.SetReadOnly(false);
    }

    private void ShowResolutionView()
    {
        this.BattleStateMessagePanel.Show();
        this.BattleStateMessagePanel.RefreshContent();

        if (this.BattleDeploymentPanel.IsVisible)
        {
            this.BattleDeploymentPanel.Unbind();
            this.BattleDeploymentPanel.Hide();
        }

        if (this.BattleTargetingPanel.IsVisible)
        {
            this.BattleTargetingPanel.Unbind();
            this.BattleTargetingPanel.Hide();
        }

        if (this.BattleResolutionPanel.IsVisible == false)
        {
            this.BattleResolutionPanel.Bind(this.Encounter, this.PlayerContenders);
            this.BattleResolutionPanel.Show();
        }
        this.BattleResolutionPanel.RefreshContent();

        if (this.BattleUnitsQueuePanel.IsVisible == false)
        {
            this.BattleUnitsQueuePanel.Bind(this.WorldEncounter, this);
            this.BattleUnitsQueuePanel.Show();
        }
        this.BattleUnitsQueuePanel.RefreshContent();
        this.BattleUnitsQueuePanel.SetReadOnly(true);
    }

    private void ShowUnitCard(BattleUnitCard battleUnitCard, WorldBattleUnit worldBattleUnit)
    {
        // Binds before showing, so the card already has its unit when it appears.
        battleUnitCard.Bind(worldBattleUnit);
        battleUnitCard.Show();
    }

    private void OnDyingWorldBattleUnit(WorldBattleUnit worldBattleUnit)
    {
        // Only the queue is refreshed; the unit cards are left as they are.
        this.BattleUnitsQueuePanel.RefreshContent();
    }

    #region Fields

    public Transform BattleUnitCardPrefab;

    /// <summary>
    /// Receives the OnShutdownBattle message when the bound encounter ends.
    /// </summary>
    public GameObject ParentObject;

    // Components

    public BattleStateMessagePanel BattleStateMessagePanel;

    public BattleDeploymentPanel BattleDeploymentPanel;
    public BattleTargetingPanel BattleTargetingPanel;
    public BattleResolutionPanel BattleResolutionPanel;

    public BattleUnitsQueuePanel BattleUnitsQueuePanel;

    // Battle Unit Cards

    public AgeTransform MyBattleUnitCardAnchor;
    public AgeTransform TheirBattleUnitCardAnchor;

    public AgeTransform TooltipAnchor;

    // Internal members

    private BattleUnitCard myBattleUnitCard;
    private BattleUnitCard theirBattleUnitCard;

    private Encounter encounter;
    /// <summary>
    /// Handle of the pending BindAsync coroutine, or null when no deferred bind is running.
    /// </summary>
    private UnityCoroutine binding;
    /// <summary>
    /// Latest encounter and world encounter stored by a deferred Bind, which BindAsync replays and
    /// then clears.
    /// </summary>
    private Encounter bindingEncounter;
    private WorldEncounter bindingWorldEncounter;

    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    #endregion
}
