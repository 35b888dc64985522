/*
 * Drop-list option attribute listing world geometry type names taken from the item definitions of
 * the "Geometry" entry in the OptionDefinition database, with a single "Default" item as fallback.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Options;
using UnityEngine;

public class OptionTypeWorldGeometryTypeDefinitionDropListAttribute : OptionTypeDropListAttribute
{
    #region Fields

    private static string[] worldGeometryTypeNames;

    #endregion

    #region Constructors and Destructors

    public OptionTypeWorldGeometryTypeDefinitionDropListAttribute(string title)
        : base(title, null)
    {
    }

    #endregion

    #region Public Properties

    public override string[] Items
    {
        get
        {
            // Built lazily on first read and cached in a static field, so every instance shares it
            // and later database changes are not picked up; assigning Items is ignored.
            if (worldGeometryTypeNames == null)
            {
                List<string> options = new List<string>();
                OptionDefinition optionDefinition;
                IDatabase<OptionDefinition> optionDefinitionDatabase = Databases.GetDatabase<OptionDefinition>(true);
                if (optionDefinitionDatabase.TryGetValue((StaticString)"Geometry", out optionDefinition))
                {
                    if (optionDefinition.ItemDefinitions != null)
                        for (int i = 0; i < optionDefinition.ItemDefinitions.Length; i++)
                            options.Add(optionDefinition.ItemDefinitions[i].Name);
                }
                // A missing "Geometry" entry, or one with no item definitions, yields just
                // "Default", the same value VideoManager uses as its default world geometry type.
                if (options.Count == 0)
                    options.Add("Default");
                worldGeometryTypeNames = options.ToArray();
            }

            return worldGeometryTypeNames;
        }
        set
        {
        }
    }

    #endregion
}
