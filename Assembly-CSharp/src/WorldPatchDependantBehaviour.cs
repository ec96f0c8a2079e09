using UnityEngine;

/// <summary>
/// The base of the behaviours placed below a world patch whose content (primitives, instances) lives in
/// the patch's renderers: when the patch renderers clear their objects, each such behaviour is told to
/// drop its content at once.
/// </summary>
public class WorldPatchDependantBehaviour : Cyrotor.Unity.Framework.Behaviour
{
	/// <summary>
	/// Whether the content was cleared since the behaviour last made it.
	/// </summary>
	public bool IsContentCleared { get; protected set; }

	/// <summary>
	/// Tells every WorldPatchDependantBehaviour of the object and of its children to clear its content.
	/// </summary>
	public static void ClearContentASAP(GameObject gameObject)
	{
		if (gameObject == null)
		{
			return;
		}

		foreach (WorldPatchDependantBehaviour behaviour in gameObject.GetComponentsInChildren<WorldPatchDependantBehaviour>(true))
		{
			behaviour.ClearContentASAP();
		}
	}

	public virtual void ClearContentASAP()
	{
		this.IsContentCleared = true;
	}
}
