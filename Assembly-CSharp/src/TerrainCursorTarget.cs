/*
 * Cursor target placed on special terrain. In Start it converts its transform to a world position
 * through the current world view. It then reads the anomaly type there and removes itself if no
 * anomaly mappings exist or the type has no mapping name. Otherwise it sets a SpecialTerrain
 * tooltip named after the anomaly, with itself as context, and keeps the mapping. GetDescriptors
 * later uses that mapping to yield simulation descriptors. Selection switches to the district
 * cursor when the active player's empire owns the district under it.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TerrainCursorTarget : CursorTarget, IWorldPositionable, ICategoryProvider, IDescriptorEffectProvider
{
    public Cyrotor.StaticString DefaultClass
    {
        // Category values come from fixed read-only members of other classes.
        get { return (StaticString)CityImprovementDefinition.ReadOnlyDefaultClass; }
    }

    public Cyrotor.StaticString Category
    {
        get { return AnomalyTypeMapping.ReadOnlyCategory; }
    }

    public Cyrotor.StaticString SubCategory
    {
        get { return StaticString.Empty; }
    }

    /// <summary>
    /// Assigned in Start from the transform's world position; the selection handler reads it.
    /// </summary>
    public WorldPosition WorldPosition
    {
        get;
        set;
    }
    
    /// <summary>
    /// Assigned last in Start, so a non-null mapping also means the descriptor database has already
    /// been fetched.
    /// </summary>
    private AnomalyTypeMapping anomalyTypeMapping;

    private IDatabase<SimulationDescriptor> simulationDescriptorDatabase;

    /// <summary>
    /// Lazily yields descriptors named by the samples of layers whose name and type both match the
    /// interior simulation layer. Sample names missing from the database are skipped. Before Start
    /// completes, or when no mapping exists, it yields nothing.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        if (anomalyTypeMapping == null)
        {
            yield break;
        }
        for (int index = 0; index < anomalyTypeMapping.Layers.Length; index++)
        {
            if (anomalyTypeMapping.Layers[index].Name != DepartmentOfTheInterior.SimulationLayerName)
            {
                continue;
            }
            if (anomalyTypeMapping.Layers[index].Type != DepartmentOfTheInterior.SimulationLayerType)
            {
                continue;
            }
            for (int descriptorIndex = 0; descriptorIndex < anomalyTypeMapping.Layers[index].Samples.Length; descriptorIndex++)
            {
                SimulationDescriptor descriptor;
                // Each sample's Value is cast to a StaticString and used as the descriptor key.
                if (simulationDescriptorDatabase.TryGetValue((StaticString)anomalyTypeMapping.Layers[index].Samples[descriptorIndex].Value, out descriptor))
                {
                    yield return descriptor;
                }
            }
        }
    }

    protected override void OnSelectionChanged(bool previouslySelected, bool selected)
    {
        // Same district-ownership check and cursor switch as the point-of-interest target, with
        // the base handler called afterwards.
        if (selected)
        {
            IGameService gameService = Services.GetService<IGameService>();
            if (gameService != null && gameService.Game != null)
            {
                // service dependency
                IWorldPositionningService worldPositionService = gameService.Game.Services.GetService<IWorldPositionningService>();

                if (worldPositionService != null)
                {
                    // get the district at this cursor target
                    District district = worldPositionService.GetDistrict(this.WorldPosition);

                    // did we find the district and is it mine?
                    if (district != null)
                    {
                        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                        if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController.Empire.Index == district.Empire.Index)
                        {
                            // change the cursor to district worldcursor
                            ICursorService cursorService = Services.GetService<ICursorService>();
                            if (cursorService != null)
                            {
                                cursorService.ChangeCursor(typeof(DistrictWorldCursor), new object[] { this, district, district.City });
                            }
                        }
                    }
                }
            }
        }
        base.OnSelectionChanged(previouslySelected, selected);
    }
    protected override IEnumerator Start()
    {
        yield return base.Start();

        // Get World Position
        IViewService viewService = Services.GetService<IViewService>();
        IGameService gameService = Services.GetService<IGameService>();
        // The position conversion depends on the current view being a WorldView.
        WorldView worldView = viewService.CurrentView as WorldView;
        IGlobalPositionningService globalPositionningService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
        this.WorldPosition = globalPositionningService.GetWorldPosition(this.transform.position);

        // Check for anomaly database
        IDatabase<AnomalyTypeMapping> anomalyTypeMappingDatabase = Databases.GetDatabase<AnomalyTypeMapping>(true);
        // With no anomaly mappings at all, this component removes itself and stops the coroutine.
        if (anomalyTypeMappingDatabase.GetValues().Length == 0)
        {
            Destroy();
            yield break;
        }

        // Save simulation database
        this.simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

        // Get anomaly name mapping
        IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        // The terrain stores a byte anomaly type, which the positioning service turns into a
        // mapping name; an empty name means no special terrain here.
        byte anomalyType = worldPositionningService.GetAnomalyType(this.WorldPosition);
        StaticString anomalyName = worldPositionningService.GetAnomalyTypeMappingName(anomalyType);
        if (StaticString.IsNullOrEmpty(anomalyName))
        {
            Destroy();
            yield break;
        }

        // Setup the tooltip
        this.EditableTooltipClass = "SpecialTerrain";
        this.EditableTooltipContent = (string)anomalyName;
        // The context is the component itself, which carries the category and descriptor provider
        // interfaces.
        this.EditableTooltipContext = this;

        // Save the mapping descriptor
        this.anomalyTypeMapping = anomalyTypeMappingDatabase.GetValue(anomalyName);
    }

    private void Destroy()
    {
        // Removes only this component, not its GameObject, and does so immediately rather than at
        // the end of the frame.
        Object.DestroyImmediate(this);
    }
}
