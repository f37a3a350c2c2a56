namespace AppearanceElementsApp.Models.Tams;

/// <summary>
/// Marks of a TAMS result row used by the database upload.
/// </summary>
public partial class TamsCompositeResult
{
    #region Upload

    /// <summary>
    /// True when the row's selector is checked, which marks it for the upload to the local database.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore, CsvHelper.Configuration.Attributes.Ignore]
    public bool IsDatabaseUploadChecked => IsSelected;

    #endregion
}
