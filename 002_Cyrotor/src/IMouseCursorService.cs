/*
 * A service with a matched pair of calls that add and remove a StaticString key.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IMouseCursorService : IService
{
	void AddKey(StaticString key);

	void RemoveKey(StaticString key);
}
