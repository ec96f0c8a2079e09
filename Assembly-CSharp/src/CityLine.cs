/*
 * Shows one city as a row of a list: region name, population and the turns to the next growth
 * step, approval, assigned hero, minor faction, the outputs of each type listed in the static
 * FidsTypes, visible resources, current construction and garrison count. Bind stores the city and
 * a selection client and subscribes to the city, garrison, empire and construction-queue events;
 * each of those handlers ends in RefreshContent. Unbind removes the same subscriptions, and
 * OnDestroy calls it. The static Fids lists and ResourceOccurencePrefab are shared by all rows and
 * must be filled before rows refresh. RefreshContent needs the services that Bind fetches, so Bind
 * must run first.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class CityLine : MonoBehaviour
{
    /// <summary>
    /// Shared by every row: each click callback writes its own city here before messaging the
    /// selection client, so the client reads this field to learn which city was picked.
    /// </summary>
    public static City CurrentCity;

    /// <summary>
    /// Property names read by index together with FidsPopulations, FidsColors, FidsOutputs,
    /// FidsPopulation and GuiSimulation.Instance.FIMSTooltipTotal. RefreshContent loops over this
    /// list's Count, so FidsColors and FidsPopulations need at least as many entries.
    /// </summary>
    public static List<string> FidsTypes;

    public static List<string> FidsPopulations;

    public static List<Color> FidsColors;

    /// <summary>
    /// Template that ShowResources instantiates once for each visible resource row.
    /// </summary>
    public static Transform ResourceOccurencePrefab = null;

    public AgePrimitiveLabel CityTitle;

    public AgePrimitiveLabel PopulationValue;

    public AgeTransform PopulationGainImage;

    public AgeTransform PopulationStableImage;

    public AgeTransform PopulationLossImage;

    public AgePrimitiveLabel PopulationTurnsValue;

    public AgeTransform ApprovalGauge;

    public AgePrimitiveLabel ApprovalState;

    public HeroCard HeroCard;

    public AgePrimitiveImage MinorFaction;

    public AgePrimitiveLabel MinorFactionName;

    public AgeControlButton PopulationShortcutButton;

    /// <summary>
    /// Bind walks these labels in order and stops at the first one that has no tooltip.
    /// </summary>
    public AgePrimitiveLabel[] FidsOutputs;

    public AgePrimitiveLabel[] FidsPopulation;

    public AgeTransform ResourcesGroup;

    public AgeTransform ResourcesTable;

    public AgePrimitiveImage ConstructionImage;

    public AgePrimitiveLabel ConstructionName;

    public AgePrimitiveImage ConstructionTurnIcon;

    public AgePrimitiveLabel ConstructionTurns;

    public AgeControlButton ConstructionShortcutButton;

    public AgePrimitiveLabel GarrisonSize;

    public AgeControlButton GarrisonShortcutButton;

    public AIDropList AIDropList;

    public AgeControlToggle SelectionToggle;

    public AgeControlButton DoubleClickButton;

    /// <summary>
    /// Rebuilt by RefreshHeroCard on every call, and null while the city has no hero.
    /// </summary>
    private GuiHero guiHero;

    /// <summary>
    /// Object that the click callbacks notify through SendMessage. Bind sets it and Unbind clears
    /// it.
    /// </summary>
    private GameObject selectionClient;

    private List<StaticString> administrationSpecialization;

    private bool readOnly;

    /// <summary>
    /// Output buffer for the truncated faction name in RefreshMinorFaction.
    /// </summary>
    private string temp = string.Empty;

    public AgeTransform AgeTransform
    {
        get
        {
            // Looked up with GetComponent on every access rather than cached.
            AgeTransform result = this.GetComponent<AgeTransform>();
            return result;
        }
    }

    public City City { get; private set; }

    public System.IComparable Comparable { get; set; }

    public ConstructionQueue ConstructionQueue { get; private set; }

    public PlayerController PlayerController { get; private set; }

    /// <summary>
    /// RefreshContent reads this on each call to disable the shortcut buttons, the hero card and
    /// the AI list.
    /// </summary>
    public bool ReadOnly { get; set; }

    public IWorldPositionningService WorldPositionningService { get; set; }

    /// <summary>
    /// Binding a new city first unbinds the old one, so events from the previous city stop
    /// refreshing this row.
    /// </summary>
    public void Bind(City city, GameObject client)
    {
        if (this.City != null)
        {
            this.Unbind();
        }
        this.City = city;
        // These four subscriptions are the ones Unbind removes. A handler added here without a
        // matching removal would keep the row attached to the city.
        this.City.Refreshed += this.City_Refreshed;
        ((IGarrison)this.City).StandardUnitCollectionChange += this.Garrison_Refreshed;
        if (this.City.Empire != null)
        {
            ((SimulationObjectWrapper)this.City.Empire).Refreshed += this.Simulation_Refreshed;
        }
        DepartmentOfIndustry agency = this.City.Empire.GetAgency<DepartmentOfIndustry>();
        // The queue can be null. In that case no queue event is subscribed, and RefreshContent
        // shows no construction.
        this.ConstructionQueue = agency.GetConstructionQueue(this.City);
        if (this.ConstructionQueue != null)
        {
            this.ConstructionQueue.CollectionChanged += this.ConstructionQueue_CollectionChanged;
        }
        this.RefreshHeroCard();
        this.selectionClient = client;
        if (this.ConstructionShortcutButton != null)
        {
            this.ConstructionShortcutButton.OnActivateObject = base.gameObject;
        }
        if (this.GarrisonShortcutButton != null)
        {
            this.GarrisonShortcutButton.OnActivateObject = base.gameObject;
        }
        if (this.PopulationShortcutButton != null)
        {
            this.PopulationShortcutButton.OnActivateObject = base.gameObject;
        }
        this.AIDropList.Bind(this.City, this.selectionClient);
        // Labels already carrying tooltip data from an earlier Bind only have their context
        // retargeted to the new city. Labels without data get a new SimulationPropertyTooltipData
        // built from FidsTypes[i] and FIMSTooltipTotal[i], under the "FIDS" tooltip class. The
        // first label without a tooltip ends the loop, so the labels after it stay unconfigured.
        for (int i = 0; i < this.FidsOutputs.Length; i++)
        {
            if (this.FidsOutputs[i].AgeTransform.AgeTooltip == null)
            {
                break;
            }
            SimulationPropertyTooltipData simulationPropertyTooltipData = this.FidsOutputs[i].AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;
            if (simulationPropertyTooltipData == null)
            {
                this.FidsOutputs[i].AgeTransform.AgeTooltip.Class = "FIDS";
                this.FidsOutputs[i].AgeTransform.AgeTooltip.Content = CityLine.FidsTypes[i];
                simulationPropertyTooltipData = new SimulationPropertyTooltipData(FidsTypes[i], GuiSimulation.Instance.FIMSTooltipTotal[i], this.City);
                this.FidsOutputs[i].AgeTransform.AgeTooltip.ClientData = simulationPropertyTooltipData;
            }
            else
            {
                simulationPropertyTooltipData.Context = this.City;
            }
        }
        // ShowMinorFaction reads these two services, which is why RefreshContent must not run
        // before Bind completes.
        IGameService service = Services.GetService<IGameService>();
        this.PlayerController = service.Game.Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
        this.WorldPositionningService = service.Game.Services.GetService<IWorldPositionningService>();
    }

    /// <summary>
    /// The city and queue steps are null-checked, so a second call, such as from OnDestroy after an
    /// explicit Unbind, does not detach anything twice.
    /// </summary>
    public void Unbind()
    {
        this.PlayerController = null;
        this.WorldPositionningService = null;
        if (this.AIDropList != null)
        {
            this.AIDropList.Unbind();
        }
        if (this.HeroCard != null)
        {
            this.HeroCard.Unbind();
        }
        if (this.ConstructionQueue != null)
        {
            this.ConstructionQueue.CollectionChanged -= this.ConstructionQueue_CollectionChanged;
            this.ConstructionQueue = null;
        }
        if (this.City != null)
        {
            if (this.City.Empire != null)
            {
                ((SimulationObjectWrapper)this.City.Empire).Refreshed -= this.Simulation_Refreshed;
            }
            ((IGarrison)this.City).StandardUnitCollectionChange -= this.Garrison_Refreshed;
            this.City.Refreshed -= this.City_Refreshed;
            this.City = null;
        }
        this.selectionClient = null;
        if (this.GarrisonShortcutButton != null)
        {
            this.GarrisonShortcutButton.OnActivateObject = null;
        }
        if (this.ConstructionShortcutButton != null)
        {
            this.ConstructionShortcutButton.OnActivateObject = null;
        }
        if (this.ConstructionImage != null)
        {
            // Dropping the tooltip data releases the ConstructibleTooltipData that RefreshContent
            // built for the old city.
            this.ConstructionImage.AgeTransform.AgeTooltip.ClientData = null;
        }
        if (this.ConstructionName != null)
        {
            this.ConstructionName.AgeTransform.AgeTooltip.ClientData = null;
        }
        for (int i = 0; i < this.FidsOutputs.Length; i++)
        {
            if (this.FidsOutputs[i].AgeTransform.AgeTooltip == null)
            {
                break;
            }
            this.FidsOutputs[i].AgeTransform.AgeTooltip.ClientData = null;
        }
        // Removes the resource rows that ShowResources created, then clears the shared
        // GuiSimulation instance.
        this.ResourcesTable.DestroyAllChildren();
        GuiSimulation.Instance.Clear();
    }
    /// <summary>
    /// Disables the whole row while the city is in an encounter and puts the localized battle
    /// message in the row tooltip. Otherwise it only clears the tooltip and never sets Enable back
    /// to true.
    /// </summary>
    public void DisableIfGarrisonIsInEncounter()
    {
        if (this.City.IsInEncounter)
        {
            this.AgeTransform.Enable = false;
            var tooltip = this.AgeTransform.AgeTooltip;
            if(tooltip != null) 
            {
                tooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityLockedInBattleDescription");
            }
            return;
        }
        var tooltip2 = this.AgeTransform.AgeTooltip;
        if(tooltip2 != null) 
        {
            tooltip2.Content = null;
        }
    }

    public void DisableIfNoSlotLeft()
    {
        // The garrison is full when the unit count reaches the slot limit. For example, 4 units in
        // 4 slots disables the row and turns the count red. This method never re-enables the row.
        if (this.City.StandardUnits.Count >= this.City.MaximumUnitSlot)
        {
            this.AgeTransform.Enable = false;
            this.GarrisonSize.TintColor = Color.red;
            AgeTooltip tooltip = this.GarrisonShortcutButton.AgeTransform.AgeTooltip;
            if (tooltip != null)
            {
                tooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityFullDescription");
                return;
            }
        }
        else
        {
            this.GarrisonSize.TintColor = Color.white;
            AgeTooltip tooltip = this.GarrisonShortcutButton.AgeTransform.AgeTooltip;
            if (tooltip != null)
            {
                tooltip.Content = null;
            }
        }
    }

    /// <summary>
    /// Reads the hero's remaining locked turns, which stay 0 without a hero. A positive count
    /// disables the row, tints the portrait pink and fills the tooltip. For example, 3 turns
    /// replaces "$NumberOfTurns" with "3".
    /// </summary>
    public void DisableIfLockedHeroAssigned()
    {
        int numberOfTurns = 0;
        if (this.City.Hero != null)
        {
            numberOfTurns = DepartmentOfEducation.LockedRemainingTurns(this.City.Hero);
        }
        if (numberOfTurns > 0)
        {
            this.AgeTransform.Enable = false;
            this.HeroCard.HeroPortrait.TintColor = new Color(1f, 0.5f, 0.5f, 1f);
            AgeTooltip tooltip = this.HeroCard.HeroInspectionButton.AgeTransform.AgeTooltip;
            if (tooltip != null)
            {
                tooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroAssignmentLockedTurnsDescription").Replace("$NumberOfTurns", numberOfTurns.ToString());
                return;
            }
        }
        else
        {
            this.HeroCard.HeroPortrait.TintColor = Color.white;
            AgeTooltip tooltip = this.HeroCard.HeroInspectionButton.AgeTransform.AgeTooltip;
            if (tooltip != null)
            {
                tooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroInspectDescription");
            }
        }
    }

    /// <summary>
    /// Fills every city field only when both the city and its region exist. The ReadOnly block at
    /// the end runs in every case.
    /// </summary>
    public void RefreshContent()
    {
        if (this.City != null && this.City.Region != null)
        {
            IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
            Region region = this.City.Region;
            this.CityTitle.Text = region.LocalizedName;
            float population = this.City.GetPropertyValue(SimulationProperties.Population);
            float growthStock = this.City.GetPropertyValue(SimulationProperties.CityGrowthStock);
            float netGrowth = this.City.GetPropertyValue(SimulationProperties.NetCityGrowth);
            float maximumGrowth;
            float minimumGrowth;
            DepartmentOfTheInterior departmentOfTheInterior = this.City.Empire.GetAgency<DepartmentOfTheInterior>();
            // minimumGrowth and maximumGrowth are the lower and upper growth limits for the current population; the turn
            // counts below measure the stock's distance to one of them.
            departmentOfTheInterior.GetGrowthLimits(population, out minimumGrowth, out maximumGrowth);
            this.PopulationValue.Text = GuiFormater.FormatGui(population, false, false, false, 1);
            // Exactly one of the three trend images is made opaque, chosen by the sign of the net
            // growth.
            this.PopulationGainImage.Alpha = (netGrowth > 0f) ? 1f : 0f;
            this.PopulationLossImage.Alpha = (netGrowth < 0f) ? 1f : 0f;
            this.PopulationStableImage.Alpha = (netGrowth == 0f) ? 1f : 0f;
            // The turns count is the growth stock's distance to the relevant limit, divided by the
            // rate and rounded up. For example, a stock of 30 with an upper limit of 50 and net 6
            // shows ceil(20/6) = 4. A stock of 10 with a lower limit of 0 and net -4 shows
            // ceil(10/4) = 3. Zero net growth shows "-" and does no division.
            if (netGrowth > 0f)
            {
                this.PopulationTurnsValue.Text = GuiFormater.FormatGui(Mathf.CeilToInt((maximumGrowth - growthStock) / netGrowth));
            }
            else if (netGrowth < 0f)
            {
                this.PopulationTurnsValue.Text = GuiFormater.FormatGui(Mathf.CeilToInt((growthStock - minimumGrowth) / -netGrowth));
            }
            else
            {
                this.PopulationTurnsValue.Text = "-";
            }
            // The approval value is passed straight to the gauge's PercentRight.
            this.ApprovalGauge.PercentRight = this.City.GetPropertyValue(SimulationProperties.NetCityApproval);
            GuiElement guiElement;
            // The city's ApprovalStatus descriptor selects a GUI element, whose title becomes the
            // state text and whose color tints the gauge.
            if (guiPanelHelper.TryGetGuiElement(this.City.GetDescriptorNameFromType((StaticString)"ApprovalStatus"), out guiElement))
            {
                this.ApprovalState.Text = guiElement.Title;
                ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
                this.ApprovalGauge.GetComponent<AgePrimitiveImage>().TintColor = (Color)extendedGuiElement.Color;
            }
            this.HeroCard.RefreshContent();
            this.ShowMinorFaction();
            // Types whose index is past the end of either label array are skipped.
            for (int i = 0; i < CityLine.FidsTypes.Count; i++)
            {
                if (i < this.FidsOutputs.Length && i < this.FidsPopulation.Length)
                {
                    this.FidsOutputs[i].Text = GuiFormater.FormatGui(this.City.GetPropertyValue((StaticString)CityLine.FidsTypes[i]), false, true, false, 1);
                    this.FidsOutputs[i].TintColor = CityLine.FidsColors[i];
                    this.FidsPopulation[i].Text = GuiFormater.FormatGui(this.City.GetPropertyValue((StaticString)CityLine.FidsPopulations[i]), false, true, false, 1);
                }
            }
            this.ShowResources();
            Construction construction = null;
            DepartmentOfIndustry departmentOfIndustry = this.City.Empire.GetAgency<DepartmentOfIndustry>();
            ConstructionQueue constructionQueue = departmentOfIndustry.GetConstructionQueue(this.City);
            if (constructionQueue != null)
            {
                // Only the head of the queue is displayed.
                construction = constructionQueue.Peek();
            }
            if (construction != null)
            {
                this.ConstructionTurnIcon.AgeTransform.Alpha = 1f;
                if (guiPanelHelper.TryGetGuiElement(construction.ConstructibleElement.Name, out guiElement))
                {
                    Texture2D image;
                    // The image is made opaque only when a small icon exists. Otherwise it keeps
                    // whatever alpha it had before.
                    if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
                    {
                        this.ConstructionImage.AgeTransform.Alpha = 1f;
                        this.ConstructionImage.Image = image;
                    }
                    this.ConstructionName.Text = guiElement.Title;
                    this.ConstructionImage.AgeTransform.AgeTooltip.Class = (string)construction.ConstructibleElement.TooltipClass;
                    this.ConstructionImage.AgeTransform.AgeTooltip.Content = (string)construction.ConstructibleElement.Name;
                    this.ConstructionImage.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(this.City.Empire, this.City, construction.ConstructibleElement);
                    // The name label copies the image's tooltip class, content and ClientData, so
                    // both show the same tooltip.
                    this.ConstructionName.AgeTransform.AgeTooltip.Class = this.ConstructionImage.AgeTransform.AgeTooltip.Class;
                    this.ConstructionName.AgeTransform.AgeTooltip.Content = this.ConstructionImage.AgeTransform.AgeTooltip.Content;
                    this.ConstructionName.AgeTransform.AgeTooltip.ClientData = this.ConstructionImage.AgeTransform.AgeTooltip.ClientData;
                }
                int worstNumberOfTurn;
                float worstStock;
                float worstCost;
                bool checkPrerequisites;
                QueueGuiItem.GetConstructionTurnInfos(this.City, construction, null, out worstNumberOfTurn, out worstStock, out worstCost, out checkPrerequisites);
                // At least 1 turn is shown. A computed 0 displays as 1.
                int numberOfTurns = Mathf.Max(1, worstNumberOfTurn);
                this.ConstructionTurns.Text = QueueGuiItem.FormatNumberOfTurns(numberOfTurns);
            }
            else
            {
                // With no construction, the image and turn icon are hidden and both texts are
                // emptied.
                this.ConstructionImage.AgeTransform.Alpha = 0f;
                this.ConstructionTurnIcon.AgeTransform.Alpha = 0f;
                this.ConstructionTurns.Text = string.Empty;
                this.ConstructionName.Text = string.Empty;
            }
            // Written as count/slots, for example "3/4".
            this.GarrisonSize.Text = GuiFormater.FormatGui(this.City.StandardUnits.Count) + "/" + GuiFormater.FormatGui(this.City.MaximumUnitSlot);
            this.AIDropList.RefreshContent();

        }
        // These run even when no city is bound, so ReadOnly applies to an empty row as well.
        if (this.ConstructionShortcutButton != null)
        {
            this.ConstructionShortcutButton.AgeTransform.Enable = !this.ReadOnly;
        }
        if (this.GarrisonShortcutButton != null)
        {
            this.GarrisonShortcutButton.AgeTransform.Enable = !this.ReadOnly;
        }
        if (this.PopulationShortcutButton != null)
        {
            this.PopulationShortcutButton.AgeTransform.Enable = !this.ReadOnly;
        }
        if (this.HeroCard != null)
        {
            this.HeroCard.AgeTransform.Enable = !this.ReadOnly;
        }
        if (this.AIDropList != null)
        {
            this.AIDropList.AItype.AgeTransform.Enable = !this.ReadOnly;
        }
    }

    /// <summary>
    /// Unbinding here removes the event subscriptions, so the city, garrison, empire and queue no
    /// longer call into a destroyed row.
    /// </summary>
    protected virtual void OnDestroy()
    {
        this.Unbind();
    }
    /// <summary>
    /// The hero card is rebuilt before the other fields, because RefreshContent only refreshes the
    /// card's existing binding.
    /// </summary>
    private void City_Refreshed(object sender)
    {
        this.RefreshHeroCard();
        this.RefreshContent();
    }

    /// <summary>
    /// Makes a new GuiHero for the current hero and rebinds the card. With a hero, the inspect
    /// button is enabled and its tooltip shows the hero in the "Unit" class. Without a hero, the
    /// button is enabled only outside an encounter, and the tooltip holds either the assign key or
    /// the battle-locked key.
    /// </summary>
    private void RefreshHeroCard()
    {
        if (this.HeroCard != null)
        {
            if (this.City.Hero != null)
            {
                this.guiHero = new GuiHero(this.City.Hero);
                this.HeroCard.HeroInspectionButton.AgeTransform.Enable = true;
            }
            else
            {
                this.guiHero = null;
                this.HeroCard.HeroInspectionButton.AgeTransform.Enable = !this.City.IsInEncounter;
            }
            this.HeroCard.Bind(this.guiHero, base.gameObject);

            AgeTooltip tooltip = this.HeroCard.HeroInspectionButton.AgeTransform.AgeTooltip;
            if (tooltip != null)
            {
                if (this.guiHero != null)
                {
                    tooltip.Class = "Unit";
                    tooltip.ClientData = this.guiHero;
                    tooltip.Content = this.guiHero.Title;
                }
                else
                {
                    tooltip.Class = string.Empty;
                    if (!this.City.IsInEncounter)
                    {
                        tooltip.Content = "%HeroAssignDescription";
                    }
                    else
                    {
                        tooltip.Content = "%CityLockedInBattleDescription";
                    }
                }
            }
        }
    }

    /// <summary>
    /// Garrison changes alter the unit count and slot checks, so the whole row is redrawn.
    /// </summary>
    private void Garrison_Refreshed(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        this.RefreshContent();
    }

    /// <summary>
    /// Keeps only the region's resources whose definition names a VisibilityTechnology that this
    /// city's empire has researched. Resources with no such entry are left out.
    /// </summary>
    private List<PointOfInterest> GetVisibleResources()
    {
        List<PointOfInterest> visibleResources = new List<PointOfInterest>();
        DepartmentOfScience agency = this.City.Empire.GetAgency<DepartmentOfScience>();
        ReadOnlyCollection<PointOfInterest> readOnlyCollection = GuiSimulation.Instance.FilterRegionResources(this.City.Region);
        for (int i = 0; i < readOnlyCollection.Count; i++)
        {
            string key = string.Empty;
            if (readOnlyCollection[i].PointOfInterestDefinition.TryGetValue((StaticString)"VisibilityTechnology", out key) && agency.GetTechnologyState(key) == DepartmentOfScience.ConstructibleElement.State.Researched)
            {
                visibleResources.Add(readOnlyCollection[i]);
            }
        }
        return visibleResources;
    }
    private void ConstructionQueue_CollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        this.RefreshContent();
    }
    /// <summary>
    /// Opens the hero selection panel and passes it this row's game object.
    /// </summary>
    private void OnAssignHeroCB(GameObject obj)
    {
        IGuiService service = Services.GetService<IGuiService>();
        if (service != null)
        {
            service.Show(typeof(HeroSelectionModalPanel), new object[]
            {
                base.gameObject
            });
        }
    }
    /// <summary>
    /// Each click callback follows the same order: publish the city in CurrentCity, select this
    /// row, then send a named message to the selection client if there is one.
    /// </summary>
    private void OnDoubleClickLineCB(GameObject obj)
    {
        CurrentCity = this.City;
        this.SelectionToggle.State = true;
        if (this.selectionClient != null)
        {
            this.selectionClient.SendMessage("OnDoubleClickLine");
        }
    }
    private void OnSwitchLine(GameObject obj)
    {
        CurrentCity = this.City;
        this.SelectionToggle.State = true;
        if (this.selectionClient != null)
        {
            this.selectionClient.SendMessage("OnSelectCity");
        }
    }
    private void OnConstructionShortcutCB(GameObject obj)
    {
        CurrentCity = this.City;
        this.SelectionToggle.State = true;
        if (this.selectionClient != null)
        {
            this.selectionClient.SendMessage("OnConstructionShortcut");
        }
    }
    private void OnGarrisonShortcutCB(GameObject obj)
    {
        CurrentCity = this.City;
        this.SelectionToggle.State = true;
        if (this.selectionClient != null)
        {
            this.selectionClient.SendMessage("OnGarrisonShortcut");
        }
    }
    private void OnPopulationShortcutCB(GameObject obj)
    {
        CurrentCity = this.City;
        this.SelectionToggle.State = true;
        if (this.selectionClient != null)
        {
            this.selectionClient.SendMessage("OnPopulationShortcut");
        }
    }

    /// <summary>
    /// Called when the hero-assignment order posted by ValidateHeroChoice gets a response. The row
    /// is redrawn to show the result.
    /// </summary>
    private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
    {
        this.RefreshContent();
    }
    private void RefreshMinorFaction(StaticString factionName)
    {
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        GuiElement guiElement;
        if (guiPanelHelper.TryGetGuiElement(factionName, out guiElement))
        {
            // The localized title is truncated with '.' to fit the label and lands in temp before
            // it is shown.
            AgeUtils.TruncateString(AgeLocalizer.Instance.LocalizeString(guiElement.Title), this.MinorFactionName, out this.temp, '.');
            this.MinorFactionName.Text = temp;
            this.MinorFactionName.AgeTransform.AgeTooltip.Class = string.Empty;
            this.MinorFactionName.AgeTransform.AgeTooltip.Content = guiElement.Description;
            Texture2D image;
            if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
            {
                this.MinorFaction.Image = image;
                // The icon gets a copy of the name's tooltip only when an icon texture was found.
                this.MinorFaction.AgeTransform.AgeTooltip.Copy(this.MinorFactionName.AgeTransform.AgeTooltip);
            }
        }
    }

    /// <summary>
    /// Clears the faction image and name first, so a region without a minor empire shows nothing.
    /// If the active player has explored any of the minor empire's villages, the faction itself is
    /// shown. Otherwise the MinorFactionUnknown element is shown.
    /// </summary>
    private void ShowMinorFaction()
    {
        this.MinorFaction.Image = null;
        this.MinorFactionName.Text = string.Empty;
        if (this.City.Region.MinorEmpire != null)
        {
            BarbarianCouncil agency = this.City.Region.MinorEmpire.GetAgency<BarbarianCouncil>();
            bool villageExplored = false;
            for (int i = 0; i < agency.Villages.Count; i++)
            {
                // A village counts as explored when its exploration bits share any bit with the
                // active player's empire bits. For example, 0b0110 & 0b0100 = 4, which is above 0.
                if ((this.WorldPositionningService.GetExplorationBits(agency.Villages[i].WorldPosition) & this.PlayerController.Empire.Bits) > 0)
                {
                    villageExplored = true;
                    break;
                }
            }
            if (villageExplored)
            {
                if (this.City.Region.MinorEmpire.Faction != null)
                {
                    this.RefreshMinorFaction(this.City.Region.MinorEmpire.Faction.Name);
                }
            }
            else
            {
                this.RefreshMinorFaction((StaticString)"MinorFactionUnknown");
            }
        }
    }

    /// <summary>
    /// The table height is reset to 0 so that ArrangeChildren can measure it again from the current
    /// rows. The table is then shifted up by half its height, so a height of 40 gives an offset of
    /// -20.
    /// </summary>
    private void ShowResources()
    {
        List<PointOfInterest> visibleResources = this.GetVisibleResources();
        this.ResourcesTable.Height = 0f;
        this.ResourcesTable.ReserveChildren(visibleResources.Count, CityLine.ResourceOccurencePrefab, "Resource");
        this.ResourcesTable.RefreshChildrenIList(visibleResources, new AgeTransform.RefreshTableItem<PointOfInterest>(this.UpdateResource), false, false);
        this.ResourcesTable.ArrangeChildren();
        this.ResourcesTable.PixelOffsetTop = -0.5f * this.ResourcesTable.Height;
    }
    private void Simulation_Refreshed(object sender)
    {
        this.RefreshContent();
    }
    /// <summary>
    /// ResourceOccurence receives whether the point has an improvement, and its tooltip is anchored
    /// to the resources group.
    /// </summary>
    private void UpdateResource(AgeTransform tableitem, PointOfInterest resourcePoint, int index)
    {
        ResourceOccurence resourceOccurence = tableitem.GetComponent<ResourceOccurence>();
        if (resourceOccurence != null)
        {
            resourceOccurence.RefreshContent(resourcePoint, !(resourcePoint.PointOfInterestImprovement == null), this.City.Empire);
            resourceOccurence.AgeTransform.AgeTooltip.Anchor = this.ResourcesGroup;
        }
    }
    /// <summary>
    /// Posts an order that assigns the hero to this city for the city's empire. OnOrderResponse
    /// redraws the row once the ticket is raised.
    /// </summary>
    private void ValidateHeroChoice(Unit hero)
    {
        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        Ticket ticket;
        OrderChangeHeroAssignment orderChangeHeroAssignment = new OrderChangeHeroAssignment(this.City.Empire.Index, hero.GUID, this.City.GUID);
        playerControllerRepositoryService.ActivePlayerController.PostOrder(orderChangeHeroAssignment, out ticket, new System.EventHandler<TicketRaisedEventArgs>(this.OnOrderResponse));
    }
}
