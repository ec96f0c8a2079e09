namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// How strongly an agent needs to be acted upon, from 0 (not at all).
    /// </summary>
    public class Criticity
    {
        public Criticity(float intensity)
        {
            this.Intensity = intensity;
        }

        public float Intensity { get; private set; }
    }
}
