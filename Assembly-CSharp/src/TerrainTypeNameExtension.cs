/*
 * Looks up a terrain type name by id; any id below the array length succeeds, including 0.
 */
using Cyrotor;

public static class TerrainTypeNameExtension
{
    public static bool TryGetValue(this TerrainTypeName[] array, int terrainTypeId, ref StaticString terrainTypeName)
    {
        if (terrainTypeId < array.Length)
        {
            terrainTypeName = array[terrainTypeId].Value;
            return true;
        }
        return false;
    }
}
