namespace Cyrotor.Utilities
{
    /// <summary>
    /// A generator of random numbers from a seed, so that a battle replays the same from the same seed.
    /// </summary>
    public class Random : System.Random
    {
        public Random(int seed) : base(seed)
        {
        }
    }
}
