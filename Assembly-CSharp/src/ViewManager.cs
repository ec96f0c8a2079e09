using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Tag("View"), Serializable]
public class ViewManager : Cyrotor.Unity.View.ViewManager, Cyrotor.Unity.View.IViewService, IService, IViewService
{
	/// <summary>
	/// Centres the camera on the first contender's army and opens the encounter cursor on the
	/// encounter's cursor target.
	/// </summary>
	void IViewService.SelectAndCenter(Encounter encounter)
	{
		Cyrotor.Unity.View.IViewService viewService = Services.GetService<Cyrotor.Unity.View.IViewService>();
		if (viewService != null)
		{
			WorldView worldView2;
			WorldView worldView = (worldView2 = (viewService.FindByType(typeof(WorldView)) as WorldView));
			if (worldView2 != null)
			{
				IWorldEntityFactoryService worldEntityFactoryService = worldView.CurrentWorldViewTechnique.Services.GetService<IWorldEntityFactoryService>();
				if (worldEntityFactoryService != null)
				{
					GameObject gameObject = null;
					if (worldEntityFactoryService.TryGetValue(encounter.GUID, out gameObject))
					{
						CursorTarget cursorTarget = gameObject.GetComponentInChildren<CursorTarget>();
						if (cursorTarget != null)
						{
							// Assumes the first contender's garrison is an army; otherwise army is
							// null when its position is read.
							Army army = (encounter.Contenders[0].Garrison as Army);
							IWorldViewCameraController worldViewCameraController = (this.CurrentView.CameraController as IWorldViewCameraController);
							worldViewCameraController.FocusCameraAt(army.WorldPosition, true, false);
							this.CursorTargetService.Select(cursorTarget);
							this.CursorService.ChangeCursor(typeof(EncounterWorldCursor), new object[]
							{
								cursorTarget,
								encounter
							});
						}
					}
				}
			}
		}
	}

	void IViewService.SelectAndCenter(WorldPosition position)
	{
		Cyrotor.Unity.View.IViewService service = Services.GetService<Cyrotor.Unity.View.IViewService>();
		if (service != null)
		{
			WorldView worldView2;
			WorldView worldView = (worldView2 = (service.FindByType(typeof(WorldView)) as WorldView));
			if (worldView2 != null)
			{
				if (worldView.CurrentWorldViewTechnique.Services.GetService<IWorldEntityFactoryService>() != null)
				{
					// The cursor target of the entity that stands at the given position.
					CursorTarget componentInChildren = System.Array.Find(base.gameObject.GetComponentsInChildren<CursorTarget>(true), target => target is IWorldPositionable && ((IWorldPositionable)target).WorldPosition == position);
					if (componentInChildren != null)
					{
						IWorldViewCameraController worldViewCameraController = (this.CurrentView.CameraController as IWorldViewCameraController);
						worldViewCameraController.FocusCameraAt(position, true, false);
						this.CursorTargetService.Select(componentInChildren);
						this.CursorService.ChangeCursor(typeof(WorldCursor), new object[0]);
					}
				}
			}
		}
	}

	[Service]
	private ICursorService CursorService
	{
		get;
		set;
	}

	[Service]
	private ICursorTargetService CursorTargetService
	{
		get;
		set;
	}

	public ViewManager()
	{
	}

	public void SelectAndCenter(City city, bool preserveZoom = true)
	{
		if (city != null && this.CurrentView != null)
		{
			IWorldViewCameraController worldViewCameraController = this.CurrentView.CameraController as IWorldViewCameraController;
			// With preserveZoom false the camera also resets zoom; the cursor switches to the
			// city's district cursor.
			worldViewCameraController.FocusCameraAt(city.WorldPosition, true, !preserveZoom);
			this.CursorTargetService.Select(null);
			this.CursorService.ChangeCursor(typeof(DistrictWorldCursor), new object[]
			{
				city
			});
			return;
		}
	}

	public void SelectAndCenter(Army army, bool preserveZoom = true)
	{
		if (army != null)
		{
			WorldView worldView2;
			WorldView worldView = (worldView2 = (FindByType(typeof(WorldView)) as WorldView));
			if (worldView2 != null && worldView.CurrentWorldViewTechnique != null)
			{
				IWorldEntityFactoryService service = worldView.CurrentWorldViewTechnique.Services.GetService<IWorldEntityFactoryService>();
				if (service != null)
				{
					GameObject gameObject = null;
					if (service.TryGetValue(army.GUID, out gameObject))
					{
						CursorTarget cursorTarget = gameObject.GetComponent<CursorTarget>();
						if (cursorTarget != null)
						{
							// The camera is focused even if the army's object has no cursor
							// target.
							this.CursorTargetService.Select(cursorTarget);
						}
						IWorldViewCameraController worldViewCameraController = this.CurrentView.CameraController as IWorldViewCameraController;
						worldViewCameraController.FocusCameraAt(army.WorldPosition, true, !preserveZoom);
					}
				}
			}
		}
	}

