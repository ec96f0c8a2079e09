/// <summary>
/// The stages a world view technique change goes through: loaded, ready, releasing, released.
/// </summary>
public enum WorldViewTechniqueChangeAction
{
	Loaded,
	Ready,
	Releasing,
	Released
}
