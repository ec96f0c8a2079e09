/*
 * Shows the battle's turn order as a table with one item per living on-battlefield unit across all
 * contenders, sorted by round rank, with one of "my" units and one of "their" units highlighted.
 * Bind sets WorldEncounter, whose setter moves the subscriptions to ranking refreshes, unit spawns
 * and the battle director's turn start and end. Ranking and spawn events rebuild the table, while
 * turn start and end forward selection to the parent MetaPanelBattle. RefreshContent rebuilds the
 * list, unbinds the old items, reserves children from the prefab, rebinds each through
 * RefreshBattleUnit and reapplies the selection toggles. The list and the delegate exist only
 * between OnLoad and OnUnload.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class BattleUnitsQueuePanel : GuiPanel
{

    public Transform BattleUnitItemPrefab;

    public AgeTransform BattleUnitQueueItemsTable;

    /// <summary>
    /// Scratch list rebuilt on every refresh and emptied on hide.
    /// </summary>
    private List<WorldBattleUnit> battleUnits;

    /// <summary>
    /// The two selections are independent; RefreshSelections highlights the items for both.
    /// </summary>
    private WorldBattleUnit mySelectedBattleUnit;

    private WorldBattleUnit theirSelectedBattleUnit;

    private MetaPanelBattle parent;

    private WorldEncounter worldEncounter;

    /// <summary>
    /// Cached delegate that RefreshChildrenIList calls to bind each table row to its unit.
    /// </summary>
    private AgeTransform.RefreshTableItem<WorldBattleUnit> refreshBattleUnitDelegate;

    public WorldEncounter WorldEncounter
    {
        get
        {
            return this.worldEncounter;
        }
        private set
        {
            // The property getter on the spawn line still returns the old encounter here, because
            // the field has not yet been replaced.
            if (this.worldEncounter != null)
            {
                this.worldEncounter.UnitsRoundRankingRefreshed -= new EventHandler(this.WorldEncounter_UnitsRoundRankingRefreshed);
                this.worldEncounter.WorldBattleDirector.UnitTurnStart -= new EventHandler<WorldBattleDirectorUnitTurnEventArgs>(this.WorldBattleDirector_UnitTurnStart);
                this.worldEncounter.WorldBattleDirector.UnitTurnEnd -= new EventHandler<WorldBattleDirectorUnitTurnEventArgs>(this.WorldBattleDirector_UnitTurnEnd);
                this.WorldEncounter.Encounter.EncounterUnitSpawn -= new EventHandler<EncounterUnitSpawnEventArgs>(this.Encounter_EncounterUnitSpawn);
            }
            this.worldEncounter = value;
            if (this.worldEncounter != null)
            {
                this.worldEncounter.UnitsRoundRankingRefreshed += new EventHandler(this.WorldEncounter_UnitsRoundRankingRefreshed);
                this.worldEncounter.WorldBattleDirector.UnitTurnStart += new EventHandler<WorldBattleDirectorUnitTurnEventArgs>(this.WorldBattleDirector_UnitTurnStart);
                this.worldEncounter.WorldBattleDirector.UnitTurnEnd += new EventHandler<WorldBattleDirectorUnitTurnEventArgs>(this.WorldBattleDirector_UnitTurnEnd);
                this.WorldEncounter.Encounter.EncounterUnitSpawn += new EventHandler<EncounterUnitSpawnEventArgs>(this.Encounter_EncounterUnitSpawn);
            }
        }
    }

    public void Bind(WorldEncounter worldEncounter, MetaPanelBattle parent)
    {
        this.WorldEncounter = worldEncounter;
        // Turn start and end handlers call into parent, so Bind must set it before those events
        // fire.
        this.parent = parent;
    }

    public void Unbind()
    {
        this.UnbindBattleUnits();
        this.WorldEncounter = null;
    }

    public override void RefreshContent()
    {
        if (!base.IsVisible)
        {
            return;
        }
        // WorldContenders can be null while the encounter is being set up; in that case the table
        // is left as it is.
        if (this.WorldEncounter == null || this.WorldEncounter.WorldContenders == null)
        {
            return;
        }
        base.RefreshContent();
        this.battleUnits.Clear();
        for (int i = 0; i < this.WorldEncounter.WorldContenders.Count; i++)
        {
            this.battleUnits.AddRange(this.WorldEncounter.WorldContenders[i].WorldBattleUnits);
        }
        // Units off the battlefield and units at or below zero health are dropped. The rest are
        // sorted by ascending rank; for example, ranks 3, 1, 2 give 1, 2, 3.
        this.battleUnits.RemoveAll((WorldBattleUnit battleUnit) => !battleUnit.EncounterUnit.IsOnBattlefield);
        this.battleUnits.RemoveAll((WorldBattleUnit battleUnit) => battleUnit.HealthCurrent <= 0f);
        this.battleUnits.Sort((WorldBattleUnit left, WorldBattleUnit right) => left.UnitRoundRank.CompareTo(right.UnitRoundRank));
        // Existing items are unbound before reuse, so each reserved child is rebound to an entry
        // of the new list.
        this.UnbindBattleUnits();
        this.BattleUnitQueueItemsTable.ReserveChildren(this.battleUnits.Count, this.BattleUnitItemPrefab, "BattleUnit");
        this.BattleUnitQueueItemsTable.RefreshChildrenIList<WorldBattleUnit>(this.battleUnits, this.refreshBattleUnitDelegate, true, false);
        this.BattleUnitQueueItemsTable.ArrangeChildren();
        this.BattleUnitQueueItemsTable.ApplyDirtyStructure();
        // Reapplied because rebinding can move units to different items.
        this.RefreshSelections();
    }

    public void SetReadOnly(bool readOnly)
    {
        base.AgeTransform.Enable = !readOnly;
    }

    public void ToggleMyBattleUnit(WorldBattleUnit worldBattleUnit, bool toggleState)
    {
        // A true state replaces any previous selection. A false state clears it only if this unit
        // is the one selected, so a stale untoggle does not clear a newer choice.
        if (toggleState)
        {
            this.mySelectedBattleUnit = worldBattleUnit;
        }
        else if (this.mySelectedBattleUnit == worldBattleUnit)
        {
            this.mySelectedBattleUnit = null;
        }
        this.RefreshSelections();
    }

    public void ToggleTheirBattleUnit(WorldBattleUnit worldBattleUnit, bool toggleState)
    {
        if (toggleState)
        {
            this.theirSelectedBattleUnit = worldBattleUnit;
        }
        else if (this.theirSelectedBattleUnit == worldBattleUnit)
        {
            this.theirSelectedBattleUnit = null;
        }
        this.RefreshSelections();
    }

    protected override System.Collections.IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // Because OnHide empties the list, a show after a hide skips this refresh. The table then
        // fills on the next ranking or spawn event, or on an explicit RefreshContent.
        if (this.battleUnits.Count > 0)
        {
            this.RefreshContent();
        }
        yield break;
    }

    protected override System.Collections.IEnumerator OnHide(bool instant)
    {
        this.UnbindBattleUnits();
        this.battleUnits.Clear();
        yield return base.OnHide(instant);
        yield break;
    }

    protected override System.Collections.IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.battleUnits = new List<WorldBattleUnit>();
        this.refreshBattleUnitDelegate = this.RefreshBattleUnit;
        // Table children are ordered by BattleUnitItem.CompareTo.
        this.BattleUnitQueueItemsTable.ChildrenComparer = new BattleUnitsQueuePanel.BattleUnitItemComparer();
        yield break;
    }

    protected override void OnUnload()
    {
        this.BattleUnitQueueItemsTable.ChildrenComparer = null;
        this.refreshBattleUnitDelegate = null;
        this.battleUnits.Clear();
        this.battleUnits = null;
        base.OnUnload();
    }

    private void WorldEncounter_UnitsRoundRankingRefreshed(object sender, EventArgs e)
    {
        this.RefreshContent();
    }

    private void WorldBattleDirector_UnitTurnStart(object sender, WorldBattleDirectorUnitTurnEventArgs e)
    {
        this.parent.SelectBattleUnit(e.BattleUnit);
    }

    private void WorldBattleDirector_UnitTurnEnd(object sender, WorldBattleDirectorUnitTurnEventArgs e)
    {
        this.parent.UnselectBattleUnit(e.BattleUnit);
        // Only the item of the unit whose turn ended is refreshed, found by unit reference;
        // nothing happens if that unit has no item.
        BattleUnitItem battleUnitItem = this.BattleUnitQueueItemsTable.GetChildren<BattleUnitItem>(true).Find((BattleUnitItem item) => item.WorldBattleUnit == e.BattleUnit);
        if (battleUnitItem != null)
        {
            battleUnitItem.RefreshContent();
        }
    }

    private void Encounter_EncounterUnitSpawn(object sender, EncounterUnitSpawnEventArgs e)
    {
        this.RefreshContent();
    }

    private void RefreshBattleUnit(AgeTransform tableitem, WorldBattleUnit battleUnit, int index)
    {
        BattleUnitItem battleUnitItem = tableitem.GetComponent<BattleUnitItem>();
        // Table rows without a BattleUnitItem are skipped.
        if (battleUnitItem == null)
        {
            return;
        }
        battleUnitItem.Bind(battleUnit, this.parent.gameObject);
        battleUnitItem.RefreshContent();
    }

    private void RefreshSelections()
    {
        List<BattleUnitItem> children = this.BattleUnitQueueItemsTable.GetChildren<BattleUnitItem>(true);
        for (int i = 0; i < children.Count; i++)
        {
            // Items for either selected unit are turned on and every other item is turned off, so
            // at most two items are highlighted.
            if (children[i].WorldBattleUnit == this.mySelectedBattleUnit || children[i].WorldBattleUnit == this.theirSelectedBattleUnit)
            {
                children[i].SelectionToggle.State = true;
            }
            else
            {
                children[i].SelectionToggle.State = false;
            }
        }
    }

    private void UnbindBattleUnits()
    {
        List<BattleUnitItem> children = this.BattleUnitQueueItemsTable.GetChildren<BattleUnitItem>(true);
        for (int i = 0; i < children.Count; i++)
        {
            children[i].Unbind();
        }
    }

    private class BattleUnitItemComparer : IComparer<AgeTransform>
    {
        public int Compare(AgeTransform left, AgeTransform right)
        {
            // Assumes every child carries a BattleUnitItem.
            BattleUnitItem leftItem = left.GetComponent<BattleUnitItem>();
            BattleUnitItem rightItem = right.GetComponent<BattleUnitItem>();
            return leftItem.CompareTo(rightItem);
        }
    }
}
