/*
 * Builds and maintains the map view of one point of interest. Ignite places the entity under its
 * world patch at terrain height and builds the main model. It then builds three children from
 * mapping entries: a type object chosen by improvement, an icon and an FX object. It watches the
 * active player's science department, so a player change or an unlocked technology re-runs the
 * visibility rule, and a descriptor change rebuilds all three children. Show and Hide push one
 * visibility flag to every part, invalidate the patch and refresh the tooltip. Release detaches
 * every subscription and clears the content.
 */
using System.Collections;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class WorldPointOfInterest : WorldEntity, IWorldEntityWithCulling, IWorldEntityWithInterfaceConstraintCulling
{
	/// <summary>
	/// Instancing cap for the main model. For the type object, a value of 0 or less selects plain
	/// mesh combining instead of instancing.
	/// </summary>
	public int MaxInstancingCount;
	/// <summary>
	/// Shared visibility flag for the point and its children. The value set before Ignite is
	/// applied first, then CreatePointOfInterestType re-evaluates it.
	/// </summary>
	public bool IsBasicPointOfInterestVisible;

	/// <summary>
	/// Passed to the mapping service when the icon and FX objects are instantiated; Release sets it
	/// to null.
	/// </summary>
	protected InterpreterContext interpreterContext;

	protected GameObject pointOfInterestFxObject;

	private GameObject pointOfInterestTypeObject;

	private GameObject pointOfInterestIconObject;

	/// <summary>
	/// Helper contents for the main model, the type object and the icon; each is cleared by its
	/// destroy method or in Release.
	/// </summary>
	private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContent;

	private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContentPOIType;

	private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContentIcon;

	/// <summary>
	/// Science department of the active player's empire, watched for unlocks; null when no player
	/// was active at ignition.
	/// </summary>
	private DepartmentOfScience departmentOfScience;

	Vector3 IWorldEntityWithInterfaceConstraintCulling.AnchorPosition
	{
		// The culling anchor sits half a unit above the entity's position.
		get { return base.transform.position + 0.5f * Vector3.up; }
	}

	bool IWorldEntityWithCulling.Visible { get; set; }

	bool IWorldEntityWithCulling.PrepareForCulling()
	{
		// Always reports ready; nothing is prepared before culling.
		return true;
	}

	public PointOfInterest PointOfInterest { get; private set; }

	public override WorldPosition WorldPosition
	{
		// Readable only while PointOfInterest is set, between Ignite and Release.
		get { return this.PointOfInterest.WorldPosition; }
	}

	protected IGlobalPositionningService GlobalPositionningService { get; private set; }

	protected IPlayerControllerRepositoryService PlayerControllerRepositoryService { get; private set; }

	protected IWorldEntityMappingService WorldEntityMappingService { get; private set; }

	public override IEnumerator Ignite(IGameEntity gameEntity, IServiceProvider serviceProvider)
	{
		// First of all, run the generic enrty of the ignition process.
		yield return base.Ignite(gameEntity, serviceProvider);

		// Cast IGameEntity into PointOfInterest.
		this.PointOfInterest = gameEntity as PointOfInterest;
		// Any other entity type aborts ignition with an exception before any service or event is
		// touched.
		if (this.PointOfInterest == null)
		{
			throw new System.InvalidOperationException("The game entity is not a point of interest.");
		}

		// Get additional common services.
		this.GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
		this.WorldEntityMappingService = serviceProvider.GetService<IWorldEntityMappingService>();

		// Get additional choreographic services.
		IGameService gameService = Services.GetService<IGameService>();
		this.PlayerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		this.PlayerControllerRepositoryService.ActivePlayerControllerChange += this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
		// Without an active player no department is watched yet; the ActivePlayerControllerChange
		// handler attaches one later.
		if (this.PlayerControllerRepositoryService.ActivePlayerController != null)
		{
			this.departmentOfScience = this.PlayerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfScience>();
			this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
		}

		// Get the world patch parent.
		WorldPatch parent = this.GlobalPositionningService.GetWorldPatch(this.WorldPosition);

		// Attach to view hierarchy.
		this.transform.parent = parent.RootedTransform;

		// Compute position offset 2D.
		Vector3 absoluteGlobalWorldPosition = DefaultGlobalPositionning.GetAbsoluteWorldPosition2D(this.PointOfInterest.WorldPosition.Row, this.PointOfInterest.WorldPosition.Column);
		// The local offset is the absolute cell position minus the patch origin; a cell at (12, 0,
		// 8) in a patch at (10, 0, 5) gives (2, 0, 3). The terrain altitude then becomes y.
		Vector3 offsetFromPatch2D = absoluteGlobalWorldPosition - parent.AbsoluteWorldPosition2D;

		// Compute height offset.
		float altitude = this.GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(absoluteGlobalWorldPosition);

		// Combine into 3D position offset.
		Vector3 offsetFromPatch3D = new Vector3(offsetFromPatch2D.x, altitude, offsetFromPatch2D.z);
		this.transform.localPosition = offsetFromPatch3D;

		// Register for change notification.
		this.PointOfInterest.DescriptorCollectionChanged += this.PointOfInterest_DescriptorCollectionChanged;

		// Create world entity content.
		string instanciateIdName = this.PointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName;
		this.worldEntityHelperContent = new WorldEntityHelper.WorldEntityHelperContent();
		// The initial visibility is applied before meshes are built. CreatePointOfInterestType
		// below may switch it through Show or Hide, which also update this content.
		this.worldEntityHelperContent.SetVisible(this.IsBasicPointOfInterestVisible);
		WorldEntityHelper.CombinesMeshOrInstanciateIFP(instanciateIdName, this, this.PointOfInterest.WorldPosition, this.MaxInstancingCount, PrimitiveLayerMask.POI, PrimitiveLayerMask.POIFx, this.worldEntityHelperContent);

		// Add some culling protections.
		WorldEntityHelper.AddCircularProtection(this, this.PointOfInterest.WorldPosition, 0.5f, this.worldEntityHelperContent);
		WorldEntityHelper.AddWinterProtection(this, this.PointOfInterest.WorldPosition, this.worldEntityHelperContent);

		// POI Resources.
		this.CreatePointOfInterestType();
		this.CreatePointOfInterestIcon();

		// POI FX.
		this.CreatePointOfInterestFX();

		// Tooltip.
		this.UpdateTooltipContent();
	}

	public override void Release()
	{
		// Unregister for change notification.
		if (this.PointOfInterest != null)
		{
			// Guarded because PointOfInterest is null if Ignite threw on a wrong entity type.
			this.PointOfInterest.DescriptorCollectionChanged -= this.PointOfInterest_DescriptorCollectionChanged;
		}

		// Clear artefact entity.
		WorldPatchDependantBehaviour.ClearContentASAP(this.gameObject);

		this.DestroyPointOfInterestType();
		this.DestroyPointOfInterestIcon();
		this.DestroyPointOfInterestFX();

		this.PointOfInterest = null;

		if (this.worldEntityHelperContent != null)
		{
			this.worldEntityHelperContent.Clear();
			this.worldEntityHelperContent = null;
		}

		if (this.worldEntityHelperContentPOIType != null)
		{
			// Destroy handled in DestroyPointOfInterestType()
			this.worldEntityHelperContentPOIType = null;
		}

		if (this.worldEntityHelperContentIcon != null)
		{
			// Destroy handled in DestroyPointOfInterestIcon()
			this.worldEntityHelperContentIcon = null;
		}

		// Release additional choreographic services.
		if (this.PlayerControllerRepositoryService != null)
		{
			// Events are detached before the service references are dropped, so a later player
			// change or unlock does not reach a released entity.
			this.PlayerControllerRepositoryService.ActivePlayerControllerChange -= this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
			this.PlayerControllerRepositoryService = null;
		}

		if (this.departmentOfScience != null)
		{
			this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
			this.departmentOfScience = null;
		}

		// Release additional common services.
		this.GlobalPositionningService = null;
		this.WorldEntityMappingService = null;

		this.interpreterContext = null;

		// Finally, run the generic destruction process.
		base.Release();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	/// <summary>
	/// Built from the "PointOfInterest.Icon" mapping. When the mapping yields nothing, no icon
	/// exists and its helper content is left as it was.
	/// </summary>
	protected virtual void CreatePointOfInterestIcon()
	{
		this.pointOfInterestIconObject = this.WorldEntityMappingService.Instantiate(this.PointOfInterest, "PointOfInterest.Icon", this.interpreterContext);
		if (this.pointOfInterestIconObject == null)
		{
			return;
		}

		// We create it directly as a child of the world entity.
		this.pointOfInterestIconObject.transform.parent = this.transform;

		// Give it a local position.
		this.pointOfInterestIconObject.transform.localPosition = Vector3.zero;

		if (this.worldEntityHelperContentIcon == null)
		{
			this.worldEntityHelperContentIcon = new WorldEntityHelper.WorldEntityHelperContent();
		}

		// The instancing key is the template name plus the icon object's name, with a fixed cap of
		// 256, so identical icons of one template map to the same key.
		string key = this.PointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName + this.pointOfInterestIconObject.name;
		WorldEntityHelper.CombinesMeshOrInstanciateIFP(key, this.pointOfInterestIconObject, this.WorldPosition, 256, PrimitiveLayerMask.POIType, PrimitiveLayerMask.POITypeFx, this.worldEntityHelperContentIcon);
		this.worldEntityHelperContentIcon.SetVisible(this.IsBasicPointOfInterestVisible);
	}

	protected virtual void CreatePointOfInterestFX()
	{
		// The FX object has no helper content, so its visibility is applied only with SetActive.
		this.pointOfInterestFxObject = this.WorldEntityMappingService.Instantiate(this.PointOfInterest, "PointOfInterest.FX", this.interpreterContext);
		if (this.pointOfInterestFxObject == null)
		{
			return;
		}

		// We create it directly as a child of the world entity.
		this.pointOfInterestFxObject.transform.parent = this.transform;

		// Give it a local position.
		this.pointOfInterestFxObject.transform.localPosition = Vector3.zero;
		this.pointOfInterestFxObject.transform.localRotation = Quaternion.identity;

		this.pointOfInterestFxObject.SetActive(this.IsBasicPointOfInterestVisible);
	}

	protected virtual void CreatePointOfInterestType()
	{
		// Visibility is evaluated before building, so the type object starts visible or hidden
		// according to the current technology state.
		this.UpdatePointOfInterestVisibility();

		// An improvement selects the "PointOfInterest.Improvement" mapping, otherwise
		// "PointOfInterest.NoImprovement". Either result is attached at the entity's origin, and a
		// null result returns early.
		PointOfInterestImprovementDefinition improvementDefinition = this.PointOfInterest.PointOfInterestImprovement;
		if (improvementDefinition != null)
		{
			this.pointOfInterestTypeObject = this.WorldEntityMappingService.Instantiate(this.PointOfInterest, "PointOfInterest.Improvement", null);
			if (this.pointOfInterestTypeObject == null)
			{
				return;
			}

			// We create it directly as a child of the world entity.
			this.pointOfInterestTypeObject.transform.parent = this.transform;

			// Give it a local position.
			this.pointOfInterestTypeObject.transform.localPosition = Vector3.zero;
		}
		else
		{
			this.pointOfInterestTypeObject = this.WorldEntityMappingService.Instantiate(this.PointOfInterest, "PointOfInterest.NoImprovement", null);
			if (this.pointOfInterestTypeObject == null)
			{
				return;
			}

			// We create it directly as a child of the world entity.
			this.pointOfInterestTypeObject.transform.parent = this.transform;

			// Give it a local position.
			this.pointOfInterestTypeObject.transform.localPosition = Vector3.zero;
		}

		if(this.pointOfInterestTypeObject != null)
		{
			// Instantiate world entity content if needed.
			if (this.worldEntityHelperContentPOIType == null)
			{
				this.worldEntityHelperContentPOIType = new WorldEntityHelper.WorldEntityHelperContent();
			}
			// A positive cap routes the object through instancing keyed by template name plus
			// object name; otherwise its meshes are combined.
			if (this.MaxInstancingCount > 0)
			{
				string key = this.PointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName + this.pointOfInterestTypeObject.name;
				WorldEntityHelper.CombinesMeshOrInstanciateIFP(key, this.pointOfInterestTypeObject, this.WorldPosition, this.MaxInstancingCount, PrimitiveLayerMask.POIType, PrimitiveLayerMask.POITypeFx, this.worldEntityHelperContentPOIType);
			}
			else
			{	// always combine mesh
				WorldEntityHelper.CombinesMeshIFP(this.pointOfInterestTypeObject, this.WorldPosition, PrimitiveLayerMask.POIType, PrimitiveLayerMask.POITypeFx, this.worldEntityHelperContentPOIType);
			}
			this.worldEntityHelperContentPOIType.SetVisible(this.IsBasicPointOfInterestVisible);
		}

	}

	protected virtual void DestroyPointOfInterestIcon()
	{
		// Content is cleared before the object is destroyed, and the reference is nulled so a
		// repeated call leaves nothing to destroy.
		if (this.worldEntityHelperContentIcon != null)
		{
			this.worldEntityHelperContentIcon.Clear();
		}

		if (this.pointOfInterestIconObject != null)
		{
			// DestroyImmediate removes the old icon at once, before a rebuild creates its
			// replacement in the same handler.
			GameObject.DestroyImmediate(this.pointOfInterestIconObject);
			this.pointOfInterestIconObject = null;
		}
	}

	protected virtual void DestroyPointOfInterestFX()
	{
		if (this.pointOfInterestFxObject != null)
		{
			GameObject.DestroyImmediate(this.pointOfInterestFxObject);
			this.pointOfInterestFxObject = null;
		}
	}

	protected virtual void DestroyPointOfInterestType()
	{
		// Release instanced world entity content.
		if (this.worldEntityHelperContentPOIType != null)
		{
			this.worldEntityHelperContentPOIType.Clear();
		}

		// Destroy artefact prefab.
		if (this.pointOfInterestTypeObject != null)
		{
			GameObject.DestroyImmediate(this.pointOfInterestTypeObject);
			this.pointOfInterestTypeObject = null;
		}

		// The tooltip fields are blanked here; UpdateTooltipContent refills them after a rebuild.
		CursorTarget cursorTarget = this.GetComponent<CursorTarget>();
		if (cursorTarget != null)
		{
			cursorTarget.EditableTooltipClass = string.Empty;
			cursorTarget.EditableTooltipContent = string.Empty;
			cursorTarget.EditableTooltipContext = null;
		}
	}

	protected virtual void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		// Moves the unlock subscription from the old player's department to the new one, then
		// re-runs the visibility check against the new player's research.
		if (this.departmentOfScience != null)
		{
			this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
		}
		this.departmentOfScience = e.ActivePlayerController.Empire.GetAgency<DepartmentOfScience>();
		if (this.departmentOfScience != null)
		{
			this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
		}

		this.UpdatePointOfInterestVisibility();
	}

	protected void UpdatePointOfInterestVisibility()
	{
		bool updateVisibility = false;

		// Improvement overrides technologies.
		if (this.PointOfInterest.PointOfInterestImprovement == null && updateVisibility == false)
		{
			string visibilityTechnology = string.Empty;
			if (this.PointOfInterest.PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out visibilityTechnology))
			{
				// With no active player there is no science department, so the point stays hidden.
				if (this.departmentOfScience == null || this.departmentOfScience.GetTechnologyState(visibilityTechnology) != DepartmentOfScience.ConstructibleElement.State.Researched)
				{
					this.HideBasicPointOfInterest();
					return;
				}
			}
		}

		this.ShowBasicPointOfInterest();
	}

	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
	{
		this.UpdatePointOfInterestVisibility();
	}

	private void HideBasicPointOfInterest()
	{
		// The early return keeps repeated hides from invalidating the patch and rebuilding the
		// tooltip again.
		if (this.IsBasicPointOfInterestVisible == false)
		{
			return;
		}

		this.IsBasicPointOfInterestVisible = false;

		// Update world entity content.
		if (this.worldEntityHelperContent != null)
		{
			this.worldEntityHelperContent.SetVisible(this.IsBasicPointOfInterestVisible);
		}

		// Update combined mesh.
		if (this.worldEntityHelperContentPOIType != null)
		{
			this.worldEntityHelperContentPOIType.SetVisible(this.IsBasicPointOfInterestVisible);
		}

		if (this.worldEntityHelperContentIcon != null)
		{
			this.worldEntityHelperContentIcon.SetVisible(this.IsBasicPointOfInterestVisible);
		}

		// Update FX.
		if (this.pointOfInterestFxObject != null)
		{
			this.pointOfInterestFxObject.SetActive(this.IsBasicPointOfInterestVisible);
		}

		if (this.pointOfInterestIconObject != null)
		{
			this.pointOfInterestIconObject.SetActive(this.IsBasicPointOfInterestVisible);
		}

		// After every part changes, the world patch at this position is invalidated and the
		// tooltip is rebuilt for the hidden state.
		this.InvalidatePatch();
		this.UpdateTooltipContent();
	}

	private void InvalidatePatch()
	{
		// Does nothing when no patch is found at this position.
		WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(this.WorldPosition);
		if (worldPatch != null)
		{
			worldPatch.Invalidate(122904u);
		}
	}

	private void PointOfInterest_DescriptorCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Every descriptor change rebuilds the type, icon and FX in that order; the type rebuild
		// re-runs the visibility check first.
		this.DestroyPointOfInterestType();
		this.CreatePointOfInterestType();

		this.DestroyPointOfInterestIcon();
		this.CreatePointOfInterestIcon();

		this.DestroyPointOfInterestFX();
		this.CreatePointOfInterestFX();

		this.UpdateTooltipContent();

		// Invalidate patch.
		if (this.IsBasicPointOfInterestVisible)
		{
			this.InvalidatePatch();
		}
	}

	private void ShowBasicPointOfInterest()
	{
		// The early return keeps repeated shows from invalidating the patch again.
		if (this.IsBasicPointOfInterestVisible == true)
		{
			return;
		}

		this.IsBasicPointOfInterestVisible = true;

		// Update world entity content.
		if (this.worldEntityHelperContent != null)
		{
			this.worldEntityHelperContent.SetVisible(this.IsBasicPointOfInterestVisible);
		}

		if (this.worldEntityHelperContentPOIType != null)
		{
			this.worldEntityHelperContentPOIType.SetVisible(this.IsBasicPointOfInterestVisible);
		}

		if (this.worldEntityHelperContentIcon != null)
		{
			this.worldEntityHelperContentIcon.SetVisible(this.IsBasicPointOfInterestVisible);
		}

		// Update FX.
		if (this.pointOfInterestFxObject != null)
		{
			this.pointOfInterestFxObject.SetActive(this.IsBasicPointOfInterestVisible);
		}

		if (this.pointOfInterestIconObject != null)
		{
			this.pointOfInterestIconObject.SetActive(this.IsBasicPointOfInterestVisible);
		}

		this.InvalidatePatch();
		this.UpdateTooltipContent();
	}

	private void UpdateTooltipContent()
	{
		CursorTarget cursorTarget = this.GetComponent<CursorTarget>();
		if (cursorTarget != null)
		{
			// With an improvement, the class is "PointOfInterest" and the content is the
			// improvement name. An unpacified village of the region's minor empire at this cell
			// switches the class to "PointOfInterest.Garrison" with the village as context.
			if (this.PointOfInterest.PointOfInterestImprovement != null)
			{
				cursorTarget.EditableTooltipClass = "PointOfInterest";
				cursorTarget.EditableTooltipContent = this.PointOfInterest.PointOfInterestImprovement.Name;
				cursorTarget.EditableTooltipContext = this.PointOfInterest;

				if (this.PointOfInterest.Region.MinorEmpire != null)
				{
					BarbarianCouncil barbarianCouncil = this.PointOfInterest.Region.MinorEmpire.GetAgency<BarbarianCouncil>();
					Village village = barbarianCouncil.GetVillageAt(this.PointOfInterest.WorldPosition);
					if (village != null && village.HasBeenPacified == false)
					{
						cursorTarget.EditableTooltipClass = "PointOfInterest.Garrison";
						cursorTarget.EditableTooltipContent = this.PointOfInterest.PointOfInterestImprovement.Name;
						cursorTarget.EditableTooltipContext = village;
					}
				}
			}
			else if (this.IsBasicPointOfInterestVisible)
			{
				string tooltipClass = string.Empty;
				// Without an improvement, a visible point uses the template's "TooltipClass"
				// property when present, else "PointOfInterest", and shows the template name.
				if (this.PointOfInterest.PointOfInterestDefinition.PointOfInterestTemplate.Properties.TryGetValue("TooltipClass", out tooltipClass))
				{
					cursorTarget.EditableTooltipClass = tooltipClass;
				}
				else
				{
					cursorTarget.EditableTooltipClass = "PointOfInterest";
				}
				cursorTarget.EditableTooltipContent = this.PointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName;
				cursorTarget.EditableTooltipContext = this.PointOfInterest;
			}
			else
			{
				// A hidden point only blanks the class; content and context keep their previous
				// values.
				cursorTarget.EditableTooltipClass = string.Empty;
			}
		}
	}

	Transform IWorldEntityWithCulling.Transform
	{
		// Explicit interface member that forwards to the entity's own Transform property.
		get { return this.Transform; }
	}
}
