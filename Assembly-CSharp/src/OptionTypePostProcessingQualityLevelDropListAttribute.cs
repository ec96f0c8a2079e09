/*
 * A drop-list option attribute whose items are the names of the PostProcessingQualityLevel enum.
 */
using System;
using Cyrotor.Unity.Options;

public class OptionTypePostProcessingQualityLevelDropListAttribute : OptionTypeDropListAttribute
{
    #region Static Fields

    private static string[] postProcessingQualityLevelNames;

    #endregion

    #region Constructors and Destructors

    public OptionTypePostProcessingQualityLevelDropListAttribute(string title) : base(title, null)
    {
    }

    static OptionTypePostProcessingQualityLevelDropListAttribute()
    {
        // The names are read once, in declaration order, and shared by every instance.
        postProcessingQualityLevelNames = Enum.GetNames(typeof(PostProcessingQualityLevel));
    }

    #endregion

    #region Public Properties

    public override string[] Items
    {
        get
        {
            return postProcessingQualityLevelNames;
        }

        // Assignments are ignored, so the list always stays the enum names.
        set
        {
        }
    }

    #endregion
}
