/*
 * Looks up an anomaly type name by id; id 0 always yields false and leaves the name unchanged, so
 * with four entries only ids 1 to 3 succeed.
 */
using Cyrotor;

public static class AnomalyTypeDefinitionExtension
{
    public static bool TryGetValue(this AnomalyTypeDefinition[] array, int anomalyTypeId, ref StaticString anomalyTypeName)
    {
        if (anomalyTypeId == 0)
        {
            return false;
        }
        if (anomalyTypeId < array.Length)
        {
            anomalyTypeName = array[anomalyTypeId].Value;
            return true;
        }
        return false;
    }
}
