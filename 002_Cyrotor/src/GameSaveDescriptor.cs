/*
 * Holds metadata for a saved game, serialized through XmlSerializer; the raw bytes and the source
 * file name are kept out of the XML. The constructor starts each descriptor with a new session
 * descriptor, a null source and an empty file name.
 */
using System;
using System.Xml.Serialization;

public class GameSaveDescriptor
{
	[XmlAttribute]
	public bool Closed
	{
		get;
		set;
	}

	[XmlIgnore]
	public string TitleWithTurn
	{
		get
		{
			string result;
			// Only the autosave title is localized and given a turn, shown as Turn + 1, so a
			// stored Turn of 4 displays as 5; every other title is returned unchanged.
			if (this.Title == GameManager.AutoSaveFileName)
			{
				result = string.Format(AgeLocalizer.Instance.LocalizeString("%SaveFileFormat"), AgeLocalizer.Instance.LocalizeString(this.Title), this.Turn + 1);
			}
			else
			{
				result = this.Title;
			}
			return result;
		}
	}

	public DateTime DateTime { get; set; }

	public GameSaveSessionDescriptor GameSaveSessionDescriptor { get; set; }

	public System.Guid GUID { get; set; }

	public int Reloads { get; set; }

	[XmlElement("RuntimeModule")]
	public string[] RuntimeModules { get; set; }

	[XmlIgnore]
	public byte[] Source { get; set; }

	[XmlIgnore]
	public string SourceFileName { get; set; }

	public string Title { get; set; }

	public int Turn { get; set; }

	public Cyrotor.Unity.Framework.Version Version { get; set; }

	public GameSaveDescriptor()
	{
		this.GameSaveSessionDescriptor = new GameSaveSessionDescriptor();
		this.Source = null;
		this.SourceFileName = string.Empty;
	}
}
