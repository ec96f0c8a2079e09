/*
 * Caches its transform on Awake and drops it on Unload; Cull tests collider bounds against a
 * camera frustum, and EachFrameUpdate is an empty overridable hook.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;

public class WorldSector : Cyrotor.Unity.Framework.Behaviour
{
	public virtual Transform Transform { get; private set; }

	/// <summary>
	/// True when the collider bounds lie inside or cross the planes; no collider means false. The
	/// camera overload below computes the planes on each call.
	/// </summary>
	public virtual bool Cull(ref Plane[] planes)
	{
		if (this.gameObject.collider == null)
			return false;
		if (GeometryUtility.TestPlanesAABB(planes, this.gameObject.collider.bounds))
			return true;
		return false;
	}

	public virtual bool Cull(Camera camera)
	{
		if (this.gameObject.collider == null)
			return false;
		Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
		if (GeometryUtility.TestPlanesAABB(planes, this.gameObject.collider.bounds))
			return true;
		return false;
	}

	public virtual void EachFrameUpdate(Camera camera, uint layerMask, bool isInVisibleZone, bool patchExplored, bool patchExplorationChanged, bool patchVisibilityChanged, List<Primitive.DrawLog> optionalDrawLog)
	{
	}

	public virtual void Unload()
	{
		this.Transform = null;
	}

	protected override void Awake()
	{
		base.Awake();
		this.Transform = this.transform;
	}
}
