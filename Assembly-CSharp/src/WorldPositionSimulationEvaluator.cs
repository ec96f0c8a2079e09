/*
 * Estimates resource yields per tile for the active player's empire, and keeps change counters
 * that tell callers when earlier estimates may be out of date. EvaluateWorldPositions looks up
 * each tile's region in the region grid map. It then reads five district properties, either from a
 * district the city already has on that tile or from a reusable district proxy. That proxy is
 * parented to the owning city, or to a city proxy that hangs under the empire. Event handlers on
 * the empire, its cities, heroes, boosters, plans and technologies advance the per-region,
 * per-empire and overall EvaluationTime counters. BindServices must run first, and OnWorldLoaded
 * must run before any evaluation or region query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;

public class WorldPositionSimulationEvaluator : GameAncillary, IService, IWorldPositionSimulationEvaluatorService
{
    /// <summary>
    /// Advanced by every tracked change, whether empire-wide or regional.
    /// </summary>
    private EvaluationTime overallLastTimeUpdate;
    /// <summary>
    /// Advanced by empire-wide changes: descriptors, boosters, empire plans, technologies, or a
    /// switch of active empire.
    /// </summary>
    private EvaluationTime empireLastTimeUpdate;
    /// <summary>
    /// One counter per world region, indexed by region index; allocated in OnWorldLoaded.
    /// </summary>
    private EvaluationTime[] regionLastTimeUpdate;
    /// <summary>
    /// The order here fixes the layout of the resourceValues output: five consecutive floats per
    /// evaluated position.
    /// </summary>
    private StaticString[] resourceNames;
    /// <summary>
    /// Grid holding the region index of each tile.
    /// </summary>
    private GridMap<short> regionIndexMap;
    private World world;
    /// <summary>
    /// Generic city object carrying the ClassCity descriptor; attached under the active empire so a
    /// district evaluated in an unowned region still receives city and empire modifiers.
    /// </summary>
    private SimulationObject cityProxy;
    /// <summary>
    /// Single reusable district object moved between parents during evaluation.
    /// </summary>
    private SimulationObject districtProxy;
    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    private Empire currentActiveEmpire;
    private DepartmentOfTheInterior interior;
    private DepartmentOfPlanificationAndDevelopment planification;
    private DepartmentOfScience science;
    private IWorldPositionningService worldPositionningService;
    
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        this.overallLastTimeUpdate = new EvaluationTime();
        this.empireLastTimeUpdate = new EvaluationTime();
        // Index 0 is food and index 4 is city points; EvaluateWorldPositions writes values in this
        // same order.
        this.resourceNames = new StaticString[5]{SimulationProperties.DistrictFood, SimulationProperties.DistrictIndustry, SimulationProperties.DistrictDust, SimulationProperties.DistrictScience, SimulationProperties.DistrictCityPoint};
        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        // The city proxy gets the ClassCity descriptor so it behaves like a city for simulation
        // purposes.
        SimulationDescriptor classCityDescriptor = simulationDescriptorDatabase.GetValue((StaticString) "ClassCity");
        this.cityProxy = new SimulationObject((StaticString) "WorldPositionSimulationEvaluator.CityProxy");
        this.cityProxy.ModifierForward = ModifierForwardType.TargetAndChildren;
        this.cityProxy.AddDescriptor(classCityDescriptor);
        this.districtProxy = new SimulationObject((StaticString) "WorldPositionSimulationEvaluator.DistrictProxy");
        this.districtProxy.ModifierForward = ModifierForwardType.TargetAndChildren;
        // Each yield waits until the service is available before the next step runs.
        yield return this.BindService<IPlayerControllerRepositoryService>(serviceContainer, (Action<IPlayerControllerRepositoryService>) (service => this.playerControllerRepositoryService = service));
        yield return this.BindService<IWorldPositionningService>(serviceContainer, (Action<IWorldPositionningService>) (service => this.worldPositionningService = service));
        // Registered only after both dependencies are bound.
        serviceContainer.AddService<IWorldPositionSimulationEvaluatorService>((IWorldPositionSimulationEvaluatorService) this);
        // Subscribes first, then adopts any controller that is already active, so no change of
        // empire between these steps is missed.
        this.playerControllerRepositoryService.ActivePlayerControllerChange += new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepositoryService_ActivePlayerControllerChange);
        if (this.playerControllerRepositoryService.ActivePlayerController != null)
        {
            this.OnActiveEmpireChange(this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
        }
    }
    
    /// <summary>
    /// resourceValues must hold at least worldPositionCountAsked * 5 floats, and position i fills
    /// indices i*5 to i*5+4. A position that is not land, or that the active empire cannot exploit,
    /// gets zeros.
    /// </summary>
    public void EvaluateWorldPositions(
        WorldPosition[] worldPositions,
        int worldPositionCountAsked,
        float[] resourceValues)
    {
        // Caches the last region so the city or proxy setup below runs only when the region
        // changes; consecutive tiles of one region reuse it.
        short lastRegionIndex = -1;
        short regionIndex = -1;
        bool isOwnedRegion = false;
        bool isLandRegion = true;
        Region region = (Region) null;
        SimulationObject simulationObject = (SimulationObject) null;
        // Stays 0 when there is no active empire, and is passed as the empire mask to
        // IsExploitable.
        int exploitationMask = 0;
        if (this.currentActiveEmpire != null)
        {
            exploitationMask = this.currentActiveEmpire.Bits;
        }
        for (int positionIndex = 0; positionIndex < worldPositionCountAsked; ++positionIndex)
        {
            simulationObject = null;
            // Reads the map with the raw position; unlike GetRegionIndex, there is no
            // GetValidPosition normalisation here.
            regionIndex = WorldPositionExtension.GetValue<short>(this.regionIndexMap, worldPositions[positionIndex]);
            if (regionIndex != lastRegionIndex)
            {
                lastRegionIndex = regionIndex;
                region = this.world.Regions[regionIndex];
                // A region counts as owned only when its city belongs to the active empire; enemy
                // and neutral cities take the proxy path.
                isOwnedRegion = region != null && region.City != null && region.City.Empire == this.currentActiveEmpire;
                isLandRegion = !region.IsOcean && !region.IsWasteland;
                if (isOwnedRegion)
                {
                    // Moves the district proxy under the real city so its values reflect that
                    // city's improvements and hero; the city is refreshed only when the parent
                    // actually changes.
                    if (this.districtProxy.Parent != region.City.SimulationObject)
                    {
                        region.City.SimulationObject.AddChild(this.districtProxy);
                        region.City.Refresh(true);
                    }
                }
                else
                {
                    // For an unowned region the proxy goes under the city proxy, which is
                    // refreshed on every region change.
                    if (this.districtProxy.Parent != this.cityProxy)
                    {
                        this.cityProxy.AddChild(this.districtProxy);
                    }
                    this.cityProxy.Refresh(false);
                }
            }
            // Ocean and wasteland regions, and tiles that fail the exploitation test, leave
            // simulationObject null and fall through to zero output.
            if (isLandRegion && this.worldPositionningService.IsExploitable(worldPositions[positionIndex], exploitationMask))
            {
                if (isOwnedRegion)
                {
                    // In an owned region, an existing district on this exact tile is read directly
                    // instead of being simulated.
                    for (int districtIndex = 0; districtIndex < region.City.Districts.Count; ++districtIndex)
                    {
                        if (region.City.Districts[districtIndex].WorldPosition == worldPositions[positionIndex])
                        {
                            SimulationObjectWrapper district = region.City.Districts[districtIndex];
                            simulationObject = district.SimulationObject;
                            break;
                        }
                    }
                }
                if (simulationObject == null)
                {
                    // The proxy is cleared and given the descriptors of an Exploitation district
                    // at this tile, so leftovers from the previous tile do not carry over.
                    this.districtProxy.RemoveAllDescriptors();
                    DepartmentOfTheInterior.ApplyDistrictProxyDescriptors(this.currentActiveEmpire, this.districtProxy, worldPositions[positionIndex], DistrictType.Exploitation);
                    simulationObject = this.districtProxy;
                }
            }
            if (simulationObject != null)
            {
                simulationObject.Refresh(false);
                // Example: positionIndex 3 gives offset 15, so values go to indices 15 to 19.
                int offset = positionIndex * this.resourceNames.Length;
                for (int resourceIndex = 0; resourceIndex < this.resourceNames.Length; ++resourceIndex)
                {
                    resourceValues[offset + resourceIndex] = simulationObject.GetPropertyValue(this.resourceNames[resourceIndex]);
                }
            }
            else
            {
                // Same layout as above, filled with zeros.
                int offset = positionIndex * this.resourceNames.Length;
                for (int resourceIndex = 0; resourceIndex < this.resourceNames.Length; ++resourceIndex)
                {
                    resourceValues[offset + resourceIndex] = 0.0f;
                }
            }
        }
        // Detaches the proxy after the loop so it does not stay inside a real city's hierarchy
        // between calls.
        if (this.districtProxy.Parent == null)
            return;
        this.districtProxy.Parent.RemoveChild(this.districtProxy);
    }
    
    /// <summary>
    /// Callers compare this against a time they stored earlier to detect empire-wide changes.
    /// </summary>
    public EvaluationTime GetLastEmpireUpdateTime()
    {
        return this.empireLastTimeUpdate;
    }
    
    public EvaluationTime GetOverallUpdateTime()
    {
        return this.overallLastTimeUpdate;
    }
    
    /// <summary>
    /// lastUpdateTimes must be at least as long as regionIndexes, and each index must be a valid
    /// region index.
    /// </summary>
    public void GetLastRegionUpdateTime(short[] regionIndexes, EvaluationTime[] lastUpdateTimes)
    {
        for (int index = 0; index < regionIndexes.Length; ++index)
            lastUpdateTimes[index] = this.regionLastTimeUpdate[regionIndexes[index]];
    }
    
    /// <summary>
    /// Returns true at the first region whose stored time differs from the current counter, and
    /// false when none differ or the array is empty.
    /// </summary>
    public bool GetIfSomethingChangedOnRegion(short[] regionIndexes, EvaluationTime[] lastUpdateTimes)
    {
        for (int index = 0; index < regionIndexes.Length; ++index)
        {
            if (!lastUpdateTimes[index].Equals(this.regionLastTimeUpdate[regionIndexes[index]]))
                return true;
        }
        return false;
    }
    
    public StaticString[] GetWorldPositionResourceNames()
    {
        return this.resourceNames;
    }
    
    /// <summary>
    /// Sizes one counter per region of the loaded world and caches the region grid; the cast yields
    /// null if the atlas map is not a GridMap&lt;short&gt;.
    /// </summary>
    public override IEnumerator OnWorldLoaded(World world)
    {
        yield return base.OnWorldLoaded(world);
        this.world = world;
        this.regionLastTimeUpdate = new EvaluationTime[world.Regions.Length];
        for (int index = 0; index < this.regionLastTimeUpdate.Length; ++index)
            this.regionLastTimeUpdate[index] = new EvaluationTime();
        this.regionIndexMap = world.Atlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;
    }
    
    /// <summary>
    /// Clearing the active empire first unsubscribes from every empire, city and hero event and
    /// detaches the city proxy, while the department references are still set and before the
    /// proxies are disposed.
    /// </summary>
    protected override void Releasing()
    {
        base.Releasing();
        this.OnActiveEmpireChange((Empire) null);
        if (this.playerControllerRepositoryService != null)
        {
            this.playerControllerRepositoryService.ActivePlayerControllerChange -= new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepositoryService_ActivePlayerControllerChange);
            this.playerControllerRepositoryService = null;
        }
        if (this.districtProxy != null)
        {
            this.districtProxy.Dispose();
            this.districtProxy = (SimulationObject) null;
        }
        if (this.cityProxy != null)
        {
            this.cityProxy.Dispose();
            this.cityProxy = (SimulationObject) null;
        }
        this.world = (World) null;
        this.worldPositionningService = (IWorldPositionningService) null;
    }
    
    /// <summary>
    /// Marks the city's region as changed, then moves the hero event subscriptions from the
    /// departing hero to the arriving one.
    /// </summary>
    private void City_HeroChange(object sender, HeroChangeEventArgs e)
    {
        this.IncreaseRegion(sender as City);
        if (e.LastHero != null)
        {
            e.LastHero.DescriptorCollectionChanged -= new CollectionChangeEventHandler(this.Hero_DescriptorCollectionChanged);
            e.LastHero.UnitSkillChange -= new EventHandler<UnitSkillChangeEventArgs>(this.Hero_UnitSkillChange);
        }
        if (e.NewHero == null)
            return;
        e.NewHero.DescriptorCollectionChanged += new CollectionChangeEventHandler(this.Hero_DescriptorCollectionChanged);
        e.NewHero.UnitSkillChange += new EventHandler<UnitSkillChangeEventArgs>(this.Hero_UnitSkillChange);
    }
    
    /// <summary>
    /// Shared handler for improvement, district and descriptor changes of a city.
    /// </summary>
    private void City_SomethingCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        this.IncreaseRegion(sender as City);
    }
    
    /// <summary>
    /// Empire descriptor changes can affect every region, so only the empire and overall counters
    /// advance.
    /// </summary>
    private void Empire_DescriptorCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        this.empireLastTimeUpdate.Increase();
        this.overallLastTimeUpdate.Increase();
    }
    
    /// <summary>
    /// Normalises the position with the world parameters first, and returns -1 when the result is
    /// still invalid.
    /// </summary>
    private short GetRegionIndex(WorldPosition position)
    {
        position = WorldPosition.GetValidPosition(position, this.world.WorldParameters);
        if (!position.IsValid)
        {
            return -1;
        }
        return WorldPositionExtension.GetValue<short>(this.regionIndexMap, position);
    }
    
    /// <summary>
    /// Only heroes garrisoned in a city matter; any other garrison casts to null and IncreaseRegion
    /// ignores it.
    /// </summary>
    private void Hero_DescriptorCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        Unit unit = sender as Unit;
        if (unit == null)
            return;
        this.IncreaseRegion(unit.Garrison as City);
    }
    
    private void Hero_UnitSkillChange(object sender, UnitSkillChangeEventArgs e)
    {
        Unit unit = sender as Unit;
        if (unit == null)
            return;
        this.IncreaseRegion(unit.Garrison as City);
    }
    
    /// <summary>
    /// Null city or city without a region is ignored; otherwise both the region's counter and the
    /// overall counter advance.
    /// </summary>
    private void IncreaseRegion(City city)
    {
        if (city == null || city.Region == null)
            return;
        this.regionLastTimeUpdate[city.Region.Index].Increase();
        this.overallLastTimeUpdate.Increase();
    }
    
    /// <summary>
    /// Only Add and Remove are handled; other collection actions change no subscription.
    /// </summary>
    private void Interior_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        if (e.Action == CollectionChangeAction.Add)
            this.OnCityAdded(e.Element as City);
        else if (e.Action == CollectionChangeAction.Remove)
            this.OnCityRemoved(e.Element as City);
    }
    
    /// <summary>
    /// Advances the empire and overall counters on every call, even when the new empire is the same
    /// one. The previous empire is fully unhooked before the new one is hooked, so handlers never
    /// stay attached to two empires at once.
    /// </summary>
    private void OnActiveEmpireChange(Empire newEmpire)
    {
        this.empireLastTimeUpdate.Increase();
        this.overallLastTimeUpdate.Increase();
        // Teardown uses the cached department references, so it must run before those fields are
        // cleared.
        if (this.currentActiveEmpire != null)
        {
            if (this.cityProxy.Parent != null)
            {
                this.cityProxy.Parent.RemoveChild(this.cityProxy);
            }
            this.currentActiveEmpire.DescriptorCollectionChanged -= new CollectionChangeEventHandler(this.Empire_DescriptorCollectionChanged);
            this.interior.CitiesCollectionChanged -= new CollectionChangeEventHandler(this.Interior_CitiesCollectionChanged);
            for (int index = 0; index < this.interior.Cities.Count; ++index)
                this.OnCityRemoved(this.interior.Cities[index]);
            this.interior = (DepartmentOfTheInterior) null;
            this.planification.BoosterCollectionChange -= new EventHandler<BoosterCollectionChangeEventArgs>(this.Planification_BoosterCollectionChange);
            this.planification.EmpirePlanUnlocked -= new EventHandler<ConstructibleElementEventArgs>(this.Planification_EmpirePlanUnlocked);
            this.planification = (DepartmentOfPlanificationAndDevelopment) null;
            this.science.TechnologyUnlocked -= new DepartmentOfScience.ConstructibleElementEventHandler(this.Science_TechnologyUnlocked);
            this.science = (DepartmentOfScience) null;
        }
        this.currentActiveEmpire = newEmpire;
        if (this.currentActiveEmpire == null)
            return;
        // Attaching the city proxy under the new empire's simulation object lets evaluations in
        // unowned regions include that empire's modifiers.
        this.currentActiveEmpire.SimulationObject.AddChild(this.cityProxy);
        this.currentActiveEmpire.DescriptorCollectionChanged += new CollectionChangeEventHandler(this.Empire_DescriptorCollectionChanged);
        this.interior = this.currentActiveEmpire.GetAgency<DepartmentOfTheInterior>();
        this.interior.CitiesCollectionChanged += new CollectionChangeEventHandler(this.Interior_CitiesCollectionChanged);
        // Hooks cities that already exist; later cities arrive through
        // Interior_CitiesCollectionChanged.
        for (int index = 0; index < this.interior.Cities.Count; ++index)
            this.OnCityAdded(this.interior.Cities[index]);
        this.planification = this.currentActiveEmpire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
        this.planification.BoosterCollectionChange += new EventHandler<BoosterCollectionChangeEventArgs>(this.Planification_BoosterCollectionChange);
        this.planification.EmpirePlanUnlocked += new EventHandler<ConstructibleElementEventArgs>(this.Planification_EmpirePlanUnlocked);
        this.science = this.currentActiveEmpire.GetAgency<DepartmentOfScience>();
        this.science.TechnologyUnlocked += new DepartmentOfScience.ConstructibleElementEventHandler(this.Science_TechnologyUnlocked);
    }
    
    /// <summary>
    /// Subscribes to the city's own change events and, if a hero is present, to that hero's
    /// descriptor and skill events; OnCityRemoved mirrors these steps exactly.
    /// </summary>
    private void OnCityAdded(City city)
    {
        if (city == null)
            return;
        city.CityImprovementCollectionChange += new CollectionChangeEventHandler(this.City_SomethingCollectionChanged);
        city.CityDistrictCollectionChange += new CollectionChangeEventHandler(this.City_SomethingCollectionChanged);
        city.DescriptorCollectionChanged += new CollectionChangeEventHandler(this.City_SomethingCollectionChanged);
        city.HeroChange += new EventHandler<HeroChangeEventArgs>(this.City_HeroChange);
        if (city.Hero == null)
            return;
        city.Hero.DescriptorCollectionChanged += new CollectionChangeEventHandler(this.Hero_DescriptorCollectionChanged);
        city.Hero.UnitSkillChange += new EventHandler<UnitSkillChangeEventArgs>(this.Hero_UnitSkillChange);
    }
    
    /// <summary>
    /// Must remove the same handlers OnCityAdded attached, using the hero currently in the city.
    /// </summary>
    private void OnCityRemoved(City city)
    {
        if (city == null)
            return;
        city.CityImprovementCollectionChange -= new CollectionChangeEventHandler(this.City_SomethingCollectionChanged);
        city.CityDistrictCollectionChange -= new CollectionChangeEventHandler(this.City_SomethingCollectionChanged);
        city.DescriptorCollectionChanged -= new CollectionChangeEventHandler(this.City_SomethingCollectionChanged);
        city.HeroChange -= new EventHandler<HeroChangeEventArgs>(this.City_HeroChange);
        if (city.Hero == null)
            return;
        city.Hero.DescriptorCollectionChanged -= new CollectionChangeEventHandler(this.Hero_DescriptorCollectionChanged);
        city.Hero.UnitSkillChange -= new EventHandler<UnitSkillChangeEventArgs>(this.Hero_UnitSkillChange);
    }
    
    /// <summary>
    /// A booster change affects the whole empire, so only the empire and overall counters advance.
    /// </summary>
    private void Planification_BoosterCollectionChange(object sender, BoosterCollectionChangeEventArgs e)
    {
        this.empireLastTimeUpdate.Increase();
        this.overallLastTimeUpdate.Increase();
    }
    
    private void Planification_EmpirePlanUnlocked(object sender, ConstructibleElementEventArgs e)
    {
        this.empireLastTimeUpdate.Increase();
        this.overallLastTimeUpdate.Increase();
    }
    
    /// <summary>
    /// A null controller clears the active empire; otherwise its empire is adopted, or cleared if
    /// it is not an Empire.
    /// </summary>
    private void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        if (e.ActivePlayerController == null)
            this.OnActiveEmpireChange((Empire) null);
        else
            this.OnActiveEmpireChange(e.ActivePlayerController.Empire as Empire);
    }
    
    private void Science_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
    {
        this.empireLastTimeUpdate.Increase();
        this.overallLastTimeUpdate.Increase();
    }
}

    /// <summary>
    /// Carries the hero that left a city and the one that replaced it; either may be null, and
    /// City_HeroChange checks both.
    /// </summary>
    public class HeroChangeEventArgs : EventArgs
    {
        public HeroChangeEventArgs(Unit lastHero, Unit newHero)
        {
            this.LastHero = lastHero;
            this.NewHero = newHero;
        }

        public Unit LastHero { get; private set; }

        public Unit NewHero { get; private set; }
    }

    /// <summary>
    /// Carries a unit skill name and its level; the handler in this class only uses the sender.
    /// </summary>
    public class UnitSkillChangeEventArgs : EventArgs
    {
        public UnitSkillChangeEventArgs(StaticString unitSkillName, int level)
        {
            this.UnitSkillName = unitSkillName;
            this.Level = level;
        }

        public StaticString UnitSkillName { get; set; }

        public int Level { get; set; }
    }

    /// <summary>
    /// Carries the booster collection action and the booster involved.
    /// </summary>
    public class BoosterCollectionChangeEventArgs : EventArgs
    {
        public BoosterCollectionChangeEventArgs(BoosterCollectionChangeAction action, Booster booster)
        {
            this.Action = action;
            this.Booster = booster;
        }

        public BoosterCollectionChangeAction Action { get; private set; }

        public Booster Booster { get; private set; }
    }

    /// <summary>
    /// Carries the constructible element that was unlocked.
    /// </summary>
    public class ConstructibleElementEventArgs : EventArgs
    {
        public ConstructibleElementEventArgs(ConstructibleElement constructibleElement)
        {
            this.ConstructibleElement = constructibleElement;
        }

        public ConstructibleElement ConstructibleElement { get; private set; }
    }
