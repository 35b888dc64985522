/*
 * Quest instruction that stores a value under a key in the quest's localization variables, using
 * the localized text when there is any. Key and value form its binary state, in that order.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Simulation.Advanced;

public class QuestInstruction_UpdateLocalizationVariable : QuestInstruction
{
    public QuestInstruction_UpdateLocalizationVariable(string localizationKey, string value)
    {
        this.LocalizationKey = localizationKey;
        this.Value = value;
    }

    #region Properties
    public string LocalizationKey { get; set; }

    public string Value { get; set; }
    #endregion

    #region Methods
    #region IDeserializable Members
    public override void Deserialize(System.IO.BinaryReader reader)
    {
        this.LocalizationKey = reader.ReadString();
        this.Value = reader.ReadString();
    }

    public override bool Execute(Quest quest)
    {
        Diagnostics.Assert(quest != null);

        // Value is first treated as a localization key. An empty result stores the raw Value
        // instead, and the entry under LocalizationKey is assigned either way.
        string loc = AgeLocalizer.Instance.LocalizeString(this.Value);
        if (string.IsNullOrEmpty(loc))
        {
            quest.LocalizationVariables[this.LocalizationKey] = this.Value;
        }
        else
        {
            quest.LocalizationVariables[this.LocalizationKey] = loc;
        }
        return true;
    }

    public override void Serialize(System.IO.BinaryWriter writer)
    {
        writer.Write(this.LocalizationKey);
        writer.Write(this.Value);
    }
    #endregion
    #endregion
}
