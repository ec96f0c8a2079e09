/*
 * Shows a bound city's region: its name, which empire controls it, the minor faction there with
 * each village's status, and the region resources the bound empire can see. Bind hooks the city,
 * its region, the city's empire and that empire's science agency, and their refresh events rerun
 * RefreshContent; Unbind detaches the same handlers. OnLoadGame must run before the tables are
 * filled, since it fetches the world positioning service and builds the row delegates;
 * OnUnloadGame releases them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class RegionPanel : GuiPanel
{
	public Region Region
	{
		get;
		private set;
	}

	public City City
	{
		get;
		private set;
	}

	public Empire Empire
	{
		get;
		private set;
	}

	/// <summary>
	/// The setter moves the TechnologyUnlocked subscription from the old agency to the new one, so
	/// assigning null detaches it and reassigning never subscribes twice.
	/// </summary>
	private DepartmentOfScience DepartmentOfScience
	{
		get
		{
			return this.departmentOfScience;
		}
		set
		{
			if (this.departmentOfScience != null)
			{
				this.departmentOfScience.TechnologyUnlocked -= new DepartmentOfScience.ConstructibleElementEventHandler(this.DepartmentOfScience_TechnologyUnlocked);
			}
			this.departmentOfScience = value;
			if (this.departmentOfScience != null)
			{
				this.departmentOfScience.TechnologyUnlocked += new DepartmentOfScience.ConstructibleElementEventHandler(this.DepartmentOfScience_TechnologyUnlocked);
			}
		}
	}

	private IWorldPositionningService WorldPositionningService
	{
		get;
		set;
	}

	/// <summary>
	/// Any earlier binding is released first so handlers from the previous city stop calling into
	/// this panel. A null city leaves everything unbound. Empire and DepartmentOfScience are
	/// assigned only when the city has an empire, and otherwise remain null from Unbind.
	/// </summary>
	public void Bind(City city)
	{
		if (this.City != null)
		{
			this.Unbind();
		}
		if (city != null)
		{
			this.City = city;
			this.Region = this.City.Region;
			this.Region.UserDefinedNameChange += new EventHandler(this.Region_UserDefinedNameChange);
			this.City.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.City_Refreshed);
			this.City.DescriptorCollectionChanged += new CollectionChangeEventHandler(this.Collection_Refreshed);
			if (this.City.Empire != null)
			{
				this.Empire = this.City.Empire;
				this.Empire.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Empire_Refreshed);
				this.DepartmentOfScience = this.Empire.GetAgency<DepartmentOfScience>();
			}
		}
	}

	/// <summary>
	/// With no city bound, only the base refresh and ApplyDirtyStructure run.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.City != null && this.Region != null)
		{
			this.RegionName.Text = this.Region.LocalizedName;
			// The bound empire is the city's own empire, so this checks whether the city appears
			// in that empire's list of cities.
			ReadOnlyCollection<City> cities = this.Empire.GetAgency<DepartmentOfTheInterior>().Cities;
			bool isOwnCity = false;
			if (cities != null && cities.Count > 0 && cities.Contains(this.City))
			{
				isOwnCity = true;
			}
			// For a city outside that list both navigation arrows are hidden and the name takes
			// the hover color of its color switch.
			if (!isOwnCity)
			{
				this.NavigatePrevious.AgeTransform.Visible = false;
				this.NavigateNext.AgeTransform.Visible = false;
				this.RegionName.TintColor = this.RegionName.GetComponent<AgeModifierColorSwitch>().HoverColor;
			}
			else
			{
				// The arrows follow the position of the region's city in the list: with 3 cities,
				// index 0 shows only Next, index 2 only Previous, index 1 both.
				int cityIndex = cities.IndexOf(this.Region.City);
				this.NavigatePrevious.AgeTransform.Visible = (cityIndex > 0);
				this.NavigateNext.AgeTransform.Visible = (cityIndex < cities.Count - 1);
			}
			// The two control images swap by alpha, and NoOverroll is set on whichever one is
			// hidden.
			if (this.Region.City == null)
			{
				this.NoControlledEmpireImage.AgeTransform.Alpha = 1f;
				this.ControllingEmpireImage.AgeTransform.Alpha = 0f;
				this.NoControlledEmpireImage.AgeTransform.NoOverroll = false;
				this.ControllingEmpireImage.AgeTransform.NoOverroll = true;
			}
			else
			{
				this.NoControlledEmpireImage.AgeTransform.Alpha = 0f;
				this.ControllingEmpireImage.AgeTransform.Alpha = 1f;
				this.NoControlledEmpireImage.AgeTransform.NoOverroll = true;
				this.ControllingEmpireImage.AgeTransform.NoOverroll = false;
				this.ControllingEmpireImage.TintColor = this.Region.City.Empire.Color;
				GuiElement affinityGuiElement;
				Texture2D affinityIcon;
				// The icon is replaced only when both the affinity element and its small logo
				// texture are found; otherwise the previous image stays.
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.Region.City.Empire.Faction.Affinity.Name, out affinityGuiElement) && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(affinityGuiElement, GuiPanel.IconSize.LogoSmall, out affinityIcon))
				{
					this.ControllingEmpireImage.Image = affinityIcon;
				}
				IGameService gameService = Services.GetService<IGameService>();
				IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
				// The active player's tooltip uses the key as is; for other empires the localized
				// text has $Empire replaced by "faction name / empire name".
				if (this.Region.City.Empire == playerControllerRepositoryService.ActivePlayerController.Empire)
				{
					this.ControllingEmpireImage.AgeTransform.AgeTooltip.Content = "%RegionControlYouDescription";
				}
				else
				{
					this.temp = AgeLocalizer.Instance.LocalizeString("%RegionControlOtherDescription");
					this.ControllingEmpireImage.AgeTransform.AgeTooltip.Content = this.temp.Replace("$Empire", this.Region.City.Empire.Faction.LocalizedName + " / " + this.Region.City.Empire.LocalizedName);
				}
			}
			if (this.Region.MinorEmpire != null)
			{
				this.NoMinorFactionTitle.Alpha = 0f;
				this.MinorFactionImage.AgeTransform.Alpha = 1f;
				BarbarianCouncil barbarianCouncil = this.Region.MinorEmpire.GetAgency<BarbarianCouncil>();
				bool isVillageExplored = false;
				// A village counts as explored when its tile's exploration bits share at least one
				// bit with the bound empire's bits; the first match stops the scan.
				for (int i = 0; i < barbarianCouncil.Villages.Count; i++)
				{
					if ((this.WorldPositionningService.GetExplorationBits(barbarianCouncil.Villages[i].WorldPosition) & this.Empire.Bits) > 0)
					{
						isVillageExplored = true;
						break;
					}
				}
				// Explored factions show their own title, description and icon; otherwise the
				// generic "MinorFactionUnknown" element is used. In both branches the image's
				// tooltip copies the title's tooltip.
				if (isVillageExplored)
				{
					GuiElement minorFactionGuiElement;
					if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.Region.MinorEmpire.Faction.Name, out minorFactionGuiElement))
					{
						this.MinorFactionTitle.Text = minorFactionGuiElement.Title;
						this.MinorFactionTitle.AgeTransform.AgeTooltip.Class = string.Empty;
						this.MinorFactionTitle.AgeTransform.AgeTooltip.Content = minorFactionGuiElement.Description;
						Texture2D minorFactionIcon;
						if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(minorFactionGuiElement, GuiPanel.IconSize.Small, out minorFactionIcon))
						{
							this.MinorFactionImage.Image = minorFactionIcon;
							this.MinorFactionImage.AgeTransform.AgeTooltip.Copy(this.MinorFactionTitle.AgeTransform.AgeTooltip);
						}
					}
				}
				else
				{
					GuiElement unknownFactionGuiElement;
					if (base.GuiService.GuiPanelHelper.TryGetGuiElement("MinorFactionUnknown", out unknownFactionGuiElement))
					{
						this.MinorFactionTitle.Text = unknownFactionGuiElement.Title;
						this.MinorFactionTitle.AgeTransform.AgeTooltip.Class = string.Empty;
						this.MinorFactionTitle.AgeTransform.AgeTooltip.Content = unknownFactionGuiElement.Description;
						Texture2D unknownFactionIcon;
						if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(unknownFactionGuiElement, GuiPanel.IconSize.Small, out unknownFactionIcon))
						{
							this.MinorFactionImage.Image = unknownFactionIcon;
							this.MinorFactionImage.AgeTransform.AgeTooltip.Copy(this.MinorFactionTitle.AgeTransform.AgeTooltip);
						}
					}
				}
				// One row per village is reserved from the prefab, then UpdateVillage fills each
				// row through the delegate made in OnLoadGame.
				this.MinorVillagesTable.ReserveChildren(barbarianCouncil.Villages.Count, this.MinorVillageOccurencePrefab, "MinorVillage");
				this.MinorVillagesTable.RefreshChildrenIList<Village>(barbarianCouncil.Villages, this.updateVillageDelegate, false, false);
			}
			else
			{
				this.MinorFactionTitle.Text = string.Empty;
				this.MinorFactionImage.AgeTransform.Alpha = 0f;
				this.NoMinorFactionTitle.Alpha = 1f;
			}
			// Resources are refreshed on every bound refresh, after the minor faction section.
			this.RefreshResources();
		}
		base.AgeTransform.ApplyDirtyStructure();
	}

	/// <summary>
	/// Each reference is cleared only after its handler is removed; steps whose reference is
	/// already null are skipped. Setting DepartmentOfScience to null goes through its setter, which
	/// unsubscribes.
	/// </summary>
	public void Unbind()
	{
		if (this.DepartmentOfScience != null)
		{
			this.DepartmentOfScience = null;
		}
		if (this.Empire != null)
		{
			this.Empire.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Empire_Refreshed);
			this.Empire = null;
		}
		if (this.Region != null)
		{
			this.Region.UserDefinedNameChange -= new EventHandler(this.Region_UserDefinedNameChange);
			this.Region = null;
		}
		if (this.City != null)
		{
			this.City.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.City_Refreshed);
			this.City.DescriptorCollectionChanged -= new CollectionChangeEventHandler(this.Collection_Refreshed);
			this.City = null;
		}
	}

	/// <summary>
	/// Fetches the world positioning service used by the exploration checks, clears the shared GUI
	/// simulation, and creates the delegates the village and resource tables need.
	/// </summary>
	protected override IEnumerator OnLoadGame()
	{
		 yield return base.OnLoadGame();
		 IGameService gameService = Services.GetService<IGameService>();
		 this.WorldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		 GuiSimulation.Instance.Clear();
		 this.updateVillageDelegate = new AgeTransform.RefreshTableItem<Village>(this.UpdateVillage);
		 this.updateResourceDelegate = new AgeTransform.RefreshTableItem<PointOfInterest>(this.UpdateResource);
		 yield break;
	}

	/// <summary>
	/// Content is refreshed each time the panel is shown, after the base show completes.
	/// </summary>
	protected override IEnumerator OnShow(params object[] parameters)
	{
		 yield return base.OnShow(parameters);
		 this.RefreshContent();
		 yield break;
	}

	/// <summary>
	/// Resource rows are destroyed before the base unload.
	/// </summary>
	protected override void OnUnload()
	{
		this.ResourcesTable.DestroyAllChildren();
		base.OnUnload();
	}

	/// <summary>
	/// Releases what OnLoadGame set up, destroys the resource rows and clears the shared GUI
	/// simulation before the base unload.
	/// </summary>
	protected override void OnUnloadGame(IGame game)
	{
		this.updateVillageDelegate = null;
		this.updateResourceDelegate = null;
		this.WorldPositionningService = null;
		this.ResourcesTable.DestroyAllChildren();
		GuiSimulation.Instance.Clear();
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// A newly researched technology can reveal resources, so only the resource list is rebuilt,
	/// and only while the panel is visible.
	/// </summary>
	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
	{
		if (base.IsVisible)
		{
			this.RefreshResources();
		}
	}

	/// <summary>
	/// Only the name label changes; senders that are not regions are ignored.
	/// </summary>
	private void Region_UserDefinedNameChange(object sender, EventArgs e)
	{
		if (sender is Region)
		{
			this.RegionName.Text = (sender as Region).LocalizedName;
		}
	}

	/// <summary>
	/// The second argument is true when the point has an improvement or showOwnership is false.
	/// </summary>
	private void UpdateResource(AgeTransform tableitem, PointOfInterest resourcePoint, int index)
	{
		ResourceOccurence resourceOccurence = tableitem.GetComponent<ResourceOccurence>();
		if (resourceOccurence != null)
		{
			resourceOccurence.RefreshContent(resourcePoint, resourcePoint.PointOfInterestImprovement != null || !this.showOwnership, this.Empire);
			resourceOccurence.AgeTransform.AgeTooltip.Anchor = this.ResourcesTable;
		}
	}

	/// <summary>
	/// Status key: "VillageStatusUnknown" unless the tile is explored by the bound empire; once
	/// explored, no improvement gives Destroyed, not pacified gives Hostile, otherwise Pacified.
	/// Nothing is changed when the empire is null or the status element is not found.
	/// </summary>
	private void UpdateVillage(AgeTransform tableitem, Village village, int index)
	{
		if (this.Empire != null)
		{
			this.villageStatusName = "VillageStatusUnknown";
			if ((this.WorldPositionningService.GetExplorationBits(village.WorldPosition) & this.Empire.Bits) > 0)
			{
				if (village.PointOfInterest.PointOfInterestImprovement == null)
				{
					this.villageStatusName = "VillageStatusDestroyed";
				}
				else if (!village.HasBeenPacified)
				{
					this.villageStatusName = "VillageStatusHostile";
				}
				else
				{
					this.villageStatusName = "VillageStatusPacified";
				}
			}
			GuiElement statusGuiElement;
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.villageStatusName, out statusGuiElement))
			{
				tableitem.AgeTooltip.Content = statusGuiElement.Description;
				tableitem.AgeTooltip.Anchor = this.ResourcesTable;
				AgePrimitiveImage villageImage = tableitem.GetComponent<AgePrimitiveImage>();
				Texture2D statusIcon;
				if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(statusGuiElement, GuiPanel.IconSize.Small, out statusIcon))
				{
					villageImage.Image = statusIcon;
				}
				ExtendedGuiElement extendedGuiElement = statusGuiElement as ExtendedGuiElement;
				// The tint comes from the status element cast to ExtendedGuiElement.
				villageImage.TintColor = extendedGuiElement.Color;
			}
		}
	}

	/// <summary>
	/// Each of these three handlers reruns the whole RefreshContent.
	/// </summary>
	private void City_Refreshed(object sender)
	{
		this.RefreshContent();
	}

	private void Collection_Refreshed(object sender, CollectionChangeEventArgs args)
	{
		this.RefreshContent();
	}

	private void Empire_Refreshed(object sender)
	{
		this.RefreshContent();
	}

	/// <summary>
	/// With visible resources, rows are reserved and filled and the empty title is hidden. With
	/// none, existing rows are not destroyed but hidden by alpha 0, and the "no resources" title is
	/// shown.
	/// </summary>
	private void RefreshResources()
	{
		List<PointOfInterest> visibleResources = this.GetVisibleResources();
		if (visibleResources.Count > 0)
		{
			this.ResourcesTable.ReserveChildren(visibleResources.Count, this.ResourceOccurencePrefab, "Resource");
			this.ResourcesTable.RefreshChildrenIList<PointOfInterest>(visibleResources, this.updateResourceDelegate, false, false);
			this.NoResourcesTitle.Alpha = 0f;
			return;
		}
		for (int i = 0; i < this.ResourcesTable.GetChildren().Count; i++)
		{
			this.ResourcesTable.GetChildren()[i].Alpha = 0f;
		}
		this.NoResourcesTitle.Alpha = 1f;
	}

	/// <summary>
	/// A resource is kept only if its definition names a VisibilityTechnology, the bound empire has
	/// researched that technology, and its tile is explored by the bound empire. Resources whose
	/// definition lacks that key are never listed.
	/// </summary>
	private List<PointOfInterest> GetVisibleResources()
	{
		List<PointOfInterest> visibleResources = new List<PointOfInterest>();
		ReadOnlyCollection<PointOfInterest> regionResources = GuiSimulation.Instance.FilterRegionResources(this.Region);
		for (int i = 0; i < regionResources.Count; i++)
		{
			string visibilityTechnology = string.Empty;
			if (regionResources[i].PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out visibilityTechnology) && this.DepartmentOfScience.GetTechnologyState(visibilityTechnology) == DepartmentOfScience.ConstructibleElement.State.Researched && (this.WorldPositionningService.GetExplorationBits(regionResources[i].WorldPosition) & this.Empire.Bits) > 0)
			{
				visibleResources.Add(regionResources[i]);
			}
		}
		return visibleResources;
	}

	/// <summary>
	/// Opens the city naming modal with the bound city as its only parameter.
	/// </summary>
	private void OnRenameCityCB(GameObject obj)
	{
		base.GuiService.GetGuiPanel<CityNameModalPanel>().Show(new object[]
		{
			this.City
		});
	}

	/// <summary>
	/// Backing field read and written only through the DepartmentOfScience property, which keeps
	/// the event subscription in step.
	/// </summary>
	private DepartmentOfScience departmentOfScience;

	public AgePrimitiveImage NoControlledEmpireImage;

	public AgePrimitiveImage ControllingEmpireImage;

	public AgeControlButton NavigateNext;

	public AgeControlButton NavigatePrevious;

	public AgePrimitiveLabel RegionName;

	public AgePrimitiveLabel MinorFactionTitle;

	public AgePrimitiveImage MinorFactionImage;

	public AgeTransform NoMinorFactionTitle;

	public AgeTransform MinorVillagesTable;

	public Transform MinorVillageOccurencePrefab;

	public AgeTransform ResourcesTable;

	public AgeTransform NoResourcesTitle;

	public Transform ResourceOccurencePrefab;

	public AgeTransform NoTradeRoutesTitle;

	/// <summary>
	/// Read by UpdateResource to choose the flag passed to each resource row.
	/// </summary>
	private bool showOwnership;

	private AgeTransform.RefreshTableItem<Village> updateVillageDelegate;

	private AgeTransform.RefreshTableItem<PointOfInterest> updateResourceDelegate;

	/// <summary>
	/// Holds the status key chosen by the latest UpdateVillage call.
	/// </summary>
	private string villageStatusName = string.Empty;

	/// <summary>
	/// Holds the localized control tooltip template before $Empire is replaced.
	/// </summary>
	private string temp = string.Empty;
}
