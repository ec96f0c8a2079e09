/*
 * Drives a city screen that gathers several sub-panels around one City and forwards Bind, Show,
 * Hide, RefreshContent and Unbind to each of them, and also to the shared RegionPanel and
 * GeoConstructibleLabelLayerPanel. OnLoad must run before Bind, because it creates the options,
 * queue and garrison panels from prefabs. Binding a city subscribes to its refresh and
 * collection-change events, and every one of those events triggers a full RefreshContent. The end
 * of the turn-begin client state also triggers a refresh. A Bind that arrives before a game exists
 * is held back and finished by a coroutine once the game appears.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Simulation;

public class MetaPanelCity : MetaPanel
{
    public Transform CityOptionsPanelPrefab;
    public Transform CityQueuePanelPrefab;
    public Transform CityGarrisonPanelPrefab;
    public AgeTransform CityOptionsFrame;
    public AgeTransform CityQueueFrame;
    public AgeTransform CityGarrisonFrame;
    public CityInfoPanel CityInfoPanel;
    public CityWorkersPanel CityWorkersPanel;
    public CityGovernorPanel CityGovernorPanel;
    private CityOptionsPanel cityOptionsPanel;
    private CityQueuePanel cityQueuePanel;
    private CityGarrisonPanel cityGarrisonPanel;
    /// <summary>
    /// Handle of the pending BindAsync coroutine; while it is non-null, later Bind calls made
    /// without a game return without replacing bindingCity.
    /// </summary>
    private UnityCoroutine binding;
    private City city;
    /// <summary>
    /// City held back by a Bind that came before the game existed; BindAsync binds it and then
    /// clears it.
    /// </summary>
    private City bindingCity;
    /// <summary>
    /// Scratch list of the five city yields, refilled on every refresh; it is created in OnLoad and
    /// set to null in OnUnload.
    /// </summary>
    private List<float> myFIDSvalues;

    public City City
    {
        get
        {
            return city;
        }
        // Moves every event subscription from the old city to the new one, so only the bound city
        // can trigger refreshes and a dropped city no longer calls back into this panel.
        private set
        {
            if (city != null)
            {
                this.City.Refreshed -= City_Refreshed;
                this.City.DescriptorCollectionChanged -= Collection_Refreshed;
                this.City.CityDistrictCollectionChange -= Collection_Refreshed;
                this.City.CityImprovementCollectionChange -= Collection_Refreshed;
                this.City.StandardUnitCollectionChange -= Collection_Refreshed;
            }

            this.city = value;

            if (city != null)
            {
                this.city.Refreshed += City_Refreshed;
                this.city.DescriptorCollectionChanged += Collection_Refreshed;
                this.city.CityDistrictCollectionChange += Collection_Refreshed;
                this.city.CityImprovementCollectionChange += Collection_Refreshed;
                this.city.StandardUnitCollectionChange += Collection_Refreshed;
            }
        }
    }

    private PlayerController PlayerController { get; set; }

    /// <summary>
    /// Any previous city is unbound first, so an empty parameter list or a non-City first argument
    /// leaves the panel unbound.
    /// </summary>
    public override void Bind(params object[] parameters)
    {
        base.Bind(parameters);
        if (this.City != null)
        {
            this.Unbind();
        }

        if (parameters.Length == 0)
        {
            return;
        }

        City city = parameters[0] as City;
        if (city == null)
        {
            return;
        }

        if (this.Game == null)
        {
            // Will be bound later, once the game is loaded
            if (this.binding == null)
            {
                this.bindingCity = city;
                // The coroutine clears binding itself when it ends, but if it ends during start
                // that reset happens before this assignment, so the finished handle is cleared
                // below.
                this.binding = UnityCoroutine.StartCoroutine(this, BindAsync());
                if (this.binding.IsFinished)
                {
                    this.binding = null;
                }
            }
            return;
        }

        // The setter subscribes to the city's events before the sub-panels are bound.
        this.City = city;

        // These two panels are shared GUI panels looked up through GuiService, so this screen
        // binds and unbinds them but does not create them.
        this.GuiService.GetGuiPanel<RegionPanel>().Bind(this.City);
        this.GuiService.GetGuiPanel<GeoConstructibleLabelLayerPanel>().Bind(this.City);

        this.CityInfoPanel.Bind(this.City);
        this.CityWorkersPanel.Bind(this.City);
        this.cityOptionsPanel.Bind(this.City);
        this.cityQueuePanel.Bind(this.City);
        this.CityGovernorPanel.Bind(this.City);
        this.cityGarrisonPanel.Bind(this.City);
    }

    public override AgeTransform GetTooltipAnchor()
    {
        return this.cityOptionsPanel.GetComponent<AgeTransform>();
    }

    public override AgeTooltipAnchorMode GetTooltipAnchorMode()
    {
        return AgeTooltipAnchorMode.Right;
    }

    /// <summary>
    /// Only CityInfoPanel is asked to handle a cancel request; its answer is returned as is.
    /// </summary>
    public override bool HandleCancelRequest()
    {
        bool handled = this.CityInfoPanel.HandleCancelRequest();

        return handled;
    }

    /// <summary>
    /// Needs a bound City. It finds the largest of food, industry, science, dust and city points
    /// for CityInfoPanel; for example, 12, 30, 8, 5 and 3 give MaxFIDSvalue 30. Because the maximum
    /// starts at 0, it stays 0 when every value is zero or negative.
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();
        this.CityInfoPanel.MaxFIDSvalue = 0f;
        this.myFIDSvalues.Clear();
        myFIDSvalues.Add(this.City.GetPropertyValue(SimulationProperties.CityFood));       
        myFIDSvalues.Add(this.City.GetPropertyValue(SimulationProperties.CityIndustry));        
        myFIDSvalues.Add(this.City.GetPropertyValue(SimulationProperties.CityScience));        
        myFIDSvalues.Add(this.City.GetPropertyValue(SimulationProperties.CityDust));        
        myFIDSvalues.Add(this.City.GetPropertyValue(SimulationProperties.CityCityPoint));
        for (int i = 0; i < myFIDSvalues.Count; i++)
        {
            if (myFIDSvalues[i] > this.CityInfoPanel.MaxFIDSvalue)
            {
                this.CityInfoPanel.MaxFIDSvalue = myFIDSvalues[i];
            }
        }
        this.GuiService.GetGuiPanel<RegionPanel>().RefreshContent();
        this.GuiService.GetGuiPanel<GeoConstructibleLabelLayerPanel>().RefreshContent();

        this.CityInfoPanel.RefreshContent();
        this.CityWorkersPanel.RefreshContent();
        this.cityOptionsPanel.RefreshContent();
        this.cityQueuePanel.RefreshContent();
        // Every refresh cancels any queue drag that is in progress.
        this.GuiService.GetGuiPanel<QueueDragPanel>().CancelDrag();
        this.CityGovernorPanel.RefreshContent();
        this.cityGarrisonPanel.RefreshContent();
    }

    /// <summary>
    /// Sub-panels are unbound in the reverse order of Bind, and City is set to null last, which
    /// removes the event subscriptions; base.Unbind runs even when no city is bound.
    /// </summary>
    public override void Unbind()
    {
        if (this.City != null)
        {
            this.cityGarrisonPanel.Unbind();
            this.CityGovernorPanel.Unbind();
            this.cityQueuePanel.Unbind();
            this.cityOptionsPanel.Unbind();
            this.CityWorkersPanel.Unbind();
            this.CityInfoPanel.Unbind();

            this.GuiService.GetGuiPanel<GeoConstructibleLabelLayerPanel>().Unbind();
            this.GuiService.GetGuiPanel<RegionPanel>().Unbind();
            this.City = null;
        }

        base.Unbind();
    }

    /// <summary>
    /// Hiding also unbinds, so a hidden screen keeps no city subscriptions and needs a new Bind
    /// before it is shown again.
    /// </summary>
    protected override IEnumerator OnHide(bool instant)
    {
        this.cityGarrisonPanel.Hide(instant);
        this.CityGovernorPanel.Hide(instant);
        this.cityOptionsPanel.Hide(instant);
        this.cityQueuePanel.Hide(instant);
        this.CityWorkersPanel.Hide(instant);
        this.CityInfoPanel.Hide(instant);
        this.GuiService.GetGuiPanel<GeoConstructibleLabelLayerPanel>().Hide(instant);
        this.GuiService.GetGuiPanel<RegionPanel>().Hide(instant);

        this.Unbind();

        yield return base.OnHide(instant);
    }

    /// <summary>
    /// Each sub-panel is created under its frame and takes that frame's position modifier; only the
    /// options panel is allowed to expand.
    /// </summary>
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        this.myFIDSvalues = new List<float>();

        this.CityInfoPanel.Load();
        this.CityWorkersPanel.Load();

        this.CityGovernorPanel.Load();

        this.cityOptionsPanel = GuiPanel.Instanciate<CityOptionsPanel>(this.CityOptionsFrame, this.CityOptionsPanelPrefab);
        this.cityOptionsPanel.PositionModifier = this.CityOptionsFrame.GetComponent<AgeModifierPosition>();
        this.cityOptionsPanel.Load();
        this.cityOptionsPanel.AuthorizeExpand = true;

        this.cityQueuePanel = GuiPanel.Instanciate<CityQueuePanel>(this.CityQueueFrame, this.CityQueuePanelPrefab);
        this.cityQueuePanel.PositionModifier = this.CityQueueFrame.GetComponent<AgeModifierPosition>();
        this.cityQueuePanel.Load();

        this.cityGarrisonPanel = GuiPanel.Instanciate<CityGarrisonPanel>(this.CityGarrisonFrame, this.CityGarrisonPanelPrefab);
        this.cityGarrisonPanel.PositionModifier = this.CityGarrisonFrame.GetComponent<AgeModifierPosition>();
        this.cityGarrisonPanel.Load();

    }

    /// <summary>
    /// Refreshes at turn boundaries are tied to the active player controller. When it is null,
    /// nothing is subscribed, and OnUnloadGame removes the handler again.
    /// </summary>
    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        var gameService = Services.GetService<IGameService>();
        var playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        this.PlayerController = playerControllerRepositoryService.ActivePlayerController;

        if (this.PlayerController != null)
            this.PlayerController.GameInterface.StateChange += GameInterface_StateChange;
    }

    /// <summary>
    /// Hides the quest panel and the city, village and army map labels while this screen is open,
    /// then shows the children, refreshes them and plays the selection sound.
    /// </summary>
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        this.GuiService.Hide(typeof(CurrentQuestPanel));
        this.GuiService.Hide(typeof(CityLabelLayerPanel));
        this.GuiService.Hide(typeof(VillageLabelLayerPanel));
        this.GuiService.Hide(typeof(ArmyLabelLayerPanel));

        this.GuiService.GetGuiPanel<RegionPanel>().Show(parameters);
        this.GuiService.GetGuiPanel<GeoConstructibleLabelLayerPanel>().Show(parameters);
        this.CityInfoPanel.Show(parameters);
        this.CityWorkersPanel.Show(parameters);
        this.cityOptionsPanel.Show(parameters);
        this.cityQueuePanel.Show(parameters);
        this.CityGovernorPanel.Show(parameters);
        this.cityGarrisonPanel.Show(parameters);

        this.RefreshContent();

        var audioEventService = Services.GetService<IAudioEventService>();
        audioEventService.Play2DEvent("Gui/Interface/CitySelection");
    }

    protected override void OnUnload()
    {
        // Unbinding first lets the sub-panels drop the city before they are destroyed.
        this.Unbind();

        Destroy(this.cityOptionsPanel);
        Destroy(this.cityQueuePanel);
        Destroy(this.cityGarrisonPanel);
        
        this.CityInfoPanel.Unload();
        this.CityWorkersPanel.Unload();
        this.CityGovernorPanel.Unload();

        this.myFIDSvalues = null;

        base.OnUnload();
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.Unbind();
        if (this.PlayerController != null)
            this.PlayerController.GameInterface.StateChange -= GameInterface_StateChange;
        this.PlayerController = null;
        base.OnUnloadGame(game);
    }

    /// <summary>
    /// Checks once per frame until a game exists, then performs the held-back Bind.
    /// </summary>
    private IEnumerator BindAsync()
    {
        while (this.Game == null)
        {
            yield return null;
        }

        this.binding = null;
        if (this.bindingCity != null)
        {
            this.Bind(this.bindingCity);
            this.bindingCity = null;
        }
    }

    /// <summary>
    /// Only the End action of a state whose exact type is GameClientState_Turn_Begin refreshes the
    /// screen, and only while a city is bound; a subclass of that state does not match.
    /// </summary>
    private void GameInterface_StateChange(object sender, FiniteStateChangeEventArgs e)
    {
        switch (e.Action)
        {
            case FiniteStateChangeAction.End:
                if (e.State.GetType() == typeof(GameClientState_Turn_Begin))
                {
                    if (this.City != null)
                    {
                        this.RefreshContent();
                    }
                }
                break;
        }
    }

    private void City_Refreshed(object sender)
    {
        this.RefreshContent();
    }

    /// <summary>
    /// Changes to the descriptor, district, improvement and unit collections all lead to the same
    /// full refresh.
    /// </summary>
    private void Collection_Refreshed(object sender, CollectionChangeEventArgs args)
    {
        this.RefreshContent();
    }
}
