namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// The tags that every simulation object has for paths, besides its own (e.g. those of the season).
    /// </summary>
    public static class SimulationGlobal
    {
        private static readonly Tags tags = new Tags();

        public static void AddGlobalTags(string[] tags)
        {
            for (int index = 0; tags != null && index < tags.Length; index++)
            {
                SimulationGlobal.tags.AddTag(tags[index]);
            }
        }

        public static void RemoveGlobalTags(string[] tags)
        {
            for (int index = 0; tags != null && index < tags.Length; index++)
            {
                SimulationGlobal.tags.RemoveTag(tags[index]);
            }
        }

        internal static bool HasTag(StaticString tag)
        {
            return SimulationGlobal.tags.Contains(tag);
        }
    }
}
