namespace AppearanceElementsApp.Business;

/// <summary>
/// Keys of the localised strings (src/Resources/Localization) for code that names them as members.
/// Each value is its own key; the dialog service and the module bar look the text up by key.
/// </summary>
public static class Localise
{
    #region Modules

    /// <summary>Name of the TAMS high gloss module.</summary>
    public const string LOC_High_Gloss_Module_Name = nameof(LOC_High_Gloss_Module_Name);

    /// <summary>Name of the TAMS low gloss module.</summary>
    public const string LOC_Low_Gloss_Module_Name = nameof(LOC_Low_Gloss_Module_Name);

    #endregion

    #region Messages

    /// <summary>Title of a warning.</summary>
    public const string LOC_Warning = nameof(LOC_Warning);

    /// <summary>Asks to connect the instrument named by the argument.</summary>
    public const string LOC_Please_Connect_Device = nameof(LOC_Please_Connect_Device);

    /// <summary>Tells that the instrument is busy.</summary>
    public const string LOC_Device_Is_Busy = nameof(LOC_Device_Is_Busy);

    #endregion
}
