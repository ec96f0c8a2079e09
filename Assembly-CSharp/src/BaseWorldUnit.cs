/*
 * Spawns a group of pawn objects for one simulation unit, lays them out in formation slots around
 * the unit's tile, and turns tile paths into waypoints for each pawn. Ignite must run first. It
 * resolves the services, creates and ignites the pawns, creates a barycenter dummy and subscribes
 * to the unit's retrofit event, and Release undoes each of these steps. The shared state is
 * WorldPosition, WorldFormation and CurrentPath. WorldPosition is the origin for every waypoint
 * offset, WorldFormation supplies the slot offsets, and CurrentPath lets a new move order splice
 * in the part of the previous path that is not yet walked.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Math;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using IServiceProvider = Cyrotor.Unity.Framework.IServiceProvider;

/// <summary>
/// Generic over the pawn component type; T is fetched from, or added to, each spawned pawn object.
/// </summary>
public class BaseWorldUnit<T> : AlterableBehavior where T : WorldPawn
{
  #region structures

  /// <summary>
  /// Which side of its facing a formation slot lies on, as computed by GetPawnPosition; values are
  /// -1, 0 and 1.
  /// </summary>
  protected enum PawnPosition
  {
    Left = -1, Center = 0, Right = 1,
  }

  #endregion

  #region properties

  /// <summary>
  /// Passed to the animator constraint's Ignite; subclasses override it to return false.
  /// </summary>
  public virtual bool CanDeactivateAnimatorConstraint { get { return true; } }

  /// <summary>
  /// Sibling object under this unit's parent that follows the average world position of the live
  /// pawns, with its forward smoothed toward the direction of travel.
  /// </summary>
  public GameObject PawnBarycenterDummy { get; private set; }

  public Unit Unit { get; set; }

  public WorldFormation WorldFormation { get; set; }

  public WorldOrientation WorldOrientation { get; set; }

  /// <summary>
  /// Sized to the formation slot count. An entry stays null where instantiation failed. The array
  /// index is the spawn order, while FormationIndex can change in Reoriente.
  /// </summary>
  public T[] WorldPawns { get; set; }

  /// <summary>
  /// Tile the unit stands on; OffsetRelative measures every waypoint from it.
  /// </summary>
  public WorldPosition WorldPosition { get; set; }

  #endregion

  public virtual IEnumerator Ignite(Unit unit, IServiceProvider serviceProvider)
  {
    this.Unit = unit;
    // Must be set before IgnitePawns, which builds the formation and pawn rotations from this
    // orientation.
    if (this.WorldOrientation == WorldOrientation.Undefined)
    {
      this.WorldOrientation = WorldOrientation.East;
    }

    // Positioning and pathfinding come from the game's own service container; global positioning
    // and entity mapping come from the provider passed in.
    IGameService gameService = Services.GetService<IGameService>();
    this.WorldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
    this.PathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
    this.GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
    this.WorldEntityMappingService = serviceProvider.GetService<IWorldEntityMappingService>();

    // The pawns must exist before the barycenter can be averaged, and IgnitePawns needs
    // WorldEntityMappingService from above.
    yield return this.IgnitePawns(serviceProvider);

    this.PawnBarycenterDummy = new GameObject();
    this.PawnBarycenterDummy.name = "pawnBarycenterDummy";
    // Parented to this unit's parent, not to this unit, so the dummy is positioned directly in
    // world space by UpdatePawnBarycenter.
    this.PawnBarycenterDummy.transform.parent = this.transform.parent;
    this.PawnBarycenterDummy.transform.position = this.transform.position;
    this.PawnBarycenterDummy.transform.forward = this.transform.forward;

    // The dummy is assigned first because UpdatePawnBarycenter returns early while it is null, as
    // it does for Update calls made before Ignite reaches this point.
    this.UpdatePawnBarycenter();

    WorldUnitAnimatorConstraint animatorConstraint = this.GetComponent<WorldUnitAnimatorConstraint>();
    if (animatorConstraint != null)
    {
      yield return animatorConstraint.Ignite(this.CanDeactivateAnimatorConstraint);
    }

    // Expects a WorldUnitInterfaceConstraint on the same GameObject, with no null check; it
    // receives the owning empire and the dummy's transform.
    this.worldUnitInterfaceContraint = this.GetComponent<WorldUnitInterfaceConstraint>();
    this.worldUnitInterfaceContraint.Empire = this.Unit.Garrison.Empire;
    this.worldUnitInterfaceContraint.WorldPawnBarycenterDummy = this.PawnBarycenterDummy.transform;

    // Release removes this handler by constructing a delegate to the same method, which compares
    // equal to this one.
    unit.UnitRetrofited += new EventHandler(this.Unit_UnitRetrofited);
    yield return base.Ignite();
  }

  public void OnCusorTargetStateChange(CursorTarget cursorTarget)
  {
    // Ignores cursor changes until IgnitePawns has filled WorldPawns, and after Release has
    // cleared it.
    if (this.WorldPawns == null)
    {
      return;
    }

    WorldUnitInterfaceConstraint worldUnitInterfaceConstraint = this.worldUnitInterfaceContraint;

    if (worldUnitInterfaceConstraint != null)
    {
      worldUnitInterfaceConstraint.OnCusorTargetStateChange(cursorTarget);
    }
  }

  public virtual void OnWorldPositionChange(WorldPosition worldPosition)
  {
    WorldPosition worldPositionBefore = this.WorldPosition;
    this.WorldPosition = worldPosition;
    // An unchanged tile keeps the current orientation. Otherwise the heading from the old tile to
    // the new one becomes the orientation, and the formation is rotated to match. Pawns are not
    // moved here.
    if (worldPositionBefore != this.WorldPosition)
    {
      this.WorldOrientation = this.WorldPositionningService.GetOrientation(worldPositionBefore, this.WorldPosition);
      this.WorldFormation = this.WorldFormation.Rotate(this.WorldOrientation);
    }
  }

  public virtual void OnWorldPositionChange(WorldPosition worldPosition, Vector3 difference)
  {
    this.OnWorldPositionChange(worldPosition);
    // Runs after the position update, so the barycenter recomputed inside TranslatePawns sees the
    // moved pawns.
    this.TranslatePawns(difference);
  }

  public void TranslatePawns(Vector3 difference)
  {
    if (this.WorldPawns != null)
    {
      for (int i = 0; i < this.WorldPawns.Length; i++)
      {
        // Null slots from failed instantiation are skipped; dead pawns are still moved.
        if (this.WorldPawns[i] != null)
        {
          this.WorldPawns[i].Translate(difference);
        }
      }

      this.UpdatePawnBarycenter();
    }
  }

  public override void Release()
  {
    if (this.WorldPawns != null)
    {
      // Each pawn is released and its slot nulled before the array is dropped, so
      // OnCusorTargetStateChange and UpdatePawnBarycenter see no pawns afterwards.
      for (int i = 0; i < this.WorldPawns.Length; i++)
      {
        if (this.WorldPawns[i] != null)
        {
          this.WorldPawns[i].Release();
          this.WorldPawns[i] = null;
        }
      }

      this.WorldPawns = null;
    }

    if (this.PawnBarycenterDummy != null)
    {
      UnityEngine.Object.Destroy(this.PawnBarycenterDummy);
      this.PawnBarycenterDummy = null;
    }

    if (this.Unit != null)
    {
      // Unit is nulled only after unsubscribing, because removing the handler needs the unit
      // reference.
      this.Unit.UnitRetrofited -= new EventHandler(this.Unit_UnitRetrofited);
      this.Unit = null;
    }

    this.WorldPositionningService = null;
    this.PathfindingService = null;
    this.GlobalPositionningService = null;
    this.WorldEntityMappingService = null;

    // Base release runs last, after this class has cleared its own pawns, dummy, event and
    // services.
    base.Release();
  }

  /// <summary>
  /// Reassigns FormationIndex so that pawns nearest the target point take slots in index order,
  /// then adopts the given formation. It expects WorldPawns to be non-null.
  /// </summary>
  public void Reoriente(WorldFormation formation, Vector2 direction)
  {
    // liste des WorldPawns
    List<WorldPawn> pawns = new List<WorldPawn>(this.WorldPawns);

    // liste des formations, abandon du formation index existant dans les WorldPawns
    List<WorldFormationPosition> formationPlaces = new List<WorldFormationPosition>(formation.WorldFormationPositions);

    // Target point two units along the movement direction in the local XZ plane. For example,
    // direction (1,0) gives (2,0,0).
    Vector3 targetLocalPosition = new Vector3((direction.x), 0, (direction.y)) * 2;

    // trie des places de formation par leurs positions locales (rapport à cible)
    formationPlaces.Sort(
      delegate (WorldFormationPosition left, WorldFormationPosition right)
      {
        return Vector3.SqrMagnitude(left - targetLocalPosition).CompareTo(Vector3.SqrMagnitude(right - targetLocalPosition));
      }
    );

    // retrait des pawns morts
    pawns.RemoveAll(match => match == null || !match.IsAlive);

    // trie des WorldPawns par leur positions locales (rapport à cible)
    pawns.Sort(
      delegate (WorldPawn left, WorldPawn right)
      {
        // Orders the live pawns by squared distance from their current local position to the
        // target, nearest first.
        return Vector3.SqrMagnitude(left.transform.localPosition - targetLocalPosition).CompareTo(Vector3.SqrMagnitude(right.transform.localPosition - targetLocalPosition));
      }
    );

    // trouve la distance maximum entre deux ensemble de places dans la formation
    float maxPlaceDistance = 0f;
    // Scans every ordered pair of slots, including each slot with itself at zero, to find the
    // largest squared distance. For example, slots at (0,0,0) and (2,0,0) give 4.
    for (int i = 0; i < formation.WorldFormationPositions.Length; i++)
    {
      for (int j = 0; j < formation.WorldFormationPositions.Length; j++)
      {
        float distance = Vector3.SqrMagnitude((Vector3)formation.WorldFormationPositions[i] - formation.WorldFormationPositions[j]);
        if (distance > maxPlaceDistance)
        {
          maxPlaceDistance = distance;
        }
      }
    }

    // réaffecte les pawns vers le plus proche
    WorldPawn swapWorldPawn = null;
    // Slots are visited by index, and pawns[0] is always the nearest pawn not yet placed.
    for (int currentWorldFormationPositionIndex = 0; currentWorldFormationPositionIndex < formation.WorldFormationPositions.Length; currentWorldFormationPositionIndex++)
    {
      swapWorldPawn = null;
      if (pawns.Count > 0)
      {
        // le pawn à l'index correspond-il déjà à sa place ?
        swapWorldPawn = this.WorldPawns.FirstOrDefault(match => match != null && match != pawns[0] && match.IsAlive && match.FormationIndex == currentWorldFormationPositionIndex);
        // Another live pawn already holds this slot, so it is a candidate to trade slots with
        // pawns[0].
        if (swapWorldPawn != null)
        {
          // on fait pas l'échange s'ils sont du même côté dans la formation
          float swapWorldPawnToPlaceDistance = Vector3.SqrMagnitude(formation.WorldFormationPositions[swapWorldPawn.FormationIndex] - targetLocalPosition);
          // Uses the slot pawns[0] currently holds, so its FormationIndex must be a valid index
          // into this formation.
          float pawnToPlaceDistance = Vector3.SqrMagnitude(formation.WorldFormationPositions[pawns[0].FormationIndex] - targetLocalPosition);
          // With maxPlaceDistance 4 and slots at squared distances 1 and 3 from the target, the
          // difference of 2 is below 4. In that case the current holder keeps the slot, and
          // pawns[0] stays first in the queue for the next slot.
          if (Math.Abs(swapWorldPawnToPlaceDistance - pawnToPlaceDistance) < maxPlaceDistance)
          {
            continue;
          }

          // The holder takes over the old slot of pawns[0], so no two pawns end up sharing an
          // index.
          swapWorldPawn.FormationIndex = pawns[0].FormationIndex;
        }

        pawns[0].FormationIndex = currentWorldFormationPositionIndex;
        // The placed pawn leaves the queue, so the next nearest pawn competes for the next slot.
        pawns.RemoveAt(0);
      }
      else
      {
        // Once every live pawn is placed, the remaining slots keep whatever pawns they already
        // had.
        break;
      }
    }

    // Assigned after the loop; StartPawnTracking reads this field again for its per-segment
    // rotations.
    this.WorldFormation = formation;
  }

  /// <summary>
  /// Sends each non-null pawn, alive or not, straight from its current local position to its slot
  /// in the formation rotated to the given orientation on the final tile. Each move has zero delay.
  /// </summary>
  public void StopPawnTracking(WorldPosition finalPosition, double estimatedTimeOfArrival, WorldOrientation orientation)
  {
    List<Vector3> path = new List<Vector3>();

    for (int i = 0; i < this.WorldPawns.Length; i++)
    {
      T worldPawn = this.WorldPawns[i];
      if (worldPawn == null)
      {
        continue;
      }

      path.Clear();
      int formationIndex = this.WorldPawns[i].FormationIndex;
      path.Add(worldPawn.transform.localPosition);

      WorldFormation worldFormation = this.WorldFormation.Rotate(orientation);
      WorldFormationPosition worldFormationPosition = worldFormation.WorldFormationPositions[formationIndex];

      // A slot offset plus the final tile's offset from WorldPosition gives a point relative to
      // the unit's current tile.
      path.Add(worldFormationPosition + this.OffsetRelative(finalPosition));
      worldPawn.Track(path.ToArray(), estimatedTimeOfArrival, 0f, orientation);
    }

    // Cleared so that the next StartPawnTracking call builds a fresh path instead of splicing.
    this.CurrentPath = null;
  }

  public void StartPawnTracking(WorldPosition[] path, double estimatedTimeOfArrival, bool reorientationNeeded, WorldOrientation finalOrientation = WorldOrientation.Undefined, PathfindingFlags flags = PathfindingFlags.None, bool catchUpOldPath = true)
  {
    // A path needs at least two tiles to define a heading, so shorter paths leave the pawns as
    // they are.
    if (path == null || path.Length < 2)
    {
      return;
    }

    // Ajuste le parcours pour éviter les à-coups moches
    // appelé dans le cas ou nous commandons un second déplacement avant d'être arrivé à destination
    bool fromLocation = true;
    if (this.CurrentPath != null && catchUpOldPath)
    {
      // Falls back to the unit tile when no live pawn exists. Otherwise it takes the tile under
      // the first live pawn, which can still lag behind on the old path.
      WorldPosition oldStartPosition = this.WorldPosition;
      for (int i = 0; i < this.WorldPawns.Length; i++)
      {
        T worldPawn = this.WorldPawns[i];
        if (worldPawn == null || !worldPawn.IsAlive)
        {
          continue;
        }
        oldStartPosition = GlobalPositionningService.GetWorldPosition(worldPawn.PositionCurrent);
        break;
      }

      // Example: CurrentPath is A,B,C,D, WorldPosition is C, the lead pawn is still on A, and the
      // new path starts at C. The result is A,B followed by the whole new path. Tiles are kept
      // from the lagging pawn's tile up to, but not including, the first tile equal to
      // WorldPosition.
      if (path[0] != oldStartPosition)
      {
        // A spliced path suppresses the staggered start delay computed further down.
        fromLocation = false;
        List<WorldPosition> newPath = new List<WorldPosition>();
        bool toAdd = false;
        for (int i = 0; i < this.CurrentPath.Length; i++)
        {
          if (this.CurrentPath[i] == this.WorldPosition)
          {
            break;
          }

          if (this.CurrentPath[i] == oldStartPosition)
          {
            toAdd = true;
          }

          if (toAdd)
          {
            newPath.Add(this.CurrentPath[i]);
          }
        }

        newPath.AddRange(path);
        path = newPath.ToArray();
      }
    }

    this.CurrentPath = path;
    List<Vector3> worldUnitPath = new List<Vector3>();
    // The first segment's heading and direction drive Reoriente. They rotate the formation into
    // the orientation of the first move.
    WorldPosition currentPosition = WorldPosition.GetValidPosition(path[0], this.WorldPositionningService.World.WorldParameters);
    WorldPosition nextPosition = WorldPosition.GetValidPosition(path[1], this.WorldPositionningService.World.WorldParameters);
    WorldOrientation currentOrientation = this.WorldPositionningService.GetOrientation(currentPosition, nextPosition);
    WorldFormation currentFormation = this.WorldFormation.Rotate(currentOrientation);
    Vector2 direction = this.WorldPositionningService.GetDirection(currentPosition, nextPosition);

    if (reorientationNeeded)
    {
      this.Reoriente(currentFormation, direction);
    }

    for (int i = 0; i < this.WorldPawns.Length; i++)
    {
      T worldPawn = this.WorldPawns[i];
      if (worldPawn == null || !worldPawn.IsAlive)
      {
        continue;
      }

      if (path.Length <= 1)
      {
        worldPawn.Track(new Vector3[0], Game.Time, 0, WorldOrientation.Undefined);
        continue;
      }

      worldUnitPath.Clear();
      int formationIndex = this.WorldPawns[i].FormationIndex;

      // Every pawn's waypoint list starts at its current local position.
      worldUnitPath.Add(worldPawn.transform.localPosition);
      // One pass per tile segment j to j+1, adding waypoints measured from WorldPosition.
      for (int j = 0; j < path.Length - 1; j++)
      {
        currentPosition = WorldPosition.GetValidPosition(path[j], this.WorldPositionningService.World.WorldParameters);
        nextPosition = WorldPosition.GetValidPosition(path[j + 1], this.WorldPositionningService.World.WorldParameters);
        currentOrientation = this.WorldPositionningService.GetOrientation(currentPosition, nextPosition);
        currentFormation = this.WorldFormation.Rotate(currentOrientation);

        // on ajoute un point pour que les troupes aillent droit vers la sortie de la zone du to_move
        // qui est le point médian entre les deux cases + un offset de direction pour pas qu'elle colle à la case
        PawnPosition pp = this.GetPawnPosition(currentOrientation, currentFormation.WorldFormationPositions[formationIndex]);
        // Set when a flanking pawn's side neighbour tile cannot be entered from either the current
        // or the next tile. That pawn then gets an extra waypoint at the exit edge of the current
        // tile.
        bool withTurn = false;

        if (pp == PawnPosition.Left)
        {
          // For a left-side pawn, the neighbour checked is one step rotated by +1 from the
          // heading; right-side pawns use -1.
          WorldPosition neighbour = this.WorldPositionningService.GetNeighbourTile(currentPosition, currentOrientation.Rotate(1), 1);
          if (neighbour.IsValid)
          {
            if (!this.PathfindingService.IsTransitionPassable(currentPosition, neighbour, this.Unit, flags) || !this.PathfindingService.IsTransitionPassable(nextPosition, neighbour, this.Unit, flags))
            {
              withTurn = true;
            }
          }
        }
        else if (pp == PawnPosition.Right)
        {
          WorldPosition neighbour = this.WorldPositionningService.GetNeighbourTile(currentPosition, currentOrientation.Rotate(-1), 1);
          if (neighbour.IsValid)
          {
            if (!this.PathfindingService.IsTransitionPassable(currentPosition, neighbour, this.Unit, flags) || !this.PathfindingService.IsTransitionPassable(nextPosition, neighbour, this.Unit, flags))
            {
              withTurn = true;
            }
          }
        }

        // Every segment except the last adds its arrival point here; the last segment is handled
        // in the else branch.
        if (j < path.Length - 2)
        {
          // Ajout du raccourci
          if (withTurn)
          {
            worldUnitPath.Add(this.GetExitWaypoint(currentOrientation, currentFormation.WorldFormationPositions[formationIndex]) + this.OffsetRelative(currentPosition));
          }

          // détection d'une demi-tour
          WorldPosition forwardPosition = WorldPosition.GetValidPosition(path[j + 2], this.WorldPositionningService.World.WorldParameters);
          // Heading of the following segment, which decides between a straight arrival and a turn
          // on the next tile.
          WorldOrientation nextOrientation = this.WorldPositionningService.GetOrientation(nextPosition, forwardPosition);
          if (currentOrientation == nextOrientation)
          {
            worldUnitPath.Add(currentFormation.WorldFormationPositions[formationIndex] + this.OffsetRelative(nextPosition));
          }
          else
          {
            // Signed step count between the two headings. The loop then steps the orientation one
            // notch at a time, adding the pawn's slot on the next tile at each intermediate
            // heading so the pawn swings around.
            int orientationDifference = currentOrientation.LerpDirection(nextOrientation);

            // effectue le demi-tour
            while (currentOrientation != nextOrientation)
            {
              currentOrientation = currentOrientation.Lerp(nextOrientation);
              WorldFormation nextFormationForPath = this.WorldFormation.Rotate(currentOrientation);
              WorldFormationPosition newFormationPosition = nextFormationForPath.WorldFormationPositions[formationIndex];
              worldUnitPath.Add(newFormationPosition + this.OffsetRelative(nextPosition));
            }

            // en cas de demi-tour, on aura que 2 points
            if (Math.Abs(orientationDifference) == 2)
            {
              // Uses the formation's pre-turn orientation, because the loop above has already
              // advanced currentOrientation to the new heading.
              PawnPosition pawnPosition = this.GetPawnPosition(currentFormation.WorldOrientation, currentFormation.WorldFormationPositions[formationIndex]);

              // s'il ne doit pas tourner le cercle, on supprime le Way Point côté extérieur
              if ((pawnPosition == PawnPosition.Right && orientationDifference < 0) || (pawnPosition == PawnPosition.Left && orientationDifference > 0) || pawnPosition == PawnPosition.Center)
              {
                // Drops the last turn waypoint for centre pawns, for right pawns turning in the
                // negative direction, and for left pawns turning in the positive direction.
                worldUnitPath.RemoveAt(worldUnitPath.Count - 1);
              }
            }
          }
        }
        else
        {
          // dernière case du path
          if (withTurn)
          {
            worldUnitPath.Add(this.GetExitWaypoint(currentOrientation, currentFormation.WorldFormationPositions[formationIndex]) + this.OffsetRelative(currentPosition));
          }

          // An undefined final orientation keeps the last segment's heading. A defined one rotates
          // the final slot and becomes the orientation passed to Track.
          if (finalOrientation == WorldOrientation.Undefined)
          {
            worldUnitPath.Add(currentFormation.WorldFormationPositions[formationIndex] + this.OffsetRelative(nextPosition));
          }
          else
          {
            WorldFormation newFormation = this.WorldFormation.Rotate(finalOrientation);
            worldUnitPath.Add(newFormation.WorldFormationPositions[formationIndex] + this.OffsetRelative(nextPosition));
            currentOrientation = finalOrientation;
          }
        }
      }

      if (worldUnitPath.Count > 0)
      {
        float delay = 0f;
        if (fromLocation && this.WorldPawns.Length > 1)
        {
          // The division is integer division. With 6 pawns, index 4 gives 8/6 = 1, so the delay is
          // 0.3 plus a random 0 to 0.4. Index 2 gives 4/6 = 0, so the delay is only the random
          // part.
          delay = 2 * formationIndex / this.WorldPawns.Length * 0.3f + UnityEngine.Random.Range(0f, 0.4f);
        }

        worldPawn.Track(worldUnitPath.ToArray(), estimatedTimeOfArrival, delay, currentOrientation);
      }
      else
      {
        worldPawn.Track(new Vector3[0], Game.Time, 0, currentOrientation);
      }
    }
  }

  /// <summary>
  /// Moves the dummy to the mean world position of live pawns and turns its forward 10% of the way
  /// toward that move. Because Update calls it every frame, the heading converges over several
  /// frames.
  /// </summary>
  public void UpdatePawnBarycenter()
  {
    if (this.transform.parent == null || this.WorldPawns == null || this.transform.parent == null)
    {
      return;
    }

    if (this.PawnBarycenterDummy == null)
    {
      return;
    }

    // Reapplied on each call so the dummy follows the unit if it is reparented.
    this.PawnBarycenterDummy.transform.parent = this.transform.parent;
    Vector3 barycenter = Vector3.zero;
    int count = 0;
    for (int i = 0; i < this.WorldPawns.Length; i++)
    {
      T worldPawn = this.WorldPawns[i];
      if (worldPawn != null && worldPawn.IsAlive)
      {
        barycenter += worldPawn.transform.position;
        count++;
      }
    }

    // With no live pawns, the dummy keeps its last position and forward.
    if (count > 0)
    {
      barycenter /= count;
      // Skips the turn when the dummy has not moved, so a zero vector is never normalized.
      if (Vector3.Distance(this.PawnBarycenterDummy.transform.position, barycenter) > 0)
      {
        Vector3 direction = (barycenter - this.PawnBarycenterDummy.transform.position).normalized;
        direction = Vector3.Lerp(this.PawnBarycenterDummy.transform.forward, direction, 0.1f);
        this.PawnBarycenterDummy.transform.forward = direction;
      }

      this.PawnBarycenterDummy.transform.position = barycenter;
    }
  }

  protected virtual void Update()
  {
    this.UpdatePawnBarycenter();
  }

  /// <summary>
  /// Returns a point half a hex width from the tile centre at 60 degrees per orientation step,
  /// shifted 15 degrees toward the pawn's side. For example, orientation 2 with a left pawn gives
  /// 135 degrees.
  /// </summary>
  protected Vector3 GetExitWaypoint(WorldOrientation formationOrientation, WorldFormationPosition pawnPosition)
  {
    float degreeOrientation = 60 * (int)formationOrientation;

    PawnPosition pp = this.GetPawnPosition(formationOrientation, pawnPosition);
    if (pp == PawnPosition.Left)
    {
      degreeOrientation += 15;
    }
    else if (pp == PawnPosition.Right)
    {
      degreeOrientation -= 15;
    }

    return (Vector3)new WorldFormationPosition(Hexagon.One.Width / 2, degreeOrientation, false);
  }

  /// <summary>
  /// Measures the slot's angle relative to the heading, wrapped to 0 to 360. From 30 to 150 is
  /// Left, from 210 to 330 is Right, and anything within 30 degrees of the front or back is Center.
  /// For example, orientation 1 (60 degrees) with a slot at 150 gives 90, which is Left.
  /// </summary>
  protected PawnPosition GetPawnPosition(WorldOrientation formationOrientation, WorldFormationPosition pawnPosition)
  {
    float worldOrientationInDegrees = 60 * (int)formationOrientation;

    float pawnAngle = pawnPosition.AngleInDegrees;

    worldOrientationInDegrees = this.Modulo(worldOrientationInDegrees);
    pawnAngle = this.Modulo(pawnAngle);

    pawnAngle -= worldOrientationInDegrees;
    pawnAngle = this.Modulo(pawnAngle);

    if (pawnAngle >= 30 && pawnAngle <= 150)
    {
      return PawnPosition.Left;
    }
    else if (pawnAngle <= 330 && pawnAngle >= 210)
    {
      return PawnPosition.Right;
    }
    else
    {
      return PawnPosition.Center;
    }
  }

  /// <summary>
  /// Reads the pawn count from the unit's NumberOfPawns property, rounded, and builds the formation
  /// for it. The first pawn comes from the entity mapping service and later pawns are clones of it.
  /// All pawns are then ignited one after another.
  /// </summary>
  protected virtual IEnumerator IgnitePawns(IServiceProvider serviceProvider)
  {
    int numberOfPawns = Mathf.RoundToInt(this.Unit.GetPropertyValue(SimulationProperties.NumberOfPawns));
    this.WorldFormation = WorldFormation.GetFormation(this.WorldOrientation, numberOfPawns, WorldFormation.WorldFormationType.Normal);
    this.WorldPawns = new T[this.WorldFormation.WorldFormationPositions.Length];

    InterpreterContext context = new InterpreterContext(this.Unit.SimulationObject);
    context.Register("BodyDefinitionName", this.Unit.UnitDesign.UnitBodyDefinitionReference.Name);

    GameObject pawnGameObject = null;
    GameObject pawnGameObjectModel = null;
    for (int index = 0; index < this.WorldFormation.WorldFormationPositions.Length; index++)
    {
      if (pawnGameObjectModel == null)
      {
        pawnGameObjectModel = this.WorldEntityMappingService.Instantiate(this.Unit, "WorldPawn", context);
        // A failed instantiation leaves this slot null, and the mapping service is retried for the
        // next slot.
        if (pawnGameObjectModel == null)
        {
          continue;
        }

        // The first instance is used directly as a pawn as well as being the template for later
        // clones.
        pawnGameObject = pawnGameObjectModel;
      }
      else
      {
        pawnGameObject = GameObject.Instantiate(pawnGameObjectModel) as GameObject;
      }

      pawnGameObject.transform.parent = this.transform;
      pawnGameObject.transform.localPosition = this.WorldFormation.WorldFormationPositions[index];
      pawnGameObject.transform.localRotation = this.WorldOrientation.ToQuaternion();
      T worldPawn = pawnGameObject.GetComponent<T>();
      if (worldPawn == null)
      {
        worldPawn = pawnGameObject.AddComponent<T>();
      }

      this.WorldPawns[index] = worldPawn;
    }

    for (int index = 0; index < this.WorldPawns.Length; index++)
    {
      WorldPawn worldPawn = this.WorldPawns[index];
      if (worldPawn != null)
      {
        yield return worldPawn.Ignite(this.Unit, index, false, serviceProvider);
        // FormationIndex starts equal to the array index and is only set after the pawn's Ignite
        // completes.
        worldPawn.FormationIndex = index;
      }
    }
  }

  /// <summary>
  /// Wraps an angle into [0, 360). For example, -30 becomes 330 and 725 becomes 5.
  /// </summary>
  protected float Modulo(float angle)
  {
    while (angle < 0)
    {
      angle += 360f;
    }

    angle = angle % 360f;
    return angle;
  }

  /// <summary>
  /// Horizontal (XZ) offset from the unit's current tile to the given tile, with height dropped.
  /// Adding it to a slot offset places the pawn on that tile.
  /// </summary>
  protected Vector3 OffsetRelative(WorldPosition worldPosition)
  {
    Vector3 currentPositionFrom3DPosition = this.GlobalPositionningService.Get3DPosition(this.WorldPosition);
    Vector3 nextPositionFrom3DPosition = this.GlobalPositionningService.Get3DPosition(worldPosition);
    return new Vector3(nextPositionFrom3DPosition.x - currentPositionFrom3DPosition.x, 0f, nextPositionFrom3DPosition.z - currentPositionFrom3DPosition.z);
  }

  protected virtual void OnEnable()
  {
    // Before Ignite, WorldPawns is null, so enabling only recentres the unit.
    this.transform.localPosition = Vector3.zero;
    if (this.WorldPawns != null)
    {
      for (int i = 0; i < this.WorldPawns.Length; i++)
      {
        if (this.WorldPawns[i] != null && this.WorldPawns[i].IsAlive)
        {
          // Live pawns snap to their slot and orientation, and their TargetPosition matches, so
          // they do not resume the previous move.
          this.WorldPawns[i].transform.localPosition = this.WorldFormation.WorldFormationPositions[this.WorldPawns[i].FormationIndex];
          this.WorldPawns[i].transform.localRotation = this.WorldOrientation.ToQuaternion();
          this.WorldPawns[i].TargetPosition = this.WorldFormation.WorldFormationPositions[this.WorldPawns[i].FormationIndex];
        }
      }
    }
  }

  private void Unit_UnitRetrofited(object sender, System.EventArgs e)
  {
    // Resets each pawn's body stance when the unit is retrofitted; it is subscribed in Ignite and
    // removed in Release.
    for (int index = 0; index < this.WorldPawns.Length; index++)
    {
      if (this.WorldPawns[index] != null)
      {
        this.WorldPawns[index].ResetBodyStance();
      }
    }
  }

  /// <summary>
  /// The four services are resolved in Ignite and nulled in Release, so the path and offset methods
  /// need Ignite to have run first.
  /// </summary>
  [Ancillary]
  protected IWorldPositionningService WorldPositionningService { get; set; }

  [Ancillary]
  protected IPathfindingService PathfindingService { get; set; }

  [Ancillary]
  protected IGlobalPositionningService GlobalPositionningService { get; set; }

  [Ancillary]
  protected IWorldEntityMappingService WorldEntityMappingService { get; set; }

  /// <summary>
  /// Cached in Ignite; OnCusorTargetStateChange forwards cursor changes to it.
  /// </summary>
  private WorldUnitInterfaceConstraint worldUnitInterfaceContraint;

  /// <summary>
  /// The last path given to StartPawnTracking, possibly spliced. StopPawnTracking clears it, and
  /// the next move order reads it to splice.
  /// </summary>
  public WorldPosition[] CurrentPath { get; protected set; }

}
