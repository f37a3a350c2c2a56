/*
 * Holds the state for browsing Optimap result files and editing regions of interest (ROIs). The
 * ROI list lives in the current user's settings and is exposed through AvailableRoIs; the
 * constructor adds an "All" ROI when none exists, and AddRoi and RemoveRoi edit that list and move
 * CurrentRoi. ProcessDirectory walks a folder tree and hands every file to ProcessFile, which
 * turns each ".res" path into a project, batch, measurement and result tree in AvailableResFiles,
 * reusing nodes that match by name. Remove_Non_Existent_Files prunes nodes whose folder or file is
 * gone from disk.
 */
using AppearanceElementsApp.Models.Optimap;
using AppearanceElementsApp.Business.Services.App;
using System.Collections.ObjectModel;
using System.Linq;
using AppearanceElementsApp.Base.Aspects;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.IO;
using Jalsavo.SeltaVex.Services.Ioc;
using AppearanceElementsApp.Core.Base.Services.Dialog;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.MeasurementDataTransferService.Database.Schema;
using AppearanceElementsApp.UI.Views.HomeMenu;
using Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;
using System.Xaml;
using AppearanceElementsApp.Models;
namespace AppearanceElementsApp.UI.Views.OptimapReader
{
    public partial class OptimapReaderViewModel : ObservableRecipient
    {

        [ObservableProperty]
        private Roi _currentRoi;
        /// <summary>
        /// Generated hook that runs before a new CurrentRoi is stored, so any ROI selected from
        /// outside the list is appended first and the selection is kept inside AvailableRoIs.
        /// </summary>
        partial void OnCurrentRoiChanging(Roi value)
        {
            if (!AvailableRoIs.Contains(value))
            {
                AvailableRoIs.Add(value);
            }
        }

        /// <summary>
        /// Reads and writes the user's settings collection directly, so ROI edits are stored on the
        /// user object; it dereferences _user, so it needs a current user.
        /// </summary>
        public ObservableCollection<Roi> AvailableRoIs
        {
            get => _user.OptimapUserSettings.Available_ROIs;
            set => _user.OptimapUserSettings.Available_ROIs = value;
        }
        [ObservableProperty]
        private ObservableCollection<OptimapProject> _availableResFiles;
        [ObservableProperty]
        private EntityMeasurement _currentSelectedMeasurement;
        /// <summary>
        /// Each field marked [ObservableProperty] gets a generated public property, for example SaA
        /// for _saA, which raises change notifications when it is set.
        /// </summary>
        [ObservableProperty]
        private double? _saA;

        [ObservableProperty]
        private double? _saB;

        [ObservableProperty]
        private double? _saC;

        [ObservableProperty]
        private double? _saD;

        [ObservableProperty]
        private double? _saE;

        [ObservableProperty]
        private double? _saLw;

        [ObservableProperty]
        private double? _saSw;

        [ObservableProperty]
        private double? _kA;

        [ObservableProperty]
        private double? _kB;

        [ObservableProperty]
        private double? _kC;

        [ObservableProperty]
        private double? _kD;

        [ObservableProperty]
        private double? _kE;

        [ObservableProperty]
        private double? _kLw;

        [ObservableProperty]
        private double? _kSw;

        [ObservableProperty]
        private double? _tA;

        [ObservableProperty]
        private double? _tB;

        [ObservableProperty]
        private double? _tC;

        [ObservableProperty]
        private double? _tD;

        [ObservableProperty]
        private double? _tE;

        [ObservableProperty]
        private double? _tLw;

        [ObservableProperty]
        private double? _tSw;
        [ObservableProperty]
        private OptimapResult _currentResult;

        [ObservableProperty]
        private DeviceDatabase _currentDatabase;


        [ObservableProperty]
        private _3DPlotData _plotData;

        [ObservableProperty]
        private _2DPlotData _profileGraph;
        /// <summary>
        /// Null when UserService has no current user; the constructor uses null-conditional access
        /// for that case.
        /// </summary>
        User? _user;

