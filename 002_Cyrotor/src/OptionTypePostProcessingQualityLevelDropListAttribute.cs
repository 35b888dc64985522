/*
 * Drop-list option attribute whose items are the PostProcessingQualityLevel enum names, computed
 * once in the static constructor and shared by every instance; the base receives no items.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Options;
using UnityEngine;

public class OptionTypePostProcessingQualityLevelDropListAttribute : OptionTypeDropListAttribute
{
    #region Fields

    private static string[] postProcessingQualityLevelNames;

    #endregion

    #region Constructors and Destructors

    static OptionTypePostProcessingQualityLevelDropListAttribute()
    {
        postProcessingQualityLevelNames = Enum.GetNames(typeof(PostProcessingQualityLevel));
    }

    public OptionTypePostProcessingQualityLevelDropListAttribute(string title)
        : base(title, null)
    {
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Returns the same cached array on every read, and assigning Items has no effect.
    /// </summary>
    public override string[] Items
    {
        get
        {
            return postProcessingQualityLevelNames;
        }

        set
        {
        }
    }

    #endregion
}
