using System;

namespace Cyrotor.Unity.Game
{
    /// <summary>
    /// A step of a game creation, with the part done so far (0 to 1).
    /// </summary>
    public class CreateGameProgressChangeEventArgs : EventArgs
    {
        public CreateGameProgressChangeEventArgs(float progress, string step)
        {
            this.Progress = progress;
            this.Step = step;
        }

        public float Progress { get; private set; }

        public string Step { get; private set; }
    }
}
