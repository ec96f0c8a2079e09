using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The empire's research: a queue of technologies researched with the empire's research stock each turn; a researched
/// technology is unlocked (its descriptors apply to the empire, its name tags the empire's research object, which the
/// technology prerequisites of what it unlocks check).
/// </summary>
[OrderProcessor(typeof(OrderCancelResearch), "CancelResearch")]
[OrderProcessor(typeof(OrderQueueResearch), "QueueResearch")]
public class DepartmentOfScience : Agency
{
	public static readonly StaticString ClassResearch = new StaticString("ClassResearch");

	public static readonly StaticString TechnologyDefinitionMapActionParley = new StaticString("TechnologyDefinitionMapActionParley");

	public static readonly StaticString TechnologyDefinitionPopulationSacrifice = new StaticString("TechnologyDefinitionPopulationSacrifice");

	public static readonly StaticString TechnologyDefinitionMarketplaceResources = new StaticString("TechnologyDefinitionMarketplaceResources");

	private readonly List<StaticString> researchedTechnologies = new List<StaticString>();

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	public DepartmentOfScience(global::Empire empire) : base(empire)
	{
		this.ResearchQueue = new ConstructionQueue();
		this.ResearchSimulationObjectWrapper = new SimulationObjectWrapper("Research");
	}

	public delegate void ConstructibleElementEventHandler(object sender, ConstructibleElementEventArgs e);

	/// <summary>
	/// Raised when a technology is unlocked (researched, or given).
	/// </summary>
	public event ConstructibleElementEventHandler TechnologyUnlocked;

	/// <summary>
	/// The number of the last era whose era technology is unlocked (eras count from one).
	/// </summary>
	public int CurrentTechnologyEraNumber
	{
		get
		{
			int era = 1;
			for (int index = 0; index < this.researchedTechnologies.Count; index++)
			{
				DepartmentOfScience.ConstructibleElement element;
				TechnologyEraDefinition eraDefinition;
				if (DepartmentOfScience.TryGetTechnology(this.researchedTechnologies[index], out element) && (eraDefinition = element as TechnologyEraDefinition) != null)
				{
					era = Math.Max(era, eraDefinition.TechnologyEraNumber);
				}
			}
			return era;
		}
	}

	public ConstructionQueue ResearchQueue { get; private set; }

	/// <summary>
	/// The research object, a child of the empire's: tagged ClassResearch and with the name of each unlocked technology.
	/// </summary>
	public SimulationObjectWrapper ResearchSimulationObjectWrapper { get; private set; }

	/// <summary>
	/// The highest era number of the technology eras.
	/// </summary>
	public static int GetMaxEraNumber()
	{
		int era = 0;
		IDatabase<global::ConstructibleElement> database = Databases.GetDatabase<global::ConstructibleElement>(false);
		global::ConstructibleElement[] elements = database == null ? new global::ConstructibleElement[0] : database.GetValues();
		for (int index = 0; index < elements.Length; index++)
		{
			TechnologyEraDefinition eraDefinition = elements[index] as TechnologyEraDefinition;
			if (eraDefinition != null)
			{
				era = Math.Max(era, eraDefinition.TechnologyEraNumber);
			}
		}
		return era;
	}

	/// <summary>
	/// A technology (or era) by name, among the constructibles of the game (the ConstructibleElement database, where
	/// the department of industry finds its own).
	/// </summary>
	public static bool TryGetTechnology(StaticString technologyName, out DepartmentOfScience.ConstructibleElement technology)
	{
		IDatabase<global::ConstructibleElement> database = Databases.GetDatabase<global::ConstructibleElement>(false);
		global::ConstructibleElement element;
		technology = null;
		if (database != null && database.TryGetValue(technologyName, out element))
		{
			technology = element as DepartmentOfScience.ConstructibleElement;
		}
		return technology != null;
	}

	/// <summary>
	/// The technology's title: the localized title of its gui element; its name when it has none.
	/// </summary>
	public static string GetTechnologyTitle(TechnologyDefinition technologyDefinition)
	{
		GuiElement guiElement;
		if (Services.GetService<IGuiService>().GuiPanelHelper.TryGetGuiElement(technologyDefinition.Name, out guiElement))
		{
			return AgeLocalizer.Instance.LocalizeString(guiElement.Title);
		}
		return technologyDefinition.Name;
	}

	/// <summary>
	/// The technology's icon at the size, from its gui element; null (no image) when it has none.
	/// </summary>
	public static UnityEngine.Texture2D GetTechnologyImage(TechnologyDefinition technologyDefinition, StaticString size)
	{
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		GuiElement guiElement;
		UnityEngine.Texture2D image;
		if (guiPanelHelper.TryGetGuiElement(technologyDefinition.Name, out guiElement) && guiPanelHelper.TryGetTextureFromIcon(guiElement, size, out image))
		{
			return image;
		}
		return null;
	}

