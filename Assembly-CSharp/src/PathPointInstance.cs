/*
 * Wraps one marker GameObject with its type, its control-point variation and the material whose
 * color SpawnPoint sets; Representation names the path using it, and null means free.
 */
using System;
using Cyrotor;
using UnityEngine;
public class PathPointInstance
{
	public enum PathPointType
	{
		MovementPoint,
		WorldPosition,
		ControlPoint
	}

	public DefaultWorldPathRepresentation Representation;

	public PathPointInstance(PathPointType type, GameObject gameObject, int variationIndex = 0)
	{
		this.Type = type;
		this.GameObject = gameObject;
		this.VariationIndex = variationIndex;
		MeshRenderer[] meshRenderers = this.GameObject.GetComponentsInChildren<MeshRenderer>();
		if (meshRenderers != null)
		{
			for (int i = 0; i < meshRenderers.Length; i++)
			{
				MeshRenderer renderer = meshRenderers[i];
				if (renderer == null)
				{
					continue;
				}

				// renderer.material gives this renderer its own material copy, so recoloring one
				// marker leaves the others alone; with several renderers, the last one with a
				// material wins.
				Material material = renderer.material;
				if (material == null)
				{
					continue;
				}

				this.Material = material;
			}
		}
	}

	public GameObject GameObject
	{
		get;
		private set;
	}

	public Material Material
	{
		get;
		private set;
	}

	public PathPointType Type
	{
		get;
		private set;
	}

	public int VariationIndex
	{
		get;
		private set;
	}
}
