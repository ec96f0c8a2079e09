/*
 * Runs the AI for one major empire. On initialization it registers with the AI tickable
 * repository, creates an Amas entity, an empire entity and one city entity per existing city, then
 * listens for cities being added or removed. A city added later gets an entity whose
 * initialization runs as a coroutine stepped by Tick, and the player stays flagged NeedTick until
 * every pending coroutine finishes. When the empire carries the eliminated tag, OnRun switches the
 * player to Dead once and releases all entities, while OnRelease undoes the subscription and the
 * registration.
 */
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Math;
using Cyrotor.Unity.Session;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Implements the artificial intelligence of a major empire.
/// </summary>
public class AIPlayer_MajorEmpire : AIPlayer, ITickable
{
	/// <summary>
	/// Pending initialization coroutines for cities added after startup; Tick steps them and
	/// removes the finished ones.
	/// </summary>
	private List<Cyrotor.Coroutine> cityCoroutineList;

	private DepartmentOfTheInterior departmentOfTheInterior;

	private ITickableRepositoryAIHelper tickableRepository;

	/// <summary>
	/// Initializes a new instance of the AIPlayer_MajorEmpire class.
	/// </summary>
	/// <param name="majorEmpire">The major empire.</param>
	public AIPlayer_MajorEmpire(MajorEmpire majorEmpire)
	{
		this.MajorEmpire = majorEmpire;
		this.cityCoroutineList = new List<Cyrotor.Coroutine>();
		// Starts idle; the add-city handler raises it to NeedTick.
		this.State = TickableState.NoTick;
	}

	/// <summary>
	/// Gets or sets the TickableState of the tickable.
	/// </summary>
	public TickableState State { get; set; }

	/// <summary>
	/// Gets the empire.
	/// </summary>
	public MajorEmpire MajorEmpire { get; set; }

	/// <summary>
	/// Gets the player controller.
	/// </summary>
	public PlayerController PlayerController
	{
		get
		{
			return this.MajorEmpire.PlayerControllers.AI;
		}
	}

