/*
 * Service contract for culling world entities. Entities are registered, touched and unregistered,
 * listeners receive WorldEntityCullingUpdate events, and callers can query visible entities by
 * type.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IWorldEntityCullingService : IService
{
	event EventHandler<WorldEntityCullingUpdateEventArgs> WorldEntityCullingUpdate;

	void Register(IWorldEntityWithCulling worldEntity);

	void Touch(IWorldEntityWithCulling worldEntity);

	/// <summary>
	/// Filters by the generic type T but returns items typed as the base interface.
	/// </summary>
	bool TryGetVisibleEntities<T>(out List<IWorldEntityWithCulling> collection) where T : IWorldEntityWithCulling;

	void Unregister(IWorldEntityWithCulling worldEntity);
}
