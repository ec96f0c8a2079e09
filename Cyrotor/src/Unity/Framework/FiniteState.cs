namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// A state of a FiniteStateMachine: Begin when the machine enters it, Run on each update while it
    /// is current, End when the machine leaves it (abort when the machine is stopped).
    /// </summary>
    public class FiniteState
    {
        public virtual void Begin(params object[] parameters)
        {
        }

        public virtual void Run()
        {
        }

        public virtual void End(bool abort)
        {
        }
    }
}
