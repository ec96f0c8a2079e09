/*
 * Projects a decal onto the terrain patch that contains it. Start looks for a WorldPatch among the
 * ancestors and removes this component if there is none. Otherwise Project checks the patch's
 * terrain renderer once per second until it accepts decals. It then builds the mesh through the
 * overridable CreateDecalMesh and registers it with the renderer as a primitive. ClearContentASAP
 * and OnDestroy hand the primitive back through ReleasePrimitive.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Game;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class WorldPatchDecal : WorldPatchDependantBehaviour
{
    #region Public Properties

    protected WorldPatch WorldPatch { get; private set; }

    #endregion Public Properties

    #region Public Members

    public float PushDistance;
    public float MaximumAngle = 25.0f;
    public float RandomPushDistance = 0.002f;
    public Vector2 Tiling = Vector2.one;
    public Vector2 Offset = Vector2.zero;

    #endregion Public Members

    private Primitive primitive;
    private Bounds bounds;

    public override void ClearContentASAP()
    {
        base.ClearContentASAP();
        ReleasePrimitive();
    }

    protected float GetRandomPushDistance(AbstractTerrainPatchRenderer patchRenderer)
    {
        if (this.RandomPushDistance != 0)
        {
            WorldPosition worldPosition = patchRenderer.GlobalPositionningService.GetWorldPosition(this.transform.position);
            // Gives each row and column parity its own offset: row 0/column 0 gives 0, row
            // 1/column 0 gives 0.33, row 0/column 1 gives 0.66 and row 1/column 1 gives 0.99. With
            // the default 0.002 the extra push ranges from 0 to 0.00198.
            float factor = ((worldPosition.Row % 2) * 0.33f) + ((worldPosition.Column % 2) * 0.66f);
            return factor * this.RandomPushDistance;
        }
        return 0;
    }

    protected void FindWorldPatch()
    {
        // Starts at the parent rather than this transform, and does nothing if WorldPatch is
        // already set.
        Transform tmpTransform = this.transform.parent;
        for (; this.WorldPatch == null && tmpTransform != null; tmpTransform = tmpTransform.parent)
        {
            this.WorldPatch = tmpTransform.GetComponent<WorldPatch>();
        }
    }

    protected override System.Collections.IEnumerator Start()
    {
        FindWorldPatch();
        if (this.WorldPatch == null)
        {
            // Destroys only this component, not its game object.
            Destroy(this);
            yield break;
        }

        Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.Project(), null);
    }

    protected virtual void OnDestroy()
    {
        // Runs before WorldPatch is cleared, because ReleasePrimitive reads WorldPatch to find the
        // renderer.
        this.ReleasePrimitive();
        this.WorldPatch = null;
    }

    protected virtual Mesh CreateDecalMesh(AbstractTerrainPatchRenderer patchRenderer)
    {
        Mesh decalMesh = patchRenderer.CreateDecalMesh(this.transform, this.PushDistance + this.GetRandomPushDistance(patchRenderer), this.MaximumAngle, this.Tiling, this.Offset);
        return decalMesh;
    }

    private void ReleasePrimitive()
    {
        if (primitive != null)
        {
            AbstractTerrainPatchRenderer patchRenderer = null;
            // Without a renderer, the mesh is destroyed here unless it is shared, and primitive
            // keeps its reference.
            if (!this.WorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out patchRenderer))
            {
                if (!primitive.SharedMesh)
                {
                    UnityEngine.Object.DestroyImmediate(primitive.PrimitiveMesh, true);
                }
                return;
            }

            patchRenderer.RemovePrimitive(primitive);
            primitive = null;
        }
    }

    private void CalculateBounds()
    {
        bounds = new Bounds(transform.position, transform.lossyScale * 1.414214f);
    }

    private IEnumerator Project()
    {
        AbstractTerrainPatchRenderer patchRenderer = null;
        if (!this.WorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out patchRenderer))
        {
            yield break;
        }

        while (!patchRenderer.ReadyForDecal())
        {
            // Checks again once per second, and the decal stays unregistered until the renderer
            // reports that it is ready.
            yield return Cyrotor.Coroutine.WaitForSeconds(1.0f);
        }

        // Create mesh and add primitive as usual.
        Mesh mesh = this.CreateDecalMesh(patchRenderer);
        if (mesh != null)
        {
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter != null && meshFilter.renderer != null)
            {
                primitive = new Primitive(PrimitiveLayerMask.Decal, mesh, false);
                primitive.PrimitiveMaterial = meshFilter.renderer.sharedMaterial;
                primitive.PrimitiveMaterials = meshFilter.renderer.sharedMaterials;

                primitive.CastShadows = false;
                primitive.NotClearable = true;

                Matrix4x4 parentMatrix = Matrix4x4.identity;
                if (patchRenderer.WorldPatch != null)
                {
                    parentMatrix = patchRenderer.WorldPatch.transform.worldToLocalMatrix;
                }
                // Multiplying the patch's world-to-local matrix by the decal's local-to-world
                // matrix gives the decal's transform relative to the patch.
                primitive.PrimitiveMatrix = parentMatrix * meshFilter.transform.localToWorldMatrix;

                patchRenderer.AddPrimitive(primitive);
            }
        }
    }
}
