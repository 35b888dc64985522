/*
 * Keeps an empire's quest journal as a serializable agency. Initialization fetches the game
 * service and creates an empty journal. XML reading and writing round-trip the journal after the
 * base agency data. Loading a game puts every in-progress quest back into that game's quest
 * repository.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;

[Diagnostics.TagAttribute("Agency")]
public class DepartmentOfInternalAffairs : Cyrotor.Unity.Game.Agency, IXmlSerializable
{
	public DepartmentOfInternalAffairs(Empire empire)
        : base(empire)
    {
    }

	public QuestJournal QuestJournal { get; private set; }

	private IGameService GameService { get; set; }

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		// Must come after base.ReadXml so the element order matches WriteXml, which writes the
		// base data first; the journal read here replaces the current one.
		this.QuestJournal = reader.ReadElementSerializable<QuestJournal>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		IXmlSerializable questJournal = this.QuestJournal;
		writer.WriteElementSerializable<IXmlSerializable>(ref questJournal);
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		this.GameService = Services.GetService<IGameService>();
		Diagnostics.Assert(this.GameService != null);
		this.QuestJournal = new QuestJournal();
    }

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
	}

	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
        yield return base.OnLoadGame(game);

        IQuestRepositoryService questRepositoryService = game.Services.GetService<IQuestRepositoryService>();
        // With no quest repository service in the loaded game, the journal is kept but no quest is
        // registered.
        if (questRepositoryService != null)
        {
            foreach (Quest quest in this.QuestJournal[QuestState.InProgress])
            {
                // Quests the repository already holds are skipped, so a repeated load does not
                // register the same GUID twice.
                if (!questRepositoryService.Contains(quest.GUID))
                {
                    questRepositoryService.Register(quest);
                }
            }
        }
    }

	protected override void OnRelease()
	{
		base.OnRelease();
		this.GameService = null;
	}
}
