namespace AppearanceElementsApp.Business.Services.Vault;

/// <summary>
/// The kind of vault mutation being announced.
/// </summary>
public enum VaultMeasurementChangeKind
{
    /// <summary>A measurement was created (including the source-identifier overwrite path, which is a create).</summary>
    Created,

    /// <summary>An existing measurement was updated, including flagged/unflagged transitions.</summary>
    Updated,

    /// <summary>A measurement was removed.</summary>
    Deleted,

    /// <summary>Bulk removal across whole modules; carries no identifiers.</summary>
    Reset,
}
