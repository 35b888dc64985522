/*
 * Service that hands out IDecalClipper instances and takes them back through ReleaseClipper.
 */
using Cyrotor.Unity.Framework;

public interface IDecalManagerService : IService
{
	IDecalClipper GetOrCreateIDecalClipper();

	void ReleaseClipper(IDecalClipper decalClipper);
}
