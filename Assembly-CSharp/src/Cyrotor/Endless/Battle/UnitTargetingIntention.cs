namespace Cyrotor.Endless.Battle
{
    using System;
    using System.IO;


    /// <summary>
    /// Defines the targeting information for a single unit.
    /// </summary>
    public class UnitTargetingIntention
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitTargetingIntention"/> class.
        /// </summary>
        /// <param name="unitGUID">The unit guid.</param>
        /// <param name="targetPosition">The position of the unit targeted.</param>
        public UnitTargetingIntention(GameEntityGUID unitGUID, WorldPosition targetPosition)
        {
            this.UnitGUID = unitGUID;
            this.TargetPosition = targetPosition;
            // Targeting a position: TargetUnitGUID is left at its default and is not written by
            // Pack.
            this.TargetingOnUnit = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitTargetingIntention"/> class.
        /// </summary>
        /// <param name="unitGUID">The unit guid.</param>
        /// <param name="targetUnitGUID">The targeted guid of the unit.</param>
        /// <param name="targetPosition">The position of the unit targeted.</param>
        public UnitTargetingIntention(GameEntityGUID unitGUID, GameEntityGUID targetUnitGUID, WorldPosition targetPosition)
        {
            this.UnitGUID = unitGUID;
            this.TargetUnitGUID = targetUnitGUID;
            this.TargetPosition = targetPosition;
            // Targeting a unit: the target's GUID and its position are both kept, and both are
            // serialized.
            this.TargetingOnUnit = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitTargetingIntention"/> class.
        /// </summary>
        public UnitTargetingIntention()
        {
            // This is the empty instance that Unpack fills. TargetingOnUnit stays false until
            // Unpack sets it.
            this.UnitGUID = GameEntityGUID.Zero;
            this.TargetUnitGUID = GameEntityGUID.Zero;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the guid of the unit.
        /// </summary>
        public GameEntityGUID UnitGUID { get; private set; }

        /// <summary>
        /// Gets the world position of the unit targeted.
        /// </summary>
        public WorldPosition TargetPosition { get; private set; }

        /// <summary>
        /// Gets the target guid of the unit.
        /// </summary>
        public GameEntityGUID TargetUnitGUID { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the unit targeting a unit defined by the <see cref="TargetUnitGUID"/> or a position defined by <see cref="TargetPosition"/>.
        /// </summary>
        public bool TargetingOnUnit { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Packs the specified target selection in a <see cref="BinaryWriter"/>
        /// </summary>
        /// <param name="writer">The binary writer.</param>
        /// <exception cref="System.ArgumentNullException">If the specified <see cref="BinaryWriter"/> is null.</exception>
        public void Pack(BinaryWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.Write(this.UnitGUID);
            // The flag decides whether the target GUID follows, so Unpack must read the flag
            // before deciding to read the GUID.
            writer.Write(this.TargetingOnUnit);

            if (this.TargetingOnUnit)
            {
                writer.Write(this.TargetUnitGUID);
            }

            // The position is always written, even when a unit is targeted, so every record ends
            // with row and column.
            writer.Write(this.TargetPosition.Row);
            writer.Write(this.TargetPosition.Column);
        }

        /// <summary>
        /// Gets a string that describing where the unit target.
        /// </summary>
        public override string ToString()
        {
            if (this.TargetingOnUnit)
            {
                return string.Format("Targeted unit : {0} at {1}", this.TargetUnitGUID, this.TargetPosition);
            }

            return string.Format("Targeted position : {0}", this.TargetPosition);
        }

        /// <summary>
        /// Unpacks the specified <see cref="BinaryReader"/> in target selection.
        /// </summary>
        /// <param name="reader">The binary reader.</param>
        /// <exception cref="System.ArgumentNullException">If the specified <see cref="BinaryReader"/> is null.</exception>
        public void Unpack(BinaryReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            UnitGUID = reader.ReadUInt64();
            TargetingOnUnit = reader.ReadBoolean();

            // When the flag is false, TargetUnitGUID keeps whatever value it had before; a fresh
            // instance leaves it at Zero.
            if (TargetingOnUnit)
            {
                TargetUnitGUID = reader.ReadUInt64();
            }

            short row = reader.ReadInt16();
            short column = reader.ReadInt16();

            TargetPosition = new WorldPosition(row, column);
        }

        #endregion
    }
}
