/*
 * Exposes the framework event manager under a project-level type, adding nothing.
 */
using Cyrotor.Unity.Event;

public class EventManager : Cyrotor.Unity.Event.EventManager
{
}
