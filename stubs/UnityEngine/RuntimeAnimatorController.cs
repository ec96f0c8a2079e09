// Stands in for the engine's UnityEngine.RuntimeAnimatorController: the state machine asset an Animator runs. Such
// assets come from Resources only, and none ship.
namespace UnityEngine
{
    /// <summary>
    /// An animator state machine asset.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
    }
}