	/// <summary>
	/// Performs a tick.
	/// </summary>
	public void Tick()
	{
		// With nothing pending, the player drops back to NoTick and reports that it needs no
		// further ticks.
		if (this.cityCoroutineList.Count == 0)
		{
			this.State = TickableState.NoTick;
			return;
		}

		// Iterating backwards keeps the indices valid when finished coroutines are removed.
		for (int i = this.cityCoroutineList.Count - 1; i >= 0; i--)
		{
			this.cityCoroutineList[i].Run();
			if (this.cityCoroutineList[i].IsFinished)
			{
				this.cityCoroutineList.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Returns a <see cref="System.String"/> that represents this instance.
	/// </summary>
	/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
	public override string ToString()
	{
		// Prints (null) after OnRelease, which clears MajorEmpire.
		return string.Format("AIPlayer: Empire {0}", this.MajorEmpire != null ? this.MajorEmpire.Index.ToString() : "(null)");
	}

	/// <summary>
	/// Writes the xml part of the element.
	/// </summary>
	/// <param name="writer">The writer.</param>
	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("EmpireIndex", this.MajorEmpire.Index);
		base.WriteXml(writer);
	}

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	protected override IEnumerator OnInitialize()
	{
		// Base initialization completes before registration and entity creation.
		yield return base.OnInitialize();
		this.tickableRepository = AIScheduler.Services.GetService<ITickableRepositoryAIHelper>();
		this.tickableRepository.Register(this);

		AIEntity_Amas entity_Amas = new AIEntity_Amas(this.MajorEmpire);
		entity_Amas.AIPlayer = this;
		entity_Amas.Empire = this.MajorEmpire;

		AIEntity_Empire entity_Empire = new AIEntity_Empire(this.MajorEmpire);
		entity_Empire.AIPlayer = this;
		entity_Empire.Empire = this.MajorEmpire;

		this.AIEntities.Add(entity_Amas);
		this.AIEntities.Add(entity_Empire);

		// The entities are initialized one after another, and each is awaited before the next
		// starts.
		yield return entity_Amas.Initialize();
		yield return entity_Empire.Initialize();

		this.departmentOfTheInterior = this.MajorEmpire.GetAgency<DepartmentOfTheInterior>();

		for (int index = 0; index < this.departmentOfTheInterior.Cities.Count; index++)
		{
			City city = this.departmentOfTheInterior.Cities[index];
			AIEntity_City entity_City = new AIEntity_City(this.MajorEmpire);
			entity_City.AIPlayer = this;
			entity_City.City = city;
			yield return entity_City.Initialize();
			// A startup city is added only after its initialization completes, unlike a city added
			// later.
			this.AIEntities.Add(entity_City);
		}

		// From here on, city additions and removals arrive through
		// Interior_CitiesCollectionChanged.
		this.departmentOfTheInterior.CitiesCollectionChanged += this.Interior_CitiesCollectionChanged;
	}

	/// <summary>
	/// Releases this instance when overridden in a child class.
	/// </summary>
	protected override void OnRelease()
	{
		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.CitiesCollectionChanged -= this.Interior_CitiesCollectionChanged;
			this.departmentOfTheInterior = null;
		}

		if (this.MajorEmpire != null)
		{
			this.MajorEmpire = null;
		}

		if (this.cityCoroutineList != null)
		{
			this.cityCoroutineList.Clear();
			this.cityCoroutineList = null;
		}

		if (this.tickableRepository != null)
		{
			this.tickableRepository.Unregister(this);
			this.tickableRepository = null;
		}

		base.OnRelease();
	}

	/// <summary>
	/// Runs this instance.
	/// </summary>
	protected override void OnRun()
	{
		// The AIState check makes the teardown run only once after elimination, while base.OnRun
		// still runs every time.
		if (this.MajorEmpire.SimulationObject.Tags.Contains(Empire.TagEmpireEliminated) && this.AIState != AIPlayer.PlayerState.Dead)
		{
			this.ChangeAIState(AIPlayer.PlayerState.Dead);
			for (int i = 0; i < this.AIEntities.Count; i++)
			{
				this.AIEntities[i].Release();
			}
			this.AIEntities.Clear();
			this.Blackboard.Clear();
		}
		base.OnRun();
	}

	private void Interior_CitiesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		switch (e.Action)
		{
		case System.ComponentModel.CollectionChangeAction.Add:
		{
			AIEntity_City city = new AIEntity_City(MajorEmpire);
			city.AIPlayer = this;
			city.City = e.Element as City;
			// A city gained while the player is not Active gets an inactive entity.
			city.Active = this.AIState == AIPlayer.PlayerState.Active;
			// The entity is added to AIEntities immediately, while its Initialize and Load still
			// run over later ticks.
			this.cityCoroutineList.Add(Cyrotor.Coroutine.StartCoroutine(this.InitializeCity(city)));
			// NeedTick makes sure Tick runs to step the new coroutine.
			this.State = TickableState.NeedTick;
			this.AIEntities.Add(city);
			break;
		}
		case System.ComponentModel.CollectionChangeAction.Remove:
		{
			for (int i = 0; i < this.AIEntities.Count; i++)
			{
				if (this.AIEntities[i] is AIEntity_City)
				{
					AIEntity_City aiEntity_City = this.AIEntities[i] as AIEntity_City;
					// Matches on the City object by reference. Only the first matching entity is
					// released, and the break ends the loop right after RemoveAt shifts the list.
					if (aiEntity_City.City == e.Element)
					{
						aiEntity_City.Release();
						this.AIEntities.RemoveAt(i);
						break;
					}
				}
			}
			break;
		}
		}
	}

	/// <summary>
	/// Load runs only after Initialize has finished.
	/// </summary>
	private IEnumerator InitializeCity(AIEntity_City newCity)
	{
		yield return newCity.Initialize();
		yield return newCity.Load();
		yield break;
	}
}
