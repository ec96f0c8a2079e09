/*
 * Places one ArmyLabel above each army that the world view's culling service reports as visible,
 * pooling the labels in a table. The panel attaches to the current world view technique, which
 * supplies the camera, the label layer and the culling service. It reattaches whenever the
 * technique changes. The layer's fade in shows the panel, its fade out hides it, and the panel
 * alpha follows the layer opacity. Each culling update repositions every label, while label
 * content is refreshed only on every tenth fixed tick or when a label gets a new army.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class ArmyLabelLayerPanel : GuiPlayerControllerPanel
{
	public Transform ArmyLabelPrefab;

	public AgeTransform LabelsTable;

	private ICameraController cameraController;

	private Layer armyLabelLayer;

	/// <summary>
	/// Counts fixed ticks and is reset on show. RefreshWorldEntityBinding refreshes label content
	/// when this value is a multiple of 10.
	/// </summary>
	private int counter;

	/// <summary>
	/// Created once in OnLoad, so the table refresh does not allocate a new delegate on every
	/// culling update.
	/// </summary>
	private AgeTransform.RefreshTableItem<IWorldEntityWithCulling> refreshWorldEntityBinding;

	[Ancillary]
	private IWorldEntityCullingService WorldEntityCullingService { get; set; }

	[Ancillary]
	private IWorldPositionningService WorldPositionningService { get; set; }

	private WorldViewTechnique WorldViewTechnique { get; set; }

	protected virtual void FixedUpdate()
	{
		this.counter++;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.refreshWorldEntityBinding = new AgeTransform.RefreshTableItem<IWorldEntityWithCulling>(this.RefreshWorldEntityBinding);
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		Cyrotor.Unity.View.IViewService viewService = Services.GetService<Cyrotor.Unity.View.IViewService>();
		WorldView worldView = viewService.FindByType(typeof(WorldView)) as WorldView;
		if (worldView == null)
		{
			yield break;
		}
		worldView.WorldViewTechniqueChange += this.WorldView_WorldViewTechniqueChanged;
		if (worldView.CurrentWorldViewTechnique != null)
		{
			// A technique that already exists is applied directly, because the event only reports
			// later changes.
			this.WorldView_WorldViewTechniqueChanged(this, new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Loaded, worldView.CurrentWorldViewTechnique));
		}
		IGameService gameService = Services.GetService<IGameService>();
		this.WorldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.counter = 0;
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.cameraController = null;
		this.WorldPositionningService = null;
		this.WorldEntityCullingService = null;
		this.WorldView_WorldViewTechniqueChanged(this, new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Released, null));
		Cyrotor.Unity.View.IViewService viewService = Services.GetService<Cyrotor.Unity.View.IViewService>();
		WorldView worldView = viewService.FindByType(typeof(WorldView)) as WorldView;
		if (worldView != null)
		{
			worldView.WorldViewTechniqueChange -= this.WorldView_WorldViewTechniqueChanged;
		}
		this.LabelsTable.DestroyAllChildren();
		this.Unbind();
		base.OnUnloadGame(game);
	}

	protected void WorldView_WorldViewTechniqueChanged(object sender, WorldViewTechniqueChangeEventArgs e)
	{
		// Handlers are always detached from the previous layer and culling service first, so a
		// technique change never leaves duplicate subscriptions.
		if (this.armyLabelLayer != null)
		{
			this.armyLabelLayer.FadeInBegin -= this.ArmyLabelLayer_FadeInBegin;
			this.armyLabelLayer.FadeOutComplete -= this.ArmyLabelLayer_FadeOutComplete;
			this.armyLabelLayer = null;
		}
		if (this.WorldEntityCullingService != null)
		{
			this.WorldEntityCullingService.WorldEntityCullingUpdate -= this.WorldEntityCullingService_WorldEntityCullingUpdate;
			this.WorldEntityCullingService = null;
		}
		this.WorldViewTechnique = e.WorldViewTechnique;
		// A null technique or a Releasing action leaves the panel detached with no camera, layer
		// or culling source.
		if (this.WorldViewTechnique == null || e.Action == WorldViewTechniqueChangeAction.Releasing)
		{
			return;
		}
		this.cameraController = this.WorldViewTechnique.WorldView.CameraController;
		ILayerService layerService = this.WorldViewTechnique.GetService<ILayerService>();
		this.armyLabelLayer = layerService.GetLayer<ArmyLabelLayer>();
		if (this.armyLabelLayer != null)
		{
			this.armyLabelLayer.FadeInBegin += this.ArmyLabelLayer_FadeInBegin;
			this.armyLabelLayer.FadeOutComplete += this.ArmyLabelLayer_FadeOutComplete;
		}
		this.WorldEntityCullingService = this.WorldViewTechnique.GetService<IWorldEntityCullingService>();
		if (this.WorldEntityCullingService != null)
		{
			this.WorldEntityCullingService.WorldEntityCullingUpdate += this.WorldEntityCullingService_WorldEntityCullingUpdate;
		}
		// A panel that is already visible refreshes at once instead of waiting for the next layer
		// fade.
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	private void ArmyLabelLayer_FadeInBegin(object sender, EventArgs e)
	{
		this.Show(new object[0]);
	}

	private void ArmyLabelLayer_FadeOutComplete(object sender, EventArgs e)
	{
		this.Hide(false);
	}

	private void RefreshWorldEntityBinding(AgeTransform tableitem, IWorldEntityWithCulling worldEntity, int index)
	{
		WorldArmy worldArmy = worldEntity as WorldArmy;
		ArmyLabel armyLabel = tableitem.GetComponent<ArmyLabel>();
		IVisibilityService visibilityService = base.Game.Services.GetService<IVisibilityService>();
		// Armies at positions the bound empire cannot see get their label unbound and hidden.
		// Without the positioning service this check is skipped.
		if (this.WorldPositionningService != null && !visibilityService.IsWorldPositionVisibleFor(worldArmy.WorldPosition, this.Empire))
		{
			if (armyLabel.Army != null)
			{
				armyLabel.Unbind();
			}
			tableitem.Visible = false;
			return;
		}
		// Content is refreshed every tenth fixed tick, but position is updated on every call. A
		// label that gets a new army is refreshed at once.
		bool needsRefresh = this.counter % 10 == 0;
		if (armyLabel.Army != worldArmy.Army)
		{
			armyLabel.Bind(worldArmy.Army, base.GuiService.GuiPanelHelper, base.GuiService);
			tableitem.Visible = true;
			needsRefresh = true;
		}
		Vector3 anchorPosition = ((IWorldEntityWithInterfaceConstraintCulling)worldArmy).AnchorPosition;
		Vector3 screenPosition = this.cameraController.Camera.WorldToScreenPoint(anchorPosition);
		// Screen y grows upward while GUI y grows downward, hence the Screen.height flip.
		// Subtracting half the width centres the label, and subtracting the full height puts it
		// above the anchor. For example, the point (500, 300) with an 80 by 40 label on a 1080
		// pixel high screen gives (460, 740).
		Vector2 labelPosition = new Vector3(screenPosition.x - armyLabel.Width * 0.5f, (float)Screen.height - screenPosition.y - armyLabel.Height);
		if (this.WorldPositionningService != null)
		{
			Region region = this.WorldPositionningService.GetRegion(worldArmy.WorldPosition);
			// An army standing exactly on its region's city tile has its label moved left by one
			// label width.
			if (region != null && region.City != null && region.City.WorldPosition == worldArmy.WorldPosition)
			{
				labelPosition.x -= armyLabel.AgeTransform.Width;
			}
		}
		armyLabel.AgeTransform.X = labelPosition.x;
		armyLabel.AgeTransform.Y = labelPosition.y;
		if (needsRefresh)
		{
			armyLabel.RefreshContent();
		}
	}

	private void WorldEntityCullingService_WorldEntityCullingUpdate(object sender, WorldEntityCullingUpdateEventArgs e)
	{
		if (!base.IsVisible)
		{
			return;
		}
		// Visible entities are read from the sender, since the event arguments carry no data.
		IWorldEntityCullingService worldEntityCullingService = sender as IWorldEntityCullingService;
		if (worldEntityCullingService != null)
		{
			List<IWorldEntityWithCulling> definedEntities;
			if (worldEntityCullingService.TryGetVisibleEntities<WorldArmy>(out definedEntities))
			{
				// The pool grows to the visible count but never shrinks. Rows beyond that count
				// are unbound and hidden in the loop below.
				this.LabelsTable.ReserveChildren(definedEntities.Count, this.ArmyLabelPrefab, "ArmyLabel");
				this.LabelsTable.RefreshChildrenIList<IWorldEntityWithCulling>(definedEntities, this.refreshWorldEntityBinding, true, false);
				IList<AgeTransform> children = this.LabelsTable.GetChildren();
				for (int i = definedEntities.Count; i < children.Count; i++)
				{
					ArmyLabel armyLabel = children[i].GetComponent<ArmyLabel>();
					if (armyLabel.Army != null)
					{
						armyLabel.Unbind();
					}
					children[i].Visible = false;
				}
			}
		}
		if (this.armyLabelLayer != null)
		{
			// The panel alpha tracks the layer opacity, so labels fade together with the layer.
			base.AgeTransform.Alpha = this.armyLabelLayer.Opacity;
		}
	}
}
