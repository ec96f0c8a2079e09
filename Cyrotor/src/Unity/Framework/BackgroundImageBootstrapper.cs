namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// The background shown while the application boots. No scene places it and no art ships, so it shows nothing.
    /// </summary>
    public class BackgroundImageBootstrapper : Behaviour
    {
    }
}
