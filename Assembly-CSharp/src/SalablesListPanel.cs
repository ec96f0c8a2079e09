/*
 * Lists what the empire can sell in one category: strategic or luxury resources taken from the
 * resource database, or boosters gathered from the empire's vault and stacked by name. Setting
 * Category chooses the row prefab, resource type and table spacing. Bind attaches an empire and
 * subscribes to its treasury and education agencies, so resource or vault changes rebuild the list
 * while it is visible. RefreshContent fills the table through delegates created in OnLoad, then
 * restores or clears the single selection. Rows report clicks through OnToggleSalableResourceStock
 * or OnToggleSalableBoosterStock, which keep one toggle on and forward the choice to the selection
 * client.
 */
using Cyrotor;
using Cyrotor.Endless.Fantasy;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

public class SalablesListPanel : CategorySubPanel
{
	// Fields
	public Transform SalableResourceStockPrefab;
	public Transform SalableBoosterStockPrefab;
	public AgeTransform SalableStocksTable;
	/// <summary>
	/// Prefab chosen by the Category setter and handed to ReserveChildren when rows are created.
	/// </summary>
	private Transform salableStockPrefab;
	/// <summary>
	/// These lists are created in OnLoad, so RefreshContent must not run before it.
	/// </summary>
	private List<ResourceDefinition> filteredResources;
	private List<VaultItem> vaultBoosters;
	private List<GuiStackedBooster> stackedBoosters;
	private Empire empire;
	private DepartmentOfTheTreasury departmentOfTheTreasury;
	private DepartmentOfEducation departmentOfEducation;
	private AgeTransform.RefreshTableItem<ResourceDefinition> refreshSalableResourceStockDelegate;
	private AgeTransform.RefreshTableItem<GuiStackedBooster> refreshSalableBoosterStockDelegate;

	// Properties
	public override StaticString Category
	{
		get
		{
			return this.category;
		}
		set
		{
			this.category = value;
			// A category string other than these three leaves prefab, type and spacing unchanged.
			if (this.category == "Strategic")
			{
				this.salableStockPrefab = this.SalableResourceStockPrefab;
				this.ResourceType = ResourceDefinition.Type.Strategic;
				this.SalableStocksTable.HorizontalMargin = 4f;
				this.SalableStocksTable.HorizontalSpacing = 10f;
				return;
			}
			if (this.category == "Luxury")
			{
				this.salableStockPrefab = this.SalableResourceStockPrefab;
				this.ResourceType = ResourceDefinition.Type.Luxury;
				this.SalableStocksTable.HorizontalMargin = 6f;
				this.SalableStocksTable.HorizontalSpacing = 24f;
				return;
			}
			if (this.category == "Booster")
			{
				this.salableStockPrefab = this.SalableBoosterStockPrefab;
				this.SalableStocksTable.HorizontalMargin = 6f;
				this.SalableStocksTable.HorizontalSpacing = 24f;
				// Boosters store Common as the type, but the booster path in RefreshContent never
				// filters by type.
				this.ResourceType = ResourceDefinition.Type.Common;
			}
		}
	}

	public ResourceDefinition SelectedResourceDefinition { get; private set; }

	public BoosterDefinition SelectedBoosterDefinition { get; private set; }

	public Empire Empire
	{
		get
		{
			return this.empire;
		}
		private set
		{
			// Setting the agency properties to null runs their setters, which unsubscribe from the
			// old empire's agencies before the new ones are subscribed.
			if (this.empire != null)
			{
				this.DepartmentOfEducation = null;
				this.DepartmentOfTheTreasury = null;
			}
			this.empire = value;
			if (this.empire != null)
			{
				this.DepartmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
				this.DepartmentOfEducation = this.Empire.GetAgency<DepartmentOfEducation>();
			}
		}
	}

	public ResourceDefinition.Type ResourceType { get; set; }