        IDialogService _dialogService;
        public OptimapReaderViewModel()
        {
            _dialogService = Ioc.Resolve<IDialogService>();
            // Assigning the backing field skips OnCurrentRoiChanging, so this empty Roi is not
            // added to AvailableRoIs.
            _currentRoi = new Roi();
            _availableResFiles = new ObservableCollection<OptimapProject>();
            _user = UserService.Instance.CurrentUser;
            // Looks for an "All" ROI that is neither cropped nor editable, skipping null entries.
            // If _user is null the whole expression is null, so the branch is entered but the
            // null-conditional Add does nothing.
            if (_user?.OptimapUserSettings.Available_ROIs.FirstOrDefault(r =>
                    r != null && r.Name == "All" && !r.IsCropped && !r.IsEditable) is null)
            {
                _user?.OptimapUserSettings.Available_ROIs.Add(new Roi("All"));
            }

        }
        [RelayCommand]
        [LogCommand]
        private void NavigateHomeView()
        {
            NavigationService.Instance.NavigateToMain<HomeMenuViewModel>();
        }
        [RelayCommand]
        [LogCommand]
        private void AddRoi()
        {
            if (_plotData is not null)
            {
                // The new ROI covers the whole plot, starting at 0,0 with width Columns and height
                // Rows. Nothing happens until plot data is loaded.
                AvailableRoIs.Add(new Roi("NEW ROI", 0, 0, _plotData.Columns, _plotData.Rows));
                // Setting the property runs OnCurrentRoiChanging, which finds the ROI already in
                // the list and adds nothing.
                CurrentRoi = AvailableRoIs.Last();
            }

        }
        [RelayCommand]
        [LogCommand]
        private void RemoveRoi()
        {
            // The ROI's name and bounds are passed as arguments to the warning text; answering no
            // leaves the list unchanged.
            if (!_dialogService.ShowYesNoMessageBox("LOC_Attention", "LOC_ROI_Delete_Warning",
                    [CurrentRoi.Name, CurrentRoi.X, CurrentRoi.Y, CurrentRoi.Width, CurrentRoi.Height])) return;
            // The index is taken before removal so the selection can stay at the same position.
            var currentIndex = AvailableRoIs.IndexOf(CurrentRoi);
            AvailableRoIs.Remove(CurrentRoi);
            // When the last ROI is removed, CurrentRoi keeps pointing at the removed ROI.
            if (AvailableRoIs.Count == 0) return;
            // With three ROIs, removing index 2 leaves a count of 2, and 1 < 2 selects Last.
            // Removing index 0 selects the new index 0, the former second item. An index of -1
            // selects index 0.
            CurrentRoi = AvailableRoIs.Count - 1 < currentIndex ? AvailableRoIs.Last() : AvailableRoIs[currentIndex < 0 ? 0 : currentIndex];
        }

        public void ProcessDirectory(string targetDirectory)
        {
            // Files are handled before subdirectories, depth first; errors from Directory.GetFiles
            // or GetDirectories, such as a missing folder, propagate to the caller.
            string[] fileEntries = Directory.GetFiles(targetDirectory);
            foreach (string fileName in fileEntries)
            {
                ProcessFile(fileName);
            }

            // Recurse into subdirectories in the target directory.
            string[] subdirectoryEntries = Directory.GetDirectories(targetDirectory);
            foreach (string subdirectory in subdirectoryEntries)
            {
                ProcessDirectory(subdirectory);
            }
        }

        /// <summary>
        /// Project, batch and measurement nodes are checked with Directory.Exists and results with
        /// File.Exists. Removing a node drops its whole subtree without visiting it.
        /// </summary>
        public void Remove_Non_Existent_Files()
        {
            // ToList takes a snapshot so items can be removed from the live collection during the
            // loop.
            foreach (var project in AvailableResFiles.ToList())
            {
                if (!Directory.Exists(project.Path))
                {
                    AvailableResFiles.Remove(project);
                    continue;
                }

                foreach (var batch in project.Children.ToList())
                {
                    if (!Directory.Exists(batch.Path))
                    {
                        project.Children.Remove(batch);
                        continue;
                    }

                    foreach (var measurement in batch.Children.ToList())
                    {
                        if (!Directory.Exists(measurement.Path))
                        {
                            batch.Children.Remove(measurement);
                            continue;
                        }

                        foreach (var result in measurement.Children.ToList())
                        {
                            if (!File.Exists(result.Path))
                            {
                                measurement.Children.Remove(result);
                            }
                        }
                    }
                }
            }
        }





