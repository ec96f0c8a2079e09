/*
 * Base for helpers of a world view technique. Ignite records the container as the technique only
 * when it is one, Unload clears that reference, and Load does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public class WorldViewTechniqueAncillary : Ancillary {
	public WorldViewTechnique WorldViewTechnique {
		get;
		private set;
	}

	public override IEnumerator Ignite (IServiceContainer serviceContainer)
	{
		if (serviceContainer is WorldViewTechnique) {
			WorldViewTechnique = serviceContainer as WorldViewTechnique;
		}

		yield return base.Ignite (serviceContainer);
	}

	public virtual IEnumerator Load()
	{
		yield break;
	}

	public virtual void Unload()
	{
		WorldViewTechnique = null;
	}
}
