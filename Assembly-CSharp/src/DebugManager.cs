/*
 * Exposes the framework debug manager under a project-level type, adding nothing.
 */
using Cyrotor.Unity.Debug;

public class DebugManager : Cyrotor.Unity.Debug.DebugManager
{
}
