namespace Cyrotor.Unity.Math
{
    /// <summary>
    /// An arc of the sight of an entity, as its line-of-sight data lists them (only the type is used so far).
    /// </summary>
    public struct Arc
    {
    }
}
