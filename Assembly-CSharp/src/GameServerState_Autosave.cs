/*
 * Saves the game in a coroutine as an incremental autosave, then asks the server to move to
 * GameServerState_Turn_Begin.
 */
using System.Collections;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Serialization;

public class GameServerState_Autosave : GameServerState
{
    #region Fields

    private Cyrotor.Coroutine coroutine;

    #endregion

    #region Constructors and Destructors

    public GameServerState_Autosave(GameServer gameServer) : base(gameServer)
    {
    }

    #endregion

    #region Public Methods and Operators

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        // Begin must come before Run, because Run steps this coroutine.
        this.coroutine = Cyrotor.Coroutine.StartCoroutine(this.RunAsync());
    }

    public override void End(bool abort)
    {
        // Dropped on End, so a later Begin starts a fresh save.
        this.coroutine = null;

        base.End(abort);
    }

    public override void Run()
    {
        base.Run();

        this.coroutine.Run();
        if (this.coroutine.IsFinished)
        {
            // Without a serialization service the coroutine ends on its first step, so the state
            // moves on without saving.
            this.GameServer.PostStateChange(typeof(GameServerState_Turn_Begin));
        }
    }

    #endregion

    #region Methods

    private IEnumerator RunAsync()
    {
        var gameSerializationService = Services.GetService<IGameSerializationService>();
        if (gameSerializationService != null)
        {
            string title = "%AutoSaveFileName";
            // The title gives "%AutoSaveFileName.zip" inside the game save directory, so every
            // autosave writes that same path.
            string outputFileName = Path.Combine(Cyrotor.Unity.Framework.Application.GameSaveDirectory, string.Format("{0}.zip", title));
            var gameSaveOptions = GameSaveOptions.AutoSave | GameSaveOptions.Incremental;
            yield return gameSerializationService.SaveGameAsync(title, outputFileName, gameSaveOptions);
        }
    }

    #endregion
}
