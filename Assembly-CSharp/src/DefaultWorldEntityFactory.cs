/// <summary>
/// Keeps a GameObject for each entity in the game entity repository, keyed by GUID. Load builds
/// objects for the entities already present and subscribes to repository changes. An Add then
/// starts a coroutine that instantiates the new entity, and a Remove destroys its object at once.
/// Each object comes from the mapping service, is parented under this component, ignited with the
/// world view technique, recorded, and registered with the culling service if it prepares for
/// culling. BindServices waits for the mapping, culling and positioning services and for the
/// repository from the game's own services before registering itself, and Unload releases and
/// destroys the objects it built.
/// </summary>
public class DefaultWorldEntityFactory : WorldViewTechniqueAncillary, Cyrotor.Unity.Framework.IService, IWorldEntityFactoryService {
    [Cyrotor.Unity.Framework.ServiceAttribute]
    private Cyrotor.Unity.Game.IGameService gameService;
    [Cyrotor.Unity.Framework.AncillaryAttribute]
    private IGameEntityRepositoryService gameEntityRepository;
    [Cyrotor.Unity.Framework.AncillaryAttribute]
    private IWorldEntityCullingService worldEntityCulling;
    [Cyrotor.Unity.Framework.AncillaryAttribute]
    private IWorldEntityMappingService worldEntityMapping;
    private System.Collections.Generic.Dictionary<ulong, UnityEngine.GameObject> worldEntities = new System.Collections.Generic.Dictionary<ulong, UnityEngine.GameObject>();
    public DefaultWorldEntityFactory() {
    }
    public int Count {
        get {
            return worldEntities.Count;
        }
    }
    /// <summary>
    /// Throws KeyNotFoundException for a GUID that has no object; Contains or TryGetValue avoid
    /// that.
    /// </summary>
    public UnityEngine.GameObject this[ulong guid] {
        get {
            return worldEntities[guid];
        }
    }
    public override System.Collections.IEnumerator BindServices(Cyrotor.Unity.Framework.IServiceContainer serviceContainer) {
        yield return base.BindServices(serviceContainer);
        base.SetLastError(0, "Waiting for dependancies...");
        yield return base.BindService<IWorldEntityMappingService>((Cyrotor.Unity.Framework.IServiceProvider)serviceContainer, new System.Action<IWorldEntityMappingService>((IWorldEntityMappingService service) => {
            worldEntityMapping = service;
            return;
        }));
        yield return base.BindService<IWorldEntityCullingService>((Cyrotor.Unity.Framework.IServiceProvider)serviceContainer, new System.Action<IWorldEntityCullingService>((IWorldEntityCullingService service) => {
            worldEntityCulling = service;
            return;
        }));
        // Bound without a callback, so it is only awaited and not stored here.
        yield return base.BindService<IGlobalPositionningService>((Cyrotor.Unity.Framework.IServiceProvider)serviceContainer);
        gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        // Both the game service and its game must exist, because the repository is looked up in
        // the game's service collection rather than in the view's container.
        if ((object)gameService == null) {
            throw new System.InvalidOperationException("Invalid null game service.");
        }
        if ((object)gameService.Game == null) {
            throw new System.InvalidOperationException("Invalid null game.");
        }
        yield return base.BindService<IGameEntityRepositoryService>((Cyrotor.Unity.Framework.IServiceProvider)gameService.Game.Services, new System.Action<IGameEntityRepositoryService>((IGameEntityRepositoryService service) => {
            gameEntityRepository = service;
            return;
        }));
        serviceContainer.AddService<IWorldEntityFactoryService>((IWorldEntityFactoryService)this);
    }
    public bool Contains(ulong guid) {
        return worldEntities.ContainsKey(guid);
    }
    public bool Contains(GameEntityGUID guid) {
        return worldEntities.ContainsKey((ulong)guid);
    }
    public override System.Collections.IEnumerator Load() {
        yield return base.Load();
        // Existing GUIDs are captured and the change event is subscribed before the entities are
        // built one at a time, so entities created while this loop yields still reach the handler.
        System.Collections.Generic.List<ulong> existingGuids = new System.Collections.Generic.List<ulong>();
        if (gameEntityRepository.Count > 0) {
            foreach (System.Collections.Generic.KeyValuePair<ulong, IGameEntity> kvp in (System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<ulong, IGameEntity>>)gameEntityRepository) {
                existingGuids.Add(kvp.Key);
            }
        }
        gameEntityRepository.GameEntityRepositoryChange += new System.EventHandler<GameEntityRepositoryChangeEventArgs>(GameEntityRepository_GameEntityRepositoryChange);
        foreach (ulong existingGuid in existingGuids) {
            yield return InstanciateWorldEntity(existingGuid);
        }
    }
    public bool TryGetValue(GameEntityGUID guid, out UnityEngine.GameObject gameObject) {
        return worldEntities.TryGetValue((ulong)guid, out gameObject);
    }
    public override void Unload() {
        if (gameEntityRepository != null) {
            gameEntityRepository.GameEntityRepositoryChange -= new System.EventHandler<GameEntityRepositoryChangeEventArgs>(GameEntityRepository_GameEntityRepositoryChange);
            gameEntityRepository = null;
        }
        foreach (System.Collections.Generic.KeyValuePair<ulong, UnityEngine.GameObject> pair in worldEntities) {
            UnityEngine.GameObject worldEntityGameObject = worldEntities[pair.Key];
            // Each object is released through its WorldEntity and then handed to Destroy, which
            // takes effect at the end of the frame, unlike the immediate destruction used for
            // single removals.
            WorldEntity worldEntity = worldEntityGameObject.GetComponent<WorldEntity>();
            if ((UnityEngine.Object)worldEntity != (UnityEngine.Object)null) {
                worldEntity.Release();
                UnityEngine.Object.Destroy((UnityEngine.Object)((UnityEngine.Component)worldEntity).gameObject);
            }
        }
        worldEntities.Clear();
        worldEntityCulling = null;
        worldEntityMapping = null;
        gameService = null;
        base.Unload();
    }
    private void GameEntityRepository_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e) {
        if (e.Action == GameEntityRepositoryChangeAction.Add) {
            // Additions run as a coroutine on this component, so the handler returns at once while
            // instantiation continues through the coroutine's yields; exceptions thrown inside are
            // logged by the callback. Removals are handled synchronously.
            Cyrotor.Unity.UnityCoroutine.StartCoroutine((UnityEngine.MonoBehaviour)this, InstanciateWorldEntity(e.GameEntityGuid), new System.EventHandler<Cyrotor.CoroutineExceptionEventArgs>(InstanciateWorldEntity_ExceptionCallback));
        }
        else if (e.Action == GameEntityRepositoryChangeAction.Remove) {
            DestroyWorldEntity(e.GameEntityGuid);
        }
    }
    private System.Collections.IEnumerator InstanciateWorldEntity(ulong gameEntityGuid) {
        // The repository lookup may return null, and then nothing is built.
        IGameEntity gameEntity = gameEntityRepository[(GameEntityGUID)gameEntityGuid];
        if (gameEntity != null) {
            yield return InstanciateWorldEntity(gameEntity);
        }
    }
    private System.Collections.IEnumerator InstanciateWorldEntity(IGameEntity gameEntity) {
        if (gameEntity == null) {
            yield break;
        }
        // Passing no mapping name lets the mapping service resolve it from the entity itself.
        UnityEngine.GameObject worldEntityGameObject = worldEntityMapping.Instantiate(gameEntity, (string)null, (Cyrotor.Unity.Simulation.Advanced.InterpreterContext)null);
        if ((UnityEngine.Object)worldEntityGameObject == (UnityEngine.Object)null) {
            yield break;
        }
        // Parenting first and then zeroing the world position puts the object at the world origin
        // as a child of this component.
        worldEntityGameObject.transform.parent = base.transform;
        worldEntityGameObject.transform.position = UnityEngine.Vector3.zero;
        worldEntityGameObject.layer = UnityEngine.LayerMask.NameToLayer((string)WorldCursor.LayerName);
        WorldEntity worldEntity = worldEntityGameObject.GetComponent<WorldEntity>();
        if ((UnityEngine.Object)worldEntity != (UnityEngine.Object)null) {
            yield return worldEntity.Ignite(gameEntity, this.WorldViewTechnique);
        }
        // The object is recorded only after ignition finishes, so while ignition is still running,
        // Contains returns false and a Remove finds nothing. Dictionary.Add throws if the GUID is
        // already mapped.
        worldEntities.Add((ulong)gameEntity.GUID, worldEntityGameObject);
        if (worldEntityCulling != null && (object)worldEntity is IWorldEntityWithCulling) {
            IWorldEntityWithCulling worldEntityWithCulling = (object)worldEntity as IWorldEntityWithCulling;
            // Entities that report they cannot be prepared stay out of culling, so the culling
            // service never sets their visibility.
            bool prepared = worldEntityWithCulling.PrepareForCulling();
            if (prepared) {
                worldEntityCulling.Register(worldEntityWithCulling);
            }
        }
    }
    private void InstanciateWorldEntity_ExceptionCallback(object sender, Cyrotor.CoroutineExceptionEventArgs e) {
        Cyrotor.Diagnostics.Diagnostics.LogError("{0}", e.Exception);
    }
    private void DestroyWorldEntity(ulong gameEntityGuid) {
        // Unknown GUIDs are ignored. The entity is released and dropped from culling before its
        // object leaves the map and is destroyed immediately.
        if (worldEntities.ContainsKey(gameEntityGuid)) {
            UnityEngine.GameObject worldEntityGameObject = worldEntities[gameEntityGuid];
            WorldEntity worldEntity = worldEntityGameObject.GetComponent<WorldEntity>();
            if ((UnityEngine.Object)worldEntity != (UnityEngine.Object)null) {
                worldEntity.Release();
                if (worldEntityCulling != null && (object)worldEntity is IWorldEntityWithCulling) {
                    IWorldEntityWithCulling worldEntityWithCulling = (object)worldEntity as IWorldEntityWithCulling;
                    worldEntityCulling.Unregister(worldEntityWithCulling);
                }
            }
            worldEntities.Remove(gameEntityGuid);
            UnityEngine.Object.DestroyImmediate((UnityEngine.Object)worldEntityGameObject.gameObject);
        }
    }
    private void DestroyWorldEntity_ExceptionCallback(object sender, Cyrotor.CoroutineExceptionEventArgs e) {
    }
}
