/*
 * Keeps one AI data object per game entity, keyed by GUID, and creates each one from a table that
 * maps an entity's runtime type to an AI data type. Initialize subscribes to repository changes,
 * registers the Army, Unit and City mappings and fills in data for entities already present. After
 * that, the change handler creates data for added entities and releases it on remove or clear.
 * ReadXml and WriteXml restore and save the data inside an AIData element, and Release empties
 * both tables and unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;

public class AIDataRepositoryAIHelper : AIHelper, IAIDataRepositoryAIHelper, IService
{
	private IGameEntityRepositoryService gameEntityRepositoryService;

	/// <summary>
	/// One entry per entity GUID, filled by ApplyAIDataType, the change handler, ReadXml and
	/// Register.
	/// </summary>
	private Dictionary<GameEntityGUID, AIData_GameEntity> gameEntityData = new Dictionary<GameEntityGUID, AIData_GameEntity>();

	/// <summary>
	/// Keyed by exact runtime type, so a subclass of Army gets no data unless it is registered
	/// itself.
	/// </summary>
	private Dictionary<Type, Type> aiDataTypeByGameEntityType = new Dictionary<Type, Type>();

	public IEnumerable AIDataGameEntities
	{
		get
		{
			return gameEntityData.Values;
		}
	}

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		gameEntityRepositoryService = game.GetService<IGameEntityRepositoryService>();
		// Subscribing before the scan below lets the handler cover entities added later, while
		// ApplyAIDataType covers those already present.
		gameEntityRepositoryService.GameEntityRepositoryChange += GameEntityRepositoryService_GameEntityRepositoryChange;
		RegisterAIDataTypeInternal(typeof(Army), typeof(AIData_Army));
		RegisterAIDataTypeInternal(typeof(Unit), typeof(AIData_Unit));
		RegisterAIDataTypeInternal(typeof(City), typeof(AIData_City));
		ApplyAIDataType();
		serviceContainer.AddService<IAIDataRepositoryAIHelper>((IAIDataRepositoryAIHelper)this);
	}

	public AIData_GameEntity GetAIData(GameEntityGUID gameEntityGuid)
	{
		if (!gameEntityData.ContainsKey(gameEntityGuid))
		{
			return (AIData_GameEntity)null;
		}
		return gameEntityData[gameEntityGuid];
	}

	/// <summary>
	/// Returns null both when no entry exists and when the stored object is not a T.
	/// </summary>
	public T GetAIData<T>(GameEntityGUID gameEntityGuid) where T : AIData_GameEntity
	{
		if (!gameEntityData.ContainsKey(gameEntityGuid))
		{
			return (T)null;
		}
		return gameEntityData[gameEntityGuid] as T;
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		// An empty AIData element holds no entries and is consumed whole.
		if (reader.IsStartElement("AIData") && reader.IsEmptyElement())
		{
			reader.Skip();
			return;
		}
		reader.ReadStartElement("AIData");
		while (reader.IsStartElement())
		{
			GameEntityGUID gameEntityGUID = (GameEntityGUID)reader.GetAttribute<ulong>("Guid");
			// Entries for entities that are no longer in the repository are skipped.
			if (!gameEntityRepositoryService.Contains(gameEntityGUID))
			{
				reader.Skip();
				continue;
			}
			AIData_GameEntity aIData = GetAIData(gameEntityGUID);
			// With no existing entry, data is created from the type table; if that fails, the
			// element is skipped below.
			if (aIData == null)
			{
				AIData_GameEntity aIData2 = aIData;
				if (TryInstanciateAIData(gameEntityRepositoryService[gameEntityGUID], out aIData2))
				{
					gameEntityData.Add(gameEntityGUID, aIData2);
					aIData = aIData2;
				}
			}
			if (aIData != null && !reader.IsEmptyElement())
			{
				aIData.ReadXml(reader);
				reader.ReadEndElement("AIDataElement");
			}
			else
			{
				reader.Skip();
			}
		}
		reader.ReadEndElement("AIData");
	}

	/// <summary>
	/// An existing entry is replaced without calling Initialize on the new object; a new entry is
	/// initialized with the entity looked up by GUID.
	/// </summary>
	public void Register(GameEntityGUID gameEntityGuid, AIData_GameEntity aiData)
	{
		if (gameEntityData.ContainsKey(gameEntityGuid))
		{
			gameEntityData[gameEntityGuid] = aiData;
		}
		else
		{
			aiData.Initialize(gameEntityRepositoryService[gameEntityGuid]);
			gameEntityData.Add(gameEntityGuid, aiData);
		}
	}

	public void RegisterAIDataType(Type gameEntityType, Type aiDataType)
	{
		RegisterAIDataTypeInternal(gameEntityType, aiDataType);
		// Only entities without data get the new type; existing entries are left as they are.
		ApplyAIDataType();
	}

	public override void Release()
	{
		base.Release();
		aiDataTypeByGameEntityType.Clear();
		gameEntityData.Clear();
		if (gameEntityRepositoryService != null)
		{
			gameEntityRepositoryService.GameEntityRepositoryChange -= GameEntityRepositoryService_GameEntityRepositoryChange;
			gameEntityRepositoryService = null;
		}
	}

	public bool TryGetAIData(GameEntityGUID gameEntityGuid, out AIData_GameEntity aiData)
	{
		return gameEntityData.TryGetValue(gameEntityGuid, out aiData);
	}

	public bool TryGetAIData<T>(GameEntityGUID gameEntityGuid, out T aiData) where T : AIData_GameEntity
	{
		aiData = null;
		if (!gameEntityData.ContainsKey(gameEntityGuid))
		{
			return false;
		}
		aiData = gameEntityData[gameEntityGuid] as T;
		return aiData != null;
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("AIData");
		foreach (KeyValuePair<GameEntityGUID, AIData_GameEntity> item in gameEntityData)
		{
			// Entries with an invalid GUID or no entity are not written.
			if (item.Key.IsValid && item.Value.GameEntity != null)
			{
				writer.WriteStartElement("AIDataElement");
				item.Value.WriteXml(writer);
				writer.WriteEndElement();
			}
		}
		writer.WriteEndElement();
	}

	private void ApplyAIDataType()
	{
		IRepositoryService<IGameEntity> repositoryService = gameEntityRepositoryService;
		AIData_GameEntity aIData = default(AIData_GameEntity);
		foreach (IGameEntity item in repositoryService)
		{
			// Entities that already have data keep it, so calling this again only fills gaps.
			if (!gameEntityData.ContainsKey(item.GUID) && TryInstanciateAIData(item, out aIData))
			{
				gameEntityData.Add(item.GUID, aIData);
			}
		}
	}

	private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		switch (e.Action)
		{
		case GameEntityRepositoryChangeAction.Add:
        {
            IGameEntity gameEntity = gameEntityRepositoryService[(GameEntityGUID)e.GameEntityGuid];
            AIData_GameEntity aiData;

            if (TryInstanciateAIData(gameEntity, out aiData))
                gameEntityData.Add(gameEntity.GUID, aiData);
            break;
        }
		// Each removed entry is released before it leaves the table.
		case GameEntityRepositoryChangeAction.Remove:
			if (gameEntityData.ContainsKey((GameEntityGUID)e.GameEntityGuid))
			{
				gameEntityData[(GameEntityGUID)e.GameEntityGuid].Release();
				gameEntityData.Remove((GameEntityGUID)e.GameEntityGuid);
			}
			break;
		case GameEntityRepositoryChangeAction.Clear:
			foreach (KeyValuePair<GameEntityGUID, AIData_GameEntity> item in gameEntityData)
			{
				item.Value.Release();
			}
			gameEntityData.Clear();
			break;
		}
	}

	private void RegisterAIDataTypeInternal(Type gameEntityType, Type aiDataType)
	{
		if (aiDataTypeByGameEntityType.ContainsKey(gameEntityType))
		{
			aiDataTypeByGameEntityType[gameEntityType] = aiDataType;
		}
		else
		{
			aiDataTypeByGameEntityType.Add(gameEntityType, aiDataType);
		}
	}

	/// <summary>
	/// Looks up the entity's exact runtime type. Any exception from construction or Initialize, or
	/// a type that is not an AIData_GameEntity, yields null and false.
	/// </summary>
	private bool TryInstanciateAIData(IGameEntity gameEntity, out AIData_GameEntity aiData)
	{
		aiData = null;
		Type type = gameEntity.GetType();
		if (aiDataTypeByGameEntityType.ContainsKey(type))
		{
			try
			{
				aiData = (Activator.CreateInstance(aiDataTypeByGameEntityType[type]) as AIData_GameEntity);
				aiData.Initialize(gameEntity);
			}
			catch (Exception)
			{
				aiData = null;
			}
		}
		return aiData != null;
	}
}