        /// <summary>
        /// Non-".res" files are ignored. The comparison is case-sensitive, so ".RES" is skipped.
        /// </summary>
        public void ProcessFile(string path)
        {
            if (Path.GetExtension(path) == ".res")
            {
                // The path is split on backslashes, and the last four segments are read as
                // project, batch, measurement and file. For C:\Data\P1\B1\M1\r.res the length is
                // 6, giving outer C:\Data, project P1 at C:\Data\P1, batch B1, measurement M1 at
                // C:\Data\P1\B1\M1, and result r.res. At least four segments are required.
                var pathSplit = path.Split("\\");
                var outerDirectory = string.Join("\\", pathSplit.Take(pathSplit.Length - 4));
                var projectName = pathSplit[pathSplit.Length - 4];
                var projectDirectory = string.Join("\\", pathSplit.Take(pathSplit.Length - 3));
                var batchName = pathSplit[pathSplit.Length - 3];
                var batchDirectory = string.Join("\\", pathSplit.Take(pathSplit.Length - 2));
                var measurementName = pathSplit[pathSplit.Length - 2];
                var measurementDirectory = string.Join("\\", pathSplit.Take(pathSplit.Length - 1));
                var resultName = pathSplit[pathSplit.Length - 1];


                // Nodes are matched only by name at each level, so same-named projects under
                // different roots share the first node found.
                if (AvailableResFiles.Any(p => p.Name == projectName))
                {
                    var currentProject = AvailableResFiles.First(p => p.Name == projectName);
                    if (currentProject.Children.Any(b => b.Name == batchName))
                    {
                        var currentBatch = currentProject.Children.First(b => b.Name == batchName);
                        if (currentBatch.Children.Any(m => m.Name == measurementName))
                        {
                            var currentMeasurement = currentBatch.Children.First(m => m.Name == measurementName);
                            // A result whose name is already present is skipped, so scanning the
                            // same folder again adds nothing.
                            if (!currentMeasurement.Children.Any(m => m.Name == resultName))
                                currentMeasurement.Children.Add(new OptimapResult(currentMeasurement, resultName, path));
                        }
                        else
                        {
                            // Only the measurement level is missing here, so a new measurement
                            // holding the one result is attached to the existing batch.
                            var measurement = new OptimapMeasurement(currentBatch, measurementName, measurementDirectory);
                            measurement.Children.Add(new OptimapResult(measurement, resultName, path));
                            currentBatch.Children.Add(measurement);
                        }
                    }
                    else
                    {
                        // The batch is missing, so a batch, measurement and result are built, each
                        // given its parent, then linked bottom-up before the batch joins the
                        // project.
                        var newBatch = new OptimapBatch(currentProject, batchName, batchDirectory);
                        var newMeasurement = new OptimapMeasurement(newBatch, measurementName, measurementDirectory);
                        newMeasurement.Children.Add(new OptimapResult(newMeasurement, resultName, path));
                        newBatch.Children.Add(newMeasurement);
                        currentProject.Children.Add(newBatch);
                    }
                }
                else
                {
                    // No project matches, so the whole chain is built, with the outer directory
                    // stored on the project, and added to AvailableResFiles last.
                    var newProject = new OptimapProject(projectName, projectDirectory, outerDirectory);
                    var newBatch = new OptimapBatch(newProject, batchName, batchDirectory);
                    var newMeasurement = new OptimapMeasurement(newBatch, measurementName, measurementDirectory);
                    newMeasurement.Children.Add(new OptimapResult(newMeasurement, resultName, path));
                    newBatch.Children.Add(newMeasurement);
                    newProject.Children.Add(newBatch);
                    AvailableResFiles.Add(newProject);
                }
            }
        }
    }
}
