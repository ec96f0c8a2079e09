/*
 * Internal lookup of a PlayerController by its StaticString id.
 */
using Cyrotor;

internal interface IPlayerControllerRepositoryControl
{
    PlayerController GetPlayerControllerById(StaticString id);
}
