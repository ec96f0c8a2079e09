/*
 * Renders one world-map patch from three GraphicContent sets: a clearable set that regeneration
 * rebuilds, the previous clearable set that keeps drawing until the rebuild ends, and a
 * not-clearable set that survives regeneration. Each frame EachFrameUpdate decides whether to
 * start the Regenerate coroutine and draws the primitives of all three sets with
 * Graphics.DrawMesh. It also inserts or removes their instanced mesh blocks in the technique's
 * holders, and toggles game objects when view zone, exploration or layer mask change. Subclasses
 * fill content from OnRegenerate through the Add methods. Initialize must run first, because it
 * creates the sets and fetches the services.
 */
#pragma warning disable 0649

using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PatchRenderer
{
    #region Nested Types

    /// <summary>
    /// Weak reference to a placed game object, plus the layer and map cell that decide whether it
    /// is active. A row or column of -1 means no cell, so exploration is not checked. WeakReference
    /// is a class, so struct copies of a holder share the same reference and see the same Target.
    /// </summary>
    private struct GameObjectHolder
    {
        public WeakReference GameObject;
        public PrimitiveLayerMask LayerMask;
        public int Row;
        public int Column;

        public GameObjectHolder(int row, int column, GameObject gameObject, PrimitiveLayerMask layerMask)
        {
            GameObject = new WeakReference(gameObject);
            LayerMask = layerMask;
            Row = row;
            Column = column;
        }
    }

    /// <summary>
    /// One set of content: primitives drawn or held by objects, placed game objects, and instanced
    /// mesh blocks. The renderer swaps whole sets during regeneration, so a set must be fully
    /// cleared before it is reused.
    /// </summary>
    private class GraphicContent
    {
        #region Protected and Private variables

        private List<Primitive> primitives;
        private List<GameObjectHolder> gameObjects;
        private List<InstanciedMeshBlock> instanciedMeshBlocks;
        /// <summary>
        /// Only created when holding objects are used. Entry i is the object built for
        /// primitives[i], so the two lists must always change together to keep their indices
        /// aligned.
        /// </summary>
        private List<WeakReference> primitiveHolders;

        private bool useGameObjectToHoldGraphicContent;

        #endregion Protected and Private variables

        #region Construtors

        public GraphicContent(bool useGameObjectToHoldGraphicContent)
        {
            this.useGameObjectToHoldGraphicContent = useGameObjectToHoldGraphicContent;
            if (this.useGameObjectToHoldGraphicContent)
            {
                this.primitiveHolders = new List<WeakReference>();
            }
            this.primitives = new List<Primitive>();
            this.gameObjects = new List<GameObjectHolder>();
            this.instanciedMeshBlocks = new List<InstanciedMeshBlock>();
        }

        #endregion Construtors

        #region Public Methods

        /// <summary>
        /// A null list counts as empty, so in draw mode the absent primitiveHolders list does not
        /// make a set non-empty.
        /// </summary>
        public bool Empty
        {
            get 
            {
                return ((this.primitives == null || this.primitives.Count == 0) &&
                    (this.gameObjects == null || this.gameObjects.Count == 0) &&
                    (this.instanciedMeshBlocks == null || this.instanciedMeshBlocks.Count == 0) &&
                    (this.primitiveHolders == null || this.primitiveHolders.Count == 0));
            }
        }

        public void AddInstanciedMeshBlock(InstanciedMeshBlock instanciedMeshBlock)
        {
            if (this.instanciedMeshBlocks == null)
            {
                this.instanciedMeshBlocks = new List<InstanciedMeshBlock>();
            }
            this.instanciedMeshBlocks.Add(instanciedMeshBlock);
        }

        /// <summary>
        /// In holding mode the primitive also gets a child object, appended to primitiveHolders at
        /// the same index as in primitives.
        /// </summary>
        public void AddPrimitive(Primitive primitive, WorldPatch worldPatch, uint primitiveLayerMask)
        {
            this.primitives.Add(primitive);
            if (this.useGameObjectToHoldGraphicContent == true)
            {
                AddGameObjectToHoldContent(primitive, worldPatch, primitiveLayerMask);
            }
        }

        /// <summary>
        /// The primitive must be in this set, since its index drives the removal from both lists.
        /// Its objects are destroyed first, and the mesh asset too unless it is shared. Then the
        /// same slot is removed from primitives and primitiveHolders.
        /// </summary>
        public void RemovePrimitive(Primitive primitive)
        {
            int indexOf = this.primitives.IndexOf(primitive, 0);
            if (indexOf < this.primitives.Count)
            {
                this.DestroyUnityObjectAt(indexOf, !primitive.SharedMesh);
            }
            this.primitives.RemoveAt(indexOf);
            if (this.primitiveHolders != null)
            {
                this.primitiveHolders.RemoveAt(indexOf);
            }
        }

        /// <summary>
        /// Activity is decided at insertion: the object is active only when its layer overlaps the
        /// current mask, the patch is in the view zone and its cell is explored. For example, layer
        /// 0b0100 with current mask 0b0110 gives 0b0100, which is non-zero and passes the layer
        /// test.
        /// </summary>
        public void AddGameObject(int row, int column, GameObject gameObject, PrimitiveLayerMask gameObjectLayerMask,
            bool inViewZone, uint currentPrimitiveLayerMask, IVisibilityRendererService visibilityRendererService)
        {
            if (gameObject == null)
            {
                return;
            }
            if (this.gameObjects == null)
            {
                this.gameObjects = new List<GameObjectHolder>();
            }
            this.gameObjects.Add(new GameObjectHolder(row, column, gameObject, gameObjectLayerMask));
	        // Objects not tied to a cell, passed as row or column -1, count as explored.
	        bool isExploredByPlayer = true;
            if (row != -1 && column != -1)
            {
                isExploredByPlayer = visibilityRendererService.PositionExploredByCurrentPlayer(new WorldPosition(row, column));
            }
            bool active = (((uint)gameObjectLayerMask & currentPrimitiveLayerMask) != 0 && inViewZone && isExploredByPlayer);
            gameObject.SetActive(active);
        }

        /// <summary>
        /// Drops only the first live holder whose target is this exact object. The object itself is
        /// not destroyed, so the caller keeps ownership of it.
        /// </summary>
        public void RemoveGameObject(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }
            if (this.gameObjects != null)
            {
                for (int i = 0; i < this.gameObjects.Count; i++)
                {
                    if (this.gameObjects[i].GameObject.IsAlive)
                    {
                        if (object.ReferenceEquals(this.gameObjects[i].GameObject.Target, gameObject))
                        {
                            this.gameObjects.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the block out of the technique's holders only if it is currently inserted. A block
        /// not in this set gives index -1 and leaves the list unchanged.
        /// </summary>
        public void RemoveInstanciedMeshBlock(InstanciedMeshBlock instanciedMeshBlock, DefaultWorldViewTechnique defaultWorldViewTechnique)
        {
            int indexOf = this.instanciedMeshBlocks.IndexOf(instanciedMeshBlock);
            if (instanciedMeshBlock.Inserted == true)
            {
                defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.RemoveInstanciedMeshBlock(instanciedMeshBlock);
            }
            if (indexOf >= 0)
            {
                this.instanciedMeshBlocks.RemoveAt(indexOf);
            }
        }

        /// <summary>
        /// Runs every frame. It first updates each block's matrix index, then inserts or removes a
        /// block only when its Inserted state differs from the wanted visibility, so repeated calls
        /// with the same visibility do no holder work.
        /// </summary>
        public void UpdateInstanciedMeshBlockVisibility(bool visible, WorldPatch worldPatch, DefaultWorldViewTechnique defaultWorldViewTechnique)
        {
            if (this.instanciedMeshBlocks != null)
            {
                // C# % keeps the sign of the dividend (-3 % 2 is -1), so Abs keeps the index at 0
                // or 1. A count of -3 gives 1 and a count of 4 gives 0.
                int matrixIndex = Math.Abs(worldPatch.WorldColumn.WorldTranslationCount) % 2;
                for (int indexIMB = 0; indexIMB < this.instanciedMeshBlocks.Count; indexIMB++)
                {
                    InstanciedMeshBlock currentInstanciedMeshBlock = this.instanciedMeshBlocks[indexIMB];
                    currentInstanciedMeshBlock.SetMatrixIndex(matrixIndex, defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders);
                    if (currentInstanciedMeshBlock.Inserted != visible)
                    {
                        if (visible == true)
                        {
                            defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.AddInstanciedMeshBlock(currentInstanciedMeshBlock);
                        }
                        else
                        {
                            defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.RemoveInstanciedMeshBlock(currentInstanciedMeshBlock);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Destroys live game objects immediately, optionally letting WorldPatchDependantBehaviour
        /// clear their content first. It then destroys the primitives' objects and unshared meshes
        /// and releases every block back to the holders. Primitives are handled before
        /// primitiveHolders is emptied, because DestroyUnityObjectAt reads primitiveHolders by
        /// index.
        /// </summary>
        public void Clear(DefaultWorldViewTechnique defaultWorldViewTechnique, bool unloadWorldPatchDependantBehaviour)
        {
            if (this.gameObjects != null)
            {
                foreach (GameObjectHolder gameObjectHolder in this.gameObjects)
                {
                    if (gameObjectHolder.GameObject.IsAlive)
                    {
                        GameObject gameObject = gameObjectHolder.GameObject.Target as GameObject;
                        if (unloadWorldPatchDependantBehaviour)
                        {
                            WorldPatchDependantBehaviour.ClearContentASAP(gameObject);
                        }
                        UnityEngine.Object.DestroyImmediate(gameObject);
                        // The WeakReference is shared with any copy of the holder struct, so
                        // nulling Target marks the object as gone for every copy.
                        gameObjectHolder.GameObject.Target = null;
                    }
                }
                this.gameObjects.Clear();
            }
            if (this.primitives != null)
            {
                for (int indexPrimitive = 0; indexPrimitive < this.primitives.Count; indexPrimitive++)
                {
                    Primitive primitive = this.primitives[indexPrimitive];
                    if (primitive != null)
                    {
                        // Shared meshes are kept, because other primitives may still draw them.
                        this.DestroyUnityObjectAt(indexPrimitive, !primitive.SharedMesh);
                    }
                }
                this.primitives.Clear();
            }
            if (this.primitiveHolders != null)
            {
                for (int indexPrimitive = 0; indexPrimitive < this.primitiveHolders.Count; indexPrimitive++)
                {
                    if (this.primitiveHolders[indexPrimitive] != null)
                    {
                        this.primitiveHolders[indexPrimitive].Target = null;
                        this.primitiveHolders[indexPrimitive] = null;
                    }
                }
                this.primitiveHolders.Clear();
            }
            if (this.instanciedMeshBlocks != null)
            {
                for (int indexIMB = 0; indexIMB < this.instanciedMeshBlocks.Count; indexIMB++)
                {
                    defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(this.instanciedMeshBlocks[indexIMB]);
                }
                this.instanciedMeshBlocks.Clear();
            }
        }

        /// <summary>
        /// Graphics.DrawMesh only queues a draw for the current frame, so this must be called every
        /// frame for the content to stay visible. The patch's local-to-world matrix is applied
        /// before each primitive's matrix, so primitive matrices are patch-local. Every draw goes
        /// to layer 0.
        /// </summary>
        public void DrawPrimitives(Camera camera, WorldPatch worldPatch, uint primitiveLayerMask, bool patchExplored, List<Primitive.DrawLog> optionalDrawLog)
        {
            if (this.primitives != null && worldPatch != null)
            {
                Transform worldPatchTransform = worldPatch.transform;
                for (int index = 0; index < this.primitives.Count; index++)
                {
                    Primitive primitive = this.primitives[index];
                    if (primitive == null || ((uint)primitive.PrimitiveLayerMask & primitiveLayerMask) == 0)
                    {
                        continue;
                    }
                    Camera cameraToUse = camera;

                    if (primitive.PrimitiveMaterials != null)
                    {
                        // With a materials array, each material is drawn on the submesh of the
                        // same index. Otherwise the single material uses the primitive's own
                        // SubMeshIndex.
                        for (int subMeshIndex = 0; subMeshIndex < primitive.PrimitiveMaterials.Length; subMeshIndex++)
                        {
                            Graphics.DrawMesh(primitive.PrimitiveMesh, worldPatchTransform.localToWorldMatrix * primitive.PrimitiveMatrix,
                                primitive.PrimitiveMaterials[subMeshIndex], 0, cameraToUse, subMeshIndex, null, primitive.CastShadows, primitive.ReceiveShadows);
                        }
                    }
                    else
                    {
                        Graphics.DrawMesh(primitive.PrimitiveMesh, worldPatchTransform.localToWorldMatrix * primitive.PrimitiveMatrix,
                            primitive.PrimitiveMaterial, 0, cameraToUse, primitive.SubMeshIndex, null, primitive.CastShadows, primitive.ReceiveShadows);
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes each live object's activity with the same three-part test as AddGameObject.
        /// The DontDeactivateObjectInFOW preference turns off the exploration part. Holders whose
        /// object has been collected are pruned along the way.
        /// </summary>
        public void UpdateGameObjectActivity(bool inViewZone, uint primitiveLayerMask, IVisibilityRendererService visibilityRendererService)
        {
            if (this.gameObjects != null)
            {
                for (int index = 0; index < this.gameObjects.Count; index++)
                {
                    GameObjectHolder holder = this.gameObjects[index];
                    if (holder.GameObject.IsAlive)
                    {
                        GameObject gameObject = holder.GameObject.Target as GameObject;
                        bool isExploredByPlayer = true;
                        if (!GameManager.Preferences.GameGraphicSettings.DontDeactivateObjectInFOW)
                        {
                            if (holder.Column != -1 && holder.Row != -1)
                            {
                                isExploredByPlayer = visibilityRendererService.PositionExploredByCurrentPlayer(new WorldPosition(holder.Row, holder.Column));
                            }
                        }
                        gameObject.SetActive((primitiveLayerMask & (uint)holder.LayerMask) != 0 && inViewZone && isExploredByPlayer);
                    }
                    else
                    {
                        // Stepping back after RemoveAt keeps the loop from skipping the entry that
                        // shifted into this slot.
                        this.gameObjects.RemoveAt(index);
                        index--;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a child object of the patch with a mesh filter and renderer that render the
        /// primitive instead of DrawMesh. Its name holds the layer name and a shared marker.
        /// </summary>
        private void AddGameObjectToHoldContent(Primitive primitive, WorldPatch worldPatch, uint primitiveLayerMask)
        {
            string name = string.Format("Primitive {0} {1} ", Enum.GetName(typeof(PrimitiveLayerMask), primitive.PrimitiveLayerMask),
                (primitive.SharedMesh == true) ? "(shared)" : string.Empty);
            GameObject gameObject = new GameObject(name);
            MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();

            gameObject.transform.parent = worldPatch.transform;

            // get the matrix
            Matrix4x4 m = primitive.PrimitiveMatrix;
            // The matrix is split into transform parts: column 3 is the translation, columns 2 and
            // 1 give the forward and up axes, and the column lengths give the scale. Columns
            // (2,0,0), (0,2,0), (0,0,2) with translation (5,0,3) give position (5,0,3), scale
            // (2,2,2) and identity rotation.
            Vector3 position = m.GetColumn(3);
            Quaternion rotation = Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
            Vector3 s = new Vector3(m.GetColumn(0).magnitude, m.GetColumn(1).magnitude, m.GetColumn(2).magnitude);

            gameObject.transform.localPosition = position;
            gameObject.transform.localScale = s;
            gameObject.transform.localRotation = rotation;

            if (primitive.PrimitiveMaterial != null)
            {
                meshRenderer.material = primitive.PrimitiveMaterial;
            }
            // When both are set, the materials array is applied last and replaces the single
            // material.
            if (primitive.PrimitiveMaterials != null)
            {
                meshRenderer.materials = primitive.PrimitiveMaterials;
            }
            meshRenderer.castShadows = primitive.CastShadows;
            meshRenderer.receiveShadows = primitive.ReceiveShadows;
            meshFilter.mesh = primitive.PrimitiveMesh;
            // Initial activity depends only on the layer overlap. These holder objects are not in
            // gameObjects, so UpdateGameObjectActivity never changes them.
            gameObject.SetActive(((uint)primitive.PrimitiveLayerMask & primitiveLayerMask) != 0);
            this.primitiveHolders.Add(new WeakReference(gameObject));
        }

        /// <summary>
        /// Slots are set to null rather than removed, so the indices of the other primitives stay
        /// valid. Removing the slots is left to RemovePrimitive or to the caller's list Clear.
        /// destroyAsset is passed as the allowDestroyingAssets flag of DestroyImmediate.
        /// </summary>
        private void DestroyUnityObjectAt(int index, bool destroyAsset)
        {
            if (this.primitiveHolders != null)
            {
                WeakReference weakReference = this.primitiveHolders[index];
                if (weakReference.IsAlive)
                {
                    GameObject gameObject = weakReference.Target as GameObject;
                    if (gameObject != null)
                    {
                        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
                        MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
                        UnityEngine.Object.DestroyImmediate(meshFilter, destroyAsset);
                        UnityEngine.Object.DestroyImmediate(meshRenderer, destroyAsset);
                        UnityEngine.Object.DestroyImmediate(gameObject, destroyAsset);
                        this.primitiveHolders[index] = null;
                    }
                }
            }
            if (destroyAsset)
            {
                UnityEngine.Object.DestroyImmediate(this.primitives[index].PrimitiveMesh, true);
            }
            this.primitives[index] = null;
        }

        #endregion Public Methods
    }

    #endregion

    #region Private variables

    /// <summary>
    /// Shader uniform names offered to subclasses; this class does not use them itself.
    /// </summary>
    protected const string WorldSizeShaderUniformVariableName = "_WorldSizeData";
    protected const string PatchSizeShaderUniformVariableName = "_PatchData";

    /// <summary>
    /// Content being built or most recently built by regeneration.
    /// </summary>
    private GraphicContent clearableGraphicContent;
    /// <summary>
    /// Content from before the current regeneration, drawn alongside the new set until
    /// OnEndRegenerate clears it. After that it is kept allocated so the next swap can reuse it.
    /// </summary>
    private GraphicContent previousClearableGraphicContent;
    /// <summary>
    /// Content that regeneration never clears, used for primitives flagged NotClearable and for
    /// objects or blocks added with clearable false.
    /// </summary>
    private GraphicContent notClearableGraphicContent;

    /// <summary>
    /// Non-null while a Regenerate coroutine is pending; EachFrameUpdate checks it so that no
    /// second one starts. It is reset by the end of Regenerate, by the exception handler, or right
    /// after start if the coroutine already finished.
    /// </summary>
    private UnityCoroutine regenerating;

    private bool useGameObjectToHoldGraphicContent;
    /// <summary>
    /// Layers this renderer's content depends on; Invalidate and UsefullWithOptions test masks
    /// against it.
    /// </summary>
    private UInt32 dependentLayerMask;
    /// <summary>
    /// Layer mask seen in the last EachFrameUpdate that changed game-object activity. It starts at
    /// 0, so the first non-zero mask triggers an activity update.
    /// </summary>
    private UInt32 primitiveLayerMask;

    /// <summary>
    /// Set only once a regeneration completes. Until then EachFrameUpdate keeps trying to
    /// regenerate even when the renderer is not dirty.
    /// </summary>
    private bool generated;
    private bool lastFrameInViewZone;
    /// <summary>
    /// When true, unexplored patches are neither drawn nor given visible instanced blocks.
    /// </summary>
    private bool hideObjectNotExplored;
    private bool unloaded;

    /// <summary>
    /// Patch's absolute world position on x and z, captured once in Initialize.
    /// </summary>
    private float offsetX;
    private float offsetZ;

    #endregion

    #region Constructors

    /// <summary>
    /// Starts dirty and not generated, so the first EachFrameUpdate that finds the patch visible
    /// and useful starts a regeneration.
    /// </summary>
    public PatchRenderer(UInt32 dependentLayerMask, bool hideObjectNotExplored = true)
    {
        this.IsDirty = true;
        this.generated = false;
        this.primitiveLayerMask = 0;
        this.dependentLayerMask = dependentLayerMask;
        this.hideObjectNotExplored = hideObjectNotExplored;
    }

    #endregion

    #region Destructors

    ~PatchRenderer()
    {
    }

    #endregion

    #region IPatchRenderer Members

    public bool IsDirty { get; protected set; }

    public bool IsRegenerating { get { return (this.regenerating != null != false); } }

    public UInt32 DependentLayerMask { get { return this.dependentLayerMask; } }

    public WorldPatch WorldPatch { get; protected set; }

    public WorldViewTechnique WorldViewTechnique { get; protected set; }

    public IGlobalPositionningService GlobalPositionningService { get; private set; }

    public IVisibilityRendererService VisibilityRendererService { get; private set; }

    public bool LastFrameInViewZone { get { return this.lastFrameInViewZone; } }

    protected float OffsetX { get { return this.offsetX; } }

    protected float OffsetZ { get { return this.offsetZ; } }

    protected Vector4 WorldSizeData { get; private set; }

    protected WorldView WorldView { get; private set; }

    /// <summary>
    /// By default the patch must be explored and the layer mask must overlap the dependent layers.
    /// With dependent 0b0010 and mask 0b0011 this is true, but an unexplored patch is never useful,
    /// so it is never regenerated.
    /// </summary>
    public virtual bool UsefullWithOptions(bool patchExplored, uint layerMask)
    {
        return (patchExplored && ((layerMask & this.DependentLayerMask) != 0));
    }

    /// <summary>
    /// Hook asked each frame for a generated, visible patch that is not dirty; returning true
    /// forces a regeneration.
    /// </summary>
    public virtual bool OverrideDirtyFlag(bool parPatchExplored)
    {
        return false;
    }

    /// <summary>
    /// Any pending regeneration is first run to its end, so it cannot add content to sets that are
    /// being cleared. The not-clearable set is left untouched.
    /// </summary>
    public virtual void Clear()
    {
        if (this.regenerating != null)
        {
            this.regenerating.RunUntilIsFinished();
        }
        if (this.clearableGraphicContent != null)
        {
            this.clearableGraphicContent.Clear(this.WorldViewTechnique as DefaultWorldViewTechnique, true);
        }
        if (this.previousClearableGraphicContent != null)
        {
            this.previousClearableGraphicContent.Clear(this.WorldViewTechnique as DefaultWorldViewTechnique, true);
        }
    }

    /// <summary>
    /// Only drops references; nothing is destroyed here. Afterwards EachFrameUpdate returns false
    /// at once, because WorldViewTechnique is null.
    /// </summary>
    public virtual void Unload()
    {
        this.clearableGraphicContent = null;
        this.previousClearableGraphicContent = null;
        this.notClearableGraphicContent = null;
        this.WorldViewTechnique = null;
        this.WorldView = null;
        this.GlobalPositionningService = null;
        this.VisibilityRendererService = null;
        this.WorldPatch = null;
        this.unloaded = true;
    }

    /// <summary>
    /// Routes by the primitive's NotClearable flag. The sets exist only after Initialize, and
    /// RemovePrimitive relies on the same flag to find the primitive again.
    /// </summary>
    public void AddPrimitive(Primitive primitive)
    {
        if (primitive.NotClearable == true)
        {
            this.notClearableGraphicContent.AddPrimitive(primitive, this.WorldPatch, this.primitiveLayerMask);
        }
        else 
        {
            this.clearableGraphicContent.AddPrimitive(primitive, this.WorldPatch, this.primitiveLayerMask);
        }
    }

    public void RemovePrimitive(Primitive primitive)
    {
        if (primitive.NotClearable == true)
        {
            this.notClearableGraphicContent.RemovePrimitive(primitive);
        }
        else
        {
            this.clearableGraphicContent.RemovePrimitive(primitive);
        }
    }

    /// <summary>
    /// The block is not inserted into the holders here; the next EachFrameUpdate inserts it if the
    /// patch is visible.
    /// </summary>
    public void AddInstanciedMeshBlock(InstanciedMeshBlock instanciedMeshBlock, bool clearable)
    {
        if (clearable == true)
        {
            this.clearableGraphicContent.AddInstanciedMeshBlock(instanciedMeshBlock);
        }
        else
        {
            this.notClearableGraphicContent.AddInstanciedMeshBlock(instanciedMeshBlock);
        }
    }

    public void RemoveInstanciedMeshBlock(InstanciedMeshBlock instanciedMeshBlock, bool clearable)
    {
        if (clearable == true)
        {
            this.clearableGraphicContent.RemoveInstanciedMeshBlock(instanciedMeshBlock, this.WorldViewTechnique as DefaultWorldViewTechnique);
        }
        else
        {
            this.notClearableGraphicContent.RemoveInstanciedMeshBlock(instanciedMeshBlock, this.WorldViewTechnique as DefaultWorldViewTechnique);
        }
    }

    /// <summary>
    /// Releases straight to the technique's holders without touching either set's list.
    /// </summary>
    public void ReleaseInstanciedMeshBlock(InstanciedMeshBlock instanciedMeshBlock, bool clearable)
    {
        DefaultWorldViewTechnique worldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
        worldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(instanciedMeshBlock);
    }

    /// <summary>
    /// Clearable objects start inactive, because they belong to content still being built;
    /// OnEndRegenerate later applies their real activity. Not-clearable objects use last frame's
    /// view-zone state at once.
    /// </summary>
    public void AddGameObject(int row, int column, GameObject gameObject, bool clearable, PrimitiveLayerMask layerMask)
    {
        if (gameObject == null)
        {
            return;
        }
        if (clearable == true)
        {
            this.clearableGraphicContent.AddGameObject(row, column, gameObject, layerMask, false, this.primitiveLayerMask, this.VisibilityRendererService);
        }
        else
        {
            this.notClearableGraphicContent.AddGameObject(row, column, gameObject, layerMask, this.lastFrameInViewZone, this.primitiveLayerMask, this.VisibilityRendererService);
        }
    }

    public void RemoveGameObject(GameObject gameObject, bool clearable)
    {
        if (gameObject == null)
        {
            return;
        }
        if (clearable == true)
        {
            this.clearableGraphicContent.RemoveGameObject(gameObject);
        }
        else
        {
            this.notClearableGraphicContent.RemoveGameObject(gameObject);
        }
    }

    /// <summary>
    /// Called every frame. It may start a regeneration, then draws, updates instanced block
    /// visibility and refreshes game-object activity when something relevant changed. The return
    /// value is true while work is still pending, either dirty or regenerating.
    /// </summary>
    public virtual bool EachFrameUpdate(Camera camera, uint layerMask, bool isInVisibleZone, bool patchExplored, bool patchExplorationChanged, bool patchVisibilityChanged, List<Primitive.DrawLog> optionalDrawLog)
    {
        if (this.WorldViewTechnique == null)
        {
            return false;
        }

        bool layerMaskIsUsed = this.UsefullWithOptions(patchExplored, layerMask);
        bool canSkipRegenerating = false;

        if (this.generated == true && isInVisibleZone == true)
        {
            if (this.IsDirty == false)
            {
                this.IsDirty = OverrideDirtyFlag(patchExplored);
            }
        }

        if (this.IsDirty == true || this.generated == false)
        {
            if (canSkipRegenerating == false)
            {
                if (isInVisibleZone == true && layerMaskIsUsed == true && this.regenerating == null)
                {
                    // The dirty flag is cleared before the coroutine starts, so an Invalidate made
                    // during regeneration marks the patch dirty again for a later pass.
                    this.IsDirty = false;
                    string coroutineDescription = string.Format("{0} .StartCoroutine : Regenerate", this.GetType().ToString());
                    if (this.clearableGraphicContent != null)
                    {
                        // When a previous set exists, it is cleared without unloading dependant
                        // behaviours and reused as the new current set, while the current set
                        // becomes previous. Otherwise the current set becomes previous and a fresh
                        // one is made. Either way the old content keeps drawing until
                        // OnEndRegenerate.
                        if (this.previousClearableGraphicContent != null)
                        {
                            this.previousClearableGraphicContent.Clear(this.WorldViewTechnique as DefaultWorldViewTechnique, false);
                            GraphicContent swap = this.clearableGraphicContent;
                            this.clearableGraphicContent = this.previousClearableGraphicContent;
                            this.previousClearableGraphicContent = swap;
                        }
                        else
                        {
                            this.previousClearableGraphicContent = this.clearableGraphicContent;
                            this.clearableGraphicContent = new GraphicContent(this.useGameObjectToHoldGraphicContent);
                        }
                    }

                    this.regenerating = UnityCoroutine.StartCoroutine(this.WorldPatch, this.Regenerate(), this.Regenerate_CoroutineExceptionHandler);
                    // If the coroutine ran to completion inside StartCoroutine, Regenerate cleared
                    // the field before this assignment set it again, so it is reset here.
                    if (this.regenerating.IsFinished)
                    {
                        this.regenerating = null;
                    }
                }
            }
        }

        if (this.useGameObjectToHoldGraphicContent == false && isInVisibleZone == true)
        {
            if (this.hideObjectNotExplored == false || patchExplored == true)
            {
                this.clearableGraphicContent.DrawPrimitives(camera, this.WorldPatch, this.primitiveLayerMask, patchExplored, optionalDrawLog);
                if (this.previousClearableGraphicContent != null)
                {
                    this.previousClearableGraphicContent.DrawPrimitives(camera, this.WorldPatch, this.primitiveLayerMask, patchExplored, optionalDrawLog);
                }
                this.notClearableGraphicContent.DrawPrimitives(camera, this.WorldPatch, this.primitiveLayerMask, patchExplored, optionalDrawLog);
            }
        }

        DefaultWorldViewTechnique worldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
        // Same rule as drawing: the patch must be in the visible zone, and also explored unless
        // unexplored content is allowed.
        bool imbVisible = isInVisibleZone == true && (this.hideObjectNotExplored == false || patchExplored == true);
        this.notClearableGraphicContent.UpdateInstanciedMeshBlockVisibility(imbVisible, this.WorldPatch, worldViewTechnique);
        this.clearableGraphicContent.UpdateInstanciedMeshBlockVisibility(imbVisible, this.WorldPatch, worldViewTechnique);
        if (this.previousClearableGraphicContent != null)
        {
            this.previousClearableGraphicContent.UpdateInstanciedMeshBlockVisibility(imbVisible, this.WorldPatch, worldViewTechnique);
        }

        // Activity is refreshed only on a change, to avoid calling SetActive every frame. The new
        // mask is stored first, because UpdateGameObjectActivity(bool) reads
        // this.primitiveLayerMask.
        if (this.lastFrameInViewZone != isInVisibleZone || patchExplorationChanged == true || this.primitiveLayerMask != layerMask)
        {
            this.lastFrameInViewZone = isInVisibleZone;
            this.primitiveLayerMask = layerMask;
            this.UpdateGameObjectActivity(isInVisibleZone);
        }
        return (this.IsDirty == true || this.regenerating != null);
    }

    /// <summary>
    /// Must run before any Add call or EachFrameUpdate, since it creates both content sets and
    /// fetches the services they use.
    /// </summary>
    public virtual void Initialize(WorldPatch parent, WorldViewTechnique technique)
    {
        this.WorldPatch = parent;
        this.WorldViewTechnique = technique;
        this.GlobalPositionningService = technique.Services.GetService<IGlobalPositionningService>();

        this.offsetX = parent.AbsoluteWorldPosition2D.x;
        this.offsetZ = parent.AbsoluteWorldPosition2D.z;

        this.VisibilityRendererService = technique.Services.GetService<IVisibilityRendererService>();

        this.clearableGraphicContent = new GraphicContent(this.useGameObjectToHoldGraphicContent);
        this.notClearableGraphicContent = new GraphicContent(this.useGameObjectToHoldGraphicContent);

        // WorldView stays null when the current view is not a WorldView.
        IViewService viewService = Services.GetService<IViewService>();
        this.WorldView = viewService.CurrentView as WorldView;
    }

    /// <summary>
    /// Only marks the renderer dirty; the rebuild waits until EachFrameUpdate sees the patch
    /// visible and useful. With dependent 0b0101, invalidating 0b0100 marks it dirty, while 0b0010
    /// leaves it unchanged.
    /// </summary>
    public virtual void Invalidate(uint invalidateLayerMask)
    {
        if ((this.DependentLayerMask & invalidateLayerMask) != 0)
        {
            this.IsDirty = true;
        }
    }

    /// <summary>
    /// generated is set and regenerating cleared only after OnEndRegenerate has swapped in the new
    /// content.
    /// </summary>
    public IEnumerator Regenerate()
    {
        this.OnBeginRegenerate();
        yield return this.OnRegenerate();
        this.OnEndRegenerate();
        this.generated = true;
        this.regenerating = null;
    }

    protected virtual void OnBeginRegenerate()
    {
    }

    /// <summary>
    /// Once the new content is ready, the old set is cleared and the new clearable game objects,
    /// which AddGameObject left inactive, get their real activity.
    /// </summary>
    protected virtual void OnEndRegenerate()
    {
        if (this.previousClearableGraphicContent != null)
        {
            this.previousClearableGraphicContent.Clear(this.WorldViewTechnique as DefaultWorldViewTechnique, false);
        }
        if (this.clearableGraphicContent != null)
        {
            this.clearableGraphicContent.UpdateGameObjectActivity(this.lastFrameInViewZone, this.primitiveLayerMask, this.VisibilityRendererService);
        }
    }

    protected virtual IEnumerator OnRegenerate()
    {
        yield break;
    }

    /// <summary>
    /// Applies the current view-zone state and mask to all three sets.
    /// </summary>
    private void UpdateGameObjectActivity(bool inViewZone)
    {
        this.clearableGraphicContent.UpdateGameObjectActivity(inViewZone, this.primitiveLayerMask, this.VisibilityRendererService);
        this.notClearableGraphicContent.UpdateGameObjectActivity(inViewZone, this.primitiveLayerMask, this.VisibilityRendererService);
        if (this.previousClearableGraphicContent != null)
        {
            this.previousClearableGraphicContent.UpdateGameObjectActivity(inViewZone, this.primitiveLayerMask, this.VisibilityRendererService);
        }
    }

    /// <summary>
    /// Clearing the field lets a later frame start a new regeneration. If none had ever completed,
    /// generated is still false and the patch is retried on its next visible frame.
    /// </summary>
    private void Regenerate_CoroutineExceptionHandler(object sender, CoroutineExceptionEventArgs args)
    {
        this.regenerating = null;
    }

    #endregion
}
