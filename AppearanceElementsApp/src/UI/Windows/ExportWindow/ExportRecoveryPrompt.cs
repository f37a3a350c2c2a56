/*
 * Resolves the recovery service and takes only the first recoverable export it finds. It then
 * walks the user through a yes/no box, a save dialog and the finishing of the archive. Declining
 * or cancelling at either step ends without any message.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using AppearanceElementsApp.Business.Services;

namespace AppearanceElementsApp.UI.Windows.ExportWindow;

/// <summary>
/// Offers to finish an unfinished export: asks yes/no, lets the user pick where to save,
/// then finishes the archive and reports the result.
/// </summary>
public static class ExportRecoveryPrompt
{
	public static async Task Offer(IDialogService dialogService)
	{
		// Any exception, including one from resolving the service or finishing the archive, is
		// logged and not rethrown, so awaiting Offer never fails.
		try
		{
			var recovery = Ioc.Resolve<IExportRecoveryService>();
			var recoverable = recovery.Find().FirstOrDefault();
			if (recoverable is null) return;

			// "g" gives the culture's short date and time, which fills the description's second
			// placeholder after the measurement count.
			var savedOn = recoverable.CreatedOn.ToString("g", CultureInfo.CurrentCulture);
			if (!dialogService.ShowYesNoMessageBox("LOC_Export_Recovery_Title", "LOC_Export_Recovery_Description",
				new object[] { recoverable.MeasurementCount, savedOn }, MessageIcons.Question)) return;

			var saveFileDialog = new SaveFileDialog
			{
				CheckFileExists = false,
				AddExtension = true,
				Filter = new RaaConfiguration().FileFilter
			};
			// ShowDialog returns bool?, so both null and false count as cancelling.
			if (saveFileDialog.ShowDialog() != true) return;

			// Passing CancellationToken.None means this caller cannot cancel the finishing step
			// once it starts.
			var recovered = await recovery.FinishArchive(recoverable, saveFileDialog.FileName,
				CancellationToken.None);
			dialogService.ShowMessageBox("LOC_Export_Recovery_Title",
				"LOC_Export_Recovery_Done", new object[] { recovered }, MessageIcons.Information);
		}
		catch (Exception ex)
		{
			RLog.Error(ex, "Offering to finish an unfinished export failed.");
		}
	}
}
