using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// Shows one view at a time: a posted view change makes (or finds) the view of that type and
    /// activates it in place of the current one.
    /// </summary>
    public interface IViewService : IService
    {
        View CurrentView { get; }

        void PostViewChange(Type type, params object[] parameters);

        View FindByType(Type type);
    }
}