	/// <summary>
	/// Gives the tooltip the technology's tooltip class, its name and the empire's constructible data.
	/// </summary>
	public static void BuildTechnologyTooltip(TechnologyDefinition technologyDefinition, global::Empire empire, AgeTooltip tooltip)
	{
		if (technologyDefinition == null || tooltip == null)
		{
			return;
		}
		tooltip.Class = technologyDefinition.TooltipClass;
		tooltip.Content = technologyDefinition.Name;
		tooltip.ClientData = new ConstructibleTooltipData(empire, empire, technologyDefinition);
	}

	public bool CanBribe()
	{
		return this.GetTechnologyState(DepartmentOfScience.TechnologyDefinitionMapActionParley) == DepartmentOfScience.ConstructibleElement.State.Researched;
	}

	public bool CanParley()
	{
		return this.GetTechnologyState(DepartmentOfScience.TechnologyDefinitionMapActionParley) == DepartmentOfScience.ConstructibleElement.State.Researched;
	}

	public bool CanSacrificePopulation()
	{
		return this.GetTechnologyState(DepartmentOfScience.TechnologyDefinitionPopulationSacrifice) == DepartmentOfScience.ConstructibleElement.State.Researched;
	}

	public bool CanTradeResourcesAndBoosters()
	{
		return this.GetTechnologyState(DepartmentOfScience.TechnologyDefinitionMarketplaceResources) == DepartmentOfScience.ConstructibleElement.State.Researched;
	}

	/// <summary>
	/// A property of the research object (e.g. the counts that the era prerequisites read).
	/// </summary>
	public float GetResearchPropertyValue(StaticString propertyName)
	{
		return this.ResearchSimulationObjectWrapper.GetPropertyValue(propertyName);
	}

	public DepartmentOfScience.ConstructibleElement.State GetTechnologyState(global::ConstructibleElement constructibleElement)
	{
		if (constructibleElement == null)
		{
			throw new ArgumentNullException("constructibleElement");
		}
		return this.GetTechnologyState(constructibleElement.Name);
	}

	public DepartmentOfScience.ConstructibleElement.State GetTechnologyState(StaticString technologyName)
	{
		if (this.researchedTechnologies.Contains(technologyName))
		{
			return DepartmentOfScience.ConstructibleElement.State.Researched;
		}
		if (this.ResearchQueue.Contains((Construction construction) => construction.ConstructibleElementName == technologyName))
		{
			return DepartmentOfScience.ConstructibleElement.State.InProgress;
		}
		return DepartmentOfScience.ConstructibleElement.State.NotResearched;
	}

