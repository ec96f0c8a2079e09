/*
 * Service contract that looks up world GameObjects by GUID, given either as a raw ulong or as a
 * GameEntityGUID.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IWorldEntityFactoryService : IService
{
	int Count { get; }

	GameObject this[ulong guid] { get; }

	bool Contains(ulong guid);

	bool Contains(GameEntityGUID guid);

	bool TryGetValue(GameEntityGUID guid, out GameObject gameObject);
}
