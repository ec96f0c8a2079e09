/*
 * Keeps a list of world positions and asks the visibility renderer to enhance each one's hex,
 * undoing it on removal. Load must run before Add, Remove or Clear, since it creates the list, and
 * BindServices supplies both services. Duplicates are kept: each Add stores one entry and makes
 * one enhance call, and Remove takes out every equal entry with one remove call per entry.
 */
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;
public class DefaultResourceRenderer : WorldViewTechniqueAncillary, Cyrotor.Unity.Framework.IService, global::IResourceRendererService
{
	public IGlobalPositionningService GlobalPositionningService
	{
		get;
		private set;
	}

	private List<WorldPosition> positions;

	private IVisibilityRendererService visibilityRendererService;

	public override void Unload()
	{
		this.Clear();
		this.positions = null;
		this.visibilityRendererService = null;
		this.GlobalPositionningService = null;
		base.Unload();
	}

	public void Add(WorldPosition worldPosition)
	{
		// Positions are stored in constrained form; one that converts to an invalid position is
		// dropped without touching visibility.
		worldPosition = this.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(worldPosition);
		if (!worldPosition.IsValid)
		{
			return;
		}
		this.positions.Add(worldPosition);
		this.visibilityRendererService.AddFidsEnhanceVisibilityHex(worldPosition);
	}

	public void Add(IEnumerable<WorldPosition> collection)
	{
		IEnumerator<WorldPosition> enumerator = collection.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				WorldPosition current = enumerator.Current;
				this.Add(current);
			}
		}
		finally
		{
			if (enumerator != null)
			{
				enumerator.Dispose();
			}
		}
	}

	public override System.Collections.IEnumerator BindServices(Cyrotor.Unity.Framework.IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		yield return base.BindService<IGlobalPositionningService>(serviceContainer, delegate(IGlobalPositionningService service)
		{
			this.GlobalPositionningService = service;
		});
		yield return base.BindService<IVisibilityRendererService>(serviceContainer, delegate(IVisibilityRendererService service)
		{
			this.visibilityRendererService = service;
		});

		serviceContainer.AddService<global::IResourceRendererService>(this);
	}

	public void Clear()
	{
		// Each stored entry gets its own remove call, duplicates included, so the visibility
		// renderer sees as many removes as it saw adds.
		for (int i = 0; i < this.positions.Count; i++)
		{
			this.visibilityRendererService.RemoveFidsEnhanceVisibilityHex(this.positions[i]);
		}
		this.positions.Clear();
	}

	public WorldArea FromPositionsToWorldArea()
	{
		// The area lists positions in storage order, which swap-removal in Remove can rearrange.
		WorldArea area = new WorldArea();
		for (int i = 0; i < this.positions.Count; i++)
		{
			area.WorldPositions.Add(this.positions[i]);
		}
		return area;
	}

	public override System.Collections.IEnumerator Load()
	{
		yield return base.Load();
		this.positions = new List<WorldPosition>();
	}

	public void Remove(WorldPosition worldPosition)
	{
		// The argument is compared as given, without the conversion Add applies, so it matches
		// only if it equals a stored, already constrained position.
		for (int i = 0; i < this.positions.Count; i++)
		{
			if (this.positions[i] == worldPosition)
			{
				// Swap-remove makes removal fast but breaks ordering. The loop steps back so the
				// element swapped into slot i is checked too.
				this.positions[i] = this.positions[this.positions.Count - 1];
				this.positions.RemoveAt(this.positions.Count - 1);
				this.visibilityRendererService.RemoveFidsEnhanceVisibilityHex(worldPosition);
				i--;
			}
		}
	}

	public void Remove(IEnumerable<WorldPosition> collection)
	{
		IEnumerator<WorldPosition> enumerator = collection.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				WorldPosition current = enumerator.Current;
				this.Remove(current);
			}
		}
		finally
		{
			if (enumerator != null)
			{
				enumerator.Dispose();
			}
		}
	}
}
