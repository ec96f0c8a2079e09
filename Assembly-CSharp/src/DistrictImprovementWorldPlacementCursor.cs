/*
 * Shows where a city can place a district improvement and queues it on click. Activation, through
 * the base class, stores the city and element and calls CreateHighlights, which puts ghost models
 * on the city's exploitation districts. This class then builds a centre cursor and six neighbour
 * cursors; they are built once, kept across activations and only hidden on deactivation. Each
 * highlight change moves the centre cursor onto the hovered target and places and tints the six
 * neighbour cursors using AcceptDistrictTypeExploitation. It also hands the resource renderer an
 * area of tiles filtered through Accept. A left click posts a construction order for the hovered
 * tile and then backs out.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class DistrictImprovementWorldPlacementCursor : WorldPlacementCursor, IWorldPlacementCursorWithCaption
{
	/// <summary>
	/// Tiles last sent to the resource renderer, kept so the same object can be removed before a
	/// new area replaces it on the next highlight change.
	/// </summary>
	private WorldArea worldArea;

	string IWorldPlacementCursorWithCaption.CaptionText
	{
		get
		{
			return "%DistrictImprovementCursorCaption";
		}
	}


    /// <summary>
    /// Resolved in WorldViewTechniqueChange and null when no technique is active; every use below
    /// checks for null first.
    /// </summary>
    [Ancillary]
	protected IResourceRendererService ResourceRendererService { get; private set; }

	public DistrictImprovementWorldPlacementCursor()
	{
		// Left clicks are handled entirely by OnCursorClick, which ends with base.Back() itself.
		this.IsAbleToBackOnLeftClick = false;
		// Starts as an empty area so the first Remove in OnHighlightChanged has an object to pass.
		this.worldArea = new WorldArea();
	}


	/// <summary>
	/// Built once on first activation and reused; deactivation only hides and unparents it.
	/// </summary>
	private GameObject DistrictTypeCityExtensionCursor { get; set; }//区域类型拓展光标

	/// <summary>
	/// Six cursors indexed by WorldOrientation 0 to 5, one for each neighbour of the hovered tile.
	/// </summary>
	private GameObject[] DistrictTypeExploitationCursors { get; set; }//区域类型剥削光标组

	/// <summary>
	/// Set to the first highlighted target in OnHighlightChanged and read by OnCursorClick; while
	/// null, a click only backs out.
	/// </summary>
	private CursorTarget HighlightedCursorTarget { get; set; }//高亮的光标目标

	[Ancillary]
    private IWorldPositionningService WorldPositionningService { get; set; }


	/// <summary>
	/// Adds a ghost model for each exploitation district of the city. A district is skipped when
	/// its tile already has a pending construction or fails IsConstructible with
	/// PreventsDistrictTypeExtensionConstruction. Ghosts go into the inherited gameObjects list, so
	/// DestroyHighlights removes them when the queue changes or the cursor deactivates.
	/// </summary>
	protected override void CreateHighlights()
	{
        base.CreateHighlights();
		for (int i = 0; i < this.City.Districts.Count; i++)
        {
			DistrictType districtType = this.City.Districts[i].Type;
			if (districtType == DistrictType.Exploitation)
			{
				District districtExploitation = this.City.Districts[i];
				if (this.ConstructionQueue != null)
				{
                    //建造队列的的位置
					ReadOnlyCollection<Construction> pendingConstructions = this.ConstructionQueue.PendingConstructions;
                    //check 单位上无排队建造
					bool hasPendingConstruction = pendingConstructions.Any((Construction construction) => construction.WorldPosition == districtExploitation.WorldPosition);
                    
					if (hasPendingConstruction)
					{
						continue;
					}
				}
				if (this.WorldPositionningService != null && !this.WorldPositionningService.IsConstructible(districtExploitation.WorldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction, 0))
				{
                    //单位上不可以建造范围建筑
					continue;
				}
				GameObject gameObject = this.WorldEntityMappingService.Instantiate(districtExploitation, "PlacementCursor.Ghost", this.InterpreterContext);//根据模型产生游戏体模型
				if (gameObject != null)
				{
					WorldPatch worldPatch = base.GlobalPositionningService.GetWorldPatch(districtExploitation.WorldPosition);
					if (worldPatch != null)
					{
						// The ghost is parented under the tile's world patch; the world position
						// set just after overrides the zeroed local position and puts it on the
						// tile.
						gameObject.transform.parent = worldPatch.RootedTransform;
						gameObject.transform.localPosition = Vector3.zero;
						gameObject.transform.localRotation = Quaternion.identity;
						Vector3 position = base.GlobalPositionningService.Get3DPosition(districtExploitation.WorldPosition);
						gameObject.transform.position = position;
						this.gameObjects.Add(gameObject);
					}
				}
			}
		}
	}

	/// <summary>
	/// Caches the game's IWorldPositionningService, or clears it when the game goes away. While it
	/// is null, the region, exploration and exploitability checks in this class are skipped.
	/// </summary>
	protected override void GameChange(global::Cyrotor.Unity.Game.IGame game)
	{
		base.GameChange(game);
		if (game != null)
		{
			this.WorldPositionningService = game.Services.GetService<IWorldPositionningService>();
		}
		else
		{
			this.WorldPositionningService = null;
		}
	}

	protected override void OnCursorActivate(params object[] parameters)
	{
		// The base call runs first, so City, the interpreter context and the ghost highlights are
		// already set up when the parameters were valid.
		base.OnCursorActivate(parameters);
		if (this.ResourceRendererService != null)
		{
			// Clears whatever the renderer held before this cursor draws its own area.
			this.ResourceRendererService.Clear();
		}
		if (this.DistrictTypeCityExtensionCursor == null)
		{
			// The mapping service result is copied with UnityEngine.Object.Instantiate and the
			// returned object destroyed; only the copy is kept.
			GameObject original = this.WorldEntityMappingService.Instantiate(null, "PlacementCursor", this.InterpreterContext);
			if (original != null)
			{
				this.DistrictTypeCityExtensionCursor = (UnityEngine.Object.Instantiate(original) as GameObject);
				if (this.DistrictTypeCityExtensionCursor != null)
				{
					this.DistrictTypeCityExtensionCursor.SetActive(false);
				}
				UnityEngine.Object.Destroy(original);
			}
		}
		if (this.DistrictTypeExploitationCursors == null)
		{
			// PlacementCursorClass briefly gets an _Exploitation suffix so this Instantiate call
			// resolves with that class name. It is then put back to the plain type name, matching
			// what InitializeInterpreterContext registered.
			this.InterpreterContext.Register("PlacementCursorClass", this.GetType().ToString() + "_Exploitation");
			GameObject original = this.WorldEntityMappingService.Instantiate(null, "PlacementCursor", this.InterpreterContext);
			if (original != null)
			{
				// Six copies, matching the six orientations OnHighlightChanged iterates over.
				this.DistrictTypeExploitationCursors = new GameObject[6];
				for (int i = 0; i < 6; i++)
				{
					this.DistrictTypeExploitationCursors[i] = (UnityEngine.Object.Instantiate(original) as GameObject);
					if (this.DistrictTypeExploitationCursors[i] != null)
					{
						this.DistrictTypeExploitationCursors[i].SetActive(false);
					}
				}
				UnityEngine.Object.Destroy(original);
			}
			this.InterpreterContext.Register("PlacementCursorClass", this.GetType().ToString());
		}

	}

	/// <summary>
	/// A left click with a hovered target posts an OrderQueueConstruction for the tile under that
	/// target through the active player controller. With no hovered target, or no controller
	/// service, the click only backs out. Other buttons do nothing beyond the base call.
	/// </summary>
	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
		MouseButton mouseButton2 = mouseButton;
        //左键的处理
		if (mouseButton2 != MouseButton.Left)
		{
		}
        else {

            if (this.HighlightedCursorTarget != null)
            {
                //获取游戏服务
                global::Cyrotor.Unity.Game.IGameService gameService = global::Cyrotor.Unity.Framework.Services.GetService<global::Cyrotor.Unity.Game.IGameService>();
                //获取player控制服务
                IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                if (playerControllerRepositoryService != null)
                {
                    //获取点击位置
                    WorldPosition worldPosition = base.GlobalPositionningService.GetWorldPosition(this.HighlightedCursorTarget.transform.position);

                    //创建活动区建造订单
                    OrderQueueConstruction order = new OrderQueueConstruction(this.City.Empire.Index, this.City.GUID, (DepartmentOfIndustry.ConstructibleElement)this.ConstructibleElement, worldPosition, string.Empty);
                    playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
                }
                base.Back();
            }
            else
            {
                base.Back();
            }
        }
	}

	protected override void OnCursorDeactivate()
	{
		// The base call clears the context, destroys the ghosts and unsubscribes from the queue.
		// The persistent cursors are then detached and hidden so they are ready for the next
		// activation, and DisplayFidsEverywhere is switched off.
		base.OnCursorDeactivate();
		this.HighlightedCursorTarget = null;
		if (this.DistrictTypeCityExtensionCursor != null)
		{
			this.DistrictTypeCityExtensionCursor.transform.parent = null;
			this.DistrictTypeCityExtensionCursor.SetActive(false);
		}
		if (this.DistrictTypeExploitationCursors != null)
		{
			for (int i = 0; i < 6; i++)
			{
				if (this.DistrictTypeExploitationCursors[i] != null)
				{
					this.DistrictTypeExploitationCursors[i].transform.parent = null;
					this.DistrictTypeExploitationCursors[i].SetActive(false);
				}
			}
		}
		GameManager.Preferences.GameplayGraphicOptions.DisplayFidsEverywhere = false;
	}

    //光标目标变化时候触发的
	protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
	{
		// Runs on every highlight change. All cursors are first hidden and detached, then only the
		// first highlighted target is used. For that target the centre cursor snaps to it, each of
		// the six neighbours is tested and tinted, and the renderer gets a fresh area. If nothing
		// is highlighted, HighlightedCursorTarget stays null and the cursors stay hidden.
		base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
		if (this.DistrictTypeCityExtensionCursor != null)
		{
			this.DistrictTypeCityExtensionCursor.transform.parent = null;
			this.DistrictTypeCityExtensionCursor.SetActive(false);
		}
		if (this.DistrictTypeExploitationCursors != null)
		{
			for (int i = 0; i < 6; i++)
			{
				if (this.DistrictTypeExploitationCursors[i] != null)
				{
					this.DistrictTypeExploitationCursors[i].transform.parent = null;
					this.DistrictTypeExploitationCursors[i].SetActive(false);
				}
			}
		}
		this.HighlightedCursorTarget = null;
		for (int i = 0; i < cursorTargets.Length; i++)
		{
			if (cursorTargets[i].Highlighted)//如果光标目标高亮
			{
				if (this.DistrictTypeCityExtensionCursor != null)
				{
					this.DistrictTypeCityExtensionCursor.SetActive(true);
                    //设定光标的父对象及相关信息
					this.DistrictTypeCityExtensionCursor.transform.parent = cursorTargets[i].transform;
					this.DistrictTypeCityExtensionCursor.transform.localPosition = Vector3.zero;
				}
                //光标目标赋值
				this.HighlightedCursorTarget = cursorTargets[i] as CursorTarget;
                //然后是获取点击位置世界位置值然后传入worldposition当中
				WorldPosition worldPosition = base.GlobalPositionningService.GetWorldPosition(this.HighlightedCursorTarget.transform.position);
				if (this.ResourceRendererService != null)
				{
                    //删除掉旧的区域 之后会添加进去
					this.ResourceRendererService.Remove(this.worldArea);
				}
				// The new area starts with the hovered tile itself; exploitable neighbours and the
				// city's district tiles are appended below.
				this.worldArea = new WorldArea(new WorldPosition[]
				{
					worldPosition
				});
                if (this.DistrictTypeExploitationCursors != null)
                {
                    //判断光标目标周围是否可以放置城区
					for (int j = 0; j < 6; j++)
					{
						if (!(this.DistrictTypeExploitationCursors[j] == null))
						{
							bool isValidAroundForUnit = false;
							bool neighbourExplored = false;
							bool neighbourExploitable = false;
                            //获取目标周围相邻的位置
							WorldPosition districtTypeExploitationPosition = this.WorldPositionningService.GetNeighbourTile(worldPosition, (WorldOrientation)j,1);
							if (districtTypeExploitationPosition.IsValid)
							{
                                //查询位置周围是否有区域
								isValidAroundForUnit = this.AcceptDistrictTypeExploitation(districtTypeExploitationPosition, worldPosition, out neighbourExploitable, out neighbourExplored);
								isValidAroundForUnit &= neighbourExplored;
								isValidAroundForUnit &= neighbourExploitable;
							}
                            //获取目标周围位置的区域块
							WorldPatch worldPatch = base.GlobalPositionningService.GetWorldPatch(districtTypeExploitationPosition);
							if (worldPatch != null)
							{
								// If no patch is found for the neighbour, its cursor stays hidden
								// and detached from the reset at the top.
								this.DistrictTypeExploitationCursors[j].SetActive(isValidAroundForUnit);
								this.DistrictTypeExploitationCursors[j].transform.parent = worldPatch.RootedTransform;
								this.DistrictTypeExploitationCursors[j].transform.position = base.GlobalPositionningService.Get3DPosition(districtTypeExploitationPosition);
								Renderer[] componentsInChildren = this.DistrictTypeExploitationCursors[j].GetComponentsInChildren<Renderer>();
								for (int k = 0; k < componentsInChildren.Length; k++)
								{
									// Exploitable neighbours copy _TintColor0 into _TintColor and
									// join the rendered area; all others take _TintColor1.
									// Renderer.material gives each renderer its own material
									// instance, so the tint does not change the shared asset.
									if (neighbourExploitable)
									{
                                        //区域内的位置添加进去
										this.worldArea.WorldPositions.Add(districtTypeExploitationPosition);
                                        //光标颜色改变
										if (componentsInChildren[k].material.HasProperty("_TintColor0"))
										{
                                            Color color = componentsInChildren[k].material.GetColor("_TintColor0");
											componentsInChildren[k].material.SetColor("_TintColor", color);
										}
									}
									else
									{
										if (componentsInChildren[k].material.HasProperty("_TintColor1"))
										{
                                            Color color = componentsInChildren[k].material.GetColor("_TintColor1");
											componentsInChildren[k].material.SetColor("_TintColor", color);
										}
									}
								}
							}
						}
					}
				}
                if (this.ResourceRendererService != null)
				{
					// Every city district tile not already in the area is added. The whole area is
					// then filtered through Accept before rendering, so tiles that are in a
					// different region from the hovered tile, unexplored or not exploitable are
					// not drawn.
					for (int l = 0; l < this.City.Districts.Count; l++)
					{
						WorldPosition districtPosition = this.City.Districts[l].WorldPosition;
						if (!this.worldArea.Contains(districtPosition))
						{
							this.worldArea.WorldPositions.Add(districtPosition);
						}
					}
					this.ResourceRendererService.Add(from iterator in this.worldArea
					where this.Accept(iterator)
					select iterator);
				}
				// Only the first highlighted target is processed.
				break;
			}
		}
	}

	/// <summary>
	/// Caches the technique's IResourceRendererService, or null when there is no technique; the
	/// highlight code checks this before each renderer call.
	/// </summary>
	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		if (technique != null)
		{
			this.ResourceRendererService = technique.Services.GetService<IResourceRendererService>();
		}
		else
		{
			this.ResourceRendererService = null;
		}
	}

    //判断位置是否正确的核心函数
	private bool Accept(WorldPosition worldPosition)
	{
		// Relative positions are converted to constrained world positions before any lookup.
		worldPosition = base.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(worldPosition);
        //看看是否是有效位置
		if (!worldPosition.IsValid)
		{
			return false;
		}
		if (this.WorldPositionningService != null)
		{
            //获取服务区域号
			int regionIndex = this.WorldPositionningService.GetRegionIndex(worldPosition);
            //获取世界光标当前的位置
            int highlightedRegionIndex = this.WorldPositionningService.GetRegionIndex(WorldCursor.HighlightedWorldPosition);
			if (regionIndex != highlightedRegionIndex)
			{
				return false;
			}
            int explorationBits = this.WorldPositionningService.GetExplorationBits(worldPosition);
			if ((explorationBits & this.City.Empire.Bits) == 0)
			{
				return false;
			}
		}
		if (this.WorldPositionningService != null)
		{
			bool flag = false;
			bool isExploitable = this.WorldPositionningService.IsExploitable(worldPosition, 0);
			if (!flag && !isExploitable)
			{
				return false;
			}
		}
		return true;
	}

    //判断专门开地的位置是否可行
	private bool AcceptDistrictTypeExploitation(WorldPosition districtTypeExploitationPosition, WorldPosition districtTypeCenterPosition, out bool districtTypeExploitationPositionIsExploitable, out bool districtTypeExploitationPositionHasBeenExplored)
	{
		// Both out flags start false, so every early return leaves them assigned.
		districtTypeExploitationPositionIsExploitable = false;
		districtTypeExploitationPositionHasBeenExplored = false;
		districtTypeCenterPosition = base.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(districtTypeCenterPosition);
		if (!districtTypeCenterPosition.IsValid)
		{
			return false;
		}
		districtTypeExploitationPosition = base.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(districtTypeExploitationPosition);
		if (!districtTypeExploitationPosition.IsValid)
		{
			return false;
		}
		if (this.WorldPositionningService != null)
		{
            //获取服务区域号
			int regionIndex = this.WorldPositionningService.GetRegionIndex(districtTypeExploitationPosition);
            //获取区域中心的区域号 如果区域中心和位置不一样
            int centerRegionIndex = this.WorldPositionningService.GetRegionIndex(districtTypeCenterPosition);
			if (regionIndex != centerRegionIndex)
			{
				return false;
			}
            //和玩家探索位有交集的话
			int explorationBits = this.WorldPositionningService.GetExplorationBits(districtTypeExploitationPosition);
            if ((explorationBits & this.City.Empire.Bits) != 0)
			{
				districtTypeExploitationPositionHasBeenExplored = true;
			}
		}
		if (this.City.Districts != null)
		{
			for (int i = 0; i < this.City.Districts.Count; i++)
			{
                //如果包括该剥削区域的时候 不接收
				if (this.City.Districts[i].WorldPosition == districtTypeExploitationPosition)
				{
					// A neighbour already holding one of the city's districts is rejected even if
					// it is explored.
					return false;
				}
			}
		}
		if (this.WorldPositionningService != null)
		{
            //这里要是验证确定了某个位置可以开采
			districtTypeExploitationPositionIsExploitable = this.WorldPositionningService.IsExploitable(districtTypeExploitationPosition, 0);
		}
		return true;
	}
}
