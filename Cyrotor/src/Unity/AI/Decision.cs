namespace Cyrotor.Unity.AI
{
    /// <summary>
    /// A candidate that a <see cref="DecisionMaker{T}"/> scored.
    /// </summary>
    public class Decision
    {
        public Decision(object element, float score)
        {
            this.Element = element;
            this.Score = score;
        }

        public object Element { get; private set; }

        public float Score { get; private set; }
    }
}
