/*
 * Ignite stores the entity and transform and sets the flag, and OnDestroy calls Release only while
 * that flag is set, so a released object isn't cleared twice.
 */
using System.Collections;
using UnityEngine;
using Cyrotor.Unity.Framework;

public class WorldEntity : Cyrotor.Unity.Framework.Behaviour
{
	private bool IsInitialized;

	public IGameEntity GameEntity { get; private set; }

	public Transform Transform { get; private set; }

	public virtual WorldOrientation WorldOrientation
	{
		get;
		set;
	}

	public virtual WorldPosition WorldPosition
	{
		get;
		set;
	}

	public virtual IEnumerator Ignite(IGameEntity gameEntity, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
	{
		GameEntity = gameEntity;
		Transform = base.transform;
		IsInitialized = true;
		// Setup finishes on the first step, and the enumerator yields nothing.
		yield break;
	}

	public virtual void Release()
	{
		Transform = null;
		GameEntity = null;
		IsInitialized = false;
	}

	protected virtual void OnDestroy()
	{
		if (IsInitialized)
		{
			Release();
		}
	}
}
