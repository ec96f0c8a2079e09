/*
 * Contract for world entities that the culling service can show or hide.
 */
using UnityEngine;

public interface IWorldEntityWithCulling
{
	Transform Transform { get; }

	bool Visible { get; set; }

	WorldPosition WorldPosition { get; }

	bool PrepareForCulling();
}
