namespace Cyrotor.Unity.Runtime
{
    /// <summary>
    /// How far a build opens its internal features, from the most open (Dev) to none (Public); a
    /// feature is open when the build's accessibility is at or below the feature's.
    /// </summary>
    public enum Accessibility
    {
        Dev,
        Casual,
        Beta,
        Public,
    }
}