	/// <summary>
	/// No scene ships: the world view's object is made as the scene holds it, the view beside its camera controller,
	/// world controller and renderer, with the Default technique as its one technique prefab (under an inactive prefab
	/// holder, as the GUI's prefabs are): its patch renderers (terrain, region lines and names, cliffs, vegetation,
	/// anomalies, cityscape, resource markers, the screen's share of each biome that the sound ambiances read), the
	/// default camera and movement settings, its ancillaries and the label layers under its layer service; the path
	/// renderer's markers and the ambience's materials are blank, the ambience has no particle prefabs; the art that the
	/// battle cursor, the units' status effects and the battle area (its boundary, its reinforcement points) load by
	/// path is blank.
	/// </summary>
	protected override Cyrotor.Unity.View.View CreateView(Type type)
	{
		if (type != typeof(WorldView))
		{
			return base.CreateView(type);
		}
		GameObject gameObject = new GameObject(type.Name);
		gameObject.SetActive(false);
		gameObject.transform.parent = base.transform;
		gameObject.AddComponent<WorldViewCameraController>();
		gameObject.AddComponent<WorldController>();
		gameObject.AddComponent<WorldRenderer>();
		gameObject.AddComponent<WorldCursorTargetPicker>();
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		prefabs.transform.parent = gameObject.transform;
		GameObject technique = new GameObject("DefaultWorldViewTechnique");
		technique.transform.parent = prefabs.transform;
		DefaultWorldViewTechnique defaultWorldViewTechnique = technique.AddComponent<DefaultWorldViewTechnique>();
		defaultWorldViewTechnique.Name = "Default";
		defaultWorldViewTechnique.PatchRenderers = Array.ConvertAll(new Type[] { typeof(DefaultTerrainPatchRenderer), typeof(HxRegionPatchRenderer), typeof(HxCliffPatchRenderer), typeof(HxVegetationPatchRenderer), typeof(DefaultAnomalyPatchRenderer), typeof(DefaultCityscapePatchRenderer), typeof(FidsPatchRenderer), typeof(DefaultWorldViewStatisticsPatchRenderer) }, type => type.FullName);
		Type[] ancillaries = new Type[] { typeof(DefaultGlobalPositionning), typeof(VisibilityRenderer), typeof(DefaultWorldEntityMapping), typeof(DefaultWorldEntityCulling), typeof(DefaultWorldEntityFactory), typeof(DefaultWorldViewStatistics), typeof(DefaultPathRenderer), typeof(DefaultResourceRenderer), typeof(FxManager), typeof(WorldGlobalAmbienceController), typeof(LayerService) };
		GameObject child = null;
		foreach (Type ancillary in ancillaries)
		{
			child = new GameObject(ancillary.Name);
			child.transform.parent = technique.transform;
			child.AddComponent(ancillary);
		}
		// The label layers go under the last ancillary, the layer service.
		Transform layers = child.transform;
		foreach (Type labelLayer in new Type[] { typeof(CityLabelLayer), typeof(ArmyLabelLayer), typeof(VillageLabelLayer) })
		{
			child = new GameObject(labelLayer.Name);
			child.transform.parent = layers;
			((Layer)child.AddComponent(labelLayer)).ActiveZoomDescriptorNames = new string[] { "Default" };
		}
		DefaultPathRenderer pathRenderer = technique.GetComponentsInChildren<DefaultPathRenderer>(true)[0];
		pathRenderer.MovementPointPrefab = this.CreatePlaceholderPrefab("MovementPoint", prefabs.transform);
		pathRenderer.PathPointPrefab = this.CreatePlaceholderPrefab("PathPoint", prefabs.transform);
		pathRenderer.ControlPointPrefabs = new GameObject[] { this.CreatePlaceholderPrefab("ControlPoint", prefabs.transform) };
		WorldGlobalAmbienceController ambience = technique.GetComponentsInChildren<WorldGlobalAmbienceController>(true)[0];
		ambience.Materials = new Material[4];
		for (int index = 0; index < ambience.Materials.Length; index++)
		{
			ambience.Materials[index] = new Material(Shader.Find("Diffuse"));
		}

		ambience.OnGroundPrefabs = ambience.OnCameraPrefabs = new GameObject[0];
		Dictionary<string, GameObject> art = new string[] { "Prefabs/Encounters/EncounterBattleWorldCursor_UnitTarget", Alteration_UnitStatusFx_Initiative.InitiativeFxName, Alteration_UnitStatusFx_Targeted.TargetedFxName, "Prefabs/Encounters/WorldEncounterBoundary", "Prefabs/Encounters/BattleReinforcementPoint" }.ToDictionary(path => path, path => this.CreatePlaceholderPrefab(path.Substring(path.LastIndexOf('/') + 1), prefabs.transform));
		// The battle area's boundary gets its mesh filled in its mesh filter.
		art["Prefabs/Encounters/WorldEncounterBoundary"].AddComponent<MeshFilter>();
		Resources.Placeholders += (path, assetType) => (art.ContainsKey(path) && art[path] != null) ? art[path] : null;
		defaultWorldViewTechnique.CameraSettings = new CameraSettings();
		defaultWorldViewTechnique.WorldMovementSettings = new WorldMovementSettings();
		WorldView worldView = gameObject.AddComponent<WorldView>();
		worldView.WorldViewTechniques = new GameObject[] { technique };
		gameObject.SetActive(true);
		return worldView;
	}

	/// <summary>
	/// A blank prefab of a marker (a renderer with its material) under the prefab holder.
	/// </summary>
	private GameObject CreatePlaceholderPrefab(string name, Transform prefabs)
	{
		GameObject prefab = new GameObject(name);
		prefab.transform.parent = prefabs;
		prefab.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
		return prefab;
	}

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		yield return base.BindService<ICursorService>(delegate(ICursorService service)
		{
			this.CursorService = service;
		});
		yield return base.BindService<ICursorTargetService>(delegate(ICursorTargetService service)
		{
			this.CursorTargetService = service;
		});
		// Registered only after both cursor services are bound, so callers never see it with them
		// unset.
		Services.AddService<IViewService>(this);
		// The scene holds the world view from the start: the panels that follow its technique find it when a game loads.
		yield return base.LoadView(typeof(WorldView));
	}
}
