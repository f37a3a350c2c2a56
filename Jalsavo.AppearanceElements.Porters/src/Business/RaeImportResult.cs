using Jalsavo.DataVault.Entities.Business.Tuples;

namespace Jalsavo.AppearanceElements.Porters.Business;

/// <summary>
/// What <see cref="RaeFileImporter"/> read: one result per measurement found in the file, and the measurements that
/// were read whole. Deconstructs into <c>(Results, Measurements)</c>.
/// </summary>
/// <param name="Results">One result per measurement in the file, in the file's order.</param>
/// <param name="Measurements">The measurements read, with their files when the file carries them.</param>
public record RaeImportResult(IEnumerable<ExportResult> Results, IEnumerable<MeasurementComponentMetaTuple> Measurements);
