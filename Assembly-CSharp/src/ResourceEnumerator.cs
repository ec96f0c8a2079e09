/*
 * Fills a table with one stock widget per resource definition whose type matches ResourceType, and
 * shows a label when none of those widgets is visible. Definitions are read once from the database
 * when a game loads. Each refresh filters them into filteredResources and passes every table item
 * to RefreshResourceStock, which binds the widget to the empire and sizes it. RefreshContent does
 * nothing while the empire or the filtered list is null, so content appears only after both the
 * game load and Bind. While an empire is bound, any change to its city collection refreshes every
 * existing stock widget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ResourceEnumerator : GuiPlayerControllerPanel
{
    // Methods
    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
        // The full definition array is kept for the whole game and filtered again on every
        // refresh.
        this.resourceDefinitions = database.GetValues();      
        this.filteredResources = new List<ResourceDefinition>();
        // The delegate is created once, so the same instance is passed to the table on every
        // refresh.
        this.refreshDelegate = new AgeTransform.RefreshTableItem<ResourceDefinition>(this.RefreshResourceStock);        
    }

    protected override void OnUnloadGame(IGame game)
    {
        // Clearing these makes later RefreshContent calls return early until the next game load.
        this.refreshDelegate = null;
        this.filteredResources.Clear();
        this.filteredResources = null;
        this.resourceDefinitions = null;

        var resourceGuiStocks = this.ResourcesTable.GetChildren<ResourceGuiStock>(true);
        for (int i = 0; i < resourceGuiStocks.Count; i++)
        {
            resourceGuiStocks[i].UnsetContent();
        }

        this.ResourcesTable.DestroyAllChildren();
        base.OnUnloadGame(game);
    }

    protected void OnApplyHighDefinition(float scale)
    {
        // Widths derive from the table width, so they are recomputed here; the scale argument
        // itself is not used.
        this.ComputeResourceGuiStockWidth();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        RefreshContent();
    }

    public override void Bind(Empire empire)
    {
        base.Bind(empire);
        
        // Setting the property subscribes to the city-collection event; see the setter.
        this.DepartmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
        var resourceGuiStocks = this.ResourcesTable.GetChildren<ResourceGuiStock>(true);
        for (int i = 0; i < resourceGuiStocks.Count; i++)
        {
            // Widgets already in the table are rebound here; widgets filled later are bound in
            // RefreshResourceStock.
            resourceGuiStocks[i].Bind(empire);
        }

        // A hidden panel is refreshed later, in OnShow.
        if (this.IsVisible)
        {
            this.RefreshContent();
        }
    }

    public override void RefreshContent()
    {
        if (this.Empire == null || filteredResources == null)
        {
            return;
        }

        this.filteredResources.Clear();
        // With no definitions, the table and the no-resource label are left as they were.
        if (this.resourceDefinitions != null && this.resourceDefinitions.Length > 0)
        {
            int index = 0;
            while (index < this.resourceDefinitions.Length)
            {
                ResourceDefinition resourceDefinition = this.resourceDefinitions[index];

                // Only definitions of the panel's ResourceType pass; all others are skipped.
                if (resourceDefinition.ResourceType != this.ResourceType)
                {
                    index++;
                    continue;
                }

                bool flag = true;

                if (flag)
                {
                    this.filteredResources.Add(resourceDefinition);
                }
                index++;
            }

            // The table is sized to the filtered count from ResourceStockPrefab, then each child
            // is filled by RefreshResourceStock with its definition and index.
            this.ResourcesTable.ReserveChildren(this.filteredResources.Count, this.ResourceStockPrefab, "Item");
            this.ResourcesTable.RefreshChildrenIList<ResourceDefinition>(this.filteredResources, this.refreshDelegate, true, false);
            this.ShowMessageIfNoResource();
        }
    }

    public override void Unbind()
    {
        // Unbind has no effect when no empire is bound, so a repeated call changes nothing.
        if (this.Empire != null)
        {
            var resourceGuiStocks = this.ResourcesTable.GetChildren<ResourceGuiStock>(true);
            for (int i = 0; i < resourceGuiStocks.Count; i++)
            {
                resourceGuiStocks[i].Unbind();
            }

            // Setting null detaches the city-collection handler before the base unbind runs.
            this.DepartmentOfTheInterior = null;
            base.Unbind();
        }
    }

    private DepartmentOfTheInterior DepartmentOfTheInterior
    {
        get
        {
            return this.departmentOfTheInterior;
        }
        set
        {
            // The old department's handler is removed before the new one is added, so the panel
            // never listens to two empires or twice to one.
            if (this.departmentOfTheInterior != null)
            {
                this.departmentOfTheInterior.CitiesCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.DepartmentOfTheInterior_CitiesCollectionChanged);
            }
            this.departmentOfTheInterior = value;
            if (this.departmentOfTheInterior != null)
            {
                this.departmentOfTheInterior.CitiesCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.DepartmentOfTheInterior_CitiesCollectionChanged);
            }
        }
    }

    private void ComputeResourceGuiStockWidth()
    {
        if (this.resourceType == ResourceDefinition.Type.Strategic)
        {
            // Six strategic stocks share a line with five gaps, other types five stocks with four
            // gaps; a table 600 wide with spacing 10 gives (600 - 50) / 6 ≈ 91.67 for strategic
            // and (600 - 40) / 5 = 112 otherwise.
            this.resourceGuiStockWidth = (this.ResourcesTable.Width - this.ResourcesTable.HorizontalSpacing * 5f) / 6f;
        }
        else
        {
            this.resourceGuiStockWidth = (this.ResourcesTable.Width - this.ResourcesTable.HorizontalSpacing * 4f) / 5f;
        }
    }

    private void DepartmentOfTheInterior_CitiesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        var resourceGuiStocks = this.ResourcesTable.GetChildren<ResourceGuiStock>(true);
        for (int i = 0; i < resourceGuiStocks.Count; i++)
        {
            // Only existing widgets refresh; the definitions are not filtered again.
            resourceGuiStocks[i].RefreshContent();
        }
    }

    private void RefreshResourceStock(AgeTransform tableitem, ResourceDefinition definition, int index)
    {
        // Without an empire the table item is left untouched.
        if (this.Empire == null)
        {
            return;
        }

        ResourceGuiStock resourceGuiStock = tableitem.GetComponent<ResourceGuiStock>();
        if (resourceGuiStock != null)
        {
            resourceGuiStock.Bind(this.Empire);
            resourceGuiStock.SetContent(definition);
            resourceGuiStock.RefreshContent();
            resourceGuiStock.AgeTransform.AgeTooltip.Anchor = this.ResourcesTable;
            // The width is floored, so the 91.67 example becomes 91.
            resourceGuiStock.AgeTransform.Width = Mathf.Floor(this.resourceGuiStockWidth);
        }
    }

    private void ShowMessageIfNoResource()
    {
        // The label shows only when every stock widget is Hidden, which includes a table with no
        // widgets at all.
        bool showMessage = true;

        var resourceGuiStocks = this.ResourcesTable.GetChildren<ResourceGuiStock>(true);
        for (int i = 0; i < resourceGuiStocks.Count; i++)
        {
            if (!resourceGuiStocks[i].Hidden)
            {
                showMessage = false;                
            }
        }

        this.NoResourceDiscoveredLabel.AgeTransform.Visible = showMessage;
    }

    public ResourceDefinition.Type ResourceType
    {
        get
        {
            return this.resourceType;
        }
        set
        {
            // Width is recomputed only on an actual change, so setting the same type again does no
            // work.
            if (this.resourceType != value)
            {
                this.resourceType = value;
                this.ComputeResourceGuiStockWidth();
            }
        }
    }

    private const int StrategicResourcesPerLine = 6;
    private const int LuxuryResourcesPerLine = 5;
    public AgeTransform ResourcesTable;
    public Transform ResourceStockPrefab;
    public AgePrimitiveLabel NoResourceDiscoveredLabel;    
    private ResourceDefinition[] resourceDefinitions;
    private DepartmentOfTheInterior departmentOfTheInterior;
    private List<ResourceDefinition> filteredResources;
    private AgeTransform.RefreshTableItem<ResourceDefinition> refreshDelegate;
    private ResourceDefinition.Type resourceType;
    private float resourceGuiStockWidth;
}
