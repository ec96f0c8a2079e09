using System.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// A view: an engine object that the view manager loads once, then activates while it is the
    /// current view and deactivates when another view takes its place.
    /// </summary>
    public class View : Behaviour
    {
        public virtual void Activate(bool active, params object[] parameters)
        {
            base.gameObject.SetActive(active);
        }

        protected internal virtual IEnumerator Load()
        {
            yield break;
        }
    }
}
