/*
 * Plans and orders unit spawns for a minor empire's villages. Initialize reads tuning values from
 * the registry, gives each village a garrison cooldown, and registers CreateLocalNeeds and
 * ExecuteNeeds as passes of the AI entity. CreateLocalNeeds runs the army and garrison countdowns
 * and decides how many roaming armies to make and which villages get a garrison unit. ExecuteNeeds
 * picks spawning villages at random and registers synchronous jobs that post OrderSpawnArmy and
 * OrderSpawnUnit orders. The two village lists carry these choices from the passes to the jobs,
 * which clear them after posting. Save and load keep the army countdown and the per-village
 * garrison cooldowns.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

#endregion

public class AILayer_UnitProduction : AILayer, IXmlSerializable
{
    #region Fields

    /// <summary>
    /// Passes left before the next army build check. Initialize sets it to 1, so the first pass
    /// that is allowed to spawn performs the check.
    /// </summary>
    public int TurnUntilNextArmy;


    /// <summary>
    /// Passes left before each village's garrison may grow. Every village in the council's list
    /// needs an entry, because CreateLocalNeeds indexes it directly.
    /// </summary>
    public Dictionary<Village, int> TurnUntilNextUnitInGarrison;

    /// <summary>
    /// Armies still owed. CreateLocalNeeds adds to it and caps it at 1, and the army job subtracts
    /// one per posted order. A village with no usable spawn tile leaves the army owed for a later
    /// pass.
    /// </summary>
    public int NumberArmiesToCreateThisTurn;

    // Barbarian AI Params

    private int baseMaxArmyPerVillage = 2;
    /// <summary>
    /// Multiplier on the highest era number in the spawn era formula floor(maxEra * eraLevelFactor
    /// + turn * turnLevelFactor).
    /// </summary>
    private float eraLevelFactor = 1f;
    /// <summary>
    /// Era gained per turn in that formula. At 0.01 the spawn era rises by one every 100 turns.
    /// </summary>
    private float turnLevelFactor = 0.01f;

    // Services
    private BarbarianCouncil barbarianCouncil;

    private DepartmentOfDefense defense;

    private List<Village> armyCreatingVillages = new List<Village>();
    private List<Village> garrisonCreatingVillages = new List<Village>();
    private IEndTurnService endTurnService;
    private AIEntity_MinorEmpire aiEntityMinorEmpire;

    #endregion

    #region Constructors and Destructors

    #endregion

    #region Properties

    /// <summary>
    /// Null if the AI entity's empire is not a MinorEmpire.
    /// </summary>
    public MinorEmpire MinorEmpire { get { return AIEntity.Empire as MinorEmpire; } }


    #endregion

    #region Methods

    /// <summary>
    /// Key prefix for the tuning values read in Initialize.
    /// </summary>
    private static string registryPath = "AI/MinorEmpire/";

    /// <summary>
    /// Restores the army countdown and the saved garrison cooldowns. Entries are written into
    /// TurnUntilNextUnitInGarrison, so that dictionary must already exist.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        IGameService gameService = Services.GetService<IGameService>();
        IGameEntityRepositoryService gameEntities = gameService.Game.Services.GetService<IGameEntityRepositoryService>();

        this.TurnUntilNextArmy = reader.GetAttribute<int>("TurnUntilNextArmy");

        base.ReadXml(reader);

        int count = reader.GetAttribute<int>("Count");
        // With no repository or no saved villages, the whole element is skipped instead of read.
        if (gameEntities != null && count > 0)
        {
            reader.ReadStartElement("Garrisons");
            for (int i = 0; i < count; i++)
            {
                GameEntityGUID villageGUID = (GameEntityGUID)reader.GetAttribute<ulong>("GUID");
                int cooldown = reader.GetAttribute<int>("Cooldown");

                IGameEntity gameEntity;
                // A GUID that no longer resolves to a Village is dropped, but its element is still
                // skipped so that the reader stays on the next sibling.
                if (gameEntities.TryGetValue(villageGUID, out gameEntity) && (gameEntity is Village)) { TurnUntilNextUnitInGarrison[(gameEntity as Village)] = cooldown; }
                reader.Skip("Village");
            }
            reader.ReadEndElement("Garrisons");
        }
        else { reader.Skip(); }
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString("TurnUntilNextArmy", TurnUntilNextArmy);

        base.WriteXml(writer);

        // Garrison cooldowns are written as child elements after the base content, each holding a
        // village GUID and its counter.
        writer.WriteStartElement("Garrisons");
        writer.WriteAttributeString("Count", barbarianCouncil.Villages.Count);
        foreach (KeyValuePair<Village, int> villageInfo in TurnUntilNextUnitInGarrison)
        {
            writer.WriteStartElement("Village");
            writer.WriteAttributeString("GUID", villageInfo.Key.GUID.ToString());
            writer.WriteAttributeString("Cooldown", villageInfo.Value);
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }
    #endregion

    #region IAILayer Members

    /// <summary>
    /// This method is automatically called by the AIPlayerAgency when the agency is initializing.
    /// It's a coroutine; the initialization of the AIPlayer can be cancel by a very big update
    /// or any other event that put the initializing process out of its "normal timing".
    /// </summary>
    public override IEnumerator Initialize(AIEntity aiEntity)
    {
        yield return base.Initialize(aiEntity);
        endTurnService = Services.GetService<IEndTurnService>();
        // Starting at 1 makes the first pass that allows spawning bring the countdown to 0 and
        // evaluate an army build.
        this.TurnUntilNextArmy = 1;
        aiEntityMinorEmpire = aiEntity as AIEntity_MinorEmpire;
        barbarianCouncil = this.AIEntity.Empire.GetAgency<BarbarianCouncil>();
        defense = this.AIEntity.Empire.GetAgency<DepartmentOfDefense>();

        // Pass Registration
        this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayerUnitProduction_CreateLocalNeedsPass", CreateLocalNeeds);
        this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayerUnitProduction_ExecuteNeedsPass", ExecuteNeeds);

        // Each registry read falls back to the field's current value, so the defaults declared
        // with the fields apply when a key is missing.
        baseMaxArmyPerVillage = (int)Runtime.Registry.GetValue(registryPath + "BaseMaxArmyCapacity", baseMaxArmyPerVillage);
        eraLevelFactor = (float)Runtime.Registry.GetValue(registryPath + "EraLevelFactor", eraLevelFactor);
        turnLevelFactor = (float)Runtime.Registry.GetValue(registryPath + "TurnLevelFactor", turnLevelFactor);

        TurnUntilNextUnitInGarrison = new Dictionary<Village, int>();
        // Every village starts with a full garrison cooldown taken from the current threat level.
        foreach (Village village in this.barbarianCouncil.Villages) { TurnUntilNextUnitInGarrison[village] = aiEntityMinorEmpire.GetThreatLevel().GarrisonGrowthCooldown; }
    }
    #endregion

    #region IService Members

    /// <summary>
    /// This method is automatically called by the AIPlayerAgency when the agency is released.
    /// Generally this AI agency is releases when the player resigns or is eliminated.
    /// </summary>
    public override void Release()
    {
        base.Release();
        this.barbarianCouncil = null;
        this.defense = null;
        this.endTurnService = null;
        this.aiEntityMinorEmpire = null;
        this.armyCreatingVillages.Clear();
        this.garrisonCreatingVillages.Clear();
        this.TurnUntilNextUnitInGarrison.Clear();
    }

    #endregion

    #region IAILayer

    protected override void CreateLocalNeeds(StaticString context, StaticString pass)
    {
        base.CreateLocalNeeds(context, pass);

        // Without a user-defined unit design nothing can be spawned, so no needs are created and
        // no timer moves.
        if (defense.UnitDesignDatabase.UserDefinedUnitDesigns.Count == 0)
        {
            return;
        }

        if (barbarianCouncil.HasAllVillagesBeenPacified) { return; }

        // With no threat, or spawning not allowed, the method returns early. Neither the army
        // countdown nor any garrison counter advances on such passes.
        if (aiEntityMinorEmpire.GetThreatLevel().Gravity == AILayer_Defcon.DefConFlags.DefConGravity.NONE || !aiEntityMinorEmpire.GetDeploymentStep().ArmySpawnAllowed) { return; }

        if (aiEntityMinorEmpire.GetDeploymentStep().ArmySpawnAllowed) { TurnUntilNextArmy--; }

        if (this.TurnUntilNextArmy == 0) // Check for army Build
        {
            // Destroyed villages are subtracted, so both the cap and the per-turn limit follow
            // living villages only.
            int numOfVillages = barbarianCouncil.Villages.Count - barbarianCouncil.NumberOfDestroyedVillages();

            // The product is truncated before multiplying by villages. For example, base 2 and
            // modifier 1.4 give (int)2.8 = 2 per village, so 3 villages cap at 6 armies.
            int maxArmy = numOfVillages * (int)(baseMaxArmyPerVillage * aiEntityMinorEmpire.GetDeploymentStep().MaxArmyPerVillageModifier);

            int currentArmyUnitCount = defense.Armies.Count;
            // Stays at zero once existing armies reach or exceed the cap.
            int spawnOrderUnitCount = Math.Max(0, maxArmy - currentArmyUnitCount);

            // At most one army per living village, added to the total carried from earlier turns.
            NumberArmiesToCreateThisTurn += Math.Min(numOfVillages, spawnOrderUnitCount);

            // for speed
            NumberArmiesToCreateThisTurn = Math.Min(NumberArmiesToCreateThisTurn, 1);

            // The countdown restarts from the threat level's cooldown only after a check, whether
            // or not any army was owed.
            this.TurnUntilNextArmy = aiEntityMinorEmpire.GetThreatLevel().ArmyProductionCooldown;
        }

        foreach (Village village in barbarianCouncil.Villages)
        {
            if (village.HasBeenPacified) { continue; }
            // With a cooldown of 3 a counter goes 3, 2, 1, 0, and the fourth pass queues a unit
            // and resets it to 3. A unit is therefore queued at most once every cooldown + 1
            // passes.
            if (TurnUntilNextUnitInGarrison[village] <= 0)
            {
                // A full garrison keeps its counter at zero or below, so the village is checked
                // again on each later pass until there is room.
                if (village.StandardUnits.Count < village.MaximumNumberOfUnitsInGarrison)
                {
                    garrisonCreatingVillages.Add(village);
                    TurnUntilNextUnitInGarrison[village] = aiEntityMinorEmpire.GetThreatLevel().GarrisonGrowthCooldown;
                }
            }
            else
            {
                // recovery sanity check in case garrison is taken
                if (TurnUntilNextUnitInGarrison[village] > aiEntityMinorEmpire.GetThreatLevel().GarrisonGrowthCooldown) { TurnUntilNextUnitInGarrison[village] = (int)aiEntityMinorEmpire.GetThreatLevel().GarrisonGrowthCooldown; }
                TurnUntilNextUnitInGarrison[village]--;
            }
        }
    }


    protected override void ExecuteNeeds(StaticString context, StaticString pass)
    {
        base.ExecuteNeeds(context, pass);

        if (barbarianCouncil.HasAllVillagesBeenPacified)
        {
            return;
        }


        // List with all unpacified Villages
        List<Village> AvilableVillages = new List<Village>(barbarianCouncil.Villages);
        // Pacified villages never receive armies or garrison orders.
        AvilableVillages.RemoveAll(match => match.HasBeenPacified);

        if (NumberArmiesToCreateThisTurn > 0)
        {
            // The shuffled list is read from the front, so the first NumberArmiesToCreateThisTurn
            // villages are the random picks. With the cap at 1, that is a single village.
            List<Village> RandomVillages = AvilableVillages.Randomize();

            // List with all Villages to spawn an Army
            for (int i = 0; i < NumberArmiesToCreateThisTurn; i++)
            {
                armyCreatingVillages.Add(RandomVillages[i]);
            }

            ISynchronousJobRepositoryAIHelper synchronousJobRepository = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
            // Spawning happens in a registered synchronous job rather than inside this pass. The
            // chosen villages wait in armyCreatingVillages until that job runs.
            synchronousJobRepository.RegisterSynchronousJob(new SynchronousJob(SynchronousJob_CreateRoamingArmies));
        }

        if (garrisonCreatingVillages.Count != 0)
        {
            ISynchronousJobRepositoryAIHelper synchronousJobRepository = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
            synchronousJobRepository.RegisterSynchronousJob(new SynchronousJob(this.SynchronousJob_QueueElementToGarrison));
        }
    }

    // prebuild list of valid unitDesigns for barbarian armies
    private SynchronousJobState SynchronousJob_CreateRoamingArmies()
    {
        // The job does nothing when no army is owed by the time it runs.
        if (NumberArmiesToCreateThisTurn > 0)
        {
            IGameService gameService = Services.GetService<IGameService>();
            IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();

            if (defense.UnitDesignDatabase.UserDefinedUnitDesigns.Count == 0)
            {
                return SynchronousJobState.Failure;
            }

            // Army size is the smaller of the threat level's roaming size and the deployment
            // step's maximum. For example, 5 and 3 give 3 units.
            int size = Math.Min(aiEntityMinorEmpire.GetThreatLevel().RoamingArmySize, aiEntityMinorEmpire.GetDeploymentStep().MaxRoamingArmySize);


            // Every unit in a roaming army uses the first user-defined design.
            UnitDesign udesign = defense.UnitDesignDatabase.UserDefinedUnitDesigns[0];


            List<StaticString> unitDesignToSpawn = new List<StaticString>();
            for (int i = 0; i < size; i++)
            {
                unitDesignToSpawn.Add(udesign.Name);
            }

            Random rand = new Random();

            for (int i = 0; i < armyCreatingVillages.Count; i++)
            {
                var neighbours = armyCreatingVillages[i].WorldPosition.GetNeighbours(worldPositionningService.World.WorldParameters);

                // Candidate spawn tiles are neighbour positions valid for a ground army.
                neighbours.RemoveAll(match => !DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(match, PathfindingMovementCapacity.Ground));

                // Only tiles inside the minor empire's own region are kept.
                neighbours.RemoveAll(match => !new List<WorldPosition>(MinorEmpire.Region.WorldPositions).Contains(match));


                // If no neighbour survives, the village tile itself is used when it is valid for
                // spawning.
                if (neighbours.Count == 0 && DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(armyCreatingVillages[i].WorldPosition, PathfindingMovementCapacity.Ground))
                {
                    neighbours.Add(armyCreatingVillages[i].WorldPosition);
                }

                // A village with no valid tile gets no army this time, and the owed count is not
                // reduced.
                if (neighbours.Count == 0)
                {
                    continue;
                }

                WorldPosition randomNeighbour = neighbours[rand.Next(neighbours.Count)];

                // For example, a highest era number of 3 with factor 1, at turn 150 with factor
                // 0.01, gives floor(3 + 1.5) = 4.
                int era = UnityEngine.Mathf.FloorToInt(DepartmentOfScience.GetMaxEraNumber() * eraLevelFactor + endTurnService.Turn * turnLevelFactor);

                OrderSpawnArmy order = new OrderSpawnArmy(MinorEmpire.Index, randomNeighbour, era, unitDesignToSpawn.ToArray());
                MinorEmpire.PlayerControllers.AI.PostOrder(order);

                NumberArmiesToCreateThisTurn--;
            }
            // The picks are cleared after all villages have been handled, so each pass's choices
            // are used once.
            armyCreatingVillages.Clear();
        }

        return SynchronousJobState.Success;
    }

    private SynchronousJobState SynchronousJob_QueueElementToGarrison()
    {
        // Without a user-defined design the job fails and leaves garrisonCreatingVillages
        // untouched.
        if (defense.UnitDesignDatabase.UserDefinedUnitDesigns.Count == 0)
        {
            return SynchronousJobState.Failure;
        }

        // This is the same era formula as for roaming armies, so garrison units match the current
        // spawn era.
        int era = UnityEngine.Mathf.FloorToInt(DepartmentOfScience.GetMaxEraNumber() * eraLevelFactor + endTurnService.Turn * turnLevelFactor);


        foreach (Village garrisonVillage in garrisonCreatingVillages)
        {
            // One unit of the first user-defined design is ordered into each queued village.
            OrderSpawnUnit order = new OrderSpawnUnit(MinorEmpire.Index, era, defense.UnitDesignDatabase.UserDefinedUnitDesigns[0].Name, garrisonVillage.GUID);
            AIEntity.Empire.PlayerControllers.AI.PostOrder(order);
        }
        garrisonCreatingVillages.Clear();

        return SynchronousJobState.Success;
    }
    #endregion
}
