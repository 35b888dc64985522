using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// Holds when the downloadable content it names is shared in the game (every player of the
/// session has it); Inverted flips the result. The object or context it is checked against plays
/// no part, and may be null.
/// </summary>
public class DownloadableContentPrerequisite : Prerequisite
{
	public StaticString DownloadableContentName { get; set; }

	[XmlText]
	public string XmlSerializableDownloadableContentName
	{
		get
		{
			return StaticString.IsNullOrEmpty(this.DownloadableContentName) ? string.Empty : (string)this.DownloadableContentName;
		}

		set
		{
			this.DownloadableContentName = value;
		}
	}

	public override bool Check(InterpreterContext context)
	{
		return this.Check((SimulationObject)null);
	}

	public override bool Check(SimulationObject simulationObject)
	{
		IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
		bool shared = downloadableContentService != null && !StaticString.IsNullOrEmpty(this.DownloadableContentName) && downloadableContentService.IsShared(this.DownloadableContentName);
		return this.Inverted ? !shared : shared;
	}

	public override string ToString()
	{
		return this.XmlSerializableDownloadableContentName;
	}
}
