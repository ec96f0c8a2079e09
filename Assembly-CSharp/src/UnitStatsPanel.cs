/*
 * Shows a unit's stats by driving four feature sub-panels: attributes, capacities, battle actions
 * and cost. OnShow takes the unit from its second parameter, builds tooltip data from the active
 * player's empire and that unit, and chooses which features to show; RefreshContent then refreshes
 * only the visible ones. OnHide hides every feature and drops the unit and tooltip data.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor;

public class UnitStatsPanel : GuiPanel
{
    #region Serialized fields.

    public PanelFeatureAttributes PanelFeatureAttributes;
    public PanelFeatureCapacities PanelFeatureCapacities;
    public PanelFeatureBattleAction PanelFeatureBattleAction;
    public PanelFeatureCost PanelFeatureCost;

    #endregion

    #region Fields.

    /// <summary>
    /// Built once in OnLoad and cleared in OnUnload; holds all four features.
    /// </summary>
    private List<GuiPanelFeature> panelFeatureList;
    private ConstructibleTooltipData tooltipData;

    #endregion

    #region Properties.

    /// <summary>
    /// Decides in OnShow whether the cost feature is shown; it must be set before the panel is
    /// shown.
    /// </summary>
    public bool DisplayCost { get; set; }
    
    public Unit Unit { get; private set; }

    #endregion

    #region Methods.

    /// <summary>
    /// Relies on Unit set by OnShow, so it is only meaningful while the panel is shown.
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();

        for (int i = 0; i < this.panelFeatureList.Count; ++i)
        {
            if (this.panelFeatureList[i].IsVisible)
            {
                this.panelFeatureList[i].Refresh(this.Unit.Name, this.tooltipData);
            }
        }
    }

    protected override IEnumerator OnHide(bool instant)
    {
        if (this.panelFeatureList != null)
        {
            for (int i = 0; i < panelFeatureList.Count; ++i)
            {
                panelFeatureList[i].Hide(instant);
            }
        }

        this.Unit = null;
        this.tooltipData = null;

        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        this.BuildList();

        this.PanelFeatureAttributes.ForceAttributesClass((StaticString)"ClassUnit");
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        // The unit is read from the second parameter, so callers must pass at least two.
        this.Unit = parameters[1] as Unit;

        IPlayerControllerRepositoryService playerRepositoryService = this.Game.Services.GetService<IPlayerControllerRepositoryService>();

        this.tooltipData = new ConstructibleTooltipData(playerRepositoryService.ActivePlayerController.Empire as Empire, this.Unit, this.Unit.UnitDesign);

        this.PanelFeatureAttributes.Show(this.Unit.Name, this.Unit);
        this.PanelFeatureCapacities.Show(this.Unit.Name, this.Unit);
        // The battle action feature is always hidden in this panel.
        this.PanelFeatureBattleAction.Hide(true);

        // Turn cost is never displayed here, even when the cost feature is shown.
        this.PanelFeatureCost.DisplayTurnCost = false;

        if (this.DisplayCost)
        {
            this.PanelFeatureCost.Show(this.Unit.Name, this.Unit);
        }
        else
        {
            this.PanelFeatureCost.Hide(true);
        }
    }

    protected override void OnUnload()
    {
        this.panelFeatureList.Clear();
        this.panelFeatureList = null;

        base.OnUnload();
    }

    private void BuildList()
    {
        this.panelFeatureList = new List<GuiPanelFeature>();

        this.panelFeatureList.Add(this.PanelFeatureAttributes);
        this.panelFeatureList.Add(this.PanelFeatureCapacities);
        this.panelFeatureList.Add(this.PanelFeatureBattleAction);
        this.panelFeatureList.Add(this.PanelFeatureCost);
    }

    #endregion
}
