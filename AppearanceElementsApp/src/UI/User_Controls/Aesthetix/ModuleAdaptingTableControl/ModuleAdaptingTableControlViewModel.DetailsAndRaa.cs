/*
 * Toggles the detail panel of one result in the table and writes measurements from a vault into a
 * zip archive of per-measurement export files. ExpandResultDetails keeps at most one result
 * expanded through ResultsService.ExpandedResult. On a result's first successful expansion it
 * loads that result's stored measurement from the internal vault, then refreshes the views for its
 * module. CreateRaaFile pages through matching metas ten at a time, exports each measurement to
 * bytes, stages it in a temporary folder and adds it as an archive entry. It reports progress as a
 * fraction of the total count and removes the temporary folder on every exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AppearanceElementsApp.Business.Caches;
using AppearanceElementsApp.Business.Converters;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Core.Calculations;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.UI.Base.TabTemplate;
using AppearanceElementsApp.UI.ElementBuilderHelpers;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.User_Controls.Splash_Screen;
using AppearanceElementsApp.UI.Windows.ExportWindow;
using AppearanceElementsApp.UI.Helpers;
using AppearanceElementsApp.UI.MVVM;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.SplitWindow;
using AppearanceElementsApp.UI.Windows.CustomMessageBox;
using AppearanceElementsApp.UI.Windows.ExportWindow.Configuration;
using AppearanceElementsApp.UI.Windows.SelectionWindow;
using AppearanceElementsApp.UI.Windows.SelectionWindow.Options;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using RilNetServices.Porter;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.DataVault.Entities.Measurements_Meta;
using Jalsavo.DataVault.Entities.Measurements_Meta.Saved;
using Jalsavo.Sdk.Porter.Business;
using MethodDecorator.Fody.Interfaces;
using Path = System.IO.Path;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.SeltaVex.Iam.Authentication;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;
using MeasurementComponent = Jalsavo.DataVault.Entities.Business.Measurements.MeasurementComponent;
using Module = AppearanceElementsApp.Models.Module;
using System.Threading.Channels;
using AppearanceElementsApp.Business.Services.Porter;
using Jalsavo.Sdk.Core.Iam.Authorization;
using Jalsavo.Sdk.Iam.Services.Authorization;
using AppearanceElementsApp.Business.Services.Common;
using Jalsavo.DataVault.Entities.Common;
using Jalsavo.DataVault.Entities.Business.Measurements.Specifications.Image;
using Jalsavo.DataVault.Entities.Business.Measurements;
using System.Windows.Threading;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.ModuleAdaptingTableControl
{
    public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient, IRecipient<AesthetixDbResultAddedMessage>,
        IRecipient<AesthetixDbResultRemovedMessage>, IRecipient<ExternalDbResultUpdatedMessage>
    {
        [AccessCheck]
        private async Task ExpandResultDetails(CompositeResult result)
        {
            // Null results and results whose persistence is still in progress are ignored, so
            // nothing is expanded or loaded for them.
            if (result == null || result.PersistenceStatus == DataPersistenceStatus.InProgress)
            {
                return;
            }
            try
            {
                // Comparing source ids makes this a toggle: a result other than the expanded one
                // (or any result when none is expanded) opens, and clicking the open one again
                // takes the else branch and closes it.
                if (result.SourceId != ResultsService.ExpandedResult?.SourceId)
                {
                    if (ResultsService.ExpandedResult != null)
                    {
                        ResultsService.ExpandedResult.IsDetailsOpen = false;
                    }

                    result.IsDetailsOpen = true;

                    // FilesLoaded limits the vault calls and the image and histogram calculation
                    // to the first successful expansion; if the vault or its meta is missing the
                    // flag stays false, so the next expansion retries.
                    if (!result.FilesLoaded)
                    {
                        var _vaultService = Ioc.Resolve<IVaultService>();
                        var vault = await _vaultService.GetInternalVault();

                        if (vault?.Identifier != null)
                        {
                            var metaResult = await _vaultService.GetMeasurementMetaBySourceIdentifier(vault.Identifier,
                                result.SourceId);

                            if (metaResult != null)
                            {
                                // Without a measurement identifier the conversion is skipped, but
                                // image and histogram data are still calculated from what the
                                // result already holds and the result is marked loaded.
                                if (metaResult.MeasurementIdentifier != null)
                                {
                                    var measurementResult =
                                        await _vaultService.GetMeasurement(vault.Identifier,
                                            metaResult.MeasurementIdentifier);
                                    MeasurementComponentToResultConverter.ConvertToResult(metaResult, measurementResult,
                                        result);
                                }

                                ResultsService.CalculateImageData(result);
                                ResultsService.CalculateAesthetixHistogramDataFromRaw(result);
                                result.FilesLoaded = true;
                            }
                        }
                    }

                    // The gloss indicator is moved to the result's pixel coordinate before the
                    // module-specific views are refreshed.
                    GlossIndicatorCoord = result.ComPixelCoord;

                    //Only expand the result for the selected item.
                    ResultsService.ExpandResult(result);

                    // Modules are matched by comparing ModuleId with the Guid string of the module
                    // looked up by name; surface brilliance results refresh the HDR image and
                    // gloss profile, texture results refresh the texture profile, and any other
                    // module is only expanded.
                    if (result.ModuleId == ModuleFactory.GetModuleByName(ModuleNames.SurfaceBrilliance.ToString())
                            ?.Guid.ToString())
                    {
                        UpdateHdrImage();
                        UpdateGlossProfile();
                    }
                    else if (result.ModuleId ==
                             ModuleFactory.GetModuleByName(ModuleNames.Texture.ToString())?.Guid.ToString())
                    {
                        UpdateTextureProfile();
                    }
                }
                else
                {
                    //Close the open expanded result.
                    ResultsService.ExpandResult(null);
                    result.IsDetailsOpen = false;
                }
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown; collapsing the expanded result keeps a
                // half-loaded result from staying open.
                RLog.Error(e, "Error expanding result details.");
                ResultsService.ExpandResult(null);
                result.IsDetailsOpen = false;
            }
        }

        /// <summary>
        /// Returns true when every page has been processed and false on cancellation or a null
        /// vault identifier; other exceptions propagate after the temporary folder is removed.
        /// progressUpdate receives a fraction from 0 to 1 and a constant 0.
        /// </summary>
        private async Task<bool> CreateRaaFile(string filePath, string vaultIdentifier,
            Expression<Func<MeasurementMeta, bool>> searchPredicate,
            Expression<Func<MeasurementMeta, object>> orderPredicate,
            Action<double, int> progressUpdate, CancellationToken cancellationToken)
        {
            // A new GUID gives each call its own staging folder under the system temp path, so
            // concurrent exports do not share files.
            var tempDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                // The count sets both the paging bound and the progress denominator; with a count
                // of zero the loop never runs, an empty archive is written and the method returns
                // true.
                var totalCount = await _vaultService.GetMeasurementsMetaCount(vaultIdentifier, searchPredicate);

                // ZipFile.Open in Create mode fails when the file already exists, so an earlier
                // archive at the same path is removed first.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                // The archive is disposed on every return, so a cancelled export still leaves a
                // closed archive at filePath holding the entries written so far.
                using (var archive = ZipFile.Open(filePath, ZipArchiveMode.Create))
                {
                    RLog.Info("Creating RAA " + filePath + "...");
                    Directory.CreateDirectory(tempDirectory);

                    var vaultService = Ioc.Resolve<IVaultService>();
                    var vault = await vaultService.GetInternalVault();

                    // Paging by ten: a total of 25 fetches pages at skips 0, 10 and 20, the last
                    // holding five metas, all in the same order so that skip and take stay
                    // consistent.
                    for (int skip = 0; skip < totalCount; skip += 10)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }

                        // The identifier is checked before each page fetch; when the count is zero
                        // the loop never runs, so this check is never reached.
                        if (vaultIdentifier == null)
                        {
                            return false;
                        }

                        var metas = await vaultService.GetMeasurementsMetas(vaultIdentifier, searchPredicate,
                            orderPredicate, true, skip, 10);

                        // processed counts every meta in the current page, including ones skipped
                        // below, so progress still advances past metas without a measurement.
                        int processed = 0;
                        foreach (var meta in metas)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return false;
                            }

                            processed++;

                            if (meta.MeasurementIdentifier == null)
                            {
                                continue;
                            }

                            var tuple = new MeasurementComponentMetaTuple
                            {
                                Meta = meta,
                                Component = await vaultService.GetMeasurement(vaultIdentifier,
                                    meta.MeasurementIdentifier, true)
                            };

                            // Each measurement is exported alone in a one-element list, so it
                            // becomes its own .rae entry named after its source identifier.
                            var exporter = new RaeFileExporter();
                            var options = new RaeBinaryExportOptions
                            {
                                CompressionLevel = default,
                                IncludeFiles = true,
                                Language = "en-US"
                            };
                            var exported = await exporter.ExportMeasurementsToByteArray(
                                new List<MeasurementComponentMetaTuple> { tuple }, options);

                            // The bytes are written to disk first because CreateEntryFromFile
                            // reads the entry content from a file path; a repeated source
                            // identifier overwrites the staged file and adds a second entry with
                            // the same name.
                            var entryPath = Path.Combine(tempDirectory, meta.SourceIdentifier + ".rae");
                            await File.WriteAllBytesAsync(entryPath, exported.Item2);
                            archive.CreateEntryFromFile(entryPath, meta.SourceIdentifier + ".rae",
                                CompressionLevel.SmallestSize);

                            // Progress is measured across all pages: at skip 10 with 3 processed
                            // out of 25, the fraction is 13/25 = 0.52.
                            progressUpdate((double)(skip + processed) / totalCount, 0);
                        }

                        RLog.Info("RAA file created.");
                    }

                    return true;
                }
            }
            finally
            {
                // The finally block runs after success, cancellation or an exception, and the
                // recursive delete removes the staged .rae files along with the folder.
                if (Path.Exists(tempDirectory))
                {
                    Directory.Delete(tempDirectory, true);
                }
            }
        }
    }
}
