using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// A view: an engine object that the view manager loads once, then activates and focuses while it is the
    /// current view and unfocuses and deactivates when another view takes its place. A loaded view loads the
    /// current game (the game service's, when one is set) and unloads it when the game is released.
    /// </summary>
    public class View : Behaviour
    {
        private IGameService gameService;

        public virtual ICameraController CameraController
        {
            get { return null; }
        }

        public bool IsFocused { get; private set; }

        protected ICameraService CameraService { get; private set; }

        protected IGame Game { get; private set; }

        public virtual void Activate(bool active, params object[] parameters)
        {
            base.gameObject.SetActive(active);
        }

        public virtual void Focus(bool focused)
        {
            this.IsFocused = focused;
        }

        protected internal virtual IEnumerator Load()
        {
            this.CameraService = Services.GetService<ICameraService>();
            this.gameService = Services.GetService<IGameService>();
            if (this.gameService != null)
            {
                this.gameService.GameChange += this.GameService_GameChange;
            }

            yield break;
        }

        /// <summary>
        /// Loads the game service's game when the view holds none yet (the view manager calls it after Load).
        /// </summary>
        protected internal IEnumerator LoadCurrentGame()
        {
            if (this.gameService != null && this.gameService.Game != null && this.Game == null)
            {
                yield return this.LoadGame(this.gameService.Game);
            }
        }

        protected virtual IEnumerator LoadGame(IGame game)
        {
            this.Game = game;
            yield break;
        }

        protected virtual void UnloadGame(IGame game)
        {
            this.Game = null;
        }

        protected virtual void OnDestroy()
        {
            if (this.gameService != null)
            {
                this.gameService.GameChange -= this.GameService_GameChange;
                this.gameService = null;
            }
        }

        private void GameService_GameChange(object sender, GameChangeEventArgs e)
        {
            if (e.Action == GameChangeAction.Releasing && this.Game != null && this.Game == e.Game)
            {
                this.UnloadGame(e.Game);
            }
            else if (e.Action == GameChangeAction.Set && e.Game != null && this.Game == null)
            {
                base.StartCoroutine(this.LoadGame(e.Game));
            }
        }
    }
}
