/*
 * Shows, over the map, one clickable label for each point-of-interest improvement that the bound
 * city can build in its region: for every point of interest of the region that has no improvement
 * yet, each improvement whose template matches the point and whose prerequisites the city meets.
 * RefreshContent rebuilds the list, binds a GeoConstructibleLabel per pair and places it centred
 * above the point on screen; surplus labels are unbound and hidden. Unbind releases the city.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class GeoConstructibleLabelLayerPanel : GuiPanel
{
	public Transform GeoConstructibleLabelPrefab;

	public AgeTransform LabelsTable;

	private List<GeoConstructibleLabel.PointOfInterestPair> constructibles = new List<GeoConstructibleLabel.PointOfInterestPair>();

	private AgeTransform.RefreshTableItem<GeoConstructibleLabel.PointOfInterestPair> refreshLabelDelegate;

	public City City { get; private set; }

	public void Bind(City city)
	{
		this.Unbind();
		this.City = city;
	}

	public void Unbind()
	{
		this.City = null;
		this.constructibles.Clear();
		for (int i = 0; i < this.LabelsTable.GetChildren().Count; i++)
		{
			this.LabelsTable.GetChildren()[i].GetComponent<GeoConstructibleLabel>().Unbind();
			this.LabelsTable.GetChildren()[i].Visible = false;
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.constructibles.Clear();
		if (this.City != null && this.City.Region != null && this.City.Region.PointOfInterests != null)
		{
			PointOfInterestImprovementDefinition[] improvements = Databases.GetDatabase<PointOfInterestImprovementDefinition>().GetValues();
			PointOfInterest[] pointOfInterests = this.City.Region.PointOfInterests;
			for (int i = 0; i < pointOfInterests.Length; i++)
			{
				if (pointOfInterests[i] == null || pointOfInterests[i].PointOfInterestImprovement != null)
				{
					continue;
				}
				for (int j = 0; j < improvements.Length; j++)
				{
					if (improvements[j].PointOfInterestTemplateName == pointOfInterests[i].PointOfInterestDefinition.PointOfInterestTemplateName && DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.City, improvements[j], new string[] { "Prerequisite" }))
					{
						GeoConstructibleLabel.PointOfInterestPair pair = new GeoConstructibleLabel.PointOfInterestPair();
						pair.PointOfInterest = pointOfInterests[i];
						pair.PointOfInterestImprovementDefinition = improvements[j];
						this.constructibles.Add(pair);
					}
				}
			}
		}
		this.LabelsTable.ReserveChildren(this.constructibles.Count, this.GeoConstructibleLabelPrefab, "Label");
		this.LabelsTable.RefreshChildrenIList<GeoConstructibleLabel.PointOfInterestPair>(this.constructibles, this.refreshLabelDelegate, true, false);
		for (int k = this.constructibles.Count; k < this.LabelsTable.GetChildren().Count; k++)
		{
			this.LabelsTable.GetChildren()[k].GetComponent<GeoConstructibleLabel>().Unbind();
			this.LabelsTable.GetChildren()[k].Visible = false;
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.refreshLabelDelegate = new AgeTransform.RefreshTableItem<GeoConstructibleLabel.PointOfInterestPair>(this.RefreshLabel);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.Unbind();
		yield return base.OnHide(instant);
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.Unbind();
		this.LabelsTable.DestroyAllChildren();
		this.refreshLabelDelegate = null;
		base.OnUnloadGame(game);
	}

	private void RefreshLabel(AgeTransform tableitem, GeoConstructibleLabel.PointOfInterestPair pair, int index)
	{
		GeoConstructibleLabel label = tableitem.GetComponent<GeoConstructibleLabel>();
		label.Bind(pair.PointOfInterest, pair.PointOfInterestImprovementDefinition, this.City, base.gameObject, base.GuiService.GuiPanelHelper);
		tableitem.Visible = true;
		// The positions are the world view technique's service (none in the game's services).
		IViewService viewService = Services.GetService<IViewService>();
		WorldView worldView = (viewService != null) ? viewService.CurrentView as WorldView : null;
		if (worldView != null && worldView.CurrentWorldViewTechnique != null && worldView.CameraController != null)
		{
			// Screen y counts from the bottom while the label's Y counts from the top, so the label's
			// bottom edge sits on the point and it is centred horizontally.
			Vector3 position = worldView.CameraController.Camera.WorldToScreenPoint(worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>().Get3DPosition(pair.PointOfInterest.WorldPosition));
			tableitem.X = position.x - 0.5f * label.Width;
			tableitem.Y = Screen.height - position.y - label.Height;
		}
	}
}
