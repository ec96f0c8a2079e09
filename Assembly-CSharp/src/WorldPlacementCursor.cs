/*
 * Base for cursors that preview where a city can place a constructible element. Activation expects
 * exactly a City and a ConstructibleElement and stores them with the city's construction queue. It
 * then fills the interpreter context that subclasses use when instantiating models, and calls
 * CreateHighlights; queue additions and removals rebuild the highlights. Deactivation and game
 * unload undo all of this, including the queue subscription.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;

using UnityEngine;

//生成光标范围用区域光标 

public abstract class WorldPlacementCursor : WorldCursor
{
	/// <summary>
	/// Highlight objects made by subclasses; DestroyHighlights destroys each one and empties the
	/// list.
	/// </summary>
	protected List<GameObject> gameObjects = new List<GameObject>();//放置的物件（方块）光标

	/// <summary>
	/// Cursor targets are limited to the single layer named by LayerName, through the LayerMask bit
	/// for that layer.
	/// </summary>
	public WorldPlacementCursor()
	{
		this.IsStatic = true;
		this.InterpreterContext = new InterpreterContext(null);
        //添加建造光标目标
        this.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer((string)WorldPlacementCursor.LayerName);
	}


    //添加建造光标目标名称到层
	public static StaticString LayerName = "WorldPlacementCursorTarget";

	public City City { get; private set; }

	public ConstructibleElement ConstructibleElement { get; private set; }

	public ConstructionQueue ConstructionQueue { get; private set; }

	public IWorldEntityMappingService WorldEntityMappingService { get; private set; }

	protected InterpreterContext InterpreterContext { get; private set; }//解释器上下文

	protected virtual void CreateHighlights()
	{
	}

	protected virtual void DestroyHighlights()
	{
        //对游戏对象列表进行删除遍历
		for (int i = 0; i < this.gameObjects.Count; i++)
		{
            
			UnityEngine.Object.Destroy(this.gameObjects[i]);
		}
        //删除完清除
		this.gameObjects.Clear();
	}

	/// <summary>
	/// Registers the class name, the faction's affinity mapping name and the element's name and
	/// category. A leading AffinityMapping prefix is stripped: a mapping named AffinityMappingX
	/// registers X, while a name without the prefix is registered unchanged.
	/// </summary>
	protected virtual void InitializeInterpreterContext()
	{
        //按照解释器的关键词注册一些信息
		this.InterpreterContext.Register("PlacementCursorClass", base.GetType().ToString());
        
		string affinityMappingKey = "AffinityMapping";
		string simulationString = (string)this.City.Empire.Faction.AffinityMapping.Name;
		if (simulationString.StartsWith(affinityMappingKey))
		{
			simulationString = simulationString.Substring(affinityMappingKey.Length);
		}
        //按照亲和统治 解释器就注册亲和程度
		this.InterpreterContext.Register(affinityMappingKey, simulationString);
        //按照建造元素的名称，建造元素的种类进行指定
		this.InterpreterContext.Register("ConstructibleElementName", this.ConstructibleElement.Name);
		this.InterpreterContext.Register("ConstructibleElementCategory", this.ConstructibleElement.Category);
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		// The base receives an empty parameter array; the real parameters go only to the virtual
		// overload.
		base.OnCursorActivate(activate, new object[0]);

		if (activate) {
			OnCursorActivate (parameters);

		} else {
			OnCursorDeactivate ();
		}
	}

	/// <summary>
	/// Returns with nothing changed unless there are exactly two parameters, a City then a
	/// ConstructibleElement. The queue is subscribed before CreateHighlights, so later queue
	/// changes rebuild the highlights.
	/// </summary>
	protected virtual void OnCursorActivate(params object[] parameters)
	{
        //对装用的东西进行查询
        if(parameters.Length != 2)
        {
            return;
        }

        City city = parameters[0] as City;
        ConstructibleElement constructibleElement = parameters[1] as ConstructibleElement;
        if(city == null)
        {
            return;
        }
        if(constructibleElement == null)
        {
            return;
        }
        //如果是城市对象的话
        this.City = city;
        this.ConstructibleElement = constructibleElement;
        DepartmentOfIndustry agency = this.City.Empire.GetAgency<DepartmentOfIndustry>();
        //获取城市建造队列
        this.ConstructionQueue = agency.GetConstructionQueue(city);
        //如果建造队列不为空的话 且有集合变化的时候 为某个方法添加一个事件
        if (this.ConstructionQueue != null)
        {
            this.ConstructionQueue.CollectionChanged += this.ConstructionQueue_CollectionChanged;
        }
        //进行解释器的上下文的注册
        this.InitializeInterpreterContext();
        //生成放置范围
        this.CreateHighlights();
	}

	/// <summary>
	/// Unsubscribes before dropping the queue reference, so later queue changes no longer reach
	/// this cursor.
	/// </summary>
	protected virtual void OnCursorDeactivate()
	{	
		this.InterpreterContext.Clear();
        this.DestroyHighlights();
        this.City = null;
        this.ConstructibleElement = null;
		if (this.ConstructionQueue != null)
		{
			this.ConstructionQueue.CollectionChanged -= this.ConstructionQueue_CollectionChanged;
			this.ConstructionQueue = null;
		}
	}

	protected override void GameChange(IGame game)
	{
		base.GameChange(game);
		// On unload the cursor is torn down as in a deactivation, and the context's simulation
		// object is cleared as well.
		if (game == null)
		{
			this.InterpreterContext.Clear();
			this.InterpreterContext.SimulationObject = null;
			this.DestroyHighlights();
			this.City = null;
			this.ConstructibleElement = null;
			if (this.ConstructionQueue != null)
			{
				this.ConstructionQueue.CollectionChanged -= this.ConstructionQueue_CollectionChanged;
				this.ConstructionQueue = null;
			}
		}
	}

	protected virtual void ResetHightlights()
	{
		this.DestroyHighlights();
		this.CreateHighlights();
	}

	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		if (technique != null)
		{
			this.WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
		}
		else
		{
			this.WorldEntityMappingService = null;
		}
	}

	/// <summary>
	/// Only Add and Remove rebuild the highlights; other actions are ignored.
	/// </summary>
	private void ConstructionQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		switch (e.Action)
		{
		case CollectionChangeAction.Add:
		case CollectionChangeAction.Remove:
			this.ResetHightlights();
			break;
		}
	}
}
