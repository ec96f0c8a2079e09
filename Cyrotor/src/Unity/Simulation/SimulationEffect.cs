namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// An element &lt;SimulationEffect&gt; of a resource's data; nothing in the code reads its content.
    /// </summary>
    public class SimulationEffect
    {
    }
}
