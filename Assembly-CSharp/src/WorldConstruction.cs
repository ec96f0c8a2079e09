/*
 * Ties a view object to a Construction game entity. Ignite casts the entity, throwing if it is not
 * a Construction, and gets the positioning service. It then parents the transform under the world
 * patch at that position and moves it to the matching 3D point. Last, it builds helper content,
 * which Release clears.
 */
using System.Collections;
using Cyrotor.Unity.Game;
using UnityEngine;

public class WorldConstruction : WorldEntity
{
	private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContent;

	public Construction Construction { get; private set; }

	/// <summary>
	/// Reads and writes go straight to the wrapped Construction, so this property is usable only
	/// after Ignite has set Construction.
	/// </summary>
	public override WorldPosition WorldPosition
	{
		get
		{ 
			return this.Construction.WorldPosition;
		}
		set
		{
			this.Construction.WorldPosition = value;
		}
	}

	protected IGlobalPositionningService GlobalPositionningService { get; private set; }				

	public override IEnumerator Ignite(IGameEntity gameEntity, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
	{
		yield return base.Ignite(gameEntity, serviceProvider);
		this.Construction = gameEntity as Construction;
		if (this.Construction == null)
		{
			throw new System.InvalidOperationException("The game entity is not a construction.");
		}			
		GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
		
		WorldPatch parent = this.GlobalPositionningService.GetWorldPatch(this.WorldPosition);
		base.transform.parent = parent.RootedTransform;
		
		Vector3 targetPosition = this.GlobalPositionningService.Get3DPosition(this.Construction.WorldPosition);
		base.transform.position = targetPosition;

		this.worldEntityHelperContent = new WorldEntityHelper.WorldEntityHelperContent();

		// Both helpers record what they add in worldEntityHelperContent; Release clears it before
		// calling the base release.
		WorldEntityHelper.CombinesMeshIFP(this, this.WorldPosition, PrimitiveLayerMask.WorldConstruction, PrimitiveLayerMask.WorldConstructionFx, this.worldEntityHelperContent);
		WorldEntityHelper.AddCircularProtection(this, this.Construction.WorldPosition, 0.5f, this.worldEntityHelperContent);
	}				

	public override void Release()
	{
		this.worldEntityHelperContent.Clear();
		base.Release();
	}		

	public static implicit operator Construction(WorldConstruction worldConstruction)
	{
		return worldConstruction.Construction;
	}
}
