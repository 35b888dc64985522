/*
 * Internal lookup of a PlayerController by its StaticString identifier.
 */
using Cyrotor;

internal interface IPlayerControllerRepositoryControl
{
  PlayerController GetPlayerControllerById(StaticString id);
}
