/*
 * Service that reports whether analytics are enabled and sends new-user metrics.
 */
using Cyrotor.Unity.Framework;

public interface IAnalyticsService : IService
{
	bool AreAnalyticsEnabled();

	void SendNewUserMetrics(bool isNewUser);
}
