/*
 * Represents one patch of the world grid as a scene object that owns a list of patch renderers and
 * a lazily built child root. Initialize derives the patch origin and a culling box from its row,
 * column and size. Cull tests that box against frustum planes and activates or deactivates the
 * root to match, while EachFrameUpdate forwards frame state to each renderer and records whether
 * any of them changed. Awake finds the parent sector, and Unload clears and unloads the renderers,
 * then drops the list and references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldPatch : WorldSector, IDisposable
{
    public bool LastFrameVisibility;

    private GameObject root;

    private Transform rootTransform;

    private Vector3 localBoundCenter;

    private Vector3 localBoundSize;

    /// <summary>
    /// Renderers are kept in the order they were added; TryGetPatchRenderer returns the first
    /// match, and Unload sets the list to null.
    /// </summary>
    private List<PatchRenderer> patchRenderers = new List<PatchRenderer>();

    private bool unloaded;

    public int ColumnIndex { get; private set; }

    public bool IsDirty { get; private set; }

    public Transform RootedTransform
    {
        get
        {
            // Create the root only when requested
            if (this.root == null)
            {
                // The root is built on first access only and starts inactive, so a patch whose
                // transform is never requested carries no extra child object, and content under it
                // stays hidden until Cull sees the patch.
                this.root = new GameObject("." + "Root");

                // Set the transform relative to the patch
                this.rootTransform = this.root.transform;
                this.rootTransform.parent = this.gameObject.transform;
                this.rootTransform.localPosition = Vector3.zero;
                this.rootTransform.localRotation = Quaternion.identity;
                this.rootTransform.localScale = Vector3.one;

                this.root.SetActive(false);
            }

            return this.rootTransform;
        }
    }

    public int RowIndex { get; private set; }

    public override Transform Transform
    {
        get { return this.RootedTransform; }
    }

    public WorldColumn WorldColumn
    {
        get { return this.WorldSector as WorldColumn; }
    }

    public WorldSector WorldSector { get; private set; }

    public Vector3 AbsoluteWorldPosition2D { get; private set; }

    protected bool Disposed { get; private set; }

    public void AddPatchRenderer(Type patchRendererType, WorldViewTechnique technique)
    {
        // Passing true allows a non-public parameterless constructor; a type that is not a
        // PatchRenderer yields null and is skipped without error.
        PatchRenderer item = Activator.CreateInstance(patchRendererType, true) as PatchRenderer;
        if (item != null)
        {
            item.Initialize(this, technique);
            this.patchRenderers.Add(item);
        }
    }

    public override bool Cull(ref Plane[] planes)
    {
        // A patch without a collider is always reported as not visible, and its root is left in
        // whatever state it was.
        if (this.gameObject.collider == null)
        {
            return false;
        }

        Vector3 position = this.transform.position;
        // The box is moved into world space by adding the patch position: with size (10, 4, 10) at
        // position (30, 0, 20), it is centred on (35, 2, 25) with full size (11, 4, 11).
        var localBounds = new Bounds(this.localBoundCenter + position, this.localBoundSize);

        // Test the patch bounds against the frustum planes to determine whether the view frustum can see this patch
        if (GeometryUtility.TestPlanesAABB(planes, localBounds))
        {
            if (this.root != null && !this.root.activeSelf)
            {
                this.root.SetActive(true);
            }
            return true;
        }

        if (this.root != null && this.root.activeSelf)
        {
            this.root.SetActive(false);
        }

        return false;
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public override void EachFrameUpdate(
        Camera camera, 
        uint layerMask, 
        bool isInVisibleZone, 
        bool patchExplored, 
        bool patchExplorationChanged, 
        bool patchVisibilityChanged, 
        List<Primitive.DrawLog> optionalDrawLog)
    {
        if (this.patchRenderers != null)
        {
            // The flag is reset and then OR-ed, so the patch is dirty when at least one renderer
            // reports a change this frame; after Unload the null list leaves the flag untouched.
            this.IsDirty = false;

            for (int i = 0; i < this.patchRenderers.Count; i++)
            {
                this.IsDirty |= this.patchRenderers[i].EachFrameUpdate(
                    camera, 
                    layerMask, 
                    isInVisibleZone, 
                    patchExplored, 
                    patchExplorationChanged, 
                    patchVisibilityChanged, 
                    optionalDrawLog);
            }
        }
    }

    public void Initialize(int rowIndex, int columnIndex, Vector3 worldPatchSize)
    {
        this.RowIndex = rowIndex;
        this.ColumnIndex = columnIndex;

        // Gives the patch origin on the ground plane: row 2, column 3 with size (10, 4, 10) gives
        // (30, 0, 20).
        this.AbsoluteWorldPosition2D = new Vector3(columnIndex * worldPatchSize.x, 0f, rowIndex * worldPatchSize.z);
        this.localBoundCenter = new Vector3(
            worldPatchSize.x * 0.5f, 
            worldPatchSize.y * 0.5f, 
            worldPatchSize.z * 0.5f);
        // The culling box is 1.1 times the patch in X and Z, so a width of 10 becomes 11 and
        // reaches 0.5 past each side around the same centre.
        this.localBoundSize = new Vector3(
            worldPatchSize.x * 11.0f / 10.0f, 
            worldPatchSize.y, 
            worldPatchSize.z * 11.0f / 10.0f);
    }

    public override void Unload()
    {
        base.Unload();

        foreach (var patchRenderer in this.patchRenderers)
        {
            patchRenderer.Clear();
        }

        foreach (var patchRenderer in this.patchRenderers)
        {
            patchRenderer.Unload();
        }

        this.patchRenderers.Clear();
        this.patchRenderers = null;
        this.WorldSector = null;
        this.root = null;
        this.rootTransform = null;
        this.unloaded = true;
    }

    public void Invalidate(uint layerMask)
    {
        this.IsDirty = true;
        for (int i = 0; i < this.patchRenderers.Count; i++)
        {
            this.patchRenderers[i].Invalidate(layerMask);
        }
    }

    internal bool TryGetPatchRenderer<T>(out T patchRenderer) where T : PatchRenderer
    {
        if (this.patchRenderers == null || this.patchRenderers.Count == 0)
        {
            patchRenderer = null;
            return false;
        }

        for (int i = 0; i < this.patchRenderers.Count; i++)
        {
            Type type = typeof(T);
            // Because the test uses assignability, subclasses of T also match, so the first
            // suitable renderer in insertion order wins.
            if (type.IsAssignableFrom(this.patchRenderers[i].GetType()))
            {
                patchRenderer = this.patchRenderers[i] as T;
                return true;
            }
        }
        patchRenderer = null;
        return false;
    }

    protected override void Awake()
    {
        base.Awake();
        // The patch must sit under a parent object; WorldSector is null when that parent has no
        // WorldSector component.
        this.WorldSector = this.gameObject.transform.parent.GetComponent<WorldSector>();
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!this.Disposed)
        {
            this.Disposed = true;
        }
    }

    protected virtual void OnDestroy()
    {
        this.Dispose();
    }
}
