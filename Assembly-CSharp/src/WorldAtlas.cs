/*
 * Builds the atlas that keys the world's data by string ID. The constructor registers ten grid
 * maps, which hold one value per cell, and eight tables, which hold typed records, before any map
 * instance exists. RegisterMapInstance later adds a built map, registering its type first when its
 * ID is still unknown, so maps whose IDs the constructor skips can still be stored. The nested
 * Maps and Tables classes hold the ID strings that both paths use.
 */
using Cyrotor;
using Cyrotor.Utilities.Maps;

public class WorldAtlas : Atlas
{
    public WorldAtlas()
    {
        // Register graphical maps
        this.RegisterMapType<GridMap<byte>>(Maps.Anomalies);
        this.RegisterMapType<GridMap<byte>>(Maps.Biomes);
        this.RegisterMapType<GridMap<short>>(Maps.Exploration);
        this.RegisterMapType<GridMap<short>>(Maps.Visibility);
        this.RegisterMapType<GridMap<sbyte>>(Maps.Relief);
        this.RegisterMapType<GridMap<short>>(Maps.Regions);
        this.RegisterMapType<GridMap<byte>>(Maps.Terrain);
        this.RegisterMapType<GridMap<Army>>(Maps.Armies);
        this.RegisterMapType<GridMap<District>>(Maps.Districts);
        this.RegisterMapType<GridMap<Encounter>>(Maps.Encounters);
        // Register tables
        this.RegisterMapType<Cyrotor.Utilities.Maps.Map<AnomalyTypeDefinition>>(Tables.Anomalies);
        this.RegisterMapType<Cyrotor.Utilities.Maps.Map<BiomeTypeName>>(Tables.Biomes);
        this.RegisterMapType<Cyrotor.Utilities.Maps.Map<Region>>(Tables.Regions);
        this.RegisterMapType<Cyrotor.Utilities.Maps.Map<WorldRidge>>(Tables.Ridges);
        this.RegisterMapType<Cyrotor.Utilities.Maps.Map<WorldPosition>>(Tables.SpawnLocations);
        this.RegisterMapType<Cyrotor.Utilities.Maps.Map<TerrainTypeName>>(Tables.Terrains);
        this.RegisterMapType<Cyrotor.Utilities.Maps.Map<WorldRiver>>(Tables.Rivers);
        this.RegisterMapType<Cyrotor.Utilities.Maps.Map<PointOfInterestDefinition>>(
            Tables.PointOfInterestDefinitions);
    }

    /// <summary>
    /// This method register a map that has been instantiated (by epoching-for instance).
    /// </summary>
    /// <typeparam name="T">The type of the map that need to be added to the atlas.</typeparam>
    /// <param name="mapInstance">The map instance async. to store.</param>
    public void RegisterMapInstance<T>(T mapInstance) where T : IMap
    {
        // Registration happens only for an unknown ID, so a type already registered under this ID,
        // for example by the constructor, is kept as it was.
        if (!this.IsMapIDRegistered(mapInstance.ID))
        {
            // The type registered is T as inferred at the call site, so a caller passing the map
            // through a base or interface type registers that type rather than the instance's
            // runtime type.
            this.RegisterMapType<T>(mapInstance.ID);
        }

        this.AddMap(mapInstance);
    }

    public static class Maps
    {
        /// <summary>
        /// Height and Relief carry the same ID string, so both keys address the single
        /// GridMap&lt;sbyte&gt; that the constructor registers under Relief.
        /// </summary>
        public static readonly StaticString Height = "Atlas/Maps/Relief";

        public static readonly StaticString Relief = "Atlas/Maps/Relief";

        public static readonly StaticString Anomalies = "Atlas/Maps/Anomalies";

        public static readonly StaticString Biomes = "Atlas/Maps/Biomes";

        public static readonly StaticString Regions = "Atlas/Maps/Regions";

        /// <summary>
        /// Ridges, Vegetation, River, PointOfInterest and the Debug IDs are not registered by the
        /// constructor and become usable only once RegisterMapInstance stores a map under them.
        /// </summary>
        public static readonly StaticString Ridges = "Atlas/Maps/Ridges";

        public static readonly StaticString Terrain = "Atlas/Maps/Terrain";

        public static readonly StaticString Vegetation = "Atlas/Maps/Vegetation";

        public static readonly StaticString River = "Atlas/Maps/River";

        public static readonly StaticString Debug0 = "Atlas/Maps/Debug0";

        public static readonly StaticString Debug1 = "Atlas/Maps/Debug1";

        public static readonly StaticString Debug2 = "Atlas/Maps/Debug2";

        public static readonly StaticString Debug3 = "Atlas/Maps/Debug3";

        public static readonly StaticString Visibility = "Atlas/Maps/Visibility";

        public static readonly StaticString Exploration = "Atlas/Maps/Exploration";

        public static readonly StaticString PointOfInterest = "Atlas/Maps/PointOfInterest";

        public static readonly StaticString Armies = "Atlas/Maps/Armies";

        public static readonly StaticString Districts = "Atlas/Maps/Districts";

        public static readonly StaticString Encounters = "Atlas/Maps/Encounters";
    }

    public static class Tables
    {
        public static readonly StaticString Anomalies = "Atlas/Tables/Anomalies";

        public static readonly StaticString Biomes = "Atlas/Tables/Biomes";

        public static readonly StaticString Regions = "Atlas/Tables/Regions";

        public static readonly StaticString Ridges = "Atlas/Tables/Ridges";

        public static readonly StaticString Terrains = "Atlas/Tables/Terrains";

        public static readonly StaticString Rivers = "Atlas/Tables/Rivers";

        public static readonly StaticString SpawnLocations = "Atlas/Tables/SpawnLocations";

        public static readonly StaticString PointOfInterestDefinitions = "Atlas/Tables/PointOfInterestDefinitions";

        /// <summary>
        /// PointOfInterestTemplates is the only table ID here without a constructor registration.
        /// </summary>
        public static readonly StaticString PointOfInterestTemplates = "Atlas/Tables/PointOfInterestTemplates";
    }
}
