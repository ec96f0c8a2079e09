/// <summary>
/// How a technology definition is shown: hidden, visible, or visible when unlocked.
/// </summary>
public enum TechnologyDefinitionVisibility
{
	Hidden,
	Visible,
	VisibleWhenUnlocked
}
