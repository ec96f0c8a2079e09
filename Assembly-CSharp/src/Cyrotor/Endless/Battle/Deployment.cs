/*
 * Keeps where each unit stands inside a deployment area, shifts units along the rows of that area,
 * and converts the whole state to and from a binary stream. Backward and Forward scan each row
 * cell by cell, find the UnitDeployment entry at each cell, and ask the pathfinding service,
 * limited to the deployment area, whether the unit may step one cell into a gap. A successful step
 * updates that entry's WorldPosition in place. Pack and Unpack use one shared field order and must
 * be changed together. The constructor and Unpack both fetch services from the running game.
 */
namespace Cyrotor.Endless.Battle
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Game;
    using UnityEngine;

    /// <summary>
    /// Handles a battle deployment
    /// </summary>
    public class Deployment
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Deployment"/> class.
        /// </summary>
        public Deployment()
        {
            // An IGameService with a running Game must be registered when this object is built;
            // the two services taken from it are used only by Backward and Forward.
            IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();

            this.pathFindingService = gameService.Game.Services.GetService<IPathfindingService>();
            this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the deployment area.
        /// </summary>
        public DeploymentArea DeploymentArea { get; set; }

        /// <summary>
        /// Gets or sets the walkable positions for a deployment session.
        /// </summary>
        public WorldArea WalkablePositions { get; set; }

        /// <summary>
        /// Gets or sets the unit deployment.
        /// </summary>
        public UnitDeployment[] UnitDeployment { get; set; }

        /// <summary>
        /// Gets or sets reinforcement points.
        /// </summary>
        public WorldPosition[] ReinforcementPoints { get; set; }

        /// <summary>
        /// Gets or sets the orientation every deployed unit faces; Undefined lets each unit face its own way.
        /// </summary>
        public WorldOrientation WorldOrientation { get; set; } = WorldOrientation.Undefined;

        #endregion

        #region Private fields

        private readonly IPathfindingService pathFindingService;
        private readonly IGameEntityRepositoryService gameEntityRepositoryService;

        #endregion

        #region Public methods

        /// <summary>
        /// Moves Backward all the Units in a deployment phase
        /// </summary>
        public void Backward()
        {
            // DeploymentArea and UnitDeployment must both be set before this call. Each row is
            // handled on its own.
            for (int row = this.DeploymentArea.MinRow; row <= this.DeploymentArea.MaxRow; row++)
            {
                // blockedMove is the shift given to the next unit found in this row. It becomes 1
                // after an empty cell and 0 after a unit that is unknown or cannot move. It
                // restarts at 0 for each row, so a gap never carries into the next row.
                int blockedMove = 0;

                // Columns run from -MaxColumn+1 up to 0, so a target cell has always been visited
                // already. With MaxColumn 3 and cells -2 empty, -1 unit A, 0 unit B: the empty
                // cell at -2 sets the shift to 1, A moves to -2, and the shift stays 1, so B moves
                // to -1.
                for (int column = -this.DeploymentArea.MaxColumn + 1; column <= 0; column++)
                {
                    WorldPosition oldposition = this.DeploymentArea.RelativePositionToWorldPosition(new WorldPosition(row, column));
                    // Linear search over all entries for each cell; only the first entry at that
                    // world position is used.
                    UnitDeployment match = this.UnitDeployment.FirstOrDefault(match_ => match_.WorldPosition.Equals(oldposition));
                    if (!(match == null))
                    {
                        Unit unit = gameEntityRepositoryService[match.UnitGUID] as Unit;
                        // The GUID does not resolve to a Unit, so that unit stays put. The shift
                        // drops to 0, so the next unit targets its own cell.
                        if (unit == null)
                        {
                            blockedMove = 0;
                        }
                        else
                        {
                            // When blockedMove is 0 the target is the unit's current cell, so
                            // pathfinding is asked for a move of zero length.
                            WorldPosition newposition = this.DeploymentArea.RelativePositionToWorldPosition(new WorldPosition(row, column - blockedMove));
                            // The context confines the search to the deployment area, and the
                            // flags ignore armies, cities, borders, encounter areas, fog, zone of
                            // control and points of interest.
                            PathfindingResult pathfindingResult = pathFindingService.FindPath(
                                    unit,
                                    match.WorldPosition,
                                    newposition,
                                    PathfindingManager.RequestMode.Default,
                                    new PathfindingWorldContext(this.DeploymentArea, null), // this pathfind service is limited to deployment zone
                                    PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreClosedBorders | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnorePOI,
                                    null);
                            // A null result means no path. The unit keeps its cell, and the shift
                            // stops until the next empty cell.
                            if (pathfindingResult == null)
                            {
                                blockedMove = 0;
                            }
                            else
                            {
                                match.WorldPosition = newposition;
                            }
                        }
                    }
                    else
                    {
                        // An empty cell lets the next unit in this row shift one cell toward it.
                        blockedMove = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Moves Forward all the Units in a deployment phase
        /// </summary>
        public void Forward()
        {
            for (int row = this.DeploymentArea.MinRow; row <= this.DeploymentArea.MaxRow; row++)
            {
                int blockedMove = 0;

                // Scans the same columns as Backward in reverse order, from 0 down to
                // -MaxColumn+1. Units move to column + blockedMove, toward column 0.
                for (int column = 0; column > -this.DeploymentArea.MaxColumn; column--)
                {
                    WorldPosition oldposition = this.DeploymentArea.RelativePositionToWorldPosition(new WorldPosition(row, column));
                    UnitDeployment match = this.UnitDeployment.FirstOrDefault(match_ => match_.WorldPosition.Equals(oldposition));
                    if (!(match == null))
                    {
                        Unit unit = gameEntityRepositoryService[match.UnitGUID] as Unit;
                        if (unit == null)
                        {
                            blockedMove = 0;
                        }
                        else
                        {
                            // With cells 0 empty and -1 holding unit A, the shift is 1 when A is
                            // reached, so A moves to column 0.
                            WorldPosition newposition = this.DeploymentArea.RelativePositionToWorldPosition(new WorldPosition(row, column + blockedMove));
                            PathfindingResult pathfindingResult = pathFindingService.FindPath(
                                    unit,
                                    match.WorldPosition,
                                    newposition,
                                    PathfindingManager.RequestMode.Default,
                                    new PathfindingWorldContext(this.DeploymentArea, null), // this pathfind service is limited to deployment zone
                                    PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreClosedBorders | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnorePOI,
                                    null);
                            if (pathfindingResult == null)
                            {
                                blockedMove = 0;
                            }
                            else
                            {
                                match.WorldPosition = newposition;
                            }
                        }
                    }
                    else
                    {
                        blockedMove = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Packs the specified deployment area into the <see cref="BinaryWriter"/>.
        /// </summary>
        /// <param name="writer">Specify the writer.</param>
        public void Pack(BinaryWriter writer)
        {
            bool isNull = this.DeploymentArea == null;

            // Presence flag: true means the area data follows. Unpack negates it back into isNull.
            writer.Write(!isNull);

            if (isNull == false)
            {
                writer.Write(this.DeploymentArea.Center.Row);
                writer.Write(this.DeploymentArea.Center.Column);
                // Center and Forward come first because Unpack needs them to construct a
                // DeploymentArea before that area reads its own data.
                writer.Write((int)this.DeploymentArea.Forward);
                this.DeploymentArea.Pack(writer);
            }

            // A null array is written as count 0, so Unpack returns an empty array, not null.
            // WorldOrientation and WalkablePositions are never written.
            writer.Write(this.UnitDeployment != null ? this.UnitDeployment.Length : 0);
            if (this.UnitDeployment != null)
            {
                for (int i = 0; i < this.UnitDeployment.Length; i++)
                {
                    // Unpack reads this value back with ReadUInt64, then reads Row and Column with
                    // ReadInt16, so the written types must match those sizes.
                    writer.Write(this.UnitDeployment[i].UnitGUID);
                    writer.Write(this.UnitDeployment[i].WorldPosition.Row);
                    writer.Write(this.UnitDeployment[i].WorldPosition.Column);
                }
            }

            // Reinforcement points use the same count-then-entries layout as the unit list,
            // without GUIDs.
            writer.Write(ReinforcementPoints != null ? ReinforcementPoints.Length : 0);
            if (ReinforcementPoints != null)
            {
                for (int i = 0; i < ReinforcementPoints.Length; i++)
                {
                    writer.Write(ReinforcementPoints[i].Row);
                    writer.Write(ReinforcementPoints[i].Column);
                }
            }
        }

        /// <summary>
        /// Unpacks the specified <see cref="BinaryReader"/> into this deployment.
        /// </summary>
        /// <param name="reader">The binary reader.</param>
        public void Unpack(BinaryReader reader)
        {
            short row = 0;
            short column = 0;

            // Reads the presence flag written first by Pack.
            bool isNull = !reader.ReadBoolean();

            if (isNull == false)
            {
                row = reader.ReadInt16();
                column = reader.ReadInt16();
                WorldPosition worldPosition = new WorldPosition(row, column);
                WorldOrientation forward = (WorldOrientation)reader.ReadInt32();

                // World parameters come from the running game, not from the stream, so unpacking
                // needs a loaded world.
                IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
                IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
                WorldParameters worldParameters = worldPositionningService.World.WorldParameters;

                // The area is built from the center and forward values, then reads its remaining
                // data in the order DeploymentArea.Pack wrote it.
                this.DeploymentArea = new DeploymentArea(worldPosition, forward, worldParameters);
                this.DeploymentArea.Unpack(reader);
            }
            else
            {
                // A missing area replaces any area this instance held before.
                this.DeploymentArea = null;
            }

            // The count is checked before looping; a negative count stops unpacking with an
            // exception.
            int length = ReadLength(reader);
            List<UnitDeployment> unitDeployments = new List<UnitDeployment>();

            for (int i = 0; i < length; i++)
            {
                GameEntityGUID unitGUID = reader.ReadUInt64();
                row = reader.ReadInt16();
                column = reader.ReadInt16();

                unitDeployments.Add(new UnitDeployment(unitGUID, new WorldPosition(row, column)));
            }

            // Replaces the previous entries entirely instead of merging them.
            this.UnitDeployment = unitDeployments.ToArray();

            length = ReadLength(reader);
            List<WorldPosition> reinforcementPoints = new List<WorldPosition>();

            for (int i = 0; i < length; i++)
            {
                row = reader.ReadInt16();
                column = reader.ReadInt16();
                reinforcementPoints.Add(new WorldPosition(row, column));
            }

            ReinforcementPoints = reinforcementPoints.ToArray();
        }

        /// <summary>
        /// Reads one 32-bit element count and throws InvalidDataException if it is negative. A
        /// count of zero is valid and gives an empty array.
        /// </summary>
        private static int ReadLength(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            if (length < 0)
            {
                throw new InvalidDataException("Invalid element count in deployment data.");
            }

            return length;
        }

        #endregion
    }
}
