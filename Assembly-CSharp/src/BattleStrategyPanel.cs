/*
 * Shows the first player contender's targeting strategies as toggles, highlights the current one
 * and posts OrderChangeStrategy when another is clicked. Bind subscribes to the encounter's round
 * updates and to strategy changes on PlayerContenders[0]. Either event unlocks the table, and an
 * Applied strategy change also moves the highlight and title. RefreshContent sizes the panel from
 * its visible items, with minWidth as the floor. BattleActionsPanel reads this panel's offset and
 * width to place itself.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleStrategyPanel : GuiPanel
{
    public bool Synchronized { get; set; }
    public Encounter Encounter { get; private set; }
    public List<Contender> PlayerContenders { get; private set; }
    public AgeTransform StrategiesTable;
    public AgePrimitiveLabel CurrentStrategyTitle;
    public Transform StrategyGroupPrefab;

    private float minWidth;

    private AgeTransform.RefreshTableItem<StaticString> setupStrategyGroupDelegate;

    /// <summary>
    /// Unbind runs whenever a non-null encounter is passed and does nothing if none was bound. Bind
    /// needs a non-null encounter and at least one contender, since it subscribes to both directly.
    /// It does not refresh the content itself.
    /// </summary>
    public void Bind(Encounter encounter, List<Contender> playerContenders)
    {
        if (encounter != null)
        {
            Unbind();
        }
        this.Encounter = encounter;
        this.PlayerContenders = playerContenders;
        this.Encounter.RoundUpdate += new EventHandler<RoundUpdateEventArgs>(Encounter_RoundUpdate);
        this.PlayerContenders[0].BattleTargetingStrategyChange += new EventHandler<BattleTargetingStrategyChangeEventArgs>(BattleTargetingStrategyChange);
        this.Synchronized = false;
    }
    public void Unbind()
    {
        if (this.Encounter != null)
        {
            this.PlayerContenders[0].BattleTargetingStrategyChange -= new EventHandler<BattleTargetingStrategyChangeEventArgs>(BattleTargetingStrategyChange);
            this.Encounter.RoundUpdate -= new EventHandler<RoundUpdateEventArgs>(Encounter_RoundUpdate);
            this.PlayerContenders = null;
            this.Encounter = null;
        }
    }
    public override void RefreshContent()
    {
        // Returns with nothing drawn while unbound or when there is no contender.
        if (this.Encounter == null || this.PlayerContenders == null || this.PlayerContenders.Count <= 0)
        {
            return;
        }

        // Setup children.
        Contender contender = this.PlayerContenders[0];
        this.StrategiesTable.ReserveChildren(contender.BattleTargetingStrategy.Count, StrategyGroupPrefab, "Item");
        this.StrategiesTable.RefreshChildrenIList<StaticString>(contender.BattleTargetingStrategy, this.setupStrategyGroupDelegate, true, false);
        int count = this.StrategiesTable.ComputeVisibleChildren();
        // Same width rule as the actions panel: insets plus items plus gaps. For example, X = 8,
        // item width 60, 4 items and spacing 4 give 16 + 240 + 12 = 268.
        float offset = 2f * this.StrategiesTable.X;
        if (count > 0)
        {
            offset += this.StrategiesTable.GetChildren()[0].Width * (float)count;
            offset += (float)(count - 1) * this.StrategiesTable.HorizontalSpacing;
        }

        // Update size.
        base.AgeTransform.Width = ((double)offset <= (double)this.minWidth) ? this.minWidth : offset;

        // Refresh current group.
        this.RefreshStrategyMode(contender.Strategy);
    }

    protected override IEnumerator OnHide(bool instant)
    {
        this.Unbind();
        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.minWidth = base.AgeTransform.Width;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.setupStrategyGroupDelegate = new AgeTransform.RefreshTableItem<StaticString>(this.SetupStrategyGroup);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // Only dims the table until synchronized; the content is left as it was.
        if (!this.Synchronized)
        {
            this.StrategiesTable.Alpha = 0.2f;
            this.StrategiesTable.Enable = false;
        }
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.setupStrategyGroupDelegate = null;
        this.StrategiesTable.DestroyAllChildren();
        base.OnUnloadGame(game);
    }

    private void BattleTargetingStrategyChange(object sender, BattleTargetingStrategyChangeEventArgs e)
    {
        // Only an Applied change unlocks the table and updates the highlight; other states are
        // ignored.
        if (e.StrategyState == BattleTargetingStrategyChangeEventArgs.State.Applied)
        {
            this.Synchronized = true;
            this.StrategiesTable.Alpha = 1f;
            this.StrategiesTable.Enable = true;
            this.RefreshStrategyMode(e.Strategy);
        }
    }

    /// <summary>
    /// Any round update unlocks the table without refreshing the content.
    /// </summary>
    private void Encounter_RoundUpdate(object sender, RoundUpdateEventArgs e)
    {
        this.Synchronized = true;
        this.StrategiesTable.Alpha = 1f;
        this.StrategiesTable.Enable = true;
    }

    private void OnApplyHighDefinition(float scale)
    {
        this.minWidth = UnityEngine.Mathf.Round(scale * this.minWidth);
    }

    /// <summary>
    /// Disables the table after posting, so no second strategy can be sent until an Applied change
    /// or a round update enables it again.
    /// </summary>
    private void OnStrategyCB(GameObject obj)
    {
        if (this.Encounter != null && this.PlayerContenders != null && this.PlayerContenders.Count > 0)
        {
            // Get datas.
            Contender contender = this.PlayerContenders[0];
            BattleStrategyGroup group = obj.GetComponent<BattleStrategyGroup>();

            // Post OrderChangeStrategy.
            IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
            IPlayerControllerRepositoryService playerControllerRepository;
            playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
            // The strategy name is the one stored in the clicked toggle's switch data.
            OrderChangeStrategy order = new OrderChangeStrategy(this.Encounter.GUID, contender.GUID, (StaticString)group.Toggle.OnSwitchData);
            playerControllerRepository.ActivePlayerController.PostOrder(order);
            this.StrategiesTable.Enable = false;

            // Refresh the current group.
            this.RefreshStrategyMode(contender.Strategy);
            group.Engage();
        }
    }

    /// <summary>
    /// With a non-empty mode that has a GUI element, this sets the localized title and switches on
    /// the matching toggle. That toggle is also disabled so it cannot be clicked again. An empty
    /// mode switches all toggles off, and a mode with no GUI element changes nothing.
    /// </summary>
    private void RefreshStrategyMode(StaticString strategyMode)
    {
        if (!StaticString.IsNullOrEmpty(strategyMode))
        {
            GuiElement guiControl;
            if (base.GuiService.GuiPanelHelper.TryGetGuiElement(strategyMode, out guiControl))
            {
                this.CurrentStrategyTitle.Text = AgeLocalizer.Instance.LocalizeString(guiControl.Title);
                for (int index = 0; index < this.StrategiesTable.GetChildren().Count; ++index)
                {
                    BattleStrategyGroup strategyGroup = this.StrategiesTable.GetChildren()[index].GetComponent<BattleStrategyGroup>();
                    strategyGroup.Toggle.State = ((StaticString)strategyGroup.Toggle.OnSwitchData == strategyMode);
                    strategyGroup.AgeTransform.Enable = !strategyGroup.Toggle.State;
                    strategyGroup.Reset();
                }
            }
        }
        else
        {
            for (int index = 0; index < this.StrategiesTable.GetChildren().Count; ++index)
            {
                BattleStrategyGroup strategyGroup = this.StrategiesTable.GetChildren()[index].GetComponent<BattleStrategyGroup>();
                strategyGroup.Toggle.State = false;
                strategyGroup.Reset();
            }
        }
    }

    /// <summary>
    /// Wires the item to call OnStrategyCB on this panel's game object, by method name, when
    /// clicked.
    /// </summary>
    private void SetupStrategyGroup(AgeTransform tableitem, StaticString targettingMode, int index)
    {
        // Setup group.
        BattleStrategyGroup battleStrategyGroup = tableitem.GetComponent<BattleStrategyGroup>();
        battleStrategyGroup.SetupStrategy(targettingMode, base.gameObject, "OnStrategyCB");
        battleStrategyGroup.Reset();
    }
}
