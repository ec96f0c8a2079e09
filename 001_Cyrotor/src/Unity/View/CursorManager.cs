using System.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// Gives the cursor and cursor target services.
    /// </summary>
    public class CursorManager : Manager, ICursorService, ICursorTargetService
    {
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            Services.AddService<ICursorService>(this);
            Services.AddService<ICursorTargetService>(this);
        }
    }
}
