namespace Jalsavo.AppearanceElements.Porters.Business;

/// <summary>
/// The outcome of porting (exporting or importing) one measurement.
/// </summary>
public record ExportResult
{
    #region Properties

    /// <summary>Whether the measurement was ported.</summary>
    public bool Successful { get; init; }

    /// <summary>Why it was not, when it was not.</summary>
    public Exception? Exception { get; init; }

    #endregion
}
