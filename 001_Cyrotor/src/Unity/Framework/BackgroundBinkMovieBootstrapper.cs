namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Stand-in for the boot background that plays a Bink movie: the movie codec is not rebuilt, so it
    /// shows nothing; like the image bootstrapper it leaves once the first view is shown.
    /// </summary>
    public class BackgroundBinkMovieBootstrapper : BackgroundImageBootstrapper
    {
    }
}
