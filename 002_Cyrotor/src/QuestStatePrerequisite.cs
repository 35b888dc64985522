/*
 * Prerequisite that holds when the empire behind a simulation object has a quest of a given
 * definition in a given state, optionally with one named step in a given step state. Check finds
 * the empire whose simulation object has the same name. It then looks first at that empire's
 * quests in the quest repository, and only when none matches does it fall back to the empire's
 * quest journal filtered by the wanted state. The inherited Inverted flag flips the final answer.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class QuestStatePrerequisite : Prerequisite
{
    public QuestStatePrerequisite()
    {
    }

    [XmlAttribute]
    public string QuestDefinitionName { get; set; }

    [XmlAttribute]
    public QuestState QuestState { get; set; }

    [XmlAttribute]
    public string QuestStepName { get; set; }

    [XmlAttribute]
    public QuestState QuestStepState { get; set; }

    public override bool Check(SimulationObject simulationObject)
    {
        // Starts false, so a missing game service, game, empire or matching quest counts as not
        // met. When Inverted is set, the same cases count as met.
        bool result = false;
        IGameService service = Services.GetService<IGameService>();
        if (service != null)
        {
            Game game = service.Game as Game;
            if (game != null && game.Empires != null)
            {
                // Empires are matched by simulation object name. An object that is not an empire's
                // own simulation object finds no empire and leaves the result false.
                var empire = game.Empires.FirstOrDefault((Empire emp) => emp.SimulationObject.Name == simulationObject.Name);
                if (empire != null)
                {
                    Quest questOfEmpire = null;
                    var questRepository = game.Services.GetService<IQuestRepositoryService>();
                    if (questRepository != null)
                    {
                        var quests = questRepository.AsEnumerable(empire.Index);
                        foreach (var quest in quests)
                        {
                            // A repository quest must match the definition name, belong to exactly
                            // this empire's bits and pass the step check. The first such quest
                            // decides the result.
                            if (quest != null && quest.QuestDefinition != null && quest.QuestDefinition.Name == QuestDefinitionName && quest.EmpireBits == empire.Bits && CheckStepState(quest))
                            {
                                questOfEmpire = quest;
                                break;
                            }
                        }

                        if (questOfEmpire != null)
                        {
                            if (GameManager.Preferences.QuestVerboseMode)
                            {
                                Diagnostics.Log("[Quest] QuestStatePrerequisite of currently active quest {2}: wanted state = {0} and current state = {1}", new object[] { QuestState, questOfEmpire.QuestState, QuestDefinitionName });
                            }
                            // Only the overall quest state is compared here; the step state was
                            // already checked when the quest was picked.
                            result = questOfEmpire.QuestState == QuestState;
                        }
                    }

                    // Reached when the repository is missing or holds no matching quest, for
                    // example when its step state differs.
                    if (questOfEmpire == null)
                    {
                        var agency = empire.GetAgency<DepartmentOfInternalAffairs>();
                        if (agency != null)
                        {
                            Diagnostics.Assert(agency.QuestJournal != null, "Department has not quest journal.");
                            // The journal is read for the wanted state, so any entry there with
                            // the right definition and step state satisfies the check.
                            var questCollection = agency.QuestJournal.Read(QuestState);
                            if (questCollection != null && questCollection.Count > 0)
                            {
                                result = questCollection.Any(quest => quest.QuestDefinition != null &&
                                                                      quest.QuestDefinition.Name == QuestDefinitionName &&
                                                                      CheckStepState(quest));

                                if (GameManager.Preferences.QuestVerboseMode)
                                {
                                    Diagnostics.Log("[Quest] QuestStatePrerequisite of completed quest {0} = {1}", QuestDefinitionName, result);
                                }
                            }
                            else
                            {
                                if (GameManager.Preferences.QuestVerboseMode)
                                {
                                    Diagnostics.Log("[Quest] QuestStatePrerequisite failed because quest {0} could not be found", QuestDefinitionName);
                                }
                            }
                        }
                    }
                }
            }
        }

        if (Inverted)
        {
            result = !result;
        }

        return result;
    }

    public override bool Check(InterpreterContext context)
    {
        // Delegates with the context's simulation object, so both overloads give the same answer.
        return Check(context.SimulationObject);
    }

    private bool CheckStepState(Quest quest)
    {
        if (!string.IsNullOrEmpty(QuestStepName))
        {
            int stepIndexByName = quest.GetStepIndexByName(QuestStepName);
            // An empty step name accepts any quest. A step name the quest lacks, or an index
            // outside StepStates, fails the check instead of throwing.
            return stepIndexByName >= 0 && stepIndexByName < quest.StepStates.Length && quest.StepStates[stepIndexByName] == QuestStepState;
        }
        return true;
    }
}
