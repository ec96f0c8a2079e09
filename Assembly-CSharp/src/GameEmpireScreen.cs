/*
 * Drives an empire summary screen that shows money, empire points, approval, minor-faction slots,
 * resources, boosters, the empire plan and bonus effects. Bind takes the empire's interior,
 * planning and treasury agencies and subscribes to their change events and to game-interface state
 * changes. Every handler calls RefreshContent, which redraws the whole screen, but only while the
 * screen is visible; OnShow catches up with a full refresh. RefreshContent needs the lists that
 * OnLoadGame creates and that OnUnloadGame clears. Two sections appear only when the empire has
 * certain faction tags, and they grow or shrink the overview panel.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using UnityEngine;

public class GameEmpireScreen : GuiPlayerControllerScreen
{
  /// <summary>
  /// Number of minor-faction slots drawn. It is the smaller of the assimilable minor-empire count
  /// and the rounded MinorFactionSlotCount. It is only recomputed when at least one assimilable
  /// empire exists.
  /// </summary>
  private int maxAssimilableFactions;
  public AgeTransform EmpireOverviewPanel;
  public FactionGuiDescription FactionGuiDescription;
  public AgePrimitiveLabel EmpirePointsValue;
  public AgePrimitiveLabel BankAccountValue;
  public AgeTransform ApprovalValueGroup;
  public AgeTransform ApprovalGaugeBackground;
  public AgeTransform ApprovalGauge;
  public AgePrimitiveLabel ApprovalGaugeValue;
  public AgeTransform ApprovalStatusGroup;
  public AgePrimitiveLabel ApprovalStatusValue;
  public Transform MinorFactionSlotPrefab;
  public AgeTransform MinorFactionsTable;
  public AgePrimitiveLabel NoMinorFactionLabel;
  public ResourceEnumerator StrategicResourcesEnumerator;
  public AgeTransform AffinityStrategicResourceChoiceGroup;
  public AgePrimitiveLabel ChooseYourStratLabel;
  public AgePrimitiveLabel ChoosenStratLabel;
  public AgeControlDropList AffinityStrategicResourceDropList;
  public AgeTransform AffinityCadaversCounterGroup;
  public AgeTransform CadaversCounterGaugeAndValue;
  public AgeTransform CadaversCounterGauge;
  public AgePrimitiveLabel CadaversCounterGaugeValue;
  public ResourceEnumerator LuxuryResourcesEnumerator;
  public BoosterEnumerator BoostersEnumerator;
  public EmpirePlanPanel EmpirePlanPanel;
  public AgeTransform NoPlanGroup;
  public AgePrimitiveLabel NoPlanLabel;
  public GuiEffectMapper BonusEffectsMapper;

  /// <summary>
  /// Created in OnLoadGame, filled by reference on each refresh and set to null in OnUnloadGame, so
  /// RefreshContent fails outside that window.
  /// </summary>
  private List<MinorEmpire> availableMinorEmpires;
  /// <summary>
  /// Reused buffer of effect lines. It is cleared at the start of each effect pass, then filled
  /// from the empire, its boosters and its plan.
  /// </summary>
  private List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
  private DepartmentOfTheInterior departmentOfTheInterior;
  private DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment;
  private DepartmentOfTheTreasury departmentOfTheTreasury;
  /// <summary>
  /// Turn read from the registry in OnLoadGame. It stays 0 when the value is missing or not an
  /// integer, so the "no plan" notice is never shown in that case.
  /// </summary>
  private int initialPlanTurn;
  /// <summary>
  /// One entry per drawn slot. A null entry marks an empty slot, which SetupFactionSlot turns into
  /// an empty slot view.
  /// </summary>
  private List<Faction> factionList = new List<Faction>();
  /// <summary>
  /// Matches the drop list item for item. The drop list has one extra trailing "none selected"
  /// item, so valid picks are indices 0 to Count - 1.
  /// </summary>
  private List<ResourceDefinition> strategicResourceDefinitions;
  /// <summary>
  /// Cached once in OnLoadGame so each table refresh reuses the same delegate to SetupFactionSlot.
  /// </summary>
  private AgeTransform.RefreshTableItem<Faction> setupFactionSlotDelegate;

  public GameEmpireScreen()
  {
    this.EnableCaptureBackgroundOnShow = true;
    this.EnableMenuAudioLayer = true;
  }

  /// <summary>
  /// Setting this property moves the collection-changed handler from the old agency to the new one.
  /// Assigning null only unsubscribes. Assigning the same instance again removes the handler and
  /// adds it back, so it is never attached twice.
  /// </summary>
  private DepartmentOfTheInterior DepartmentOfTheInterior
  {
    get
    {
      return this.departmentOfTheInterior;
    }
    set
    {
      if (this.departmentOfTheInterior != null)
        this.departmentOfTheInterior.AssimilatedFactionsCollectionChanged -= new CollectionChangeEventHandler(this.DepartmentOfTheInterior_AssimilatedFactionsCollectionChanged);
      this.departmentOfTheInterior = value;
      if (this.departmentOfTheInterior == null)
        return;
      this.departmentOfTheInterior.AssimilatedFactionsCollectionChanged += new CollectionChangeEventHandler(this.DepartmentOfTheInterior_AssimilatedFactionsCollectionChanged);
    }
  }

  /// <summary>
  /// Same swap pattern as DepartmentOfTheInterior, for booster collection changes.
  /// </summary>
  private DepartmentOfPlanificationAndDevelopment DepartmentOfPlanificationAndDevelopment
  {
    get
    {
      return this.departmentOfPlanificationAndDevelopment;
    }
    set
    {
      if (this.departmentOfPlanificationAndDevelopment != null)
        this.departmentOfPlanificationAndDevelopment.BoosterCollectionChange -= new EventHandler<BoosterCollectionChangeEventArgs>(this.DepartmentOfPlanificationAndDevelopment_BoosterCollectionChange);
      this.departmentOfPlanificationAndDevelopment = value;
      if (this.departmentOfPlanificationAndDevelopment == null)
        return;
      this.departmentOfPlanificationAndDevelopment.BoosterCollectionChange += new EventHandler<BoosterCollectionChangeEventArgs>(this.DepartmentOfPlanificationAndDevelopment_BoosterCollectionChange);
    }
  }

  /// <summary>
  /// Same swap pattern, for resource property changes that affect the money and points labels.
  /// </summary>
  private DepartmentOfTheTreasury DepartmentOfTheTreasury
  {
    get
    {
      return this.departmentOfTheTreasury;
    }
    set
    {
      if (this.departmentOfTheTreasury != null)
        this.departmentOfTheTreasury.ResourcePropertyChange -= new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
      this.departmentOfTheTreasury = value;
      if (this.departmentOfTheTreasury == null)
        return;
      this.departmentOfTheTreasury.ResourcePropertyChange += new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
    }
  }

  /// <summary>
  /// Rejects a null empire, then binds the child panels and agencies, attaching all handlers
  /// through the property setters. It then points the tooltips at the new empire. The tag-gated
  /// sections are shown or hidden before any redraw, so the panel height matches the empire's tags.
  /// A hidden screen is not refreshed here, because OnShow refreshes it.
  /// </summary>
  public override void Bind(global::Empire empire)
  {
    if (empire == null)
      throw new ArgumentNullException("empire");
    base.Bind(empire);
    this.FactionGuiDescription.Bind(this.Empire.Faction);
    this.EmpirePlanPanel.Bind(this.Empire);
    this.DepartmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
    this.DepartmentOfPlanificationAndDevelopment = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
    this.DepartmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
    // Unbind runs the same null test before removing this handler, so adding and removing stay
    // paired.
    if (this.PlayerController != null)
      this.PlayerController.GameInterface.StateChange += new EventHandler<FiniteStateChangeEventArgs>(this.GameInterface_StateChange);
    if ((UnityEngine.Object) this.ApprovalStatusGroup.AgeTooltip != (UnityEngine.Object) null)
      this.ApprovalStatusGroup.AgeTooltip.ClientData = (object) empire;
    // The context is only replaced when OnLoad installed a SimulationPropertyTooltipData; any
    // other client data is left untouched.
    if ((UnityEngine.Object) this.BankAccountValue.AgeTransform.AgeTooltip != (UnityEngine.Object) null && this.BankAccountValue.AgeTransform.AgeTooltip.ClientData is SimulationPropertyTooltipData)
      (this.BankAccountValue.AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData).Context = empire;
    if ((UnityEngine.Object) this.EmpirePointsValue.AgeTransform.AgeTooltip != (UnityEngine.Object) null && this.EmpirePointsValue.AgeTransform.AgeTooltip.ClientData is SimulationPropertyTooltipData)
      (this.EmpirePointsValue.AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData).Context = empire;
    // Must come after the base Bind, because the tag checks read the simulation object of
    // this.Empire.
    this.ShowHideAffinityStrategicResource();
    this.ShowHideAffinityCadaversCounter();
    if (!this.IsVisible)
      return;
    this.RefreshContent();
  }

  /// <summary>
  /// Redraws every part of the screen from current simulation values. It does nothing without a
  /// bound empire. After that it needs DepartmentOfTheInterior and
  /// DepartmentOfPlanificationAndDevelopment (set in Bind) and availableMinorEmpires (created in
  /// OnLoadGame).
  /// </summary>
  public override void RefreshContent()
  {
    if (this.Empire == null)
      return;
    this.FactionGuiDescription.RefreshContent();
    this.RefreshBankAccount();
    this.RefreshEmpirePoints();
    GuiElement guiElement = (GuiElement) null;
    // NetEmpireApproval is read as a 0–100 percentage. For 75, the gauge fills to 75 and the label
    // formats 0.75. For 130, the gauge is clamped to 100 but the label still gets 1.3.
    float netApproval = ((SimulationObjectWrapper) this.Empire).GetPropertyValue(SimulationProperties.NetEmpireApproval);
    this.ApprovalGauge.PercentRight = Mathf.Clamp(netApproval, 0.0f, 100f);
    this.ApprovalGaugeValue.Text = GuiFormater.FormatGui(netApproval * 0.01f, true, false, false, 1);
    // The empire's ApprovalStatus descriptor name keys a GUI element. Its title fills the status
    // label, and an extended element also tints the gauge and label. With no descriptor or
    // element, the label shows "-".
    SimulationDescriptor descriptorFromType = ((SimulationObjectWrapper) this.Empire).GetDescriptorFromType((StaticString) "ApprovalStatus");
    if (descriptorFromType != null && !StaticString.IsNullOrEmpty(descriptorFromType.Name) && this.GuiService.GuiPanelHelper.TryGetGuiElement(descriptorFromType.Name, out guiElement))
    {
      this.ApprovalStatusValue.Text = guiElement.Title;
      ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
      if (extendedGuiElement != null)
      {
        this.ApprovalGauge.AgePrimitive.TintColor = (Color) extendedGuiElement.Color;
        ((AgePrimitive) this.ApprovalStatusValue).TintColor = (Color) extendedGuiElement.Color;
      }
    }
    else
      this.ApprovalStatusValue.Text = "-";
    // The tooltip, set to the Descriptor class in OnLoad, gets the descriptor name as content, or
    // an empty string when there is no descriptor.
    if ((UnityEngine.Object) this.ApprovalStatusGroup.AgeTooltip != (UnityEngine.Object) null && descriptorFromType != null)
      this.ApprovalStatusGroup.AgeTooltip.Content = descriptorFromType.Name.ToString();
    else if ((UnityEngine.Object) this.ApprovalStatusGroup.AgeTooltip != (UnityEngine.Object) null)
      this.ApprovalStatusGroup.AgeTooltip.Content = string.Empty;
    // Cleared first because the agency fills the list by reference.
    this.availableMinorEmpires.Clear();
    this.DepartmentOfTheInterior.GetAssimilableMinorEmpires(ref this.availableMinorEmpires);
    if (this.availableMinorEmpires.Count > 0)
    {
      ((AgePrimitive) this.NoMinorFactionLabel).AgeTransform.Visible = false;
      this.MinorFactionsTable.Visible = true;
      int availableMinorEmpireCount = this.availableMinorEmpires.Count;
      float minorFactionSlotCount = ((SimulationObjectWrapper) this.Empire).GetPropertyValue(SimulationProperties.MinorFactionSlotCount);
      // Example: 5 assimilable empires and a slot count of 3.0 give 3 slots. With 1 empire and
      // 3.0, only 1 slot is drawn.
      this.maxAssimilableFactions = Math.Min(availableMinorEmpireCount, Mathf.RoundToInt(minorFactionSlotCount));
      ReadOnlyCollection<Faction> assimilatedFactions = this.DepartmentOfTheInterior.AssimilatedFactions;
      this.factionList.Clear();
      // Slots take assimilated factions in collection order, and the rest stay null. Example: 2
      // assimilated and 3 slots give [A, B, null]. Assimilated factions beyond the slot count are
      // not listed.
      for (int index = 0; index < this.maxAssimilableFactions; ++index)
      {
        if (index < assimilatedFactions.Count)
          this.factionList.Add(assimilatedFactions[index]);
        else
          this.factionList.Add((Faction) null);
      }
      // Child count and prefab are prepared before the table walks factionList and calls
      // SetupFactionSlot for each entry.
      this.MinorFactionsTable.ReserveChildren(this.maxAssimilableFactions, this.MinorFactionSlotPrefab, "Item");
      this.MinorFactionsTable.RefreshChildrenIList<Faction>((IList<Faction>) this.factionList, this.setupFactionSlotDelegate, true, false);
    }
    else
    {
      ((AgePrimitive) this.NoMinorFactionLabel).AgeTransform.Visible = true;
      this.MinorFactionsTable.Visible = false;
    }
    // Child panels refresh themselves. This screen only triggers them.
    this.StrategicResourcesEnumerator.RefreshContent();
    this.LuxuryResourcesEnumerator.RefreshContent();
    this.BoostersEnumerator.RefreshContent();
    this.EmpirePlanPanel.RefreshContent();
    IGuiService service = Services.GetService<IGuiService>();
    // Effects are gathered in this order: the empire's own descriptors, then each active booster
    // with its own simulation object as context, then each descriptor holder of the empire-plan
    // simulation object with class "ClassEmpire".
    this.effectDescriptions.Clear();
    service.GuiSimulationParser.ParseSimulationDescriptor((IDescriptorEffectProvider) this.Empire, this.effectDescriptions, (SimulationObject) null);
    Booster[] activeBoosters = this.DepartmentOfPlanificationAndDevelopment.GetActiveBoosters();
    for (int index = 0; index < activeBoosters.Length; ++index)
      service.GuiSimulationParser.ParseSimulationDescriptor((IDescriptorEffectProvider) activeBoosters[index], this.effectDescriptions, (SimulationObject) (SimulationObjectWrapper) activeBoosters[index]);
    for (int index = 0; index < this.DepartmentOfPlanificationAndDevelopment.EmpirePlanSimulationWrapper.SimulationObject.DescriptorHolders.Count; ++index)
      service.GuiSimulationParser.ParseSimulationDescriptor(this.DepartmentOfPlanificationAndDevelopment.EmpirePlanSimulationWrapper.SimulationObject.DescriptorHolders[index].Descriptor, this.effectDescriptions, (StaticString) "ClassEmpire", false, (SimulationObject) this.DepartmentOfPlanificationAndDevelopment.EmpirePlanSimulationWrapper.SimulationObject, true);
    // An empty list unloads the mapper, so effects from an earlier refresh do not stay on screen.
    if (this.effectDescriptions.Count > 0)
      this.BonusEffectsMapper.LoadEffects(this.effectDescriptions);
    else
      this.BonusEffectsMapper.UnloadEffects();
    // These sections are refreshed only when the empire has the matching tag, which keeps them in
    // step with ShowHide.
    if (this.CanUseAffinityStrategicResource())
      this.RefreshAffinityStrategicResource();
    if (this.CanUseCadaversCounter())
      this.RefreshCadaversCounter();
    base.RefreshContent();
  }

  /// <summary>
  /// Mirrors Bind. It removes the state handler, unbinds the child panels, and nulls the agencies
  /// through their setters, which detach their handlers. It then clears the tooltip data that Bind
  /// had pointed at the empire.
  /// </summary>
  public override void Unbind()
  {
    if (this.PlayerController != null)
      this.PlayerController.GameInterface.StateChange -= new EventHandler<FiniteStateChangeEventArgs>(this.GameInterface_StateChange);
    this.EmpirePlanPanel.Unbind();
    this.FactionGuiDescription.Unbind();
    this.DepartmentOfTheTreasury = (DepartmentOfTheTreasury) null;
    this.DepartmentOfPlanificationAndDevelopment = (DepartmentOfPlanificationAndDevelopment) null;
    this.DepartmentOfTheInterior = (DepartmentOfTheInterior) null;
    if ((UnityEngine.Object) this.ApprovalStatusGroup.AgeTooltip != (UnityEngine.Object) null)
      this.ApprovalStatusGroup.AgeTooltip.ClientData = (object) null;
    if ((UnityEngine.Object) this.BankAccountValue.AgeTransform.AgeTooltip != (UnityEngine.Object) null && this.BankAccountValue.AgeTransform.AgeTooltip.ClientData is SimulationPropertyTooltipData)
      (this.BankAccountValue.AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData).Context = null;
    if ((UnityEngine.Object) this.EmpirePointsValue.AgeTransform.AgeTooltip != (UnityEngine.Object) null && this.EmpirePointsValue.AgeTransform.AgeTooltip.ClientData is SimulationPropertyTooltipData)
      (this.EmpirePointsValue.AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData).Context = null;
    base.Unbind();
  }

  /// <summary>
  /// Hides the child panels and tells the control banner the Empire screen is closing, then waits
  /// for the base hide.
  /// </summary>
  protected override IEnumerator OnHide(bool instant)
  {
    this.EmpirePlanPanel.Hide(false);
    this.StrategicResourcesEnumerator.Hide(false);
    this.LuxuryResourcesEnumerator.Hide(false);
    this.BoostersEnumerator.Hide(false);
    this.GuiService.GetGuiPanel<ControlBanner>().OnHideScreen(GameScreenType.Empire);
    yield return base.OnHide(instant);
  }

  /// <summary>
  /// Runs after the base load. It sets which resource type each enumerator lists, loads the plan
  /// panel and the minor-faction modal that the slot buttons open, and sets up the tooltips. Bind
  /// later overwrites the empire references stored here.
  /// </summary>
  protected override IEnumerator OnLoad()
  {
    yield return base.OnLoad();
    this.StrategicResourcesEnumerator.ResourceType = ResourceDefinition.Type.Strategic;
    this.LuxuryResourcesEnumerator.ResourceType = ResourceDefinition.Type.Luxury;
    this.EmpirePlanPanel.Load();
    this.GuiService.GetGuiPanel<MinorFactionChoiceModalPanel>().Load();
    this.BonusEffectsMapper.Initialize(this.GuiService, true);
    if ((UnityEngine.Object) this.ApprovalStatusGroup.AgeTooltip != (UnityEngine.Object) null)
    {
      this.ApprovalStatusGroup.AgeTooltip.Class = "Descriptor";
      this.ApprovalStatusGroup.AgeTooltip.ClientData = (object) this.Empire;
    }
    if ((UnityEngine.Object) this.BankAccountValue.AgeTransform.AgeTooltip != (UnityEngine.Object) null)
    {
      this.BankAccountValue.AgeTransform.AgeTooltip.Class = "FIDS";
      this.BankAccountValue.AgeTransform.AgeTooltip.Content = "none";
      // The tooltip data names NetEmpireMoney and a format string that joins NetCityMoney,
      // EmpireMoney, NetEmpireMoney and "!"-prefixed EmpireMoneyUpkeep with commas.
      this.BankAccountValue.AgeTransform.AgeTooltip.ClientData = (object) new SimulationPropertyTooltipData((string) SimulationProperties.NetEmpireMoney, string.Format("{0},{1},{2},!{3}", (object) SimulationProperties.NetCityMoney, (object) SimulationProperties.EmpireMoney, (object) SimulationProperties.NetEmpireMoney, (object) SimulationProperties.EmpireMoneyUpkeep), (IPropertyEffectFeatureProvider) this.Empire);
    }
    if ((UnityEngine.Object) this.EmpirePointsValue.AgeTransform.AgeTooltip != (UnityEngine.Object) null)
    {
      this.EmpirePointsValue.AgeTransform.AgeTooltip.Class = "FIDS";
      this.EmpirePointsValue.AgeTransform.AgeTooltip.Content = "none";
      // Same construction for empire points: NetCityEmpirePoint, EmpirePoint, NetEmpirePoint and
      // "!"-prefixed EmpirePointUpkeep.
      this.EmpirePointsValue.AgeTransform.AgeTooltip.ClientData = (object) new SimulationPropertyTooltipData((string) SimulationProperties.NetEmpirePoint, string.Format("{0},{1},{2},!{3}", (object) SimulationProperties.NetCityEmpirePoint, (object) SimulationProperties.EmpirePoint, (object) SimulationProperties.NetEmpirePoint, (object) SimulationProperties.EmpirePointUpkeep), (IPropertyEffectFeatureProvider) this.Empire);
    }
  }

  /// <summary>
  /// Creates the per-game state that RefreshContent and the drop list rely on. The strategic list
  /// is new here, so filling the drop list does not add duplicates.
  /// </summary>
  protected override IEnumerator OnLoadGame()
  {
    yield return base.OnLoadGame();
    this.availableMinorEmpires = new List<MinorEmpire>();
    this.initialPlanTurn = 0;
    // The registry holds the plan period as text. Only a clean integer replaces the default of 0.
    string empirePlanPeriodString = Runtime.Registry.GetValue((StaticString) "Gameplay/Agencies/DepartmentOfPlanificationAndDevelopment/EmpirePlanPeriod");
    int result;
    if (int.TryParse(empirePlanPeriodString, out result))
      this.initialPlanTurn = result;
    this.setupFactionSlotDelegate = new AgeTransform.RefreshTableItem<Faction>(this.SetupFactionSlot);
    this.strategicResourceDefinitions = new List<ResourceDefinition>();
    this.FillAffinityStrategicResourceChoiceDropList();
  }

  /// <summary>
  /// After the base show, it announces the screen to the control banner and shows the child panels
  /// and the full empire banner. It then decides on the "no plan" notice and always refreshes,
  /// because change handlers are skipped while the screen is hidden.
  /// </summary>
  protected override IEnumerator OnShow(params object[] parameters)
  {
    yield return base.OnShow(parameters);
    this.GuiService.GetGuiPanel<ControlBanner>().OnShowScreen(GameScreenType.Empire);
    this.StrategicResourcesEnumerator.Show(new object[0]);
    this.LuxuryResourcesEnumerator.Show(new object[0]);
    this.BoostersEnumerator.Show(new object[0]);
    this.EmpirePlanPanel.Show(new object[0]);
    this.GuiService.Show(typeof (EmpireBannerPanel), new object[1]{ (object) EmpireBannerPanel.Full });
    int turn = Services.GetService<IEndTurnService>().Turn;
    // Example: with initialPlanTurn 10, turns 9 and up hide the notice, and turn 8 shows it with
    // "10" in the localized format.
    if (turn >= this.initialPlanTurn - 1)
    {
      this.NoPlanGroup.Visible = false;
    }
    else
    {
      this.NoPlanGroup.Visible = true;
      this.NoPlanLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NoPlanFormat"), (object) this.initialPlanTurn.ToString());
    }
    this.RefreshContent();
  }

  /// <summary>
  /// Drops the cached list and delegate, then unbinds, which detaches all event handlers. It then
  /// releases the minor-empire list and destroys the slot views, so the next game rebuilds them.
  /// RefreshContent cannot run again until OnLoadGame.
  /// </summary>
  protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
  {
    this.strategicResourceDefinitions = (List<ResourceDefinition>) null;
    this.setupFactionSlotDelegate = (AgeTransform.RefreshTableItem<Faction>) null;
    this.Unbind();
    this.availableMinorEmpires.Clear();
    this.availableMinorEmpires = (List<MinorEmpire>) null;
    this.MinorFactionsTable.DestroyAllChildren();
    base.OnUnloadGame(game);
  }

  /// <summary>
  /// Gates the affinity strategic resource section on a tag of the empire's simulation object.
  /// </summary>
  private bool CanUseAffinityStrategicResource()
  {
    return ((SimulationObjectWrapper) this.Empire).SimulationObject.Tags.Contains((StaticString) "FactionTraitAffinityStrategic");
  }

  /// <summary>
  /// Gates the cadaver counter section on a tag of the empire's simulation object.
  /// </summary>
  private bool CanUseCadaversCounter()
  {
    return ((SimulationObjectWrapper) this.Empire).SimulationObject.Tags.Contains((StaticString) "FactionTraitNecrophagesRecycling");
  }

  /// <summary>
  /// Ignored while hidden; OnShow performs the full refresh later.
  /// </summary>
  private void DepartmentOfPlanificationAndDevelopment_BoosterCollectionChange(object sender, BoosterCollectionChangeEventArgs e)
  {
    if (!this.IsVisible)
      return;
    this.RefreshContent();
  }

  private void DepartmentOfTheInterior_AssimilatedFactionsCollectionChanged(object sender, CollectionChangeEventArgs e)
  {
    if (!this.IsVisible)
      return;
    this.RefreshContent();
  }

  private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
  {
    if (!this.IsVisible)
      return;
    this.RefreshContent();
  }

  private void GameInterface_StateChange(object sender, FiniteStateChangeEventArgs e)
  {
    if (!this.IsVisible)
      return;
    this.RefreshContent();
  }

  /// <summary>
  /// Close callback. It only cancels when the screen is visible, so a late click after hiding does
  /// nothing.
  /// </summary>
  private void OnCloseCB(GameObject obj)
  {
    if (!this.IsVisible)
      return;
    this.HandleCancelRequest();
  }

  /// <summary>
  /// The button's OnActivateData holds the slot index as text; int.Parse throws if it is not an
  /// integer. The modal's selection is reset first. The currently assimilated faction is passed in
  /// only when the index matches an existing child slot and that slot holds a MinorFaction.
  /// </summary>
  private void OnSelectMinorFactionSlotCB(GameObject obj)
  {
    int index = int.Parse(obj.GetComponent<AgeControlButton>().OnActivateData);
    MinorFactionChoiceModalPanel choiceModalPanel = this.GuiService.GetGuiPanel<MinorFactionChoiceModalPanel>();
    choiceModalPanel.OriginSlot = index;
    choiceModalPanel.SelectedMinorFaction = null;
    choiceModalPanel.CurrentlyAssimilatedInSlot = (MinorFaction) null;
    if (index < this.MinorFactionsTable.GetChildren().Count)
    {
      MinorFactionSlot minorFactionSlot = this.MinorFactionsTable.GetChildren()[index].GetComponent<MinorFactionSlot>();
      if (minorFactionSlot.AssimilatedFaction != null)
        choiceModalPanel.CurrentlyAssimilatedInSlot = minorFactionSlot.AssimilatedFaction as MinorFaction;
    }
    choiceModalPanel.Show(new object[0]);
  }

  /// <summary>
  /// Example: with 4 definitions the items are 0–4, and picking item 4, the "none" entry, returns
  /// because 4 &gt; 3. A resource without a GUI element also does nothing. Otherwise a yes/no box
  /// shows the localized title in place of "$strategicLabel".
  /// </summary>
  private void OnChooseAffinityStrategicResource(GameObject obj)
  {
    if (this.AffinityStrategicResourceDropList.SelectedItem > this.strategicResourceDefinitions.Count - 1)
      return;
    ResourceDefinition resourceDefinition = this.strategicResourceDefinitions[this.AffinityStrategicResourceDropList.SelectedItem];
    GuiElement tooltipData;
    if (!this.GuiService.GuiPanelHelper.TryGetGuiElement(resourceDefinition.Name, out tooltipData))
      return;
    string resourceTitle = AgeLocalizer.Instance.LocalizeString(tooltipData.Title);
    string confirmationMessage = AgeLocalizer.Instance.LocalizeString("%EmpireConfirmAffinityStrategicChoice").Replace("$strategicLabel", resourceTitle);
    MessagePanel.Instance.Show(confirmationMessage, "%Confirmation", MessagePanelButtons.YesNo, new MessagePanel.EventHandler(this.OnChooseAffinityStrategicResourceConfirmation), MessagePanelType.INFORMATIVE);
  }

  /// <summary>
  /// On Yes, an order to remove any current affinity resource is posted before the select order.
  /// The drop list stays disabled until the select order's ticket answers. On No, the selection
  /// goes back to the trailing "none" item.
  /// </summary>
  private void OnChooseAffinityStrategicResourceConfirmation(object sender, MessagePanelResultEventArgs e)
  {
    if (e.Result == MessagePanelResult.Yes)
    {
      ResourceDefinition affinityStrategicResource = this.DepartmentOfTheTreasury.GetAffinityStrategicResource();
      if (affinityStrategicResource != null)
        this.PlayerController.PostOrder((Order) new OrderRemoveAffinityStrategicResource(this.Empire.Index, affinityStrategicResource.XmlSerializableName));
      // SelectedItem is read again at confirmation time, after the range check in
      // OnChooseAffinityStrategicResource.
      ResourceDefinition resourceDefinition = this.strategicResourceDefinitions[this.AffinityStrategicResourceDropList.SelectedItem];
      OrderSelectAffinityStrategicResource order = new OrderSelectAffinityStrategicResource(this.Empire.Index, resourceDefinition.XmlSerializableName);
      Ticket ticket;
      this.PlayerController.PostOrder((Order) order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderSelectAffinityStrategicResourceResponse));
      this.AffinityStrategicResourceDropList.AgeTransform.Enable = false;
    }
    else
      this.AffinityStrategicResourceDropList.SelectedItem = this.AffinityStrategicResourceDropList.ItemTable.Length - 1;
  }

  /// <summary>
  /// Always re-enables the drop list and the whole screen. Only a Processed result redraws the
  /// affinity section on its own, but the full screen and the empire banner are refreshed either
  /// way.
  /// </summary>
  private void OnOrderSelectAffinityStrategicResourceResponse(object sender, TicketRaisedEventArgs args)
  {
    this.AffinityStrategicResourceDropList.AgeTransform.Enable = true;
    if (args.Result == PostOrderResponse.Processed)
      this.RefreshAffinityStrategicResource();
    this.RefreshContent();
    this.GuiService.GetGuiPanel<EmpireBannerPanel>().RefreshContent();
    this.AgeTransform.Enable = true;
  }

  /// <summary>
  /// Table callback. A real faction fills the slot, and a null entry from factionList draws an
  /// empty slot. Both are given this screen's game object.
  /// </summary>
  private void SetupFactionSlot(AgeTransform tableitem, Faction faction, int index)
  {
    MinorFactionSlot minorFactionSlot = tableitem.GetComponent<MinorFactionSlot>();
    if (faction != null)
      minorFactionSlot.SetupFactionSlot(faction, index, this.gameObject, this.Empire);
    else
      minorFactionSlot.SetupEmptySlot(index, this.gameObject);
  }

  /// <summary>
  /// Does nothing when the database is missing, leaving the drop list tables unset. Otherwise it
  /// collects strategic definitions in database order and builds parallel title and tooltip arrays.
  /// It then appends the "none selected" entry last, which other code selects with ItemTable.Length
  /// - 1.
  /// </summary>
  private void FillAffinityStrategicResourceChoiceDropList()
  {
    IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
    if (database == null)
      return;
    ResourceDefinition[] values = database.GetValues();
    for (int index = 0; index < values.Length; ++index)
    {
      if (values[index].ResourceType == ResourceDefinition.Type.Strategic)
        this.strategicResourceDefinitions.Add(values[index]);
    }
    List<string> stringList1 = new List<string>();
    List<string> stringList2 = new List<string>();
    for (int index = 0; index < this.strategicResourceDefinitions.Count; ++index)
    {
      string strategicResourceIconAndTitle = this.GetStrategicResourceIconAndTitle(this.strategicResourceDefinitions[index], (SimulationObject) (SimulationObjectWrapper) this.Empire);
      // A resource with no GUI element falls back to its name as title and an empty tooltip, so
      // both tables keep one entry per strategic resource definition.
      if (!string.IsNullOrEmpty(strategicResourceIconAndTitle))
        stringList1.Add(strategicResourceIconAndTitle);
      else
        stringList1.Add(this.strategicResourceDefinitions[index].Name.ToString());
      GuiElement tooltipData;
      if (this.GuiService.GuiPanelHelper.TryGetGuiElement(this.strategicResourceDefinitions[index].Name, out tooltipData))
        stringList2.Add(AgeLocalizer.Instance.LocalizeString(tooltipData.Description));
      else
        stringList2.Add(string.Empty);
    }
    stringList1.Add("%EmpireNoStrategicResourceSelectedTitle");
    stringList2.Add("%EmpireNoStrategicResourceSelectedDescription");
    this.AffinityStrategicResourceDropList.ItemTable = stringList1.ToArray();
    this.AffinityStrategicResourceDropList.TooltipTable = stringList2.ToArray();
  }

  /// <summary>
  /// Looks up the GUI element by the context-specific name from GetName. It returns the localized
  /// title, prefixed for extended elements with the color hex key, the symbol string and "#REVERT#
  /// ". It returns an empty string when no element matches.
  /// </summary>
  private string GetStrategicResourceIconAndTitle(ResourceDefinition strategicResourceDefinition, SimulationObject context)
  {
    GuiElement tooltipData;
    if (this.GuiService.GuiPanelHelper.TryGetGuiElement(strategicResourceDefinition.GetName(context), out tooltipData))
    {
      string title = AgeLocalizer.Instance.LocalizeString(tooltipData.Title);
      ExtendedGuiElement extendedGuiElement = tooltipData as ExtendedGuiElement;
      if (extendedGuiElement != null)
      {
        string colorKey;
        AgeUtils.ColorToHexaKey((Color) extendedGuiElement.Color, out colorKey);
        title = colorKey + extendedGuiElement.SymbolString + "#REVERT# " + title;
      }
      return title;
    }
    return string.Empty;
  }

  /// <summary>
  /// Skipped when the label is not assigned. The Try calls' results are not checked; the out values
  /// go straight to the stock-and-net formatter.
  /// </summary>
  private void RefreshBankAccount()
  {
    if (!((UnityEngine.Object) this.BankAccountValue != (UnityEngine.Object) null))
      return;
    float stockValue;
    this.DepartmentOfTheTreasury.TryGetResourceStockValue(((SimulationObjectWrapper) this.Empire).SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out stockValue, false);
    float netValue;
    this.DepartmentOfTheTreasury.TryGetNetResourceValue(((SimulationObjectWrapper) this.Empire).SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out netValue, false);
    this.BankAccountValue.Text = GuiFormater.FormatStockAndNet(stockValue, netValue, SimulationProperties.EmpireMoney, 1);
  }

  /// <summary>
  /// Same stock-and-net pattern as RefreshBankAccount, for empire points.
  /// </summary>
  private void RefreshEmpirePoints()
  {
    if (!((UnityEngine.Object) this.EmpirePointsValue != (UnityEngine.Object) null))
      return;
    float stockValue;
    this.DepartmentOfTheTreasury.TryGetResourceStockValue(((SimulationObjectWrapper) this.Empire).SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out stockValue, false);
    float netValue;
    this.DepartmentOfTheTreasury.TryGetNetResourceValue(((SimulationObjectWrapper) this.Empire).SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out netValue, false);
    this.EmpirePointsValue.Text = GuiFormater.FormatStockAndNet(stockValue, netValue, SimulationProperties.EmpirePoint, 1);
  }

  /// <summary>
  /// Example: 30 cadavers of 120 needed fill the gauge to 25 and show "30/120". Values over the
  /// target keep the gauge at 100. The tooltip gets the raw float values.
  /// </summary>
  private void RefreshCadaversCounter()
  {
    float cadaverStock = ((SimulationObjectWrapper) this.Empire).GetPropertyValue(SimulationProperties.CadaverStock);
    float cadaversNeeded = ((SimulationObjectWrapper) this.Empire).GetPropertyValue(SimulationProperties.CadaverCountNeededToObtainBooster);
    this.CadaversCounterGauge.PercentRight = Mathf.Clamp(100f * cadaverStock / cadaversNeeded, 0.0f, 100f);
    this.CadaversCounterGaugeValue.Text = GuiFormater.FormatGui(cadaverStock, false, false, false, 1) + "/" + GuiFormater.FormatGui(cadaversNeeded, false, false, false, 1);
    this.CadaversCounterGaugeAndValue.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%EmpireCadaversCounterValueDescription"), (object) cadaverStock, (object) cadaversNeeded);
  }

  /// <summary>
  /// With a chosen resource, the chooser is hidden and the label shows the localized prefix plus
  /// the icon title. Without one, the drop list is reset to the trailing "none" item and shown
  /// again.
  /// </summary>
  private void RefreshAffinityStrategicResource()
  {
    ResourceDefinition affinityStrategicResource = this.DepartmentOfTheTreasury.GetAffinityStrategicResource();
    if (affinityStrategicResource != null)
    {
      this.ChoosenStratLabel.Text = AgeLocalizer.Instance.LocalizeString("%EmpireChosenAffinityStrategicResourceTitle") + this.GetStrategicResourceIconAndTitle(affinityStrategicResource, (SimulationObject) (SimulationObjectWrapper) this.Empire);
      this.ChooseYourStratLabel.AgeTransform.Visible = false;
      this.AffinityStrategicResourceDropList.AgeTransform.Visible = false;
      this.ChoosenStratLabel.AgeTransform.Visible = true;
    }
    else
    {
      this.AffinityStrategicResourceDropList.SelectedItem = this.AffinityStrategicResourceDropList.ItemTable.Length - 1;
      this.ChooseYourStratLabel.AgeTransform.Visible = true;
      this.AffinityStrategicResourceDropList.AgeTransform.Visible = true;
      this.ChoosenStratLabel.AgeTransform.Visible = false;
    }
  }

  /// <summary>
  /// Changes visibility only when it differs from the tag state, and moves the overview panel
  /// height by the group's height plus bottom margin. Example: height 40 with margin 8 adds 48 when
  /// the tag appears. Repeated calls with no change return early, so the height is never added
  /// twice.
  /// </summary>
  private void ShowHideAffinityStrategicResource()
  {
    bool canUse = this.CanUseAffinityStrategicResource();
    float groupHeight = this.AffinityStrategicResourceChoiceGroup.Height + this.AffinityStrategicResourceChoiceGroup.PixelMarginBottom;
    if (canUse && !this.AffinityStrategicResourceChoiceGroup.Visible)
    {
      this.AffinityStrategicResourceChoiceGroup.Visible = true;
      this.EmpireOverviewPanel.Height += groupHeight;
    }
    else
    {
      if (canUse || !this.AffinityStrategicResourceChoiceGroup.Visible)
        return;
      this.AffinityStrategicResourceChoiceGroup.Visible = false;
      this.EmpireOverviewPanel.Height -= groupHeight;
    }
  }

  /// <summary>
  /// Same show-or-hide and height adjustment as ShowHideAffinityStrategicResource, for the cadaver
  /// counter group.
  /// </summary>
  private void ShowHideAffinityCadaversCounter()
  {
    bool canUse = this.CanUseCadaversCounter();
    float groupHeight = this.AffinityCadaversCounterGroup.Height + this.AffinityCadaversCounterGroup.PixelMarginBottom;
    if (canUse && !this.AffinityCadaversCounterGroup.Visible)
    {
      this.AffinityCadaversCounterGroup.Visible = true;
      this.EmpireOverviewPanel.Height += groupHeight;
    }
    else
    {
      if (canUse || !this.AffinityCadaversCounterGroup.Visible)
        return;
      this.AffinityCadaversCounterGroup.Visible = false;
      this.EmpireOverviewPanel.Height -= groupHeight;
    }
  }
}
