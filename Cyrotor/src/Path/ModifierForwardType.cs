namespace Cyrotor.Path
{
    /// <summary>
    /// Where a simulation object forwards the modifiers of its descriptors.
    /// </summary>
    public enum ModifierForwardType
    {
        TargetAndChildren,
        ChildrenOnly,
        All
    }
}
