/*
 * Service that produces new 64-bit AI entity GUIDs.
 */
using Cyrotor.Unity.Framework;

public interface IAIEntityGUIDAIHelper : IService
{
	ulong GenerateAIEntityGUID();
}
