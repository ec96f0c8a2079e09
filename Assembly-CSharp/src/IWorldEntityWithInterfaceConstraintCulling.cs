/*
 * Culled entity that also exposes a Vector3 anchor position.
 */
using UnityEngine;

public interface IWorldEntityWithInterfaceConstraintCulling : IWorldEntityWithCulling
{
	Vector3 AnchorPosition { get; }
}
