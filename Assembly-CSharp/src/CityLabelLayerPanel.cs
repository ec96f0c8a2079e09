/*
 * Keeps one floating name label above each visible city on the world map. On game load the panel
 * subscribes to the world view's technique changes. Each technique change first detaches the
 * previous city label layer and culling service, then attaches the new ones. The layer's fade
 * events show or hide the panel. While the panel is visible, each culling update binds the label
 * children to the visible districts, places each label at its district's screen position and hides
 * the labels left over. FixedUpdate advances a tick counter that limits full label content
 * refreshes to every tenth tick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class CityLabelLayerPanel : GuiPlayerControllerPanel
{
    public Transform CityLabelPrefab;

    public AgeTransform LabelsTable;

    private Cyrotor.Unity.View.ICameraController cameraController;

    private Layer cityLabelLayer;

    /// <summary>
    /// Tick counter advanced in FixedUpdate and reset in OnShow; RefreshWorldEntityBinding
    /// refreshes label content when it is a multiple of 10.
    /// </summary>
    private int counter;

    private AgeTransform.RefreshTableItem<IWorldEntityWithCulling> refreshWorldEntityBinding;

    [Cyrotor.Unity.Framework.Ancillary]
    private IWorldEntityCullingService WorldEntityCullingService { get; set; }

    [Cyrotor.Unity.Framework.Ancillary]
    private IWorldPositionningService WorldPositionningService { get; set; }

    private WorldViewTechnique WorldViewTechnique { get; set; }

    protected virtual void FixedUpdate()
    {
        this.counter++;
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // The delegate is created once here, so each culling update passes this same instance
        // instead of converting the method group again.
        this.refreshWorldEntityBinding = this.RefreshWorldEntityBinding;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        IViewService viewService = Services.GetService<IViewService>();
        WorldView worldView = viewService.FindByType(typeof(WorldView)) as WorldView;
        if (worldView == null)
        {
            yield break;
        }
        // Subscribing before the manual call below means a later technique change is also caught.
        worldView.WorldViewTechniqueChange += WorldView_WorldViewTechniqueChanged;
        if (worldView.CurrentWorldViewTechnique != null)
        {
            // The technique may already be current before the subscription, so the handler is run
            // by hand with Loaded to attach the layer and culling service now.
            WorldView_WorldViewTechniqueChanged(this, new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Loaded, worldView.CurrentWorldViewTechnique));
        }
        IGameService gameService = Services.GetService<IGameService>();
        WorldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        this.counter = 0;
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.cameraController = null;
        WorldPositionningService = null;
        // Released with a null technique makes the handler only detach the current layer and
        // culling service and then return.
        WorldView_WorldViewTechniqueChanged(this, new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Released, null));
        IViewService viewService = Services.GetService<IViewService>();
        WorldView worldView = viewService.FindByType(typeof(WorldView)) as WorldView;
        if (worldView != null)
        {
            worldView.WorldViewTechniqueChange -= WorldView_WorldViewTechniqueChanged;
        }
        LabelsTable.DestroyAllChildren();
        this.Unbind();
        base.OnUnloadGame(game);
    }

    protected void WorldView_WorldViewTechniqueChanged(object sender, WorldViewTechniqueChangeEventArgs e)
    {
        // Teardown always runs first, so a repeated Loaded event never leaves the handlers
        // subscribed twice.
        if (this.cityLabelLayer != null)
        {
            this.cityLabelLayer.FadeInBegin -= CityLabelLayer_FadeInBegin;
            this.cityLabelLayer.FadeOutComplete -= CityLabelLayer_FadeOutComplete;
            this.cityLabelLayer = null;
        }
        if (WorldEntityCullingService != null)
        {
            WorldEntityCullingService.WorldEntityCullingUpdate -= WorldEntityCullingService_WorldEntityCullingUpdate;
            WorldEntityCullingService = null;
        }
        this.WorldViewTechnique = null;
        // For Releasing, Released or a null technique, the panel stays detached with no technique.
        if (e.WorldViewTechnique == null || e.Action == WorldViewTechniqueChangeAction.Releasing || e.Action == WorldViewTechniqueChangeAction.Released)
        {
            return;
        }
        this.WorldViewTechnique = e.WorldViewTechnique;
        this.cameraController = this.WorldViewTechnique.WorldView.CameraController;
        ILayerService service = e.WorldViewTechnique.GetService<ILayerService>();
        this.cityLabelLayer = service.GetLayer<CityLabelLayer>();
        if (this.cityLabelLayer != null)
        {
            this.cityLabelLayer.FadeInBegin += CityLabelLayer_FadeInBegin;
            this.cityLabelLayer.FadeOutComplete += CityLabelLayer_FadeOutComplete;
        }
        WorldEntityCullingService = this.WorldViewTechnique.GetService<IWorldEntityCullingService>();
        if (WorldEntityCullingService != null)
        {
            WorldEntityCullingService.WorldEntityCullingUpdate += WorldEntityCullingService_WorldEntityCullingUpdate;
        }
        // A hidden panel skips this refresh; culling updates are ignored until it is shown.
        if (base.IsVisible)
        {
            this.RefreshContent();
        }
    }

    private void CityLabelLayer_FadeInBegin(object sender, EventArgs e)
    {
        this.Show(new object[0]);
    }

    private void CityLabelLayer_FadeOutComplete(object sender, EventArgs e)
    {
        this.Hide(false);
    }

    private void RefreshWorldEntityBinding(AgeTransform tableitem, IWorldEntityWithCulling worldEntity, int index)
    {
        WorldDistrict worldDistrict = worldEntity as WorldDistrict;
        CityLabel cityLabel = tableitem.GetComponent<CityLabel>();
        IVisibilityService service = base.Game.Services.GetService<IVisibilityService>();
        // Runs only while WorldPositionningService is set, which is from the end of OnLoadGame
        // until OnUnloadGame. A city the player's empire cannot see has its label unbound and
        // hidden.
        if (WorldPositionningService != null && !service.IsWorldPositionVisibleFor(worldDistrict.WorldPosition, this.Empire))
        {
            if (cityLabel.City != null)
            {
                cityLabel.Unbind();
            }
            tableitem.Visible = false;
            return;
        }
        // Content is refreshed on every tenth FixedUpdate tick (counter 20 refreshes, counter 21
        // does not) and whenever the label is rebound below.
        bool needsRefresh = this.counter % 10 == 0;
        // Labels are reused in list order, so a label can hold another city from an earlier
        // update. In that case it is rebound, shown and refreshed at once.
        if (cityLabel.City != worldDistrict.District.City)
        {
            cityLabel.Bind(worldDistrict.District.City, base.GuiService.GuiPanelHelper);
            tableitem.Visible = true;
            needsRefresh = true;
        }
        Vector3 anchorPosition = ((IWorldEntityWithInterfaceConstraintCulling)worldDistrict).AnchorPosition;
        Vector3 anchorScreenPosition = cameraController.Camera.WorldToScreenPoint(anchorPosition);
        Vector3 districtScreenPosition = cameraController.Camera.WorldToScreenPoint(worldDistrict.Transform.position);
        // WorldToScreenPoint counts y from the bottom of the screen, while the label's Y counts
        // from the top. With a screen height of 1080, an anchor at y 700 and a label height of 40,
        // Y becomes 340, which puts the label's bottom edge on the anchor. X is moved left by
        // LeftOffset.
        Vector2 labelPosition = new Vector3(anchorScreenPosition.x - cityLabel.LeftOffset, Screen.height - anchorScreenPosition.y - cityLabel.Height);
        cityLabel.AgeTransform.X = labelPosition.x;
        cityLabel.AgeTransform.Y = labelPosition.y;
        // The pin line spans the screen distance from the anchor down to the district itself. An
        // anchor at y 700 and a base at y 640 give a height of 60.
        cityLabel.PinLine.AgeTransform.Height = anchorScreenPosition.y - districtScreenPosition.y;
        if (needsRefresh)
        {
            cityLabel.RefreshContent();
        }
    }

    private void WorldEntityCullingService_WorldEntityCullingUpdate(object sender, WorldEntityCullingUpdateEventArgs e)
    {
        if (!base.IsVisible)
        {
            return;
        }
        IWorldEntityCullingService worldEntityCullingService = sender as IWorldEntityCullingService;
        if (worldEntityCullingService != null)
        {
            List<IWorldEntityWithCulling> tableitems;
            if (worldEntityCullingService.TryGetVisibleEntities<WorldDistrict>(out tableitems))
            {
                // Makes sure there are at least as many children, created from CityLabelPrefab, as
                // there are visible districts.
                LabelsTable.ReserveChildren(tableitems.Count, CityLabelPrefab, "CityLabel");
                LabelsTable.RefreshChildrenIList(tableitems, refreshWorldEntityBinding, true, false);
                List<AgeTransform> children = LabelsTable.GetChildren();
                // Children past the visible count are left over from earlier, larger updates. They
                // are unbound and hidden so that stale cities are not shown.
                for (int i = tableitems.Count; i < children.Count; i++)
                {
                    CityLabel cityLabel = children[i].GetComponent<CityLabel>();
                    if (cityLabel.City != null)
                    {
                        cityLabel.Unbind();
                    }
                    children[i].Visible = false;
                }
            }
        }
        if (this.cityLabelLayer != null)
        {
            // Runs even when no visible entities were returned, so the panel's alpha always
            // follows the layer opacity while the layer fades.
            base.AgeTransform.Alpha = this.cityLabelLayer.Opacity;
        }
    }
}
