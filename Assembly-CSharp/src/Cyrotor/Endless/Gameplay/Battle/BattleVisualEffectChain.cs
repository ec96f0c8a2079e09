/*
 * Plays a named visual effect as a chain hopping across battle positions. The constructor finds
 * the instigating unit in its encounter, gathers the units its active battle effects of that name
 * target, and orders their positions into a path where each step lies within a set distance of the
 * previous one. Update must then be called repeatedly: each time more than propagationDelay
 * seconds have passed it takes the next position off the path and notifies an effect there.
 * IsFinished turns true once the path is empty.
 */
namespace Cyrotor.Endless.Gameplay.Battle
{
    using Cyrotor;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using System.Linq;

    public class BattleVisualEffectChain
    {
        protected List<WorldPosition> positions;

        protected float propagationDelay;
        protected float lastFxPlayedTime;
        protected string visualFxName;

        protected WorldBattleUnit worldBattleUnit;
        protected IGlobalPositionningService positionService;

        protected WorldPosition lastPosition;

        public BattleVisualEffectChain(string visualFxName, string effectNameString, int propagationDistance, float propagationDelay, WorldBattleUnit worldBattleUnit, WorldParameters worldParameters, IGlobalPositionningService positionService)
		{
            StaticString effectName = new StaticString(effectNameString);
            this.propagationDelay = propagationDelay;
            this.worldBattleUnit = worldBattleUnit;
            this.visualFxName = visualFxName;
            this.positionService = positionService;

            positions = new List<WorldPosition>();
            
            List<EncounterUnit> targetEncounterUnits = new List<EncounterUnit>();
            EncounterUnit instigatorEncounterUnit = null;
            // Stops at the first contender holding the instigator's GUID; the result is used
            // without a null check, so the instigator must be one of the encounter's units.
            for (int i = 0; i < worldBattleUnit.WorldEncounter.Encounter.Contenders.Count && instigatorEncounterUnit == null; i++)
			{
                instigatorEncounterUnit = worldBattleUnit.WorldEncounter.Encounter.Contenders[i].EncounterUnits.FirstOrDefault(encounterUnit => ( encounterUnit.Unit.GUID == this.worldBattleUnit.Unit.GUID));
			}

            // Targets come from the instigator's active effects with a matching name; units in any
            // contender match by GUID.
            List<GameEntityGUID> targetsGUID = instigatorEncounterUnit.ActiveBattleEffects.ToList().FindAll(battleEffect => (battleEffect.BattleEffectName == effectName)).Select(battleEffect => battleEffect.TargetGUID).ToList();
            for (int i = 0; i < worldBattleUnit.WorldEncounter.Encounter.Contenders.Count; i++)
            {
                targetEncounterUnits.AddRange(worldBattleUnit.WorldEncounter.Encounter.Contenders[i].EncounterUnits.FindAll(encounterUnit => targetsGUID.Contains(encounterUnit.Unit.GUID)));
			}

            // With no targets the path stays empty, so IsFinished is true and Update does nothing.
            if (targetEncounterUnits.Count == 0)
			{
                return;
			}

            WorldPosition currentPosition =this.worldBattleUnit.WorldPosition;
            
            List<WorldPosition> availablePositions = new List<WorldPosition>();
            // The instigator's own position is listed first, so it is the first candidate checked.
            availablePositions.Add(currentPosition);
            availablePositions.AddRange(targetEncounterUnits.Select(targetEncounterUnit => targetEncounterUnit.WorldPosition));

            // Greedy walk: each pass takes the first remaining candidate in list order, not the
            // nearest, within propagationDistance of the last one chosen, using column wrap when
            // the world is cyclic. It ends when none is in range; candidates left over are never
            // visited.
            bool removed = true;
            while (removed)
            {
                removed = false;
                for (int i = 0; i < availablePositions.Count; i++)
				{
                    WorldPosition candidatePosition = availablePositions[i];
                    if (WorldPosition.GetDistance(currentPosition, candidatePosition, worldParameters.IsCyclicWorld, worldParameters.Columns) <= propagationDistance)
                    {
                        positions.Add(candidatePosition);
                        availablePositions.RemoveAt(i);
                        currentPosition = candidatePosition;
                        removed = true;
                        break;
                    }
				}
            }

            lastFxPlayedTime = Time.time;
            lastPosition = WorldPosition.Invalid;
        }

        public bool IsFinished
		{
			get { return this.positions == null || this.positions.Count == 0 ; }
		}

		public void Update()
		{
            if (positions.Count == 0)
			{
                return;
			}

            // At most one position is consumed per call, so the chain advances no faster than one
            // step per frame, even with a short delay.
            if (Time.time - lastFxPlayedTime > propagationDelay)
            {
                UnityEngine.Vector3 globalDirection = UnityEngine.Vector3.up;
                WorldPosition nextPosition = positions[0];
                bool usePreviousPosition = false;
                // The direction points from this position to the next on the path; otherwise it
                // stays up.
                if (positions.Count > 1)
                {
                    globalDirection = positionService.Get3DPosition(positions[1]) - positionService.Get3DPosition(nextPosition);
                }
                else if (lastPosition != WorldPosition.Invalid)
                {
                    usePreviousPosition = true;
                }

                if (!usePreviousPosition)
                {
                    globalDirection = globalDirection.normalized;
                    worldBattleUnit.AlterationController.NotifyEvent(Alteration.Events.AlterationDefaultFx, visualFxName, nextPosition, globalDirection);
                }

                positions.RemoveAt(0);
                lastPosition = nextPosition;

                lastFxPlayedTime = Time.time;
            }
		}
    }
}
