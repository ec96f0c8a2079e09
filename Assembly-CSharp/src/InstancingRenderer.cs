/*
 * Draws the instanced meshes of the world view technique once per frame, handing them a base
 * matrix and an offset one world width wide so the map wraps sideways. BindServices caches the
 * world controller and registers the service, Load then fetches the mesh holders and subscribes to
 * the WorldRenderer's PostDraw, and Unload reverses both. Each PostDraw clears the holders, places
 * them from the camera's horizontal position, closes them with the player's visibility mask and
 * draws them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

public class InstancingRenderer : WorldViewTechniqueAncillary, IService, IInstancingRendererService
{
    public Material MaterialToSeeParameters;
    public bool DebugForceCleanAllLine = false;
    public bool SortPerMaterial;
    /// <summary>
    /// Copied from the holders after each draw, so anything written here is overwritten next frame.
    /// </summary>
    public int DrawCall = 0;

    InstanciedMeshHolders instanciedMeshHolders;
    WorldController worldController;

    public InstancingRenderer()
    {
    }

    public InstanciedMeshHolders InstanciedMeshHolders { get { return instanciedMeshHolders; } }

    public InstanciedMeshHolders GetInstanciedMeshHolders()
    {
        return instanciedMeshHolders;
    }

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);

        if (this.WorldViewTechnique == null)
        {
            throw new System.InvalidOperationException("Invalid null technique.");
        }

        // Load and Unload rely on this controller, so BindServices must run before them.
        this.worldController = this.WorldViewTechnique.WorldController;

        serviceContainer.AddService<IInstancingRendererService>( this);
    }


    public override IEnumerator Load()
    {
        yield return base.Load();
        // The technique must be a DefaultWorldViewTechnique; otherwise the cast gives null and the
        // next line throws.
        DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
        this.instanciedMeshHolders = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders;

        if(MaterialToSeeParameters)
        {
            instanciedMeshHolders.ApplyParametersToMaterial(MaterialToSeeParameters);
        }



        WorldRenderer worldRenderer = this.worldController.GetComponent<WorldRenderer>() as WorldRenderer;
        worldRenderer.PostDraw += PostDraw;
    }


    public override void Unload()
    {
        base.Unload();

        WorldRenderer worldRenderer = this.worldController.GetComponent<WorldRenderer>() as WorldRenderer;
        // Removes the handler Load added, so no draw runs against the holders nulled below.
        worldRenderer.PostDraw -= PostDraw;

        this.instanciedMeshHolders = null;
        this.worldController = null;
    }

    protected void PostDraw(object sender, Camera camera)
    {
        instanciedMeshHolders.Clear(DebugForceCleanAllLine);

        IViewService viewService = Services.GetService<IViewService>();
        ICameraService cameraService = Services.GetService<ICameraService>();

        WorldView worldView = viewService.CurrentView as WorldView;
        if (worldView != null)
        {
            Vector4 worldSize = new Vector4();
            worldSize.x = worldController.WorldRectangle.width;
            worldSize.z = worldController.WorldRectangle.height;

            Vector3 cameraPosition = cameraService.Camera.transform.position;
            float cameraOffsetX = cameraPosition.x - worldView.transform.position.x;
            float worldOffsetRatio = cameraOffsetX / worldSize.x;
            // Floor rather than truncation: width 100, view at 0, camera at -30 gives ratio -0.3,
            // copy index -1 and a copy at -100.
            int offsetNumber = (int)(Math.Floor(worldOffsetRatio));

            Vector3 offsetVector = new Vector3(worldSize.x, 0f, 0f);

            Vector3 offsetVectorToApply = offsetNumber * offsetVector;

            Vector3 centerNearClosestPosition = worldView.transform.position + offsetVectorToApply;
            Matrix4x4 centerNearClosest = Matrix4x4.TRS(centerNearClosestPosition, Quaternion.identity, Vector3.one);

            // Abs because a C# remainder keeps the sign, so -1 % 2 is -1; the result is 0 for even
            // copy indices and 1 for odd ones.
            int nWorldNearClosest = Math.Abs(offsetNumber % 2);

            Vector3 distantPositionA = centerNearClosestPosition + offsetVector;
            Vector3 distantPositionB = centerNearClosestPosition - offsetVector;

            Vector3 topMiddleOfWorldView = distantPositionA + 0.5f * offsetVector;
            Vector3 bottomMiddleOfWorldView = distantPositionB + 0.5f * offsetVector;

            // These points lie 1.5 widths right and 0.5 width left of the current copy and tie at
            // its middle. Width 100, copy at 200, camera at 280: 70 against 130 picks the copy at
            // 300 with offset +100; a tie picks the left copy.
            float topDistance = Math.Abs((topMiddleOfWorldView - cameraPosition).x);
            float bottomDistance = Math.Abs((bottomMiddleOfWorldView - cameraPosition).x);

            Vector3 nearClosestWorldPos = (topDistance < bottomDistance) ? distantPositionA : distantPositionB;
            Vector3 offsetFromNearClosest = (topDistance < bottomDistance) ? offsetVector : -offsetVector;

            Matrix4x4 centerFarClosest = Matrix4x4.TRS(nearClosestWorldPos, Quaternion.identity, Vector3.one);


            // Both branches put the matrix on an even-indexed copy with the offset pointing toward
            // the other copy: index 2 keeps the copy at 200, while index 3 uses its even neighbour
            // and flips the offset back toward copy 3.
            if (nWorldNearClosest == 0)
            {
                instanciedMeshHolders.SetMatrixAndOffset(centerNearClosest, offsetFromNearClosest);
            }
            else
            {
                instanciedMeshHolders.SetMatrixAndOffset(centerFarClosest, -offsetFromNearClosest);
            }
        }

        // All bits are set when there is no world view or technique, so nothing is masked.
        ulong visibleExplored = ulong.MaxValue;
        if (worldView != null && worldView.CurrentWorldViewTechnique != null)
        {
            IVisibilityRendererService visibilityService = worldView.CurrentWorldViewTechnique.GetService<IVisibilityRendererService>();
            visibleExplored = visibilityService.GetLayerMaskWithCurrentPlayerView();
        }

        // Close buffering and send instracting draw
        instanciedMeshHolders.Close(visibleExplored);

        Camera cameraToRender = camera;
        instanciedMeshHolders.Draw(cameraToRender, SortPerMaterial);

        DrawCall = instanciedMeshHolders.DrawCall;
    }

    protected override void Releasing()
    {
        base.Releasing();
    }
}
