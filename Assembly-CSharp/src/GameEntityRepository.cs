/*
 * Central registry of game entities keyed by GUID that also hands out new GUIDs from a counter. It
 * publishes itself as the game entity repository service and raises GameEntityRepositoryChange on
 * each successful add and remove. Its XML form carries only the counter.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameEntityRepository : GameAncillary, IEnumerable<IGameEntity>, IXmlSerializable, IEnumerable<KeyValuePair<ulong, IGameEntity>>, IGameEntityRepositoryService
{
	public event EventHandler<GameEntityRepositoryChangeEventArgs> GameEntityRepositoryChange;

	IEnumerator<IGameEntity> IEnumerable<IGameEntity>.GetEnumerator()
	{
		foreach (IGameEntity gameEntity in this.entities.Values)
			yield return gameEntity;
	}

	/// <summary>
	/// Unlike the generic IGameEntity enumerator, this one yields the dictionary's key/value pairs.
	/// </summary>
	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.entities.GetEnumerator();
	}

	/// <summary>
	/// Reads only the GUID counter attribute, then consumes the start element, so it must run while
	/// the reader is positioned on that element.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		this.nextAvailableGameEntityGUID = reader.GetAttribute<ulong>("NextAvailableGameEntityGUID");

		reader.ReadStartElement();
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("AssemblyQualifiedName", this.GetType().AssemblyQualifiedName);
		writer.WriteAttributeString<ulong>("NextAvailableGameEntityGUID", this.nextAvailableGameEntityGUID);
	}

	public int Count
	{
		get
		{
			return this.entities.Count;
		}
	}

	public IEnumerator GameEntities
	{
		get
		{
			return this.entities.Values.GetEnumerator();
		}
	}

	/// <summary>
	/// Starts at 1, so the first GUID a fresh repository hands out is 1.
	/// </summary>
	private ulong nextAvailableGameEntityGUID = 1;

	private Dictionary<ulong, IGameEntity> entities = new Dictionary<ulong, IGameEntity>();

	public IGameEntity this[GameEntityGUID guid]
	{
		get
		{
			return this.entities[guid];
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.AddService<IGameEntityRepositoryService>((IGameEntityRepositoryService)this);
		
		yield break;
	}

	public bool Contains(GameEntityGUID guid)
	{
		return this.entities.ContainsKey(guid);
	}

	public GameEntityGUID GenerateGUID()
	{
		// Post-increment returns the current value and then advances: a fresh repository gives 1,
		// then 2, then 3.
		return this.nextAvailableGameEntityGUID++;
	}

	public IEnumerator<KeyValuePair<ulong, IGameEntity>> GetEnumerator()
	{
		return this.entities.GetEnumerator();
	}

	/// <summary>
	/// Lazily scans every entity on each enumeration, yielding those whose world position equals
	/// the given one; changing the repository during enumeration makes the dictionary enumerator
	/// throw.
	/// </summary>
	public IEnumerable<IGameEntityWithWorldPosition> GetEntitiesAtWorldPositionAsEnumerable(WorldPosition worldPosition)
	{
		foreach (KeyValuePair<ulong, IGameEntity> kvp in this.entities)
		{
			if (kvp.Value is IGameEntityWithWorldPosition)
			{
				IGameEntityWithWorldPosition worldPositionable = kvp.Value as IGameEntityWithWorldPosition;
				if (worldPositionable.WorldPosition == worldPosition)
				{
					yield return worldPositionable;
				}
			}
		}
	}

	public void Register(IGameEntity gameEntity)
	{
		if (gameEntity == null)
			throw new ArgumentNullException("gameEntity");

		// Dictionary.Add throws on a duplicate GUID; use Swap to replace an entity.
		this.entities.Add(gameEntity.GUID, gameEntity);

		this.OnGameEntityRepositoryChange(GameEntityRepositoryChangeAction.Add, gameEntity.GUID);
	}

	public void Swap(IGameEntity newGameEntity)
	{
		if (newGameEntity == null)
			throw new ArgumentNullException("gameEntity");

		// Replacing an existing entity raises a Remove event followed by an Add event for the same
		// GUID.
		if (this.entities.ContainsKey(newGameEntity.GUID))
			this.Unregister(newGameEntity.GUID);

		this.Register(newGameEntity);
	}

	public bool TryGetValue(GameEntityGUID guid, out IGameEntity gameEntity)
	{
		return this.entities.TryGetValue(guid, out gameEntity);
	}

	public bool TryGetValue<T>(GameEntityGUID guid, out T gameEntity) where T : class, IGameEntity
	{
		IGameEntity entity;
		// Returns false both when the GUID is missing and when the entity is not a T, with the out
		// value null in either case.
		this.entities.TryGetValue(guid, out entity);
		gameEntity = entity as T;
		return gameEntity != null;
	}

	public void Unregister(IGameEntity gameEntity)
	{
		if (gameEntity == null)
			throw new ArgumentNullException("gameEntity");

		this.Unregister(gameEntity.GUID);
	}

	public void Unregister(GameEntityGUID guid)
	{
		// Only an actual removal raises the Remove event.
		if (this.entities.Remove(guid))
			this.OnGameEntityRepositoryChange(GameEntityRepositoryChangeAction.Remove, guid);
	}

	private void OnGameEntityRepositoryChange(GameEntityRepositoryChangeAction action, ulong gameEntityGuid)
	{
		if (this.GameEntityRepositoryChange != null)
			this.GameEntityRepositoryChange(this, new GameEntityRepositoryChangeEventArgs(action, gameEntityGuid));
	}
}
