/*
 * Merges per-patch tile statistics into one screen-wide figure per name for each
 * WorldViewTechnique, then publishes them after each world render. Acquire returns the instance
 * shared by that technique and counts references; it hooks WorldRenderer.PostDraw when it creates
 * the instance. Release decrements the count and, at zero, unhooks and forgets the instance. Patch
 * renderers call Draw during a frame to add their counts, with the left-side share weighted by
 * where the patch sits on screen. WorldRenderer_PostDraw sends each name's screen share and
 * left/right balance to the statistics service, then zeroes every total for the next frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Cyrotor;
using UnityEngine;

public class DefaultWorldViewStatisticsPatchRendererController
{
	/// <summary>
	/// Immutable pair of a total tile count and how many of those tiles lie on the left side.
	/// </summary>
	public struct WorldViewStatistics
	{
		public readonly int NumberOfTiles;

		public readonly int NumberOfTilesOnTheLeftSide;

		public StaticString StatisticName;

		public WorldViewStatistics(StaticString statisticName, int numberOfTiles, int numberOfTilesOnTheLeftSide)
		{
			this.StatisticName = statisticName;
			this.NumberOfTiles = numberOfTiles;
			this.NumberOfTilesOnTheLeftSide = numberOfTilesOnTheLeftSide;
		}

		/// <summary>
		/// Maps the left-side fraction from 0..1 onto -1..1. All tiles on the left gives 1 and half
		/// gives 0; 3 of 4 gives 2*0.75-1 = 0.5. A name with no tiles reports 0.
		/// </summary>
		public float Panoramic
		{
			get
			{
				if (this.NumberOfTiles <= 0)
				{
					return 0f;
				}
				return Mathf.Clamp(2f * ((float)this.NumberOfTilesOnTheLeftSide / (float)this.NumberOfTiles) - 1f, -1f, 1f);
			}
		}

		/// <summary>
		/// Share of all tiles added this frame; 25 of 100 gives 0.25. Returns 0 when the total is
		/// not positive.
		/// </summary>
		public float GetScreenOccupationPercent(int tilesCount)
		{
			if (tilesCount <= 0)
			{
				return 0f;
			}
			return Mathf.Clamp((float)this.NumberOfTiles / (float)tilesCount, 0f, 1f);
		}
	}

	/// <summary>
	/// One instance per technique, so every patch of the same view adds into the same totals.
	/// </summary>
	private static Dictionary<WorldViewTechnique, DefaultWorldViewStatisticsPatchRendererController> controllers = new Dictionary<WorldViewTechnique, DefaultWorldViewStatisticsPatchRendererController>();

	private readonly List<StaticString> statisticsNames = new List<StaticString>();

	private readonly Dictionary<StaticString, WorldViewStatistics> renderStatistics = new Dictionary<StaticString, WorldViewStatistics>();

	/// <summary>
	/// Number of outstanding Acquire calls; the PostDraw hook stays attached while this is above
	/// zero.
	/// </summary>
	private int ReferenceCount { get; set; }

	private WorldViewTechnique WorldViewTechnique { get; set; }

	/// <summary>
	/// Sum of NumberOfTiles over every Draw call since the last PostDraw, across all names.
	/// </summary>
	private int tilesCount;

	private IWorldViewStatisticsService worldViewStatisticsService;

	[SuppressMessage("Gendarme.Rules.Correctness", "ReviewRedundantIfStatementRule", Justification = "needed for loading controllers list in scene")]
	public static DefaultWorldViewStatisticsPatchRendererController Acquire(WorldViewTechnique technique)
	{
		if (technique == null)
		{
			throw new ArgumentNullException("technique");
		}
		DefaultWorldViewStatisticsPatchRendererController controller = null;
		if (DefaultWorldViewStatisticsPatchRendererController.controllers.TryGetValue(technique, out controller))
		{
			controller.ReferenceCount++;
			return controller;
		}
		controller = new DefaultWorldViewStatisticsPatchRendererController
		{
			ReferenceCount = 1,
			WorldViewTechnique = technique
		};
		DefaultWorldViewStatisticsPatchRendererController.controllers.Add(technique, controller);
		if (technique.WorldController != null)
		{
			WorldRenderer worldRenderer = technique.WorldController.GetComponent<WorldRenderer>();
			if (worldRenderer != null)
			{
				worldRenderer.PostDraw += controller.WorldRenderer_PostDraw;
			}
		}
		return controller;
	}

	/// <summary>
	/// Clears the shared per-name totals. statisticsNames keeps its names, so PostDraw still resets
	/// them.
	/// </summary>
	public void InitializeData(WorldViewTechnique technique)
	{
		if (technique == null)
		{
			return;
		}
		this.worldViewStatisticsService = technique.GetService<IWorldViewStatisticsService>();
		this.renderStatistics.Clear();
	}

	[SuppressMessage("Gendarme.Rules.Correctness", "ReviewRedundantIfStatementRule", Justification = "needed for loading controllers list in scene")]
	public void Release()
	{
		this.ReferenceCount--;
		if (this.ReferenceCount != 0)
		{
			return;
		}
		if (this.WorldViewTechnique != null)
		{
			if (this.WorldViewTechnique.WorldController != null)
			{
				WorldRenderer worldRenderer = this.WorldViewTechnique.WorldController.GetComponent<WorldRenderer>();
				if (worldRenderer != null)
				{
					worldRenderer.PostDraw -= this.WorldRenderer_PostDraw;
				}
			}
			DefaultWorldViewStatisticsPatchRendererController.controllers.Remove(this.WorldViewTechnique);
			this.WorldViewTechnique = null;
		}
		if (this.renderStatistics != null)
		{
			this.renderStatistics.Clear();
			this.worldViewStatisticsService = null;
		}
		this.WorldViewTechnique = null;
	}

	public void Draw(IEnumerable<WorldViewStatistics> patchRenderStatistics, WorldPatch worldPatch, float patchPanoramic)
	{
		// alpha is 0.5 for a centered patch, 1 at panoramic 1 and above, and 0 at -1 and below.
		// beta is 1 at the center, falling to 0 at a magnitude of 1 or more.
		float alpha = Mathf.Clamp(patchPanoramic / 2f + 0.5f, 0f, 1f);
		float beta = (1f - Mathf.Clamp01(Mathf.Abs(patchPanoramic)));
		foreach (WorldViewStatistics linkStatistics in patchRenderStatistics)
		{
			StaticString linkStatisticList = linkStatistics.StatisticName;
			if (!this.renderStatistics.ContainsKey(linkStatisticList))
			{
				this.renderStatistics.Add(linkStatisticList, new WorldViewStatistics(linkStatisticList, 0, 0));
				this.statisticsNames.Add(linkStatisticList);
			}
			// The left count blends the patch's screen side with each name's own balance. For 10
			// tiles with 6 on the left (balance 0.2) in a centered patch: 0.5*10 + 1*0.2*10/2 = 6.
			// At panoramic 1 all 10 count as left. The result is clamped to 0..NumberOfTiles.
			int numberOfTiles = Mathf.RoundToInt(alpha * linkStatistics.NumberOfTiles + beta * linkStatistics.Panoramic * linkStatistics.NumberOfTiles / 2);
			numberOfTiles = Mathf.Clamp(numberOfTiles, 0, linkStatistics.NumberOfTiles);
			this.tilesCount += linkStatistics.NumberOfTiles;
			WorldViewStatistics patchRenderStatistic = this.renderStatistics[linkStatisticList];
			this.renderStatistics[linkStatisticList] = new WorldViewStatistics(patchRenderStatistic.StatisticName, patchRenderStatistic.NumberOfTiles + linkStatistics.NumberOfTiles, patchRenderStatistic.NumberOfTilesOnTheLeftSide + numberOfTiles);
		}
	}

	[SuppressMessage("Gendarme.Rules.Correctness", "ReviewRedundantIfStatementRule", Justification = "required by script")]
	[SuppressMessage("Gendarme.Rules.Correctness", "MethodCanBeMadeStaticRule", Justification = "delegate must be instance method")]
	[SuppressMessage("Gendarme.Rules.Performance", "AvoidUnneededPropertyAccessRule", Justification = "required by script")]
	private void WorldRenderer_PostDraw(object sender, Camera camera)
	{
		if (this.worldViewStatisticsService != null)
		{
			foreach (KeyValuePair<StaticString, WorldViewStatistics> keyValuePair in this.renderStatistics)
			{
				this.worldViewStatisticsService.RegisterStatistics(keyValuePair.Value.StatisticName, keyValuePair.Value.GetScreenOccupationPercent(this.tilesCount), keyValuePair.Value.Panoramic);
			}
		}
		this.tilesCount = 0;
		for (int index = 0; index < this.statisticsNames.Count; index++)
		{
			StaticString statisticName = this.statisticsNames[index];
			this.renderStatistics[statisticName] = new WorldViewStatistics(statisticName, 0, 0);
		}
	}
}
