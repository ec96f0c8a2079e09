using Cyrotor.Unity.View;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Stays on screen while the application boots, and leaves once the view service shows its first
    /// view.
    /// </summary>
    public class BackgroundImageBootstrapper : Behaviour
    {
        private void Update()
        {
            IViewService viewService = Services.GetService<IViewService>();
            if (viewService != null && viewService.CurrentView != null)
            {
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }
    }
}
