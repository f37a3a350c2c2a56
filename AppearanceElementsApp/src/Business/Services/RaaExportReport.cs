using System.Collections.Generic;
using System.Linq;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;

namespace AppearanceElementsApp.Business.Services;

/// <summary>
/// Reports a measurement export that did not write every selected measurement into its file.
/// </summary>
public static class RaaExportReport
{
    /// <summary>
    /// Tells the user that <paramref name="failedIdentifiers"/> of the selection could not be
    /// written into <paramref name="filePath"/>. Does nothing for a complete export.
    /// </summary>
    public static void ReportIfIncomplete(IDialogService dialogService, string filePath, int exported, IReadOnlyCollection<string> failedIdentifiers)
    {
        if (failedIdentifiers.Count == 0)
        {
            return;
        }

        // Every selected measurement counts as either exported or failed. For example, 8 exported
        // and 2 failed is shown as "8 of 10".
        var selected = exported + failedIdentifiers.Count;
        RLog.Error("RAA export of {FilePath} is incomplete: {Exported} of {Total} measurements exported, {FailedCount} failed: {FailedIdentifiers}.", filePath, exported, selected, failedIdentifiers.Count, string.Join(", ", failedIdentifiers));
        // The arguments go in the order exported, selected, failed for the localized description.
        dialogService.ShowMessageBox("LOC_Export_Incomplete_Title", "LOC_Export_Incomplete_Description", [exported, selected, failedIdentifiers.Count], MessageIcons.Warning);
    }
}
