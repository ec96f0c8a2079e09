// Stands in for the engine's UnityEngine.Random: the engine's shared random generator. It starts from seed 0, so
// every run draws the same sequence.
namespace UnityEngine
{
    /// <summary>
    /// Random numbers from one shared, seeded generator.
    /// </summary>
    public static class Random
    {
        private static readonly System.Random generator = new System.Random(0);

        /// <summary>
        /// A float from min to max, both included.
        /// </summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)(Random.generator.Next(int.MaxValue) / (double)(int.MaxValue - 1));
        }

        /// <summary>
        /// An int from min (included) to max (excluded); min when they are equal; from min down to max (excluded)
        /// when max is below min.
        /// </summary>
        public static int Range(int min, int max)
        {
            if (min < max)
            {
                return Random.generator.Next(min, max);
            }

            return min > max ? min - Random.generator.Next(min - max) : min;
        }

        /// <summary>
        /// A point inside the sphere of radius 1.
        /// </summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 point;
                do
                {
                    point = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                }
                while (point.sqrMagnitude > 1f);

                return point;
            }
        }
    }
}
