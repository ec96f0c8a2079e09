namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Stand-in for the boot background that plays a Bink movie: the movie codec is not rebuilt, so it
    /// shows nothing.
    /// </summary>
    public class BackgroundBinkMovieBootstrapper : BackgroundImageBootstrapper
    {
    }
}
