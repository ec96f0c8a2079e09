/*
 * Drives the world map's per-frame render pass from LateUpdate, using the main camera found in
 * Load. Each pass raises PreDraw and publishes world size and time as global shader vectors. It
 * then culls every column and its patches against the camera frustum, asks the visibility service
 * how each patch is explored, and hands that to the patch's per-frame update. Finally it raises
 * PostDraw. Columns and patches remember last frame's visibility, so one that just left the view
 * still gets a final update.
 */
using UnityEngine;
using System.Collections;
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using System.Collections.Generic;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Runtime;

public class WorldRenderer : Cyrotor.Unity.Framework.Behaviour
{
    /// <summary>
    /// Set only in Load; while it is null, LateUpdate draws nothing and neither event fires.
    /// </summary>
    private Camera mainCamera = null;

    private WorldController worldController = null;
    private uint primitiveLayerMask = 0u;
    
    private static string worldSizeShaderName = "_WorldSize";
    /// <summary>
    /// Stays -1 until the first SetGlobalShaderValues call; the IDs are static, so the lookup
    /// happens once for all instances.
    /// </summary>
    private static int worldSizeShaderId = -1;
    
    private static string invWorldSizeShaderName = "_InvWorldSize";
    private static int invWorldSizeShaderId = -1;

    private static string unityEngineTimeShaderName = "_UnityEngineTime";
    private static int unityEngineTimeShaderId = -1;

    public delegate void EventHandler(object sender, Camera camera);

    public event EventHandler PreDraw;
    /// <summary>
    /// Raised after every patch has been updated this frame; InstancingRenderer draws its instances
    /// from this event.
    /// </summary>
    public event EventHandler PostDraw;
    
    #region MonoBehaviour Methods

    public IEnumerator Load()
    {
        worldController = this.gameObject.GetComponent<WorldController>();

        ICameraService cameraService = Services.GetService<ICameraService>();
        if (cameraService != null)
        {
            mainCamera = cameraService.Camera;
        }

        yield break;
    }
    
    protected virtual void LateUpdate()
    {
        if (mainCamera != null)
        {
            Draw(mainCamera);
        }
    }

    #endregion
    
    #region Private Methods
    
    private void Draw(Camera camera)
    {
        if (this.PreDraw != null)
        {
            this.PreDraw(this, camera);
        }

        SetGlobalShaderValues();
        
        // Draw all primitive of 3D world
        if (worldController != null)
        {
            IViewService viewService = Services.GetService<IViewService>();

            WorldView worldView = viewService.CurrentView as WorldView;
            IVisibilityRendererService visibilityService = null;
            if (worldView != null && worldView.CurrentWorldViewTechnique != null)
            {
                visibilityService = worldView.CurrentWorldViewTechnique.GetService<IVisibilityRendererService>();
            }
            bool isWorldWithMask = false;
            bool isResearchMarkActive = false;

            // The mask is 0 when there is no visibility service; the same mask goes to every patch
            // this frame.
            uint visibleExploredMask = (visibilityService != null) ?
                visibilityService.GetLayerMaskWithCurrentPlayerView()
                : 0u;
            primitiveLayerMask = visibleExploredMask;

            List<Primitive.DrawLog> drawLog = null;
            if (worldController.WorldColumns != null)
            {
                // Computed once per frame and shared by reference with every column and patch
                // cull.
                Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(camera);

                WorldCursor.ResetMousePickedPosition();

                for (int acc = 0; acc < worldController.WorldColumns.Length; acc++)
                {
                    WorldColumn worldColumn = worldController.WorldColumns[acc];

                    bool cullResultColumns = worldColumn.Cull(ref frustumPlanes);

                    // A column that left the view last frame is still visited once. Its patches
                    // then get cullResult false, a patch visible last frame updates once with that
                    // value, and both flags drop so the column is skipped next frame.
                    if (cullResultColumns || worldColumn.LastFrameVisibility || isWorldWithMask)
                    {
                        for (int pd = 0; pd < worldController.WorldColumns[acc].WorldPatches.Length; pd++)
                        {
                            // The non-short-circuit & still runs the patch's own Cull when its
                            // column failed, but the patch counts as visible only if both pass.
                            bool cullResult = cullResultColumns & worldController.WorldColumns[acc].WorldPatches[pd].Cull(ref frustumPlanes);      
                            WorldPatch worldPatch = worldColumn.WorldPatches[pd];

                            if (cullResult || worldPatch.LastFrameVisibility || isWorldWithMask)
                            {

                                // Defaults when no visibility service is present: isMask true,
                                // neverExplored false, changeState false.
                                bool isMask = true;
                                bool neverExplored = false;
                                bool changeState = false;
                                if (visibilityService != null)
                                {
                                    visibilityService.PatchEploredByCurrentPlayer(acc, pd, ref isMask, ref neverExplored, ref changeState);
                                }

                                neverExplored = neverExplored || isResearchMarkActive;
                                worldController.WorldColumns[acc].WorldPatches[pd].EachFrameUpdate(camera, primitiveLayerMask, cullResult, isMask, neverExplored, changeState, drawLog);
                            }

                            // update render visibility status
                            worldPatch.LastFrameVisibility = cullResult;
                        }
                    }
                    // Store current column visibility for next time
                    worldColumn.LastFrameVisibility = cullResultColumns;
                }
                // Cleared once after all patches have been visited, so every patch sees this
                // frame's change flags before they reset.
                if (visibilityService != null)
                {
                    visibilityService.ClearExplorationChangedValues();
                }
            }
        }

        if (this.PostDraw != null)
        {
            this.PostDraw(this, camera);
        }
    }

    private void SetGlobalShaderValues()
    {
        if (WorldRenderer.worldSizeShaderId == -1)
        {
            WorldRenderer.worldSizeShaderId = UnityEngine.Shader.PropertyToID(WorldRenderer.worldSizeShaderName);
            WorldRenderer.invWorldSizeShaderId = UnityEngine.Shader.PropertyToID(WorldRenderer.invWorldSizeShaderName);
            WorldRenderer.unityEngineTimeShaderId = UnityEngine.Shader.PropertyToID(WorldRenderer.unityEngineTimeShaderName);
        }

        if (this.worldController != null)
        {
            Vector4 worldSize = new Vector4();
            worldSize.x = this.worldController.WorldRectangle.width;
            worldSize.y = this.worldController.WorldRectangle.height;
            worldSize.z = this.worldController.WorldMapWidth;
            worldSize.w = this.worldController.WorldMapHeight;

            // These are plain float reciprocals: a width of 200 gives 0.005, and a zero size gives
            // infinity rather than an exception.
            Vector4 invWorldSize = new Vector4(1f / worldSize.x, 1f / worldSize.y, 1f / worldSize.z, 1f / worldSize.w);

            Shader.SetGlobalVector(WorldRenderer.worldSizeShaderId, worldSize);
            Shader.SetGlobalVector(WorldRenderer.invWorldSizeShaderId, invWorldSize);
        }

        // Set even without a world controller; the fourth component is always 0.
        Vector4 timers = new Vector4(Time.time, Time.deltaTime, Time.smoothDeltaTime, 0f);
        Shader.SetGlobalVector(WorldRenderer.unityEngineTimeShaderId, timers);
    }
    
    #endregion
}
