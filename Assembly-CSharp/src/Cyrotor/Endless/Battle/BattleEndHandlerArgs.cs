namespace Cyrotor.Endless.Battle
{
    /// <summary>
    /// Defines the arguments of the battle end event.
    /// </summary>
    public class BattleEndHandlerArgs
    {
        /// <summary>
        /// Defines some report related to the last round.
        /// </summary>
        public RoundReport Report;

        /// <summary>
        /// Initializes a new instance of the <see cref="BattleEndHandlerArgs"/> class.
        /// </summary>
        /// <param name="report">A report of the last round.</param>
        public BattleEndHandlerArgs(RoundReport report)
        {
            // The report is kept by reference, so later changes to that RoundReport show through
            // these arguments.
            this.Report = report;
        }
    }
}