	/// <summary>
	/// Unlocks a technology: its descriptors apply to the empire, the research object takes its name as a tag, it
	/// leaves the queue, and TechnologyUnlocked and EventTechnologyEnded are raised; an era past the current one raises
	/// EventNewEra. The next era opens with the technology that meets its prerequisites (the research screen's era frames
	/// count the technologies that open it).
	/// </summary>
	public void UnlockTechnology(global::ConstructibleElement constructibleElement)
	{
		if (constructibleElement == null)
		{
			throw new ArgumentNullException("constructibleElement");
		}
		if (this.researchedTechnologies.Contains(constructibleElement.Name))
		{
			return;
		}
		Construction construction = this.ResearchQueue.Get(constructibleElement);
		if (construction != null)
		{
			this.ResearchQueue.Remove(construction);
		}
		int era = this.CurrentTechnologyEraNumber;
		this.researchedTechnologies.Add(constructibleElement.Name);
		this.ResearchSimulationObjectWrapper.SimulationObject.Tags.AddTag(constructibleElement.Name);
		global::Empire empire = (global::Empire)base.Empire;
		SimulationDescriptor[] descriptors = constructibleElement.Descriptors;
		for (int index = 0; descriptors != null && index < descriptors.Length; index++)
		{
			empire.AddDescriptor(descriptors[index], false);
		}
		empire.Refresh(false);
		if (this.TechnologyUnlocked != null)
		{
			this.TechnologyUnlocked(this, new ConstructibleElementEventArgs(constructibleElement));
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventTechnologyEnded(base.Empire, constructibleElement));
			if (this.CurrentTechnologyEraNumber > era)
			{
				eventService.Notify(new EventNewEra(base.Empire, (TechnologyEraDefinition)constructibleElement));
			}
		}
		TechnologyEraDefinition nextEra = Databases.GetDatabase<global::ConstructibleElement>(false).GetValues().OfType<TechnologyEraDefinition>().FirstOrDefault(eraDefinition => eraDefinition.TechnologyEraNumber == this.CurrentTechnologyEraNumber + 1);
		if (nextEra != null && DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, nextEra, new string[] { ConstructionFlags.Prerequisite }))
		{
			this.UnlockTechnology(nextEra);
		}
	}

	/// <summary>
	/// Reads the researched technologies (tagging the research object again) and the research queue.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("ResearchedTechnologies");
		this.researchedTechnologies.Clear();
		for (int index = 0; index < count; index++)
		{
			StaticString technologyName = reader.ReadElementString("Technology");
			this.researchedTechnologies.Add(technologyName);
			this.ResearchSimulationObjectWrapper.SimulationObject.Tags.AddTag(technologyName);
		}
		reader.ReadEndElement("ResearchedTechnologies");
		this.ResearchQueue.Dispose();
		this.ResearchQueue.ReadXml(reader);
		reader.ReadEndElement("ResearchQueue");
		for (int index = 0; index < this.ResearchQueue.Length; index++)
		{
			Construction construction = this.ResearchQueue.PeekAt(index);
			DepartmentOfScience.ConstructibleElement technology;
			if (construction.ConstructibleElement == null && DepartmentOfScience.TryGetTechnology(construction.ConstructibleElementName, out technology))
			{
				construction.ConstructibleElement = technology;
			}
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("ResearchedTechnologies");
		writer.WriteAttributeString<int>("Count", this.researchedTechnologies.Count);
		for (int index = 0; index < this.researchedTechnologies.Count; index++)
		{
			writer.WriteElementString<StaticString>("Technology", this.researchedTechnologies[index]);
		}
		writer.WriteEndElement();
		writer.WriteStartElement("ResearchQueue");
		this.ResearchQueue.WriteXml(writer);
		writer.WriteEndElement();
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		SimulationDescriptor classResearch;
		IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>(false);
		if (descriptors != null && descriptors.TryGetValue(DepartmentOfScience.ClassResearch, out classResearch))
		{
			this.ResearchSimulationObjectWrapper.AddDescriptor(classResearch, false);
		}
		else
		{
			this.ResearchSimulationObjectWrapper.SimulationObject.Tags.AddTag(DepartmentOfScience.ClassResearch);
		}
		((global::Empire)base.Empire).AddChild(this.ResearchSimulationObjectWrapper);
		this.departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeResearch", new Agency.Action(this.GameClientState_Turn_End_ComputeResearch), new string[]
		{
			"CollectResources"
		});
	}

	protected override void OnRelease()
	{
		this.ResearchQueue.Dispose();
		this.ResearchSimulationObjectWrapper.Dispose();
		base.OnRelease();
	}

	/// <summary>
	/// Each turn the technology at the head of the queue takes what it still needs of each of its costs from the
	/// empire's stocks; once every cost is paid it is unlocked. With an empty queue, EventTechnologyNeeded is raised.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ComputeResearch(string context, string name)
	{
		this.ResearchQueue.UpdateConstructionsProgress();
		Construction construction = this.ResearchQueue.Peek();
		if (construction == null)
		{
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null && base.Empire is MajorEmpire)
			{
				eventService.Notify(new EventTechnologyNeeded(base.Empire));
			}
			yield break;
		}
		SimulationObject empireObject = base.Empire.SimulationObject;
		IConstructionCost[] costs = construction.ConstructibleElement.Costs;
		bool complete = true;
		for (int index = 0; costs != null && index < costs.Length; index++)
		{
			if (costs[index].Instant)
			{
				continue;
			}
			ConstructionResourceStock stock = construction.CurrentConstructionStock[index];
			float needed = DepartmentOfTheTreasury.GetProductionCostWithBonus(empireObject, construction.ConstructibleElement, costs[index]) - stock.Stock;
			float available;
			if (needed > 0f && this.departmentOfTheTreasury.TryGetResourceStockValue(empireObject, costs[index].ResourceName, out available, false))
			{
				float spent = Math.Min(needed, Math.Max(0f, available));
				if (spent > 0f && this.departmentOfTheTreasury.TryTransferResources(empireObject, costs[index].ResourceName, -spent))
				{
					stock.Stock += spent;
					needed -= spent;
				}
			}
			if (needed > 0f)
			{
				complete = false;
			}
		}
		if (complete)
		{
			this.UnlockTechnology(construction.ConstructibleElement);
		}
		yield break;
	}

	/// <summary>
	/// Server side: the technology must exist, be neither researched nor queued, its prerequisites must hold and its
	/// instant costs be affordable; the server gives the construction its GUID.
	/// </summary>
	private bool QueueResearchPreprocessor(OrderQueueResearch order)
	{
		DepartmentOfScience.ConstructibleElement technology;
		if (!DepartmentOfScience.TryGetTechnology(order.ConstructibleElementName, out technology))
		{
			return false;
		}
		if (this.GetTechnologyState(technology) != DepartmentOfScience.ConstructibleElement.State.NotResearched)
		{
			return false;
		}
		global::Empire empire = (global::Empire)base.Empire;
		if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, technology, new string[] { ConstructionFlags.Prerequisite }))
		{
			return false;
		}
		if (!this.departmentOfTheTreasury.CheckConstructibleInstantCosts(empire, technology))
		{
			return false;
		}
		IGameService gameService = Services.GetService<IGameService>();
		order.ConstructionGameEntityGUID = gameService.Game.Services.GetService<IGameEntityRepositoryService>().GenerateGUID();
		return true;
	}

	private IEnumerator QueueResearchProcessor(OrderQueueResearch order)
	{
		DepartmentOfScience.ConstructibleElement technology;
		if (!DepartmentOfScience.TryGetTechnology(order.ConstructibleElementName, out technology))
		{
			yield break;
		}
		SimulationObject empireObject = base.Empire.SimulationObject;
		IConstructionCost[] costs = technology.Costs;
		for (int index = 0; costs != null && index < costs.Length; index++)
		{
			if (costs[index].Instant)
			{
				this.departmentOfTheTreasury.TryTransferResources(empireObject, costs[index].ResourceName, -DepartmentOfTheTreasury.GetProductionCostWithBonus(empireObject, technology, costs[index]));
			}
		}
		Construction construction = new Construction(technology, order.ConstructionGameEntityGUID, StaticString.Empty);
		this.ResearchQueue.Enqueue(construction);
		this.ResearchQueue.UpdateConstructionsProgress();
	}

	private bool CancelResearchPreprocessor(OrderCancelResearch order)
	{
		return this.ResearchQueue.Contains((Construction construction) => construction.GUID == order.ConstructionGameEntityGUID);
	}

	/// <summary>
	/// Removes the research from the queue; what it took of the stocks stays spent.
	/// </summary>
	private IEnumerator CancelResearchProcessor(OrderCancelResearch order)
	{
		for (int index = 0; index < this.ResearchQueue.Length; index++)
		{
			Construction construction = this.ResearchQueue.PeekAt(index);
			if (construction.GUID == order.ConstructionGameEntityGUID)
			{
				this.ResearchQueue.Remove(construction);
				break;
			}
		}
		this.ResearchQueue.UpdateConstructionsProgress();
		yield break;
	}

	/// <summary>
	/// A constructible of the science department: a technology or a technology era.
	/// </summary>
	[System.Xml.Serialization.XmlType("DepartmentOfScience.ConstructibleElement")]
	/// <summary>
	/// Names of unit attributes that the game reads (a unit with a squadron type flies).
	/// </summary>
	public static class Attributes
	{
		public static readonly StaticString SquadronType = new StaticString("SquadronType");
	}

	public abstract class ConstructibleElement : global::ConstructibleElement
	{
		/// <summary>
		/// The constructibles of every kind that this technology unlocks: those whose technology prerequisites name it.
		/// </summary>
		public List<global::ConstructibleElement> GetUnlocksByTechnology()
		{
			List<global::ConstructibleElement> unlocks = new List<global::ConstructibleElement>();
			IDatabase<global::ConstructibleElement> database = Databases.GetDatabase<global::ConstructibleElement>(false);
			global::ConstructibleElement[] elements = database == null ? new global::ConstructibleElement[0] : database.GetValues();
			for (int elementIndex = 0; elementIndex < elements.Length; elementIndex++)
			{
				Cyrotor.Unity.Simulation.Advanced.Prerequisite[] prerequisites = elements[elementIndex].Prerequisites;
				for (int index = 0; prerequisites != null && index < prerequisites.Length; index++)
				{
					TechnologyPrerequisite technologyPrerequisite = prerequisites[index] as TechnologyPrerequisite;
					if (technologyPrerequisite != null && !technologyPrerequisite.Inverted && technologyPrerequisite.SimulationDescriptorReference == this.Name)
					{
						unlocks.Add(elements[elementIndex]);
						break;
					}
				}
			}
			return unlocks;
		}

		/// <summary>
		/// Where a technology stands for an empire.
		/// </summary>
		public enum State
		{
			NotResearched,
			InProgress,
			Researched
		}
	}
}
