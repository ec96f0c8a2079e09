namespace Cyrotor.Path
{
    /// <summary>
    /// The tokens of a simulation path, whose scope the simulation effect parser names.
    /// </summary>
    public class PathTokens
    {
    }
}
