using Cyrotor.Unity.Simulation.Advanced;

namespace Cyrotor.Unity.AI
{
    /// <summary>
    /// A named parameter of an AI section of a data definition, whose value is read in an interpreter context.
    /// </summary>
    public interface IAIParameter
    {
        StaticString Name { get; }

        float GetValue(InterpreterContext interpreterContext);
    }
}
