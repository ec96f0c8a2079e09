using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// The cursor service (given by the CursorManager): holds the current cursor, a component made on demand by its
    /// type, activated when it becomes current and deactivated when another takes its place.
    /// </summary>
    public interface ICursorService : IService
    {
        event EventHandler<CursorChangeEventArgs> CursorChanged;

        Cursor CurrentCursor { get; }

        Cursor LastCursor { get; }

        /// <summary>
        /// Remembers the current cursor and its parameters, for the next ChangeCursorBack.
        /// </summary>
        void Backup();

        void ChangeCursor(Type type, params object[] parameters);

        /// <summary>
        /// Goes back to the backed up cursor; without a backup to the given type, else to the last cursor.
        /// </summary>
        void ChangeCursorBack(Type type = null, params object[] parameters);

        bool HandleCancelRequest();
    }
}
