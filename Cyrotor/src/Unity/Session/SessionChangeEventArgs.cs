/*
 * Carries which change happened and to which session; both are set once in the constructor, and
 * only this class can change them.
 */
using System;

namespace Cyrotor.Unity.Session
{
    /// <summary>
    /// A change of a session's life.
    /// </summary>
    public class SessionChangeEventArgs : EventArgs
    {
        public SessionChangeEventArgs(SessionChangeAction action, Session session)
        {
            this.Action = action;
            this.Session = session;
        }

        public SessionChangeAction Action { get; private set; }

        public Session Session { get; private set; }
    }
}
