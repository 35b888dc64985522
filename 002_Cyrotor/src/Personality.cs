/*
 * Holds the AI personality definitions attached to one empire and a Multipliers table merged from
 * them. Every successful add or remove rebuilds the table from scratch in list order: numeric
 * values multiply, booleans combine with AND, and any other text is replaced by the later
 * definition. Saving writes only the empire index and the definition names. Loading resolves the
 * names through the AIPersonalityDefinition database and adds them again, which rebuilds the
 * table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class Personality : IXmlSerializable
{
    #region Fields
    /// <summary>
    /// Changed only through AddPersonality and RemovePersonality, which keep Multipliers in step;
    /// Personalities exposes a read-only view of this same list.
    /// </summary>
    private List<AIPersonalityDefinition> personalities;
    #endregion
    #region Life cycle
    public Personality(Empire empire)
    {
        this.Empire = empire;
        this.personalities = new List<AIPersonalityDefinition>();
        this.Multipliers = new Dictionary<StaticString, object>();
        this.Personalities = this.personalities.AsReadOnly();
    }
    #endregion

    #region Serialization
    #region IXmlSerializable
    public void ReadXml(XmlReader reader)
    {
        Diagnostics.Assert(reader != null);

        // Get the empire index
        int empireIndex = reader.GetAttribute<int>("EmpireIndex");
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        Game game = gameService.Game as Game;
        Diagnostics.Assert(game != null);
        Diagnostics.Assert(game.Empires != null && empireIndex >= 0 && empireIndex < game.Empires.Length);
        this.Empire = game.Empires[empireIndex];

        reader.ReadStartElement();
        IDatabase<AIPersonalityDefinition> database = Databases.GetDatabase<AIPersonalityDefinition>();
        Diagnostics.Assert(database != null);
        // Count is read while the reader sits on PersonalityDefinitionReferences, before that
        // element is entered; WriteXml puts the attribute there.
        int count = reader.GetAttribute<int>("Count");

        reader.ReadStartElement("PersonalityDefinitionReferences");
        for (int i = 0; i < count; i++)
        {
            string personalityName = reader.ReadElementString("PersonalityDefinitionReference");
            AIPersonalityDefinition personality;
            // Unknown names are skipped, so the next save writes fewer references than were read.
            if (database.TryGetValue(personalityName, out personality) == false)
            {
                Diagnostics.LogWarning("Can't retrieve the personality definition {0}.", personalityName);
                continue;
            }

            // Existing entries are not cleared first; AddPersonality ignores duplicates.
            this.AddPersonality(personality);
        }
        reader.ReadEndElement("PersonalityDefinitionReferences");
    }

    public void WriteXml(XmlWriter writer)
    {
        Diagnostics.Assert(writer != null);
        // Written on the enclosing element. It is followed by a PersonalityDefinitionReferences
        // block carrying a Count attribute, with one PersonalityDefinitionReference element per
        // definition name.
        writer.WriteAttributeString<int>("EmpireIndex", this.Empire.Index);

        writer.WriteStartElement("PersonalityDefinitionReferences");
        Diagnostics.Assert(this.personalities != null);

        writer.WriteAttributeString("Count", this.personalities.Count);
        for (int i = 0; i < this.personalities.Count; i++)
        {
            AIPersonalityDefinition personality = this.personalities[i];
            Diagnostics.Assert(personality != null);
            writer.WriteElementString<StaticString>("PersonalityDefinitionReference", personality.Name);
        }
        writer.WriteEndElement();
    }
    #endregion
    #endregion

    #region Properties
    /// <summary>
    /// Gets the empire owning the AI.
    /// </summary>
    public Empire Empire { get; private set; }

    public Dictionary<StaticString, object> Multipliers { get; private set; }

    public ReadOnlyCollection<AIPersonalityDefinition> Personalities { get; private set; }
    #endregion

    #region Public methods

    public void AddPersonality(AIPersonalityDefinition personalityDefinition)
    {
        if (personalityDefinition == null)
        {
            throw new ArgumentNullException("personalityDefinition");
        }

        Diagnostics.Assert(this.personalities != null);

        // An entry already in the list returns without rebuilding the table.
        if (this.personalities.Contains(personalityDefinition))
        {
            return;
        }

        this.personalities.Add(personalityDefinition);
        this.UpdatePersonality();
    }

    /// <summary>
    /// Matches by definition name rather than by instance.
    /// </summary>
    public bool HasPersonality(StaticString personalityReference)
    {
        Diagnostics.Assert(this.personalities != null);

        for (int i = 0; i < this.personalities.Count; i++)
        {
            AIPersonalityDefinition personality = this.personalities[i];
            Diagnostics.Assert(personality != null);
            if (personality.Name == personalityReference)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clears only the empire reference; the definitions and the table are kept.
    /// </summary>
    public void Release()
    {
        this.Empire = null;
    }

    public void RemovePersonality(AIPersonalityDefinition personalityDefinition)
    {
        if (personalityDefinition == null)
        {
            throw new ArgumentNullException("personalityDefinition");
        }

        Diagnostics.Assert(this.personalities != null);

        // An absent definition only logs a warning, and the table is left as it is.
        if (this.personalities.Contains(personalityDefinition) == false)
        {
            Diagnostics.LogWarning("The empire {0} personality does not contains the personality definition {1}.", this.Empire.Index, personalityDefinition.Name);
            return;
        }

        this.personalities.Remove(personalityDefinition);
        this.UpdatePersonality();
    }
    #endregion

    #region Private method
    private void UpdatePersonality()
    {
        Diagnostics.Assert(this.Multipliers != null);
        // The table is rebuilt from every remaining definition, so a removed definition leaves no
        // trace.
        this.Multipliers.Clear();

        Diagnostics.Assert(this.personalities != null);
        for (int i = 0; i < this.personalities.Count; ++i)
        {
            AIPersonalityDefinition aiPersonalityDefinition = this.personalities[i];
            // Every definition must have a Multipliers element, since its Values list is read
            // here.
            for (int j = 0; j < aiPersonalityDefinition.Multipliers.Values.Count; ++j)
            {
                AIPersonalityDefinition.MultipliersContainer.Multiplier multiplier = aiPersonalityDefinition.Multipliers.Values[j];
                Diagnostics.Assert(!StaticString.IsNullOrEmpty(multiplier.Key));

                float modifierFloat;
                bool modifierBool;
                // Float parsing runs first with the invariant culture, so "1" and "1.5" become
                // floats, "true" becomes a bool, and "1,5" is kept as text.
                if (float.TryParse(multiplier.Modifier, NumberStyles.Float, CultureInfo.InvariantCulture, out modifierFloat))
                {
                    if (this.Multipliers.ContainsKey(multiplier.Key))
                    {
                        object current = this.Multipliers[multiplier.Key];
                        // A key must carry the same kind of value in every definition; a float
                        // following a bool or text for that key fails this cast.
                        Diagnostics.Assert(current is float);
                        float currentFloat = (float)current;
                        // Example: factors 2 and 0.5 on one key merge to 1.
                        this.Multipliers[multiplier.Key] = currentFloat * modifierFloat;
                    }
                    else
                    {
                        this.Multipliers.Add(multiplier.Key, modifierFloat);
                    }
                }
                else if (bool.TryParse(multiplier.Modifier, out modifierBool))
                {
                    if (this.Multipliers.ContainsKey(multiplier.Key))
                    {
                        object current = this.Multipliers[multiplier.Key];
                        Diagnostics.Assert(current is bool);
                        bool currentBool = (bool)current;
                        // Once any definition sets false, the key stays false; true followed by
                        // false gives false.
                        this.Multipliers[multiplier.Key] = (currentBool == false) ? false : modifierBool;
                    }
                    else
                    {
                        this.Multipliers.Add(multiplier.Key, modifierBool);
                    }
                }
                else
                {
                    if (this.Multipliers.ContainsKey(multiplier.Key))
                    {
                        // For text values, the last definition in list order wins, with a warning.
                        Diagnostics.LogWarning("The personality {0} override the element {1} to value {2} (was {3}).", aiPersonalityDefinition.Name, multiplier.Key, multiplier.Modifier, this.Multipliers[multiplier.Key]);
                        this.Multipliers[multiplier.Key] = multiplier.Modifier;
                    }
                    else
                    {
                        this.Multipliers.Add(multiplier.Key, multiplier.Modifier);
                    }
                }
            }
        }
    }
    #endregion
}
