/*
 * Builds the city scenery for one world patch. Battlement walls are placed on ordinary districts.
 * Exploitation districts get fence and outside-siege walls, plus siege pieces and banners tinted
 * in the besieging empire's color. OnRegenerate is a coroutine: it looks up the entity-mapping and
 * positioning services, builds one InterpreterContext per district, and either handles the six hex
 * edges itself or yields OnExploitationRegenerate for that district. Every placed object goes to
 * AttachGameObjectAt with an offset measured from the patch origin. SetFactionColor swaps
 * faction-colorable materials for tinted copies, and a dictionary held by the caller lets later
 * objects of the same district reuse those copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Math;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

/// <summary>
/// Places per-district city geometry on the City primitive layer, before the batched base
/// regeneration runs.
/// </summary>
public class DefaultCityscapePatchRenderer : DefaultBatchedPrimitivePatchRenderer
{
	/// <summary>
	/// Shader property that SetFactionColor writes the besieging empire's color into.
	/// </summary>
	private static readonly string factionColorShaderPropertyName = "_FactionColor";

	/// <summary>
	/// Shader property id cached for every instance; -1 marks it as not yet resolved, and
	/// SetFactionColor resolves it on first use.
	/// </summary>
	private static int factionColorShaderPropertyId = -1;

	/// <summary>
	/// Every object this renderer attaches is tagged with the City layer, matching the mask set
	/// here.
	/// </summary>
	public DefaultCityscapePatchRenderer() : base(512u)
	{
		this.primitiveLayerMask = PrimitiveLayerMask.City;
	}

	/// <summary>
	/// Ends without doing anything, not even the base regeneration, when either service is missing
	/// or the patch has no WorldDistrict children. Otherwise base.OnRegenerate is yielded once,
	/// after every district has been processed.
	/// </summary>
	protected override IEnumerator OnRegenerate()
	{
		IWorldEntityMappingService worldEntityMappingService = this.WorldViewTechnique.GetService<IWorldEntityMappingService>();
		if (worldEntityMappingService != null)
		{
			IGlobalPositionningService globalPositionningService = this.WorldViewTechnique.GetService<IGlobalPositionningService>();
			if (globalPositionningService != null)
			{
				WorldDistrict[] districts = base.WorldPatch.GetComponentsInChildren<WorldDistrict>();
				if (districts.Length != 0)
				{
					for (int d = 0; d < districts.Length; d++)
					{
						// A fresh context per district keeps one district's registered values from
						// leaking into the next. The besieger names are registered with every
						// occurrence of "AffinityMapping" or "Affinity" removed from them.
						InterpreterContext context = new InterpreterContext(districts[d].District);
						if (districts[d].District.City.BesiegingEmpire != null)
						{
							context.Register("BesiegingAffinityMapping", districts[d].District.City.BesiegingEmpire.Faction.AffinityMapping.Name.ToString().Replace("AffinityMapping", string.Empty));
							context.Register("BesiegingAffinity", districts[d].District.City.BesiegingEmpire.Faction.Affinity.Name.ToString().Replace("Affinity", string.Empty));
						}
						// Exploitation districts hand all their edge work to the nested
						// enumerator. The loop below only serves the other district types.
						if (districts[d].District.Type == DistrictType.Exploitation)
						{
							yield return this.OnExploitationRegenerate(districts[d].District, context, worldEntityMappingService, globalPositionningService);
						}
						else
						{
							// Directions 0 to 5 index the six hexagon edges. Here only edges
							// marked Battlement receive a separation object.
							for (int direction = 0; direction < 6; direction++)
							{
								DistrictSeparationType districtSeparationType = districts[d].District.DistrictSeparations[direction];
								if (districtSeparationType == DistrictSeparationType.Battlement)
								{
									// Re-registering overwrites the value left by the previous
									// edge, so the prefab lookup sees the current edge's type.
									context.Register("DistrictSeparationType", districts[d].District.DistrictSeparations[direction].ToString());
									GameObject go = worldEntityMappingService.Instantiate(districts[d].District, "WorldDistrict.Separation", context);
									if (go != null)
									{
										WorldPosition worldPosition = districts[d].District.WorldPosition;
										// The hex's absolute 2D position minus the patch's
										// absolute 2D origin gives x and z relative to the patch.
										// The y value is replaced by the terrain altitude at that
										// point.
										Vector3 globalPosition = DefaultGlobalPositionning.GetAbsoluteWorldPosition2D((int)worldPosition.Row, (int)worldPosition.Column);
										Vector3 offsetFromPatch = globalPosition - base.WorldPatch.AbsoluteWorldPosition2D;
										float altitude = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(globalPosition);
										Vector3 offsetVector = new Vector3(offsetFromPatch.x, altitude, offsetFromPatch.z);
										// Position is reset to the origin, and the offset is
										// passed to AttachGameObjectAt separately. Each edge turns
										// the piece by -60 degrees around the up axis per step, so
										// direction 2 gives -120 degrees.
										go.transform.position = Vector3.zero;
										go.transform.rotation = Quaternion.AngleAxis(-60f * (float)direction, Vector3.up);
										this.AttachGameObjectAt(worldPosition.Row, worldPosition.Column, go, offsetVector, PrimitiveLayerMask.City, true);
									}
								}
							}
						}
					}
					yield return base.OnRegenerate();
				}
			}
		}
	}

	/// <summary>
	/// Walks every MeshRenderer under the object, inactive ones included. Each shared material that
	/// exposes the faction color property is replaced by a colored copy; other materials stay as
	/// they are. A null dictionary is created and handed back through ref, so the caller's next
	/// call reuses the same copies. A copy gets its color only when it is created, so a source
	/// material already in the dictionary keeps the first color it was given.
	/// </summary>
	private static void SetFactionColor(GameObject gameObject, Color color, ref Dictionary<Material, Material> fromToMaterial)
	{
		if (DefaultCityscapePatchRenderer.factionColorShaderPropertyId == -1)
		{
			DefaultCityscapePatchRenderer.factionColorShaderPropertyId = Shader.PropertyToID(DefaultCityscapePatchRenderer.factionColorShaderPropertyName);
		}
		MeshRenderer[] values = gameObject.GetComponentsInChildren<MeshRenderer>(true);
		if (fromToMaterial == null)
		{
			fromToMaterial = new Dictionary<Material, Material>();
		}
		for (int i = 0; i < values.Length; i++)
		{
			MeshRenderer meshRenderer = values[i];
			Material[] sharedMaterials = meshRenderer.sharedMaterials;
			for (int j = 0; j < sharedMaterials.Length; j++)
			{
				Material material = sharedMaterials[j];
				if (material.HasProperty(DefaultCityscapePatchRenderer.factionColorShaderPropertyId))
				{
					Material coloredMaterial;
					if (!fromToMaterial.TryGetValue(material, out coloredMaterial))
					{
						coloredMaterial = new Material(material);
						coloredMaterial.SetColor(DefaultCityscapePatchRenderer.factionColorShaderPropertyId, color);
						fromToMaterial.Add(material, coloredMaterial);
					}
					sharedMaterials[j] = coloredMaterial;
				}
			}
			// sharedMaterials returns a copy of the array, so the edited array must be assigned
			// back for the swap to take effect.
			meshRenderer.sharedMaterials = sharedMaterials;
		}
	}

	/// <summary>
	/// Coroutine yielding nothing; it returns at once for non-exploitation districts. Siege pieces
	/// and banners are collected under one container that is attached once at the end. Fence and
	/// outside-siege walls are attached one by one.
	/// </summary>
	private IEnumerator OnExploitationRegenerate(District district, InterpreterContext context, IWorldEntityMappingService worldEntityMappingService, IGlobalPositionningService globalPositionningService)
	{
		if (district.Type != DistrictType.Exploitation)
		{
			yield break;
		}
		GameObject globalGameObject = null;
		Dictionary<Material, Material> fromToMaterial = null;
		// One pass over the six edges. Only Battlement, Fence and OutsideSiege edges produce
		// anything.
		for (int direction = 0; direction < 6; direction++)
		{
			DistrictSeparationType districtSeparationType = district.DistrictSeparations[direction];
			switch (districtSeparationType)
			{
			case DistrictSeparationType.Battlement:
				// Battlement edges add siege pieces and a banner only while the city has a
				// besieging empire.
				if (district.City.BesiegingEmpire != null)
				{
					// A siege piece goes at the end of a run of battlements. Here that is where
					// the edge one step ahead is not a battlement; the piece is then turned by
					// three more steps and pushed half an apothem back along its own facing.
					WorldOrientation worldOrientation = ((WorldOrientation)direction).Rotate(1);
					Color besiegingEmpireColor = district.City.BesiegingEmpire.Color;
					if (district.DistrictSeparations[(int)worldOrientation] != DistrictSeparationType.Battlement)
					{
						worldOrientation = worldOrientation.Rotate(3);
						GameObject siege = worldEntityMappingService.Instantiate(district, "WorldDistrict.Siege", context);
						if (siege != null)
						{
							if (globalGameObject == null)
							{
								// The container is created lazily by whichever object is placed
								// first, so a district with nothing to show attaches nothing.
								globalGameObject = new GameObject("WorldDistrict.CityScape");
							}
							siege.transform.parent = globalGameObject.transform;
							siege.transform.rotation = worldOrientation.ToQuaternion();
							siege.transform.position = siege.transform.rotation * new Vector3(0f, 0f, -Hexagon.One.Apothem / 2f);
							DefaultCityscapePatchRenderer.SetFactionColor(siege, besiegingEmpireColor, ref fromToMaterial);
						}
					}
					// Same check toward the edge one step behind. This piece uses that orientation
					// unchanged and is pushed half an apothem forward instead.
					worldOrientation = ((WorldOrientation)direction).Rotate(-1);
					if (district.DistrictSeparations[(int)worldOrientation] != DistrictSeparationType.Battlement)
					{
						GameObject siege = worldEntityMappingService.Instantiate(district, "WorldDistrict.Siege", context);
						if (siege != null)
						{
							WorldPosition worldPosition = district.WorldPosition;
							Vector3 globalPosition = DefaultGlobalPositionning.GetAbsoluteWorldPosition2D((int)worldPosition.Row, (int)worldPosition.Column);
							Vector3 offsetFromPatch = globalPosition - base.WorldPatch.AbsoluteWorldPosition2D;
							float altitude = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(globalPosition);
							Vector3 offsetVector = new Vector3(offsetFromPatch.x, altitude, offsetFromPatch.z);
							if (globalGameObject == null)
							{
								globalGameObject = new GameObject("WorldDistrict.CityScape");
							}
							siege.transform.parent = globalGameObject.transform;
							siege.transform.rotation = worldOrientation.ToQuaternion();
							siege.transform.position = siege.transform.rotation * new Vector3(0f, 0f, Hexagon.One.Apothem / 2f);
							DefaultCityscapePatchRenderer.SetFactionColor(siege, besiegingEmpireColor, ref fromToMaterial);
						}
					}
					// A banner is instantiated for each besieged Battlement edge. It sits at the
					// container's origin with no rotation and is tinted like the siege pieces.
					GameObject banner = worldEntityMappingService.Instantiate(district, "Banner", context);
					if (banner != null)
					{
						WorldPosition worldPosition = district.WorldPosition;
						Vector3 offsetVector = globalPositionningService.Get3DPosition(worldPosition);
						offsetVector -= base.WorldPatch.RootedTransform.position;
						if (globalGameObject == null)
						{
							globalGameObject = new GameObject("WorldDistrict.CityScape");
						}
						banner.transform.parent = globalGameObject.transform;
						banner.transform.position = Vector3.zero;
						banner.transform.rotation = Quaternion.identity;
						DefaultCityscapePatchRenderer.SetFactionColor(banner, besiegingEmpireColor, ref fromToMaterial);
					}
				}
				break;
			case DistrictSeparationType.Fence:
			// Fence and OutsideSiege edges are placed like battlements on ordinary districts, with
			// the same per-edge rotation. Their offset comes from the 3D position service minus
			// the patch root's world position.
			case DistrictSeparationType.OutsideSiege:
				context.Register("DistrictSeparationType", district.DistrictSeparations[direction].ToString());
				GameObject go = worldEntityMappingService.Instantiate(district, "WorldDistrict.Separation", context);
				if (go != null)
				{
					Vector3 offsetVector = globalPositionningService.Get3DPosition(district.WorldPosition);
					offsetVector -= base.WorldPatch.RootedTransform.position;
					go.transform.position = Vector3.zero;
					go.transform.rotation = Quaternion.AngleAxis(-60f * (float)direction, Vector3.up);
					this.AttachGameObjectAt(district.WorldPosition.Row, district.WorldPosition.Column, go, offsetVector, PrimitiveLayerMask.City, true);
				}
				break;
			}
		}
		// The container exists only if at least one siege piece or banner was instantiated. It is
		// attached at the hex's patch-relative position with the terrain altitude as height.
		if (globalGameObject != null)
		{
			WorldPosition worldPosition = district.WorldPosition;
			Vector3 globalPosition = DefaultGlobalPositionning.GetAbsoluteWorldPosition2D((int)worldPosition.Row, (int)worldPosition.Column);
			Vector3 offsetFromPatch = globalPosition - base.WorldPatch.AbsoluteWorldPosition2D;
			float altitude = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(globalPosition);
			Vector3 offsetVector = new Vector3(offsetFromPatch.x, altitude, offsetFromPatch.z);
			this.AttachGameObjectAt(district.WorldPosition.Row, district.WorldPosition.Column, globalGameObject, offsetVector, PrimitiveLayerMask.City, false);
		}
	}
}
