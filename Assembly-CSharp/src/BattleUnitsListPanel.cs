/*
 * Turns the contenders' battle snapshots into a list of GuiUnit entries for a scrolling table.
 * Each unit in a contender's last snapshot is paired, by GUID, with its entry in the first
 * snapshot. Units ranked UnitRankHero become GuiHero, and the given main hero is dropped.
 * RefreshContent pushes the list into the table. The list exists from OnLoad until OnUnload.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleUnitsListPanel : GuiPanel
{
    public AgeControlScrollView UnitsScrollview;
    public AgeTransform UnitsTable;
    public Transform UnitItemPrefab;

    private List<GuiUnit> guiUnits;

    private AgeTransform.RefreshTableItem<GuiUnit> refreshGuiUnitDelegate;

    /// <summary>
    /// Replaces the previous entries; it does not refresh the table, so RefreshContent must follow.
    /// </summary>
    public void Bind(List<Contender> contenders, UnitSnapShot mainHeroSnapshot)
    {
        guiUnits.Clear();

        for (int index = 0; index < contenders.Count; ++index)
        {
            Contender contender = contenders[index];
            // Contenders without snapshots add nothing.
            if (contender.ContenderSnapShots.Count > 0)
            {
                ContenderSnapShot lastContenderSnapshot = contender.ContenderSnapShots[contender.ContenderSnapShots.Count - 1];
                ContenderSnapShot firstContenderSnapshot = contender.ContenderSnapShots[0];
                for (int unitIndex = 0; unitIndex < lastContenderSnapshot.UnitSnapShots.Count; unitIndex++)
                {
                    // Search team.
                    UnitSnapShot lastUnitSnapshot = lastContenderSnapshot.UnitSnapShots[unitIndex];
                    // List.Find returns null when the unit has no entry in the first snapshot, and
                    // that null is passed on as the first snapshot.
                    UnitSnapShot firstUnitSnapshot = firstContenderSnapshot.UnitSnapShots.Find(delegate(UnitSnapShot unitSnapshot)
                    {
                        return unitSnapshot.UnitGUID == lastUnitSnapshot.UnitGUID;
                    });

                    // Create battleunit.
                    if (lastUnitSnapshot.RankName == "UnitRankHero")
                    {
                        guiUnits.Add(new GuiHero(lastUnitSnapshot, firstUnitSnapshot));
                    }
                    else
                    {
                        guiUnits.Add(new GuiUnit(lastUnitSnapshot, firstUnitSnapshot));
                    }
                }

                // Remove the main hero if any.
                if (mainHeroSnapshot != null)
                {
                    // Runs after each contender with snapshots, removing every entry whose GUID
                    // matches the main hero.
                    guiUnits.RemoveAll(delegate(GuiUnit guiBattleUnit)
                    {
                        return guiBattleUnit.GUID == mainHeroSnapshot.UnitGUID;
                    });
                }
            }
        }
    }

    public void Unbind()
    {
        guiUnits.Clear();
    }

    public override void RefreshContent()
    {
        this.UnitsTable.ReserveChildren(this.guiUnits.Count, this.UnitItemPrefab, "BattleUnit");
        this.UnitsTable.RefreshChildrenIList<GuiUnit>(this.guiUnits, this.refreshGuiUnitDelegate, true, false);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        this.guiUnits = new List<GuiUnit>();
        this.refreshGuiUnitDelegate = new AgeTransform.RefreshTableItem<GuiUnit>(this.RefreshGuiUnit);
    }

    protected override void OnUnload()
    {
        guiUnits.Clear();
        this.guiUnits = null;

        base.OnUnload();
    }

    /// <summary>
    /// Virtual so that subclasses can change how a row is drawn; the second argument passed to the
    /// item is null.
    /// </summary>
    protected virtual void RefreshGuiUnit(AgeTransform tableItem, GuiUnit guiUnit, int index)
    {
        UnitGuiItem unitGuiItem = tableItem.GetComponent<UnitGuiItem>();
        unitGuiItem.RefreshContent(guiUnit, null, base.AgeTransform);
    }
}
