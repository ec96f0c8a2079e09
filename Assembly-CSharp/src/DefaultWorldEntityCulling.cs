/// <summary>
/// Decides each frame which registered world entities are visible. Entities are grouped by the
/// world patch that holds their position: Register adds them, Touch moves an entity to the patch of
/// its current position, and Unregister removes it. In LateUpdate, every entity of a patch that was
/// not visible last frame is hidden. Entities of visible patches are tested against the camera
/// viewport, flagged, and collected in per-type lists that TryGetVisibleEntities exposes until the
/// next frame clears them. BindServices must run before Register or Touch, because both need the
/// positioning service, and Load supplies the camera that LateUpdate uses.
/// </summary>
public class DefaultWorldEntityCulling : WorldViewTechniqueAncillary, Cyrotor.Unity.Framework.IService, IWorldEntityCullingService {
    /// <summary>
    /// Viewport-space bounds with centre (0.5, 0.4) and size 1.2, so x is accepted from -0.1 to 1.1
    /// and y from -0.2 to 1.0; the margin keeps entities just past the screen edge marked visible.
    /// The z extent is zero, and z is only tested for being negative.
    /// </summary>
    public UnityEngine.Bounds ViewportBounds = new UnityEngine.Bounds(new UnityEngine.Vector3(0.5f, 0.4f), new UnityEngine.Vector3(1.2f, 1.2f));
    /// <summary>
    /// One args instance is reused for every raise of WorldEntityCullingUpdate.
    /// </summary>
    private readonly WorldEntityCullingUpdateEventArgs worldEntityCullingUpdateEventArgs = new WorldEntityCullingUpdateEventArgs();
    /// <summary>
    /// Registered entities per world patch; Touch and Unregister remove only the first match they
    /// find across these lists.
    /// </summary>
    private System.Collections.Generic.Dictionary<WorldPatch, System.Collections.Generic.List<IWorldEntityWithCulling>> @set = new System.Collections.Generic.Dictionary<WorldPatch, System.Collections.Generic.List<IWorldEntityWithCulling>>();
    /// <summary>
    /// Visible entities keyed by their exact runtime type, so TryGetVisibleEntities&lt;T&gt; finds
    /// nothing for a base class or interface T. Lists are cleared rather than removed each frame,
    /// so once a type has been seen the lookup succeeds even when its list is empty.
    /// </summary>
    private System.Collections.Generic.Dictionary<System.Type, System.Collections.Generic.List<IWorldEntityWithCulling>> visibleSet = new System.Collections.Generic.Dictionary<System.Type, System.Collections.Generic.List<IWorldEntityWithCulling>>();
    public DefaultWorldEntityCulling() {
    }
    public event System.EventHandler<WorldEntityCullingUpdateEventArgs> WorldEntityCullingUpdate;
    void IWorldEntityCullingService.Register(IWorldEntityWithCulling worldEntity) {
        if (worldEntity == null) {
            throw new System.ArgumentNullException("worldEntity");
        }
        WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(worldEntity.WorldPosition);
        // An entity whose position maps to no patch is not tracked at all.
        if ((UnityEngine.Object)worldPatch != (UnityEngine.Object)null) {
            System.Collections.Generic.List<IWorldEntityWithCulling> patchEntities;
            if (!@set.TryGetValue(worldPatch, out patchEntities)) {
                patchEntities = new System.Collections.Generic.List<IWorldEntityWithCulling>();
                @set.Add(worldPatch, patchEntities);
            }
            if (!patchEntities.Contains(worldEntity)) {
                patchEntities.Add(worldEntity);
            }
        }
    }
    void IWorldEntityCullingService.Touch(IWorldEntityWithCulling worldEntity) {
        if (worldEntity == null) {
            throw new System.ArgumentNullException("worldEntity");
        }
        WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(worldEntity.WorldPosition);
        if ((UnityEngine.Object)worldPatch != (UnityEngine.Object)null) {
            System.Collections.Generic.List<IWorldEntityWithCulling> patchEntities;
            // If the entity already sits in the list of its current patch nothing changes.
            // Otherwise it is taken out of whichever list first holds it and appended here, which
            // also registers an entity that was never registered.
            if (@set.TryGetValue(worldPatch, out patchEntities)) {
                if (patchEntities.Contains(worldEntity)) {
                    return;
                }
            }
            else {
                patchEntities = new System.Collections.Generic.List<IWorldEntityWithCulling>();
                @set.Add(worldPatch, patchEntities);
            }
            foreach (System.Collections.Generic.KeyValuePair<WorldPatch, System.Collections.Generic.List<IWorldEntityWithCulling>> pair in @set) {
                int index = pair.Value.IndexOf(worldEntity);
                if (index != -1) {
                    pair.Value.RemoveAt(index);
                    break;
                }
            }
            patchEntities.Add(worldEntity);
        }
    }
    bool IWorldEntityCullingService.TryGetVisibleEntities<T>(out System.Collections.Generic.List<IWorldEntityWithCulling> collection) {
        return visibleSet.TryGetValue(typeof(T), out collection);
    }
    void IWorldEntityCullingService.Unregister(IWorldEntityWithCulling worldEntity) {
        foreach (System.Collections.Generic.KeyValuePair<WorldPatch, System.Collections.Generic.List<IWorldEntityWithCulling>> pair in @set) {
            int index = pair.Value.IndexOf(worldEntity);
            if (index != -1) {
                pair.Value.RemoveAt(index);
                break;
            }
        }
    }
    private Cyrotor.Unity.View.ICameraService CameraService {
        get;
        set;
    }
    private IGlobalPositionningService GlobalPositionningService {
        get;
        set;
    }
    public override System.Collections.IEnumerator BindServices(Cyrotor.Unity.Framework.IServiceContainer serviceContainer) {
        yield return base.BindServices(serviceContainer);
        if ((UnityEngine.Object)this.WorldViewTechnique == (UnityEngine.Object)null) {
            throw new System.InvalidOperationException("Invalid null technique.");
        }
        yield return base.BindService<IGlobalPositionningService>((Cyrotor.Unity.Framework.IServiceProvider)serviceContainer, new System.Action<IGlobalPositionningService>((IGlobalPositionningService service) => {
            GlobalPositionningService = service;
            return;
        }));
        // Added only after the positioning service is bound, so consumers that bind
        // IWorldEntityCullingService, such as the entity factory, find it ready to place entities.
        serviceContainer.AddService<IWorldEntityCullingService>((IWorldEntityCullingService)this);
    }
    public override System.Collections.IEnumerator Load() {
        yield return base.Load();
        CameraService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICameraService>();
    }
    public override void Unload() {
        CameraService = null;
        GlobalPositionningService = null;
        foreach (System.Collections.Generic.KeyValuePair<WorldPatch, System.Collections.Generic.List<IWorldEntityWithCulling>> pair in @set) {
            pair.Value.Clear();
        }
        @set.Clear();
        @set = null;
        foreach (System.Collections.Generic.KeyValuePair<System.Type, System.Collections.Generic.List<IWorldEntityWithCulling>> visiblePair in visibleSet) {
            visiblePair.Value.Clear();
        }
        visibleSet.Clear();
        base.Unload();
    }
    protected virtual void LateUpdate() {
        // Last frame's lists are emptied in place, so a list handed out by TryGetVisibleEntities
        // is the same instance and changes under a caller that keeps it.
        foreach (System.Collections.Generic.List<IWorldEntityWithCulling> visibleList in visibleSet.Values) {
            visibleList.Clear();
        }
        foreach (System.Collections.Generic.KeyValuePair<WorldPatch, System.Collections.Generic.List<IWorldEntityWithCulling>> pair in @set) {
            WorldPatch worldPatch = pair.Key;
            // A patch that was not visible last frame hides all its entities without any camera
            // test.
            if (!worldPatch.LastFrameVisibility) {
                for (int i = 0; i < pair.Value.Count; i++) {
                    IWorldEntityWithCulling hiddenEntity = pair.Value[i];
                    hiddenEntity.Visible = false;
                }
            }
            else {
                for (int j = 0; j < pair.Value.Count; j++) {
                    IWorldEntityWithCulling entity = pair.Value[j];
                    UnityEngine.Transform entityTransform = entity.Transform;
                    // An entity with no transform is skipped and keeps whatever Visible value it
                    // had.
                    if ((UnityEngine.Object)entityTransform == (UnityEngine.Object)null) {
                        continue;
                    }
                    UnityEngine.Vector3 viewportPoint = CameraService.Camera.WorldToViewportPoint(entityTransform.position);
                    // A negative viewport z means the point lies behind the camera. Example: the
                    // viewport point (1.05, 0.5, 10) lies inside the widened bounds and is
                    // visible, while (0.5, -0.3, 10) is hidden.
                    if (viewportPoint.z < 0f || (viewportPoint.x < ViewportBounds.min.x || (viewportPoint.x > ViewportBounds.max.x || (viewportPoint.y < ViewportBounds.min.y || viewportPoint.y > ViewportBounds.max.y)))) {
                        entity.Visible = false;
                    }
                    else {
                        entity.Visible = true;
                        System.Type entityType = entity.GetType();
                        System.Collections.Generic.List<IWorldEntityWithCulling> visibleList;
                        if (!visibleSet.TryGetValue(entityType, out visibleList)) {
                            visibleList = new System.Collections.Generic.List<IWorldEntityWithCulling>();
                            visibleSet.Add(entityType, visibleList);
                        }
                        visibleList.Add(entity);
                    }
                }
            }
        }
        // Raised after the lists are rebuilt, so handlers see this frame's visible sets.
        if ((object)WorldEntityCullingUpdate != null) {
            WorldEntityCullingUpdate.Invoke(this, worldEntityCullingUpdateEventArgs);
        }
    }
}
