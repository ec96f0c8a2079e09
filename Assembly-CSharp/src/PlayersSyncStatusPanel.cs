/*
 * Lists each human player's name and synchronization state in a collapsible table and tints the
 * collapse toggle by the overall game state. It subscribes to the synchronization service at game
 * load and unsubscribes at unload. Each state change rebuilds the player list from the player
 * repository, stores the overall state and refreshes. RefreshContent only draws what the last
 * event stored, so the table stays empty until an event arrives. Collapsing plays the alpha
 * modifier's animation forward or in reverse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;

public class PlayersSyncStatusPanel : GuiCollapsingPanel
{
    public override void RefreshContent()
    {
        // The table is sized to the player count, then each line is filled by
        // RefreshPlayerSyncStatusLine.
        this.PlayerSyncStatusTable.ReserveChildren(players.Count, this.PlayerSyncStatusLinePrefab, "Unit");
        this.PlayerSyncStatusTable.RefreshChildrenIList<PlayerSyncStatus>(players, this.refreshPlayerSyncStatusLineDelegate, true, false);
        // Grey marks Unset and TurnMismatch, green marks Synchronized, red marks checksum or
        // player mismatch, and yellow marks method mismatch; hover colors are brighter versions of
        // the same hues, for example green 0.8 becoming 1.0.
        switch (this.gameSynchronizationState)
        {
            case SynchronizationState.Unset:
            case SynchronizationState.TurnMismatch:
                this.CollapseToggleColorSwitch.NormalColor = this.CollapseToggleColorSwitch.OnColor = new Color(0.3f, 0.3f, 0.3f);
                this.CollapseToggleColorSwitch.HoverColor = this.CollapseToggleColorSwitch.HoverOnColor = new Color(0.5f, 0.5f, 0.5f);
                break;
            case SynchronizationState.Synchronized:
                this.CollapseToggleColorSwitch.NormalColor = this.CollapseToggleColorSwitch.OnColor = new Color(0f, 0.8f, 0f);
                this.CollapseToggleColorSwitch.HoverColor = this.CollapseToggleColorSwitch.HoverOnColor = new Color(0f, 1f, 0f);
                break;
            case SynchronizationState.ChecksumMismatch:
            case SynchronizationState.PlayerMismatch:
                this.CollapseToggleColorSwitch.NormalColor = this.CollapseToggleColorSwitch.OnColor = new Color(0.8f, 0f, 0f);
                this.CollapseToggleColorSwitch.HoverColor = this.CollapseToggleColorSwitch.HoverOnColor = new Color(1f, 0f, 0f);
                break;
            case SynchronizationState.MethodMismatch:
                this.CollapseToggleColorSwitch.NormalColor = this.CollapseToggleColorSwitch.OnColor = new Color(0.8f, 0.8f, 0f);
                this.CollapseToggleColorSwitch.HoverColor = this.CollapseToggleColorSwitch.HoverOnColor = new Color(1f, 1f, 0f);
                break;
            default:
                // Any other state value throws, so a new state needs a color here before it can
                // reach this panel.
                throw new ArgumentOutOfRangeException();
        }
        this.CollapseToggleColorSwitch.OnUpdateInteraction(new AgeControl.AgeControlInteractionState());
        base.RefreshContent();
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.refreshPlayerSyncStatusLineDelegate = new AgeTransform.RefreshTableItem<PlayerSyncStatus>(this.RefreshPlayerSyncStatusLine);
        this.synchronizationService = Services.GetService<ISynchronizationService>();
        // The handler added here is removed in OnUnloadGame; the event, not the panel, drives
        // every rebuild.
        this.synchronizationService.SynchronizationStateChanged += this.ISynchronizationService_SynchronizationStateChanged;
        yield break;
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.synchronizationService.SynchronizationStateChanged -= this.ISynchronizationService_SynchronizationStateChanged;
        base.OnUnloadGame(game);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        this.RefreshContent();
        yield break;
    }

    protected override void OnCollapse(GameObject obj)
    {
        base.OnCollapse(obj);
        // A toggle in its on state plays the alpha animation forward; otherwise it plays in
        // reverse.
        if (obj.GetComponent<AgeControlToggle>().State)
        {
            this.AlphaModifier.StartAnimation();
        }
        else
        {
            this.AlphaModifier.StartAnimationReverse();
        }
    }

    private void RefreshPlayerSyncStatusLine(AgeTransform tableitem, PlayerSyncStatus playerSyncStatus, int index)
    {
        var playerSyncStatusLine = tableitem.GetComponent<PlayerSyncStatusLine>();
        playerSyncStatusLine.RefreshContent(playerSyncStatus.PlayerName, playerSyncStatus.SyncStatus);
    }

    private void ISynchronizationService_SynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e)
    {
        IPlayerRepositoryService playerRepositoryService = (base.Game as Game).GetService<IPlayerRepositoryService>();
        // The list is rebuilt from scratch, so no entry from an earlier event remains.
        this.players.Clear();

        // Only human players are listed; other player types are skipped.
        var all = from p in playerRepositoryService
                  where p.Type == PlayerType.Human
                  select p;

        foreach (Player player in all)
        {
            // Each entry copies the name and state at the time of the event; later changes show
            // only after the next event.
            var playerSyncStatus = new PlayerSyncStatus(player.LocalizedName, player.SynchronizationState);
            this.players.Add(playerSyncStatus);
        }

        // The overall state comes from the event arguments, not from the individual players'
        // states.
        this.gameSynchronizationState = e.SyncState;
        this.RefreshContent();
    }

    public AgeModifierAlpha AlphaModifier;

    public Transform PlayerSyncStatusLinePrefab;

    public AgeTransform PlayerSyncStatusTable;

    public AgeModifierColorSwitch CollapseToggleColorSwitch;

    private List<PlayerSyncStatus> players = new List<PlayerSyncStatus>();

    private AgeTransform.RefreshTableItem<PlayerSyncStatus> refreshPlayerSyncStatusLineDelegate;

    private ISynchronizationService synchronizationService;

    private SynchronizationState gameSynchronizationState;

    /// <summary>
    /// Pairs a player's display name with its synchronization state for one table line.
    /// </summary>
    public class PlayerSyncStatus
    {
        public PlayerSyncStatus(string name, SynchronizationState status)
        {
            this.PlayerName = name;
            this.SyncStatus = status;
        }
        public string PlayerName;
        public SynchronizationState SyncStatus;
    }
}
