namespace Cyrotor.Endless.Battle
{

    /// <summary>
    /// Defines the arguments of the update round event.
    /// </summary>
    public class BattleRoundUpdateEventArgs
    {
        /// <summary>
        /// Defines the phase.
        /// </summary>
        public BattlePhase Currentbattlephase;

        /// <summary>
        /// Defines some report related to the last round.
        /// </summary>
        public RoundReport Report;

        /// <summary>
        /// Initializes a new instance of the <see cref="BattleRoundUpdateEventArgs"/> class.
        /// </summary>
        /// <param name="currentbattlephase">The phase.</param>
        /// <param name="report">A report of the last round.</param>
        public BattleRoundUpdateEventArgs(BattlePhase currentbattlephase, RoundReport report)
        {
            // Both values are stored by reference, exactly as given; null is not checked.
            this.Currentbattlephase = currentbattlephase;
            this.Report = report;
        }
    }
}
