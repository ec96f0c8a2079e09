/*
 * Shows the marketplace offers of one subcategory in a sortable table with single selection, for
 * one empire. Setting Category picks the line prefab and rebuilds the sort headers. Bind
 * subscribes to the empire's treasury and the game's trade service, whose events refresh the
 * table. RefreshContent unbinds the old lines, rebuilds the offer list, binds one line per offer
 * through RefreshTradableLine, sorts, resizes the table and restores the selection. Selection
 * changes are forwarded to the selection client while the panel is visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class TradablesListPanel : CategorySubPanel
{
    public Transform TradableResourceLinePrefab;
    public Transform TradableBoosterLinePrefab;
    public Transform TradableUnitLinePrefab;
    public SortButtonsContainer SortsContainer;
    public AgeTransform TradablesTable;
    public AgeControlScrollView TradablesTableScrollView;
    private Transform tradableLinePrefab;
    private List<ITradable> tradables;
    private Empire empire;
    private ITradeManagementService marketplace;
    private DepartmentOfTheTreasury departmentOfTheTreasury;
    private AgeTransform.RefreshTableItem<ITradable> refreshTradableLineDelegate;

    public override StaticString Category
    {
        get
        {
            return this.category;
        }
        set
        {
            // The old headers are torn down before switching, and the field is emptied first.
            if (!StaticString.IsNullOrEmpty(this.category))
            {
                this.category = StaticString.Empty;
                this.SortsContainer.UnsetContent();
            }
            this.category = value;
            if (!StaticString.IsNullOrEmpty(this.category))
            {
                // Category names map to line prefabs. A name that matches none of them keeps the
                // prefab from the previous category, and the headers are rebuilt from that prefab
                // either way.
                if (this.category == "Strategic" || this.category == "Luxury")
                {
                    this.tradableLinePrefab = this.TradableResourceLinePrefab;
                }
                else if (this.category == "Booster")
                {
                    this.tradableLinePrefab = this.TradableBoosterLinePrefab;
                }
                else if (this.category == "Unit" || this.category == "Hero")
                {
                    this.tradableLinePrefab = this.TradableUnitLinePrefab;
                }
                this.SortsContainer.SetContent(this.tradableLinePrefab, "Marketplace", null);
            }
        }
    }

    public Tradable SelectedTradable { get; private set; }

    private ITradeManagementService Marketplace
    {
        get
        {
            return this.marketplace;
        }
        set
        {
            // Moves the CollectionChange subscription from the old service to the new one, so the
            // handler never stays attached to a replaced service.
            if (this.marketplace != null)
            {
                this.marketplace.CollectionChange -= new EventHandler<TradableCollectionChangeEventArgs>(this.Marketplace_CollectionChanged);
            }
            this.marketplace = value;
            if (this.marketplace != null)
            {
                this.marketplace.CollectionChange += new EventHandler<TradableCollectionChangeEventArgs>(this.Marketplace_CollectionChanged);
                // Null arguments pass the handler's category filter, so attaching a service
                // refreshes a visible panel at once, or recounts the offers for a visible filter.
                this.Marketplace_CollectionChanged(null, null);
            }
        }
    }

    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get
        {
            return this.departmentOfTheTreasury;
        }
        set
        {
            // Same swap pattern as Marketplace, applied to ResourcePropertyChange on the treasury.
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

    public void Bind(Empire empire)
    {
        // The empire is set before the Marketplace setter runs, because that setter can reach
        // UpdateTradablesList, which reads empire.Index.
        this.empire = empire;
        this.DepartmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
        IGameService gameService = Services.GetService<IGameService>();
        IGame game = gameService.Game;
        this.Marketplace = game.Services.GetService<ITradeManagementService>();
        if (base.IsVisible)
        {
            this.RefreshContent();
        }
    }

    public void Unbind()
    {
        // Lines are unbound before the services are dropped, which reverses the order used in
        // Bind.
        this.UnbindTradableLines();
        this.DepartmentOfTheTreasury = null;
        this.Marketplace = null;
        this.empire = null;
    }

    public override void RefreshContent()
    {
        base.RefreshContent();
        // Every line is detached from its old offer before the list is rebuilt and the lines are
        // rebound.
        this.UnbindTradableLines();
        this.UpdateTradablesList();
        // Reserves one child per offer from the current line prefab. RefreshChildrenIList then
        // runs refreshTradableLineDelegate on each child to bind and fill it.
        this.TradablesTable.ReserveChildren(this.tradables.Count, this.tradableLinePrefab, "TradableLine");
        this.TradablesTable.RefreshChildrenIList<ITradable>(this.tradables, this.refreshTradableLineDelegate, true, false);
        // Sorting comes after the lines are filled, because the comparer reads the property values
        // each line sets in its RefreshContent.
        SortedLinesTable sortedLinesTable = this.TradablesTable.GetComponent<SortedLinesTable>();
        if (sortedLinesTable != null)
        {
            sortedLinesTable.SortLines();
        }
        this.TradablesTable.Height = 0f;
        if (this.TradablesTable.GetChildren().Count > 0)
        {
            // Height is one row (the first child's height plus margin and spacing) multiplied by
            // the offer count. Rows of 40 with margin 4, spacing 2 and 10 offers give (40 + 4 + 2)
            // * 10 = 460.
            float rowHeight = this.TradablesTable.GetChildren()[0].Height + this.TradablesTable.VerticalMargin + this.TradablesTable.VerticalSpacing;
            this.TradablesTable.Height = rowHeight * this.tradables.Count;
        }
        this.TradablesTable.ArrangeChildren();
        this.TradablesTableScrollView.OnPositionRecomputed();
        // A previous selection is searched for among the rebuilt lines. With none,
        // OnToggleLine(null) turns every toggle off and notifies the client.
        if (this.SelectedTradable != null)
        {
            this.TryReselectTradableLine();
        }
        else
        {
            this.OnToggleLine(null);
        }
    }

    public void OnToggleLine(TradableLine tradableLine)
    {
        // The selection comes from the toggle state. A line that is toggled on becomes selected; a
        // line toggled off, or null, clears the selection.
        if (tradableLine != null && tradableLine.SelectionToggle.State)
        {
            this.SelectedTradable = tradableLine.Tradable;
        }
        else
        {
            this.SelectedTradable = null;
        }
        this.EnforceRadio();
        if (base.IsVisible && this.selectionClient != null)
        {
            // A line passed while toggled off still sends OnToggleLine with that line. Only a null
            // argument sends OnToggleLineOff.
            if (tradableLine != null)
            {
                this.selectionClient.SendMessage("OnToggleLine", tradableLine);
            }
            else
            {
                this.selectionClient.SendMessage("OnToggleLineOff");
            }
        }
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // Created once on load and used by every RefreshContent; OnUnload releases it.
        this.refreshTradableLineDelegate = new AgeTransform.RefreshTableItem<ITradable>(this.RefreshTradableLine);
        yield break;
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // A hidden panel keeps no selection, so the next show's RefreshContent starts with nothing
        // selected.
        this.OnToggleLine(null);
        yield return base.OnHide(instant);
        yield break;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        this.RefreshContent();
        yield break;
    }

    protected override void OnUnload()
    {
        this.refreshTradableLineDelegate = null;
        base.OnUnload();
    }

    private void EnforceRadio()
    {
        List<TradableLine> tradableLines = this.TradablesTable.GetChildren().ConvertAll<TradableLine>((AgeTransform transform) => transform.GetComponent<TradableLine>());
        for (int i = 0; i < tradableLines.Count; i++)
        {
            // The comparison is by reference to the selected offer. With nothing selected, every
            // toggle is turned off.
            if (tradableLines[i].Tradable != this.SelectedTradable)
            {
                tradableLines[i].SelectionToggle.State = false;
            }
        }
    }

    private void Marketplace_CollectionChanged(object sender, TradableCollectionChangeEventArgs e)
    {
        // When the event names a category, only changes to a category whose SubCategory equals
        // this panel's Category get through. A category name absent from the database is ignored.
        if (e != null && e.TradableCategory != null)
        {
            IDatabase<TradableCategoryDefinition> database = Databases.GetDatabase<TradableCategoryDefinition>(false);
            TradableCategoryDefinition tradableCategoryDefinition = Enumerable.FirstOrDefault<TradableCategoryDefinition>(database, (TradableCategoryDefinition definition) => definition.Name == e.TradableCategory);
            if (tradableCategoryDefinition == null)
            {
                return;
            }
            if (tradableCategoryDefinition.SubCategory != this.Category)
            {
                return;
            }
        }
        // A visible panel rebuilds completely. A hidden panel whose filter button is shown only
        // recounts its offers, which keeps the filter label current.
        if (base.IsVisible)
        {
            this.RefreshContent();
        }
        else if (this.correspondingFilter.AgeTransform.Visible)
        {
            this.UpdateTradablesList();
        }
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        // Only changes to the BankAccount property trigger a refresh, and only while the panel is
        // visible. Other treasury properties are ignored.
        if (base.IsVisible && e.ResourcePropertyName == SimulationProperties.BankAccount)
        {
            this.RefreshContent();
        }
    }

    private void RefreshTradableLine(AgeTransform tableitem, ITradable tradable, int index)
    {
        // Per-child delegate: it binds the line to its offer and the empire, with this panel as
        // parent, then fills it. Children without a TradableLine are skipped.
        TradableLine tradableLine = tableitem.GetComponent<TradableLine>();
        if (tradableLine == null)
        {
            return;
        }
        tradableLine.Bind(tradable, this.empire, this);
        tradableLine.RefreshContent();
    }

    private void TryReselectTradableLine()
    {
        List<AgeTransform> children = this.TradablesTable.GetChildren();
        for (int i = 0; i < children.Count; i++)
        {
            // Only lines with alpha above zero are considered. The first one holding the selected
            // offer that still has stock gets its toggle turned on and becomes the selection
            // again. If no line matches, the selection is cleared.
            if (children[i].Alpha > 0f)
            {
                TradableLine tradableLine = children[i].GetComponent<TradableLine>();
                if (tradableLine.Tradable == this.SelectedTradable && tradableLine.Tradable.Quantity > 0)
                {
                    tradableLine.SelectionToggle.State = true;
                    this.OnToggleLine(tradableLine);
                    return;
                }
            }
        }
        this.OnToggleLine(null);
    }

    private void UnbindTradableLines()
    {
        List<TradableLine> children = this.TradablesTable.GetChildren<TradableLine>(true);
        for (int i = 0; i < children.Count; i++)
        {
            children[i].Unbind();
        }
    }

    private void UpdateTradablesList()
    {
        // Rebuilt from scratch: each category whose SubCategory matches this panel adds its
        // offers. The filter label then shows the count remaining after empire exclusions.
        this.tradables = new List<ITradable>();
        List<TradableCategoryDefinition> categories = new List<TradableCategoryDefinition>();
        this.Marketplace.TryGetTradableCategories(out categories);
        for (int i = 0; i < categories.Count; i++)
        {
            if (categories[i].SubCategory == this.Category)
            {
                List<ITradable> categoryTradables;
                this.Marketplace.TryGetTradables(categories[i].Name, out categoryTradables);
                this.tradables.AddRange(categoryTradables);
            }
        }
        this.RemoveOtherEmpiresExclusiveLines();
        this.correspondingFilter.RefreshLabel(this.tradables.Count, true);
    }

    private void RemoveOtherEmpiresExclusiveLines()
    {
        // Each empire has one bit at its Index, and any offer with that bit set in
        // EmpireExclusionBits is removed. Empire index 2 gives mask 4: bits 5 (binary 101) contain
        // it, so that offer is removed, while bits 3 (binary 011) do not. Iterating backwards
        // keeps the remaining indices valid during removal.
        int empireBit = 1 << this.empire.Index;
        for (int i = this.tradables.Count - 1; i >= 0; i--)
        {
            if ((this.tradables[i].EmpireExclusionBits & empireBit) != 0)
            {
                this.tradables.RemoveAt(i);
            }
        }
    }
}
