/*
 * Holds one quest reward and round-trips it through a binary stream. Serialize writes the
 * localization key, step number, show-only flag and minimum rank, then a count and each non-null
 * droppable as its type name followed by its own payload. Deserialize reads the same fields in the
 * same order and rebuilds each droppable by resolving the type name and creating an instance
 * through reflection. ToGuiString builds display text either from the localization key or by
 * joining the droppables' own texts.
 */
using Cyrotor;
using Cyrotor.IO;
using System;
using System.IO;

public class QuestReward : IBinarySerializable
{
    public static StaticString HiddenRewardsLocalizationKey = "%HiddenRewards";

    public QuestReward()
    {
        LocalizationKey = string.Empty;
    }

    /// <summary>
    /// minimumRank defaults to -1, the same starting value QuestRewardDefinition uses.
    /// </summary>
    public QuestReward(int stepNumber, bool hidden, IDroppable[] droppables, string localizationKey, bool justForShow = false, int minimumRank = -1)
    {
        StepNumber = stepNumber;
        Hidden = hidden;
        Droppables = droppables;
        LocalizationKey = localizationKey;
        JustForShow = justForShow;
        MinimumRank = minimumRank;
    }

    public int StepNumber { get; set; }

    public bool Hidden { get; set; }

    public int MinimumRank { get; set; }

    public bool JustForShow { get; set; }

    public IDroppable[] Droppables { get; set; }

    public string LocalizationKey { get; set; }

    public void Deserialize(BinaryReader reader)
    {
        this.LocalizationKey = reader.ReadString();
        this.StepNumber = reader.ReadInt32();
        this.JustForShow = reader.ReadBoolean();
        this.MinimumRank = reader.ReadInt32();
        int droppableCount = reader.ReadInt32();
        // Rejects a negative count before allocating. On a seekable stream it also rejects a count
        // larger than the bytes left, since each entry starts with a length-prefixed type name of
        // at least one byte.
        if (droppableCount < 0 || (reader.BaseStream.CanSeek && droppableCount > reader.BaseStream.Length - reader.BaseStream.Position))
        {
            throw new InvalidDataException("Invalid droppable count: " + droppableCount);
        }
        this.Droppables = new IDroppable[droppableCount];
        for (int i = 0; i < droppableCount; i++)
        {
            string typeAssemblyQualifiedName = reader.ReadString();
            try
            {
                // A type that cannot be resolved, or is not a concrete IDroppable and
                // IBinarySerializable, leaves that slot null.
                var type = Type.GetType(typeAssemblyQualifiedName);
                if (type != null && !type.IsAbstract && typeof(IDroppable).IsAssignableFrom(type) && typeof(IBinarySerializable).IsAssignableFrom(type))
                {
                    // The true argument allows a non-public parameterless constructor.
                    var droppable = Activator.CreateInstance(type, true) as IDroppable;
                    if (droppable != null)
                    {
                        droppable.Deserialize(reader);
                        this.Droppables[i] = droppable;
                    }
                }
            }
            catch (Exception ex)
            {
                Diagnostics.Log(ex.Message);
                // Any failure is logged and rethrown, so reading stops at the first bad entry.
                throw;
            }
        }
    }

    public void Serialize(BinaryWriter writer)
    {
        // A null key is written as an empty string so the field is always present.
        writer.Write(this.LocalizationKey ?? string.Empty);
        writer.Write(this.StepNumber);
        writer.Write(this.JustForShow);
        writer.Write(this.MinimumRank);
        if (this.Droppables == null)
        {
            // A null array is written as an empty list and reads back as a zero-length array, not
            // null.
            writer.Write(0);
            return;
        }
        // The count must precede the entries, so nulls are counted out first: [A, null, B] writes
        // 2 and reads back as [A, B].
        int count = 0;
        for (int i = 0; i < this.Droppables.Length; i++)
        {
            if (this.Droppables[i] != null)
            {
                count++;
            }
        }
        writer.Write(count);
        for (int i = 0; i < this.Droppables.Length; i++)
        {
            if (this.Droppables[i] == null)
            {
                continue;
            }
            writer.Write(this.Droppables[i].GetType().FullName);
            this.Droppables[i].Serialize(writer);
        }
    }

    public string ToGuiString(string separator = "\n")
    {
        // A localization key takes priority over the droppables; the text is the localized entry
        // for the key with "Title" appended.
        if (!string.IsNullOrEmpty(this.LocalizationKey))
        {
            return AgeLocalizer.Instance.LocalizeString(this.LocalizationKey + "Title");
        }
        if (this.Droppables == null)
        {
            return string.Empty;
        }
        string text = string.Empty;
        for (int i = 0; i < this.Droppables.Length; i++)
        {
            IDroppable droppable = this.Droppables[i];
            if (droppable != null)
            {
                // The separator goes only before the item at index 1, and later items are joined
                // with ", ". With A, B, C and the default separator the result is A, a line break,
                // B, then ", C". If index 0 is null, B starts the text and C follows after ", ".
                if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(separator) && i <= 1)
                {
                    text += separator;
                }
                else if (!string.IsNullOrEmpty(text))
                {
                    text += ", ";
                }
                text += droppable.ToGuiString();
            }
        }
        return text;
    }
}
