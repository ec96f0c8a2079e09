using System;

namespace Cyrotor.Unity.Session
{
    /// <summary>
    /// A lobby data entry that changed, with its new text.
    /// </summary>
    public class LobbyDataChangeEventArgs : EventArgs
    {
        public LobbyDataChangeEventArgs(string key, object data)
        {
            this.Key = key;
            this.Data = data;
        }

        public string Key { get; private set; }

        public object Data { get; private set; }
    }
}
