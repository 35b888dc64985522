/*
 * Service that processes a GameServerPingMessage as a ping response.
 */
using Cyrotor.Unity.Framework;

public interface IPingServiceManager : IService
{
  void ProcessPingResponse(GameServerPingMessage message);
}
