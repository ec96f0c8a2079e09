/*
 * Shows one district on the hex map. Ignite binds the view to its District entity. It subscribes
 * to district and city events, parents the view under the world patch at its position, and builds
 * its combined meshes and its district model. The district at the city's own position also gets a
 * coloured city border. A level, descriptor, siege or owner change destroys and rebuilds the
 * model, then invalidates the patch so the patch redraws. Release clears the meshes and models and
 * removes the event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using UnityEngine;

public class WorldDistrict : WorldEntity, IWorldEntityWithCulling, IWorldEntityWithInterfaceConstraintCulling
{
	private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContentBase;

	private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContentDistrictType;

	[SerializeField]
	private GameObject cityBoundaryPrefab;

	private GameObject districtTypeObject;

	private GameObject cityBoundaryObject;

	private District district;

	/// <summary>
	/// Label anchor, one unit above the district's position. The city label panel projects it to
	/// the screen.
	/// </summary>
	Vector3 IWorldEntityWithInterfaceConstraintCulling.AnchorPosition
	{
		get
		{
			return base.transform.position + Vector3.up;
		}
	}

	bool IWorldEntityWithCulling.Visible { get; set; }

	public DistrictWorldCursorTarget CursorTarget { get; private set; }

	public District District
	{
		get
		{
			return this.district;
		}
		private set
		{
			this.district = value;
		}
	}

	private ICursorService CursorService { get; set; }

	private IGlobalPositionningService GlobalPositionningService { get; set; }

	private IWorldEntityMappingService WorldEntityMappingService { get; set; }

	public override System.Collections.IEnumerator Ignite(IGameEntity gameEntity, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
	{
		yield return base.Ignite(gameEntity, serviceProvider);
		this.GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
		this.WorldEntityMappingService = serviceProvider.GetService<IWorldEntityMappingService>();
		this.CursorService = Services.GetService<ICursorService>();
		this.CursorTarget = base.GetComponent<DistrictWorldCursorTarget>();
		if (this.CursorTarget == null)
		{
			this.CursorTarget = base.gameObject.AddComponent<DistrictWorldCursorTarget>();
		}
		// Any entity that is not a District throws here, before any events are subscribed.
		this.District = (gameEntity as District);
		if (this.District == null)
		{
			throw new InvalidOperationException("The game entity is not an district.");
		}
		this.District.DescriptorCollectionChanged += this.District_DescriptorCollectionChanged;
		this.District.LevelChange += this.District_LevelChanged;
		// Requires the district to belong to a city, because the city's events are subscribed here
		// and the city's border and colour are read later.
		this.District.City.CitySiegeChange += this.City_CitySiegeChange;
		this.District.City.CityOwnerChange += this.City_CityOwnerChange;
		// WorldPosition must be set before Attach, which finds the world patch by this position.
		base.WorldPosition = this.District.WorldPosition;
		this.Attach();
		this.worldEntityHelperContentBase = new WorldEntityHelper.WorldEntityHelperContent();
		// The content object passed in records what is added, and Release clears it.
		WorldEntityHelper.CombinesMeshIFP(this, base.WorldPosition, PrimitiveLayerMask.WorldDistrict, PrimitiveLayerMask.WorldDistrictFx, this.worldEntityHelperContentBase);
		WorldEntityHelper.AddCircularProtection(this, this.District.WorldPosition, 0.5f, this.worldEntityHelperContentBase);
		this.CreateDistrictType();
		this.CreateCityBoundaryIFN();
		yield break;
	}

	public void InvalidatePatch()
	{
		// Does nothing when no patch exists at this position.
		WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(base.WorldPosition);
		if (worldPatch != null)
		{
			worldPatch.Invalidate(1597976U);
		}
	}

	public override void Release()
	{
		base.Release();
		WorldPatchDependantBehaviour.ClearContentASAP(base.gameObject);
		this.InvalidatePatch();
		if (this.worldEntityHelperContentBase != null)
		{
			this.worldEntityHelperContentBase.Clear();
			this.worldEntityHelperContentBase = null;
		}
		if (this.worldEntityHelperContentDistrictType != null)
		{
			this.worldEntityHelperContentDistrictType.Clear();
			this.worldEntityHelperContentDistrictType = null;
		}
		if (this.CursorTarget != null)
		{
			this.CursorTarget = null;
		}
		// Only the city-center district has a border object. Its mesh comes from new Mesh() in
		// RegenerateCityBoundary and is not freed along with a GameObject, so it is destroyed
		// explicitly. The collection subscription removed here was only added when this object was
		// created.
		if (this.cityBoundaryObject)
		{
			MeshFilter meshFilter = this.cityBoundaryObject.GetComponent<MeshFilter>();
			Mesh mesh = meshFilter.mesh;
			meshFilter.mesh = null;
			UnityEngine.Object.DestroyImmediate(mesh, true);
			this.cityBoundaryObject = null;
			this.District.City.CityDistrictCollectionChange -= this.City_CityDistrictCollectionChange;
		}
		// Siege and owner subscriptions are removed through the same City they were added to.
		if (this.District != null)
		{
			this.District.DescriptorCollectionChanged -= this.District_DescriptorCollectionChanged;
			this.District.LevelChange -= this.District_LevelChanged;
			this.district.City.CitySiegeChange -= this.City_CitySiegeChange;
			this.District.City.CityOwnerChange -= this.City_CityOwnerChange;
			this.District = null;
		}
		this.DestroyDistrictType();
		this.GlobalPositionningService = null;
	}

	private void Attach()
	{
		// With no patch at this position the view is left unparented and unplaced, and the patch
		// is not invalidated.
		WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(base.WorldPosition);
		if (worldPatch == null)
		{
			return;
		}
		base.transform.parent = worldPatch.RootedTransform;
		Vector3 position = this.GlobalPositionningService.Get3DPosition(base.WorldPosition);
		base.transform.position = position;
		this.InvalidatePatch();
	}

	private void CreateDistrictType()
	{
		// When the mapping returns null there is no model, and the helper content is left
		// unchanged.
		this.districtTypeObject = this.WorldEntityMappingService.Instantiate(this.District, "WorldDistrict", null);
		if (this.districtTypeObject == null)
		{
			return;
		}
		this.districtTypeObject.transform.parent = base.transform;
		this.districtTypeObject.transform.localPosition = Vector3.zero;
		this.districtTypeObject.transform.localRotation = Quaternion.identity;
		// DestroyDistrictType clears this content object but keeps it, so later rebuilds reuse it.
		if (this.worldEntityHelperContentDistrictType == null)
		{
			this.worldEntityHelperContentDistrictType = new WorldEntityHelper.WorldEntityHelperContent();
		}
		WorldEntityHelper.CombinesMeshIFP(this.districtTypeObject, base.WorldPosition, PrimitiveLayerMask.WorldDistrict, PrimitiveLayerMask.WorldDistrictFx, this.worldEntityHelperContentDistrictType);
		this.worldEntityHelperContentDistrictType.SetVisible(true);
	}

	private void DestroyDistrictType()
	{
		if (this.worldEntityHelperContentDistrictType != null)
		{
			this.worldEntityHelperContentDistrictType.Clear();
		}
		if (this.districtTypeObject != null)
		{
			UnityEngine.Object.DestroyImmediate(this.districtTypeObject);
			this.districtTypeObject = null;
		}
	}

	private void City_CitySiegeChange(object sender, EventArgs e)
	{
		// The model is always destroyed before it is created, so a rebuild never leaves two models
		// attached.
		this.DestroyDistrictType();
		this.CreateDistrictType();
		this.InvalidatePatch();
	}

	private void City_CityOwnerChange(object sender, EventArgs e)
	{
		this.DestroyDistrictType();
		this.CreateDistrictType();
		// The border colour comes from the owning empire, so an owner change also regenerates the
		// border when this district has one.
		if (this.cityBoundaryObject != null)
		{
			this.RegenerateCityBoundary();
		}
		this.InvalidatePatch();
	}

	/// <summary>
	/// Fires only for the city-center district, which is the only one that subscribes. Adding or
	/// removing a district reshapes the border.
	/// </summary>
	private void City_CityDistrictCollectionChange(object sender, CollectionChangeEventArgs args)
	{
		this.RegenerateCityBoundary();
	}

	private void District_DescriptorCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.DestroyDistrictType();
		this.CreateDistrictType();
		this.InvalidatePatch();
	}

	private void District_LevelChanged(object sender, EventArgs e)
	{
		this.DestroyDistrictType();
		this.CreateDistrictType();
		this.InvalidatePatch();
	}

	private void CreateCityBoundaryIFN()
	{
		// Only the district at the city's own position builds a border, so each city gets a single
		// border.
		if (base.WorldPosition != this.District.City.WorldPosition)
		{
			return;
		}
		this.cityBoundaryObject = (UnityEngine.Object.Instantiate(this.cityBoundaryPrefab) as GameObject);
		this.cityBoundaryObject.transform.parent = base.transform;
		this.cityBoundaryObject.transform.localPosition = new Vector3(0f, 0.03f, 0f);
		this.District.City.CityDistrictCollectionChange += this.City_CityDistrictCollectionChange;
		this.RegenerateCityBoundary();
	}

	private void RegenerateCityBoundary()
	{
		MeshFilter meshFilter = this.cityBoundaryObject.GetComponent<MeshFilter>();
		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		float outlineThickness = 0.3f;
		City city = this.District.City;
		Color borderColor = city.Empire.Color;
		List<WorldPosition> districtPositions = new List<WorldPosition>();
		// The border outlines the tiles of every district in the city.
		foreach (District district in city.Districts)
		{
			districtPositions.Add(district.WorldPosition);
		}
		// The district's 2D world position, at this transform's height, is passed negated as the
		// offset. The border mesh is therefore built relative to this district.
		Vector3 absoluteWorldPosition2D = this.GlobalPositionningService.GetAbsoluteWorldPosition2D(base.WorldPosition);
		absoluteWorldPosition2D.y = base.transform.position.y;
		// The mesh is created once and refilled on later regenerations.
		if (meshFilter.mesh == null)
		{
			meshFilter.mesh = new Mesh();
		}
		int orderingPrimitive = 3;
		HexagonGraphicsHelpers.FillMeshBoundary(meshFilter.mesh, worldPositionningService.World, base.WorldPosition, districtPositions, outlineThickness, 3, borderColor, -absoluteWorldPosition2D, this.GlobalPositionningService, orderingPrimitive);
	}

	public static implicit operator District(WorldDistrict worldDistrict)
	{
		// A null WorldDistrict throws NullReferenceException here.
		return worldDistrict.District;
	}

	Transform IWorldEntityWithCulling.Transform
	{
		get
		{
			return this.Transform;
		}
	}

	bool IWorldEntityWithCulling.PrepareForCulling()
	{
		// True only for the city-center district. The other districts of a city return false.
		return this.District.WorldPosition == this.District.City.WorldPosition;
	}
}
