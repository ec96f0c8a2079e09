/// <summary>
/// Plays its automatic audio events only while the exploration bits last passed to
/// OnWorldPositionExplored are nonzero; WorldVisibilityRefreshedListener sends that message. Once
/// the emitter is ready, each new value plays or pauses the events, disabling pauses them, and
/// enabling resumes them if audible.
/// </summary>
public class WorldVisibilityConstrainedAudioEmitter : AudioEmitter
{
    #region Private Variables

    private int explorationBits;

    #endregion Private Variables

    #region Private Properties

    private bool Audible
    {
        get
        {
            return this.explorationBits != 0;
        }
    }

    #endregion Private Properties

    #region Private Methods

    protected override void OnDisable()
    {
        if (!this.IsReady)
        {
            return;
        }

        base.PauseAutomaticEvents();
    }

    protected override void OnEnable()
    {
        if (!this.IsReady)
        {
            return;
        }

        if (this.Audible)
        {
            base.PlayAutomaticEvents();
        }
    }

    protected virtual void OnWorldPositionExplored(int explorationBits)
    {
        this.explorationBits = explorationBits;
        if (!this.IsReady)
        {
            // Before the emitter is ready, the choice goes into the start flag instead of playing
            // now.
            this.playAutomaticEventsAtStart = this.Audible;
            return;
        }

        if (this.Audible)
        {
            base.PlayAutomaticEvents();
        }
        else
        {
            base.PauseAutomaticEvents();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        this.playAutomaticEventsAtStart = this.Audible;
    }

    #endregion Private Methods
}
