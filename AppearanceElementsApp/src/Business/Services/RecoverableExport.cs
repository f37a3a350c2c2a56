// Leftovers of an aborted export, as found by ExportRecoveryService.

using System;

namespace AppearanceElementsApp.Business.Services;

/// <param name="Directory">The recovery subfolder holding the leftovers</param>
/// <param name="CreatedOn">Creation time of the folder</param>
/// <param name="MeasurementCount">Number of .rae measurements in the folder</param>
/// <param name="Bytes">Total size of the measurement files in bytes</param>
public record RecoverableExport(
    string Directory,
    DateTime CreatedOn,
    int MeasurementCount,
    long Bytes);
