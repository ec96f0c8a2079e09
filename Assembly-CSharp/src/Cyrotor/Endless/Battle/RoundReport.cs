namespace Cyrotor.Endless.Battle
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;


    /// <summary>
    /// Defines a report for a battle round.
    /// </summary>
    /// <remarks>
    /// Some context for the level of information is required to pack and unpack instances of this class.
    /// Ideally this context should be passed in packer and unpacker function.
    /// </remarks>
    public class RoundReport
    {
        #region Private attributes

        /// <summary>
        /// Defines the list of report for each <see cref="Contender"/>.
        /// </summary>
        private readonly List<RoundContenderReport> roundContenderReports = new List<RoundContenderReport>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RoundReport"/> class.
        /// </summary>
        public RoundReport()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the index of the phase were the round is executed.
        /// </summary>
        public int PhaseIndex { get; set; }

        /// <summary>
        /// Gets or sets the index of the round.
        /// </summary>
        public int RoundIndex { get; set; }

        /// <summary>
        /// Gets a collection of <see cref="RoundContenderReport"/>.
        /// </summary>
        public ReadOnlyCollection<RoundContenderReport> RoundContenderReports
        {
            // This is a read-only view of the live list, so later additions show through it, but
            // callers cannot change the list.
            get { return this.roundContenderReports.AsReadOnly(); }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds a new unit to the round report.
        /// </summary>
        /// <param name="unit">The unit to report.</param>
        public void AddUnitReport(BattleSimulationUnit unit)
        {
            // Contender reports are created lazily, one per ContenderGUID, in the order their
            // contenders are first reported. A null unit throws NullReferenceException here rather
            // than ArgumentNullException.
            RoundContenderReport report = this.roundContenderReports.Find(report_ => report_.ContenderGUID == unit.BattleSimulationArmy.ContenderGUID);

            if (report == null)
            {
                report = new RoundContenderReport(unit.BattleSimulationArmy.ContenderGUID);
                this.roundContenderReports.Add(report);
            }

            report.AddUnitReport(unit);
        }

        /// <summary>
        /// Reports that an instruction has been resolved by a battle state.
        /// </summary>
        /// <param name="unit">The unit that emitted the instruction.</param>
        /// <param name="reportInstruction">The reported instruction.</param>
        /// <param name="state">The dispatching battle state.</param>
        /// <exception cref="System.ArgumentNullException">If the unit is null.</exception>
        public void ReportInstruction(BattleSimulationUnit unit, IUnitReportInstruction reportInstruction, IBattleUnitState state)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            // This uses the same find-or-create rule as AddUnitReport, so no contender ever ends
            // up with two entries.
            RoundContenderReport contenderReport = this.roundContenderReports.Find(report_ => report_.ContenderGUID == unit.BattleSimulationArmy.ContenderGUID);

            if (contenderReport == null)
            {
                contenderReport = new RoundContenderReport(unit.BattleSimulationArmy.ContenderGUID);
                roundContenderReports.Add(contenderReport);
            }

            contenderReport.ReportInstruction(reportInstruction, unit, state);
        }

        /// <summary>
        /// Reports that an instruction has been resolved.
        /// </summary>
        /// <param name="unit">The unit that emitted the instruction.</param>
        /// <param name="reportInstruction">The reported instruction.</param>
        /// <param name="postRound">A value indicating if the report is to be made at the end of the round.</param>
        /// <exception cref="System.ArgumentNullException">If the unit is null.</exception>
        public virtual void ReportInstruction(BattleSimulationUnit unit, IUnitReportInstruction reportInstruction, bool postRound = false)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            RoundContenderReport contenderReport = this.roundContenderReports.Find(report_ => report_.ContenderGUID == unit.BattleSimulationArmy.ContenderGUID);

            if (contenderReport == null)
            {
                contenderReport = new RoundContenderReport(unit.BattleSimulationArmy.ContenderGUID);
                roundContenderReports.Add(contenderReport);
            }

            contenderReport.ReportInstruction(reportInstruction, unit, postRound);
        }

        /// <summary>
        /// Reports that an instruction has been resolved.
        /// </summary>
        /// <param name="contenderGUID">The guid of the contender that emitted the instruction.</param>
        /// <param name="reportInstruction">The reported instruction.</param>
        public void ReportInstruction(GameEntityGUID contenderGUID, IContenderReportInstruction reportInstruction)
        {
            // This overload takes a bare GUID with no null check. GameEntityGUID.Zero would create
            // its own entry like any other GUID.
            RoundContenderReport contenderReport = this.roundContenderReports.Find(report_ => report_.ContenderGUID == contenderGUID);

            if (contenderReport == null)
            {
                contenderReport = new RoundContenderReport(contenderGUID);
                roundContenderReports.Add(contenderReport);
            }

            contenderReport.ReportInstruction(reportInstruction);
        }

        /// <summary>
        /// Gets a string that represents the current round report.
        /// </summary>
        public override string ToString()
        {
            // For example, phase 2, round 5 gives a header of "RoundReport: 2.5" followed by each
            // contender report in list order.
            string value = $"RoundReport: {PhaseIndex}.{RoundIndex}\n";
            foreach (RoundContenderReport contenderReport in this.roundContenderReports)
            {
                value += contenderReport;
            }

            return value;
        }

        /// <summary>
        /// Packs this instance in the specified binary stream.
        /// </summary>
        /// <param name="writer">The binary writer.</param>
        /// <exception cref="System.ArgumentNullException">If the writer is null.</exception>
        public void Pack(BinaryWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.Write(this.PhaseIndex);
            writer.Write(this.RoundIndex);

            // The count comes first so Unpack knows how many contender blocks to read. The order
            // matches the list order.
            writer.Write(this.roundContenderReports.Count);
            for (int i = 0; i < this.roundContenderReports.Count; i++)
            {
                this.roundContenderReports[i].Pack(writer);
            }
        }

        /// <summary>
        /// Unpacks the data in the specified binary stream to initialize this instance.
        /// </summary>
        /// <param name="reader">The binary reader.</param>
        /// <exception cref="System.ArgumentNullException">If the reader is null.</exception>
        public void Unpack(BinaryReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            this.PhaseIndex = reader.ReadInt32();
            this.RoundIndex = reader.ReadInt32();

            // Reports are appended to any already in the list, so Unpack should be called on a
            // fresh instance to avoid duplicate contenders. A negative count reads nothing.
            int length = reader.ReadInt32();
            for (int i = 0; i < length; i++)
            {
                // The Zero GUID is a placeholder; the contender's own Unpack is expected to read
                // its real GUID.
                RoundContenderReport contenderReport = new RoundContenderReport(GameEntityGUID.Zero);

                contenderReport.Unpack(reader);

                this.roundContenderReports.Add(contenderReport);
            }
        }

        #endregion
    }
}
