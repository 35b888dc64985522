// Stand-in for the Google Universal Analytics plugin (class GoogleUniversalAnalytics), through which
// GoogleAnalyticsManager sends event hits to Google Analytics. There is no network here: a hit is
// begun and "sent" but nothing leaves the process. What a caller sets (the application version, the
// switch that disables analytics, the type of the hit begun) is kept and read back.

/// <summary>
/// The analytics client: one instance, hits made of a begin, a send and event parameters.
/// </summary>
public class GoogleUniversalAnalytics
{
	private static GoogleUniversalAnalytics instance;

	/// <summary>
	/// True to turn analytics off: callers send no hit then.
	/// </summary>
	public bool analyticsDisabled;

	/// <summary>
	/// The kinds of hit.
	/// </summary>
	public enum HitType
	{
		event_hit,
	}

	/// <summary>
	/// The single client, made on first use.
	/// </summary>
	public static GoogleUniversalAnalytics Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new GoogleUniversalAnalytics();
			}
			return instance;
		}
	}

	/// <summary>
	/// The application version that hits report, as last set.
	/// </summary>
	public string ApplicationVersion { get; private set; }

	/// <summary>
	/// The type of the hit last begun; null when none is pending.
	/// </summary>
	public HitType? PendingHit { get; private set; }

	public void setApplicationVersion(string applicationVersion)
	{
		this.ApplicationVersion = applicationVersion;
	}

	public void beginHit(HitType hitType)
	{
		this.PendingHit = hitType;
	}

	/// <summary>
	/// Ends the pending hit. Nothing is sent: there is no network here.
	/// </summary>
	public void sendHit()
	{
		this.PendingHit = null;
	}

	/// <summary>
	/// An event hit (category, action, label, value). Nothing is sent: there is no network here.
	/// </summary>
	public void SendEventHit(string category, string action, string label, int value)
	{
	}

	public void SendEventHit(string category, string action, string label)
	{
		this.SendEventHit(category, action, label, -1);
	}

	public void SendEventHit(string category, string action, bool label)
	{
		this.SendEventHit(category, action, label.ToString());
	}

	public void SendEventHit(string category, string action, int label)
	{
		this.SendEventHit(category, action, label.ToString(), label);
	}
}