	private DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return this.departmentOfTheTreasury;
		}
		set
		{
			// Removing before adding keeps at most one handler attached, even if the same treasury
			// is assigned twice.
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

	private DepartmentOfEducation DepartmentOfEducation
	{
		get
		{
			return this.departmentOfEducation;
		}
		set
		{
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.VaultItemsCollectionChange -= new CollectionChangeEventHandler(this.DepartmentOfEducation_VaultItemsCollectionChange);
			}
			this.departmentOfEducation = value;
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.VaultItemsCollectionChange += new CollectionChangeEventHandler(this.DepartmentOfEducation_VaultItemsCollectionChange);
			}
		}
	}

	// Methods
	public void Bind(Empire empire)
	{
		this.Empire = empire;
	}

	public void Unbind()
	{
		// Rows are unbound using the component type of the current category; a row without that
		// component is skipped.
		if (base.Category == "Booster")
		{
			List<AgeTransform> children = this.SalableStocksTable.GetChildren();
			for (int i = 0; i < children.Count; i++)
			{
				SalableBoosterStock boosterStock = children[i].GetComponent<SalableBoosterStock>();
				if (boosterStock != null)
				{
					boosterStock.Unbind();
				}
			}
		}
		else
		{
			List<AgeTransform> children = this.SalableStocksTable.GetChildren();
			for (int j = 0; j < children.Count; j++)
			{
				SalableResourceStock resourceStock = children[j].GetComponent<SalableResourceStock>();
				if (resourceStock != null)
				{
					resourceStock.Unbind();
				}
			}
		}
		this.Empire = null;
		this.parent = null;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (base.Category == "Booster")
		{
			IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
			// Stacks are rebuilt from scratch on each refresh.
			this.stackedBoosters.Clear();
			this.vaultBoosters = this.DepartmentOfEducation.GetVaultItems<BoosterDefinition>();
			for (int i = 0; i < this.vaultBoosters.Count; i++)
			{
				BoosterDefinition boosterDefinition = this.vaultBoosters[i].Constructible as BoosterDefinition;
				if (boosterDefinition != null)
				{
					// Vault items are grouped by definition name: items A, A, B give two stacks,
					// the first fed two items.
					GuiStackedBooster guiStackedBooster = this.stackedBoosters.Find((GuiStackedBooster booster) => booster.BoosterDefinition.Name == boosterDefinition.Name);
					if (guiStackedBooster == null)
					{
						guiStackedBooster = new GuiStackedBooster(boosterDefinition);
						this.stackedBoosters.Add(guiStackedBooster);
					}
					guiStackedBooster.AddVaultBooster(this.vaultBoosters[i]);
				}
			}
			// Sorting by name gives the same row order on every refresh, whatever the vault order.
			this.stackedBoosters.Sort((GuiStackedBooster left, GuiStackedBooster right) =>
			{
				return left.BoosterDefinition.Name.CompareTo(right.BoosterDefinition.Name);
			});
			// Rows are reserved for the stack count with the chosen prefab, then each is filled by
			// RefreshSalableBoosterStock through the delegate.
			this.SalableStocksTable.ReserveChildren(this.stackedBoosters.Count, this.salableStockPrefab, "Item");
			this.SalableStocksTable.RefreshChildrenIList<GuiStackedBooster>(this.stackedBoosters, this.refreshSalableBoosterStockDelegate, true, false);
			// A previous selection is searched for among the new rows; otherwise the clear path
			// tells the client nothing is selected.
			if (this.SelectedBoosterDefinition != null)
			{
				this.TryReselectBoosterStock();
				return;
			}
			this.OnToggleSalableBoosterStock(null);
			return;
		}
		else
		{
			IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
			ResourceDefinition[] values = database.GetValues();
			this.filteredResources.Clear();
			if (values != null && values.Length > 0)
			{
				for (int j = 0; j < values.Length; j++)
				{
					ResourceDefinition resourceDefinition = values[j];
					// Only definitions of the type set by Category become rows; Luxury, for
					// instance, skips strategic resources.
					if (resourceDefinition.ResourceType == this.ResourceType)
					{
						this.filteredResources.Add(resourceDefinition);
					}
				}
				this.SalableStocksTable.ReserveChildren(this.filteredResources.Count, this.salableStockPrefab, "Item");
				this.SalableStocksTable.RefreshChildrenIList<ResourceDefinition>(this.filteredResources, this.refreshSalableResourceStockDelegate, true, false);
			}
			if (this.SelectedResourceDefinition != null)
			{
				this.TryReselectResourceStock();
				return;
			}
			this.OnToggleSalableResourceStock(null);
			return;
		}
	}

	public void OnToggleSalableResourceStock(SalableResourceStock salableResourceStock)
	{
		// Selection follows the row's toggle, so turning an on toggle off clears it, as does a
		// null row.
		if (salableResourceStock != null && salableResourceStock.SelectionToggle.State)
		{
			this.SelectedResourceDefinition = salableResourceStock.ResourceDefinition;
		}
		else
		{
			this.SelectedResourceDefinition = null;
		}
		// EnforceRadio must run after the selection is stored, because it compares every row
		// against it.
		this.EnforceRadio();
		// The client hears only while the panel is visible; a non-null row is sent even when its
		// toggle just went off.
		if (base.IsVisible && this.selectionClient != null)
		{
			if (salableResourceStock != null)
			{
				this.selectionClient.SendMessage("OnToggleResourceStock", salableResourceStock);
				return;
			}
			this.selectionClient.SendMessage("OnToggleResourceStockOff");
		}
	}

	public void OnToggleSalableBoosterStock(SalableBoosterStock salableBoosterStock)
	{
		if (salableBoosterStock != null && salableBoosterStock.SelectionToggle.State)
		{
			this.SelectedBoosterDefinition = salableBoosterStock.BoosterDefinition;
		}
		else
		{
			this.SelectedBoosterDefinition = null;
		}
		this.EnforceRadio();
		if (base.IsVisible && this.selectionClient != null)
		{
			if (salableBoosterStock != null)
			{
				this.selectionClient.SendMessage("OnToggleBoosterStock", salableBoosterStock);
				return;
			}
			this.selectionClient.SendMessage("OnToggleBoosterStockOff");
		}
	}

	protected override IEnumerator OnLoad()
	{
		// Delegates and lists are created after base loading; RefreshContent and OnUnload rely on
		// them.
		yield return base.OnLoad();
		this.refreshSalableResourceStockDelegate = new AgeTransform.RefreshTableItem<ResourceDefinition>(this.RefreshSalableResourceStock);
		this.refreshSalableBoosterStockDelegate = new AgeTransform.RefreshTableItem<GuiStackedBooster>(this.RefreshSalableBoosterStock);
		this.filteredResources = new List<ResourceDefinition>();
		this.stackedBoosters = new List<GuiStackedBooster>();
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Selection is cleared before base.OnHide is awaited; the toggle handlers notify the
		// client only while IsVisible is true.
		if (base.Category == "Booster")
		{
			this.OnToggleSalableBoosterStock(null);
		}
		else
		{
			this.OnToggleSalableResourceStock(null);
		}
		yield return base.OnHide(instant);
		yield break;
	}

	protected override void OnUnload()
	{
		// Lists and delegates are released, so a later refresh would need OnLoad to run again.
		this.stackedBoosters.Clear();
		this.stackedBoosters = null;
		this.filteredResources.Clear();
		this.filteredResources = null;
		this.SalableStocksTable.DestroyAllChildren();
		this.refreshSalableResourceStockDelegate = null;
		this.refreshSalableBoosterStockDelegate = null;
		base.OnUnload();
	}

	protected override void OnUnloadGame(IGame game)
	{
		// Rows are destroyed with the game, since they hold that game's definitions and stacks.
		this.SalableStocksTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}

	private void EnforceRadio()
	{
		if (base.Category == "Booster")
		{
			List<SalableBoosterStock> boosterStocks = this.SalableStocksTable.GetChildren().ConvertAll<SalableBoosterStock>((AgeTransform transform) => transform.GetComponent<SalableBoosterStock>());
			for (int i = 0; i < boosterStocks.Count; i++)
			{
				// Reference comparison: each row not holding the selected definition is switched
				// off, so with nothing selected every row holding a definition goes off.
				if (boosterStocks[i].BoosterDefinition != this.SelectedBoosterDefinition)
				{
					boosterStocks[i].SelectionToggle.State = false;
				}
			}
			return;
		}
		List<SalableResourceStock> resourceStocks = this.SalableStocksTable.GetChildren().ConvertAll<SalableResourceStock>((AgeTransform transform) => transform.GetComponent<SalableResourceStock>());
		for (int j = 0; j < resourceStocks.Count; j++)
		{
			if (resourceStocks[j].ResourceDefinition != this.SelectedResourceDefinition)
			{
				resourceStocks[j].SelectionToggle.State = false;
			}
		}
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		if (base.IsVisible)
		{
			SalableResourceStock[] componentsInChildren = this.SalableStocksTable.GetComponentsInChildren<SalableResourceStock>();
			// The whole list is refreshed only if some row shows the changed resource, matched by
			// name.
			SalableResourceStock salableResourceStock = componentsInChildren.FirstOrDefault((SalableResourceStock predicate) => predicate.ResourceDefinition.Name == e.ResourceDefinition.Name);
			if (salableResourceStock != null)
			{
				this.RefreshContent();
			}
		}
	}

	private void DepartmentOfEducation_VaultItemsCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// Vault changes matter only to the booster list.
		if (base.IsVisible && base.Category == "Booster")
		{
			this.RefreshContent();
		}
	}

	private void RefreshSalableResourceStock(AgeTransform tableitem, ResourceDefinition definition, int index)
	{
		if (this.Empire == null || this.DepartmentOfTheTreasury == null)
		{
			return;
		}
		float stockValue = 0f;
		// If the lookup fails, stockValue stays 0 and the row is shown as empty and disabled.
		if (!this.DepartmentOfTheTreasury.TryGetResourceStockValue(this.Empire.SimulationObject, definition.Name, out stockValue, false))
		{
		}
		SalableResourceStock resourceStock = tableitem.GetComponent<SalableResourceStock>();
		// Binding on each fill makes sure the row reports its toggle to this panel.
		resourceStock.Bind(this);
		resourceStock.RefreshContent(definition, stockValue, this.Empire.SimulationObject);
	}

	private void RefreshSalableBoosterStock(AgeTransform tableitem, GuiStackedBooster guiStackedBooster, int index)
	{
		if (this.Empire == null || this.DepartmentOfEducation == null)
		{
			return;
		}
		SalableBoosterStock boosterStock = tableitem.GetComponent<SalableBoosterStock>();
		if (boosterStock != null)
		{
			boosterStock.Bind(guiStackedBooster, this);
			boosterStock.RefreshContent();
		}
	}

	/// <summary>
	/// Only a row that is shown, holds the same definition by reference and still has stock is
	/// reselected; a hidden row at alpha 0.005 passes the alpha test but fails on Quantity. If none
	/// qualifies, the selection is cleared.
	/// </summary>
	private void TryReselectResourceStock()
	{
		List<AgeTransform> children = this.SalableStocksTable.GetChildren();
		for (int i = 0; i < children.Count; i++)
		{
			if (children[i].Alpha > 0f)
			{
				SalableResourceStock resourceStock = children[i].GetComponent<SalableResourceStock>();
				if (resourceStock.ResourceDefinition == this.SelectedResourceDefinition && resourceStock.Quantity > 0)
				{
					resourceStock.SelectionToggle.State = true;
					this.OnToggleSalableResourceStock(resourceStock);
					return;
				}
			}
		}
		this.OnToggleSalableResourceStock(null);
	}

	/// <summary>
	/// Same rule as for resources: a stack whose count dropped to 0 is not reselected.
	/// </summary>
	private void TryReselectBoosterStock()
	{
		List<AgeTransform> children = this.SalableStocksTable.GetChildren();
		for (int i = 0; i < children.Count; i++)
		{
			if (children[i].Alpha > 0f)
			{
				SalableBoosterStock boosterStock = children[i].GetComponent<SalableBoosterStock>();
				if (boosterStock.BoosterDefinition == this.SelectedBoosterDefinition && boosterStock.Quantity > 0)
				{
					boosterStock.SelectionToggle.State = true;
					this.OnToggleSalableBoosterStock(boosterStock);
					return;
				}
			}
		}
		this.OnToggleSalableBoosterStock(null);
	}
}
