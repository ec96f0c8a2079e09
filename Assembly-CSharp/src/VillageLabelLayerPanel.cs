/*
 * Keeps one label on screen for each visible, unpacified village. After a game loads, the panel
 * follows world view technique changes. Each change moves its handlers to the current village
 * label layer's fade events and to the culling service's update event. Each culling update filters
 * the visible points of interest and reserves table children from the prefab.
 * RefreshWorldEntityBinding then places each label and binds it to its village, and any surplus
 * children are unbound and hidden. The panel's alpha tracks the layer's opacity, and unloading
 * removes the handlers and destroys the labels.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VillageLabelLayerPanel : GuiPlayerControllerPanel
{
	public Transform VillageLabelPrefab;

	public AgeTransform LabelsTable;

	private ICameraController cameraController;

	private Layer villageLabelLayer;

	/// <summary>
	/// Goes up by one each fixed step and is reset to 0 on show; unit counts are refreshed only
	/// when it is a multiple of 10.
	/// </summary>
	private int counter;

	private List<IWorldEntityWithCulling> filteredList;

	/// <summary>
	/// Built once in OnLoad and reused for every table refresh, so culling updates never allocate a
	/// new delegate.
	/// </summary>
	private AgeTransform.RefreshTableItem<IWorldEntityWithCulling> refreshWorldEntityBinding;

	[Ancillary]
	private IWorldEntityCullingService WorldEntityCullingService { get; set; }

	[Ancillary]
	private IWorldPositionningService WorldPositionningService { get; set; }

	private WorldViewTechnique WorldViewTechnique { get; set; }

	protected virtual void FixedUpdate()
	{
		counter++;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		refreshWorldEntityBinding = new AgeTransform.RefreshTableItem<IWorldEntityWithCulling>(RefreshWorldEntityBinding);
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		// Created here and set to null on unload, so the culling handler relies on a loaded game.
		filteredList = new List<IWorldEntityWithCulling>();
		WorldView worldView = (Services.GetService<IViewService>().FindByType(typeof(WorldView)) as WorldView);
		if ((UnityEngine.Object)worldView == (UnityEngine.Object)null)
		{
			yield break;
		}
		worldView.WorldViewTechniqueChange += WorldView_WorldViewTechniqueChanged;
		// Replays an already active technique as Loaded, so the panel wires up even though it
		// subscribed after that technique started.
		if ((UnityEngine.Object)worldView.CurrentWorldViewTechnique != (UnityEngine.Object)null)
		{
			WorldView_WorldViewTechniqueChanged(this, new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Loaded, worldView.CurrentWorldViewTechnique));
		}
		WorldPositionningService = Services.GetService<IGameService>().Game.Services.GetService<IWorldPositionningService>();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		counter = 0;
	}

	protected override void OnUnloadGame(IGame game)
	{
		cameraController = null;
		WorldPositionningService = null;
		// A Released action with a null technique makes the handler only detach from the old layer
		// and culling service, then return early.
		WorldView_WorldViewTechniqueChanged(this, new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Released, null));
		WorldView worldView = (Services.GetService<IViewService>().FindByType(typeof(WorldView)) as WorldView);
		if ((UnityEngine.Object)worldView != (UnityEngine.Object)null)
		{
			worldView.WorldViewTechniqueChange -= WorldView_WorldViewTechniqueChanged;
		}
		LabelsTable.DestroyAllChildren();
		Unbind();
		filteredList.Clear();
		filteredList = null;
		base.OnUnloadGame(game);
	}

	protected void WorldView_WorldViewTechniqueChanged(object sender, WorldViewTechniqueChangeEventArgs e)
	{
		// Detaches from the previous layer and service first, so repeated technique changes never
		// stack duplicate handlers.
		if ((UnityEngine.Object)villageLabelLayer != (UnityEngine.Object)null)
		{
			villageLabelLayer.FadeInBegin -= VillageLabelLayer_FadeInBegin;
			villageLabelLayer.FadeOutComplete -= VillageLabelLayer_FadeOutComplete;
			villageLabelLayer = null;
		}
		if (WorldEntityCullingService != null)
		{
			WorldEntityCullingService.WorldEntityCullingUpdate -= WorldEntityCullingService_WorldEntityCullingUpdate;
			WorldEntityCullingService = null;
		}
		WorldViewTechnique = e.WorldViewTechnique;
		// The new technique is stored even when it is null or being released, but the panel stays
		// detached in those cases.
		if ((UnityEngine.Object)e.WorldViewTechnique == (UnityEngine.Object)null || e.Action == WorldViewTechniqueChangeAction.Releasing)
		{
			return;
		}
		cameraController = WorldViewTechnique.WorldView.CameraController;
		villageLabelLayer = e.WorldViewTechnique.GetService<ILayerService>().GetLayer<VillageLabelLayer>();
		if ((UnityEngine.Object)villageLabelLayer != (UnityEngine.Object)null)
		{
			villageLabelLayer.FadeInBegin += VillageLabelLayer_FadeInBegin;
			villageLabelLayer.FadeOutComplete += VillageLabelLayer_FadeOutComplete;
		}
		WorldEntityCullingService = WorldViewTechnique.GetService<IWorldEntityCullingService>();
		if (WorldEntityCullingService != null)
		{
			WorldEntityCullingService.WorldEntityCullingUpdate += WorldEntityCullingService_WorldEntityCullingUpdate;
		}
		// A hidden panel skips the refresh and waits until the layer's fade-in shows it.
		if (base.IsVisible)
		{
			RefreshContent();
		}
	}

	private void VillageLabelLayer_FadeInBegin(object sender, EventArgs e)
	{
		// The panel shows at the start of the layer's fade-in, so its labels fade in along with
		// the layer.
		Show();
	}

	private void VillageLabelLayer_FadeOutComplete(object sender, EventArgs e)
	{
		// The panel hides only after the fade-out ends, so the labels stay visible while they
		// fade.
		Hide();
	}

	private void RefreshWorldEntityBinding(AgeTransform tableitem, IWorldEntityWithCulling worldEntity, int index)
	{
		WorldPointOfInterest worldPointOfInterest = worldEntity as WorldPointOfInterest;
		VillageLabel villageLabel = tableitem.GetComponent<VillageLabel>();
		IVisibilityService visibilityService = base.Game.Services.GetService<IVisibilityService>();
		// The empire's visibility check runs only once WorldPositionningService is set. Unbinding
		// a hidden label makes the next visible pass rebind it and refresh its count at once.
		if (WorldPositionningService != null && !visibilityService.IsWorldPositionVisibleFor(worldPointOfInterest.WorldPosition, base.Empire))
		{
			if (villageLabel.Village != null)
			{
				villageLabel.Unbind();
			}
			tableitem.Visible = false;
			return;
		}
		// With a counter of 30, 30 % 10 is 0 and the count refreshes; at 31 it does not.
		bool refreshNeeded = counter % 10 == 0;
		Region region = worldPointOfInterest.PointOfInterest.Region;
		BarbarianCouncil agency = region.MinorEmpire.GetAgency<BarbarianCouncil>();
		// Scans the region's barbarian council villages for this point of interest. Table items
		// are reused by index, so an item may now stand for a different village, and it is rebound
		// then. Rebinding forces the count to refresh right away.
		for (int i = 0; i < agency.Villages.Count; i++)
		{
			if (agency.Villages[i].PointOfInterest == worldPointOfInterest.PointOfInterest)
			{
				if (villageLabel.Village == null || (villageLabel.Village != null && villageLabel.Village.PointOfInterest != worldPointOfInterest.PointOfInterest))
				{
					villageLabel.Bind(agency.Villages[i], base.GuiService.GuiPanelHelper);
					tableitem.Visible = true;
					refreshNeeded = true;
				}
				break;
			}
		}
		Vector3 anchorPosition = ((IWorldEntityWithInterfaceConstraintCulling)worldPointOfInterest).AnchorPosition;
		Vector3 anchorScreenPosition = cameraController.Camera.WorldToScreenPoint(anchorPosition);
		Vector3 villageScreenPosition = cameraController.Camera.WorldToScreenPoint(worldPointOfInterest.Transform.position);
		// Screen y runs up from the bottom, while the label's Y runs down from the top. With a
		// screen height of 1080, an anchor at y 600 and a label height of 40, Y = 1080 - 600 - 40
		// = 440, which puts the label's bottom edge on the anchor. Subtracting LeftOffset lines
		// the pin line up with the anchor's x.
		Vector2 wantedPosition = new Vector3(anchorScreenPosition.x - villageLabel.LeftOffset, Screen.height - anchorScreenPosition.y - villageLabel.Height);
		villageLabel.AgeTransform.X = wantedPosition.x;
		villageLabel.AgeTransform.Y = wantedPosition.y;
		// The pin line spans the screen gap between the anchor and the village itself; an anchor
		// at y 600 over a village at y 520 gives a height of 80.
		villageLabel.PinLine.AgeTransform.Height = anchorScreenPosition.y - villageScreenPosition.y;
		if (refreshNeeded)
		{
			villageLabel.RefreshContent();
		}
	}

	private void WorldEntityCullingService_WorldEntityCullingUpdate(object sender, WorldEntityCullingUpdateEventArgs e)
	{
		// Updates are ignored while the panel is hidden, and the labels are rebuilt from the first
		// update after it shows again.
		if (!base.IsVisible)
		{
			return;
		}
		IWorldEntityCullingService worldEntityCullingService = sender as IWorldEntityCullingService;
		if (worldEntityCullingService != null)
		{
			filteredList.Clear();
			List<IWorldEntityWithCulling> visibleEntities;
			if (worldEntityCullingService.TryGetVisibleEntities<WorldPointOfInterest>(out visibleEntities))
			{
				for (int i = 0; i < visibleEntities.Count; i++)
				{
					WorldPointOfInterest worldPointOfInterest = visibleEntities[i] as WorldPointOfInterest;
					// Keeps only points of type "Village" that have an improvement and lack the
					// "PacifiedVillage" tag.
					if (worldPointOfInterest.PointOfInterest.Type == "Village" && worldPointOfInterest.PointOfInterest.PointOfInterestImprovement != null && !worldPointOfInterest.PointOfInterest.SimulationObject.Tags.Contains("PacifiedVillage"))
					{
						filteredList.Add(visibleEntities[i]);
					}
				}
				LabelsTable.ReserveChildren(filteredList.Count, VillageLabelPrefab, "VillageLabel");
				LabelsTable.RefreshChildrenIList<IWorldEntityWithCulling>(filteredList, refreshWorldEntityBinding);
				List<AgeTransform> children = LabelsTable.GetChildren();
				// Children past the filtered count are unbound and hidden, so they show no stale
				// village.
				for (int j = filteredList.Count; j < children.Count; j++)
				{
					VillageLabel villageLabel = children[j].GetComponent<VillageLabel>();
					if (villageLabel.Village != null)
					{
						villageLabel.Unbind();
					}
					children[j].Visible = false;
				}
			}
		}
		// While the panel is visible, its alpha copies the layer's opacity on every culling
		// update.
		if (villageLabelLayer != null)
		{
			base.AgeTransform.Alpha = villageLabelLayer.Opacity;
		}
	}
}
