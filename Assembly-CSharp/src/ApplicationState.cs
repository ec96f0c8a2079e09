/*
 * Application-level finite state that adds nothing to its FiniteState base.
 */
using Cyrotor.Unity.Framework;


public class ApplicationState : FiniteState
{
}
