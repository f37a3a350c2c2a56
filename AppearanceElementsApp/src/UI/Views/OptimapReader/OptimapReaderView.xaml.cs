/*
 * Code-behind for a view that browses measurement result folders, shows a chosen height map, and
 * recomputes altitude, curvature and texture values over a region of interest. Choosing a folder
 * scans its entries into the view model, and tapping a result in the tree loads its .res file into
 * plot data and looks up its database measurement. Recalculation crops each band file of the
 * current measurement to the current region, runs the native calculation on it, stores the rounded
 * value on the view model, and writes the cropped grid beside the source when the region is
 * cropped. Every handler reads and writes the view model cached when the view loads.
 */
using System.Windows;
using System.Windows.Controls;

using AppearanceElementsApp.Models.Optimap;
using AppearanceElementsApp.Backend.Data_Management;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using static AppearanceElementsApp.Backend.Data_Management.ResFileManager;


using Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

using Jalsavo.SeltaVex.Logger;

using Syncfusion.UI.Xaml.TreeView;
using System.Reflection.Emit;
using RIL_Calculations_Wrapper;
using AppearanceElementsApp.Device_sdk.Ometrix;

namespace AppearanceElementsApp.UI.Views.OptimapReader
{
    /// <summary>
    /// Interaction logic for OptimapReaderView.xaml
    /// </summary>
    public partial class OptimapReaderView : UserControl
    {
        /// <summary>
        /// Cached view model, set only in the Loaded handler; it is null before that, which is why
        /// most methods check it first.
        /// </summary>
        private OptimapReaderViewModel _dataContext;

        /// <summary>
        /// Folder last chosen in the browse dialog; it stays null until then, and Refresh and
        /// Recalculate skip the rescan while it is null.
        /// </summary>
        private string _currentRootDirectory;

        public OptimapReaderView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Caches the DataContext and selects the built-in full-image region. The cast throws if
        /// the DataContext is another type, and First throws if no region named "All" is both
        /// uncropped and not editable.
        /// </summary>
        private void Optimap_Reader_View_Loaded(object sender, RoutedEventArgs e)
        {
            this._dataContext = (OptimapReaderViewModel)base.DataContext;
            this._dataContext.CurrentRoi = this._dataContext.AvailableRoIs.First(i => i != null && i.Name == "All" && i.IsCropped == false && i.IsEditable == false);
        }

        /// <summary>
        /// Lets the user pick a root folder, starting at the desktop, and rebuilds the file list
        /// from it. Cancelling the dialog changes nothing.
        /// </summary>
        private void Btn_Get_Res_Files_Click(object sender, RoutedEventArgs e)
        {
            var opf = new Microsoft.Win32.OpenFolderDialog();
            opf.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var result = opf.ShowDialog();

            if (result == true)
            {
                string folderPath = opf.FolderName;
                _currentRootDirectory = folderPath;

                if (this._dataContext != null)
                {
                    // Clearing happens before the scan, so files from an earlier root do not mix
                    // with the new one.
                    this._dataContext.AvailableResFiles.Clear();
                }
                
                Get_Res_Files(folderPath);
            }
        }

        /// <summary>
        /// Lists only the top level of the folder; each file goes to ProcessFile and each subfolder
        /// to ProcessDirectory on the view model. Entries that no longer exist are removed from the
        /// list before the scan.
        /// </summary>
        private void Get_Res_Files(string folderPath)
        {
            if (this._dataContext != null)
            {
                this._dataContext.Remove_Non_Existent_Files();
            }

            string[] fileEntries = Directory.GetFileSystemEntries(folderPath);

            foreach (string fileEntry in fileEntries)
            {
                if (File.Exists(fileEntry))
                {
                    if (this._dataContext != null)
                    {
                        this._dataContext.ProcessFile(fileEntry);
                    }
                }
                else if (Directory.Exists(fileEntry))
                {
                    if (this._dataContext != null)
                    {
                        this._dataContext.ProcessDirectory(fileEntry);
                    }
                }
                else
                {
                    // An entry that is neither a file nor a folder, such as one deleted after the
                    // listing was taken, is only logged.
                    RLog.Info($"{fileEntry} is not a valid file or directory.");
                }
            }
        }

        /// <summary>
        /// Only nodes whose content is exactly an OptimapResult are handled; the exact type
        /// comparison also skips derived types.
        /// </summary>
        private void SFTv_ResFiles_Tree_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Node.Content.GetType() == typeof(OptimapResult) && this._dataContext != null)
            {
                this._dataContext.CurrentResult = e.Node.Content as OptimapResult;
                if (this._dataContext.CurrentResult == null) { return; }

                if (ResFileManager.LoadFile(this._dataContext.CurrentResult.Path) is ResFileData resFileData)
                {
                    this._dataContext.PlotData = ResFileManager.Convert_ResFile_To_3DPlotData(resFileData);
                    // Result blocks the UI thread until the database has loaded.
                    this._dataContext.CurrentDatabase = OptimapData.GetDatabase(this._dataContext.CurrentResult.Measurement.Batch.Project.DataBasePath).Result;

                    // Sizes the full-image region to the loaded grid so that it spans every column
                    // and line.
                    this._dataContext.AvailableRoIs.First(i => i != null && i.Name == "All" && i.IsCropped == false && i.IsEditable == false).Width = resFileData.Header.Columns;
                    this._dataContext.AvailableRoIs.First(i => i != null && i.Name == "All" && i.IsCropped == false && i.IsEditable == false).Height = resFileData.Header.Lines;

                    if (this._dataContext.CurrentDatabase != null)
                    {
                        try
                        {
                            // Matches the measurement's Count field to the result's measurement
                            // name and its Batch field to the batch name. If the lookup throws,
                            // the message box appears and the previous selection stays.
                            this._dataContext.CurrentSelectedMeasurement = this._dataContext.CurrentDatabase.Measurements.Find(x => x.Count == this._dataContext.CurrentResult.Measurement.Name && x.Batch == this._dataContext.CurrentResult.Measurement.Batch.Name);
                        }
                        catch
                        {
                            MessageBox.Show("Could not find the measurement in the Database");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns NaN when the file cannot be loaded, or when Texture is requested without a band;
        /// in those cases nothing is saved. An algorithm name it does not recognise leaves the
        /// result at 0.0, and the cropped file is still saved.
        /// </summary>
        private double Calculate_Algo(string algo, string path, Calculation_Wrapper.Bands? band = null)
        {
            if (ResFileManager.LoadFile(path) is ResFileData resFileData)
            {
                resFileData = Cropped_Data(resFileData);
            }
            else
            {
                return double.NaN;
            }

            double result = 0.0;

            unsafe
            {
                // Pins the height array so its address can go to the native wrapper, with columns
                // and lines as the grid size. An empty array throws here because element 0 does
                // not exist.
                fixed (double* dataPointer = &resFileData.HeightData[0])
                {
                    if (algo == "Altitude")
                    {
                        result = Math.Round(Calculation_Wrapper.SA_Calculation(dataPointer, resFileData.Header.Columns, resFileData.Header.Lines), 3);
                    }
                    else if (algo == "Curvature")
                    {
                        result = Math.Round(Calculation_Wrapper.Curvature_Calculation(dataPointer, resFileData.Header.Columns, resFileData.Header.Lines), 3);
                    }
                    else if (algo == "Texture")
                    {
                        if (band != null)
                        {
                            result = Math.Round(Calculation_Wrapper.Texture_Calculation(dataPointer, resFileData.Header.Columns, resFileData.Header.Lines, band.Value), 3);
                        }
                        else
                        {
                            return double.NaN;
                        }

                        // Texture values are capped at 100, so a raw 123.456 is returned as 100.
                        if (result > 100)
                        {
                            result = 100;
                        }
                    }
                }
            }

            Save_Cropped_Res_Files(resFileData, path);

            return result;
        }

        /// <summary>
        /// Recalculates every known band file in the current measurement's folder, using the
        /// current region. When plot data exist, a region named "NEW ROI" that covers the full grid
        /// is added, and the first region in the list is then made current.
        /// </summary>
        private void Btn_Recalculate_Click(object sender, RoutedEventArgs e)
        {
            if (this._dataContext == null) { return; }

            if (this._dataContext.PlotData != null)
            {
                this._dataContext.AvailableRoIs.Add(new Roi("NEW ROI", 0, 0, this._dataContext.PlotData.Columns, this._dataContext.PlotData.Rows));
                this._dataContext.CurrentRoi = this._dataContext.AvailableRoIs.First();
            }

            string directory = this._dataContext.CurrentResult?.Measurement.Path;
            if (directory == null) { return; }

            string[] fileEntries = Directory.GetFileSystemEntries(directory);

            foreach (string fileEntry in fileEntries)
            {
                // The extension and file-name checks are exact and case-sensitive, so a file named
                // "ALT.RES" is skipped.
                if (Path.GetExtension(fileEntry) == ".res")
                {
                    string fileName = Path.GetFileName(fileEntry);

                    if (fileName == "alt.res")
                    {
                        // alt.res is only cropped and saved and yields no value. If it fails to
                        // load, the whole method returns, so any remaining files and the rescan
                        // are skipped.
                        if (ResFileManager.LoadFile(fileEntry) is ResFileData resFileData)
                        {
                            resFileData = Cropped_Data(resFileData);
                            Save_Cropped_Res_Files(resFileData, fileEntry);
                        }
                        else
                        {
                            return;
                        }
                    }

                    if (fileName == "Altitude_Band_A.res")
                    {
                        this._dataContext.SaA = Calculate_Algo("Altitude", fileEntry);
                    }

                    if (fileName == "Altitude_Band_B.res")
                    {
                        this._dataContext.SaB = Calculate_Algo("Altitude", fileEntry);
                    }

                    if (fileName == "Altitude_Band_C.res")
                    {
                        this._dataContext.SaC = Calculate_Algo("Altitude", fileEntry);
                    }

                    if (fileName == "Altitude_Band_D.res")
                    {
                        this._dataContext.SaD = Calculate_Algo("Altitude", fileEntry);
                    }

                    if (fileName == "Altitude_Band_E.res")
                    {
                        this._dataContext.SaE = Calculate_Algo("Altitude", fileEntry);
                    }

                    if (fileName == "Altitude_Band_LW.res")
                    {
                        this._dataContext.SaLw = Calculate_Algo("Altitude", fileEntry);
                    }

                    if (fileName == "Altitude_Band_SW.res")
                    {
                        this._dataContext.SaSw = Calculate_Algo("Altitude", fileEntry);
                    }

                    if (fileName == "Curvature_Band_A.res")
                    {
                        this._dataContext.KA = Calculate_Algo("Curvature", fileEntry);
                    }

                    if (fileName == "Curvature_Band_B.res")
                    {
                        this._dataContext.KB = Calculate_Algo("Curvature", fileEntry);
                    }

                    if (fileName == "Curvature_Band_C.res")
                    {
                        this._dataContext.KC = Calculate_Algo("Curvature", fileEntry);
                    }

                    if (fileName == "Curvature_Band_D.res")
                    {
                        this._dataContext.KD = Calculate_Algo("Curvature", fileEntry);
                    }

                    if (fileName == "Curvature_Band_E.res")
                    {
                        this._dataContext.KE = Calculate_Algo("Curvature", fileEntry);
                    }

                    if (fileName == "Curvature_Band_LW.res")
                    {
                        this._dataContext.KLw = Calculate_Algo("Curvature", fileEntry);
                    }

                    if (fileName == "Curvature_Band_SW.res")
                    {
                        this._dataContext.KSw = Calculate_Algo("Curvature", fileEntry);
                    }

                    if (fileName == "Texture_Band_A.res")
                    {
                        this._dataContext.TA = Calculate_Algo("Texture", fileEntry, Calculation_Wrapper.Bands.NoFilter);
                    }

                    if (fileName == "Texture_Band_B.res")
                    {
                        this._dataContext.TB = Calculate_Algo("Texture", fileEntry, Calculation_Wrapper.Bands.A);
                    }

                    if (fileName == "Texture_Band_C.res")
                    {
                        this._dataContext.TC = Calculate_Algo("Texture", fileEntry, Calculation_Wrapper.Bands.B);
                    }

                    if (fileName == "Texture_Band_D.res")
                    {
                        this._dataContext.TD = Calculate_Algo("Texture", fileEntry, Calculation_Wrapper.Bands.C);
                    }

                    if (fileName == "Texture_Band_E.res")
                    {
                        this._dataContext.TE = Calculate_Algo("Texture", fileEntry, Calculation_Wrapper.Bands.D);
                    }

                    if (fileName == "Texture_Band_LW.res")
                    {
                        this._dataContext.TLw = Calculate_Algo("Texture", fileEntry, Calculation_Wrapper.Bands.SW);
                    }

                    if (fileName == "Texture_Band_SW.res")
                    {
                        this._dataContext.TSw = Calculate_Algo("Texture", fileEntry, Calculation_Wrapper.Bands.E);
                    }
                }
            }

            if (_currentRootDirectory != null)
            {
                // The rescan lets the view model pick up any cropped copies written during the
                // loop.
                Get_Res_Files(_currentRootDirectory);
            }

            // Forces a full collection and waits for finalizers once the batch of loaded grids is
            // no longer referenced.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Writes a copy only when the current region is cropped. For example,
        /// C:\m\Altitude_Band_A.res with region "Top" becomes C:\m\Altitude_Band_A_Top.res. An
        /// uncropped region writes nothing.
        /// </summary>
        private void Save_Cropped_Res_Files(ResFileData resFileData, string fullPath)
        {
            if (this._dataContext != null && this._dataContext.CurrentRoi != null && this._dataContext.CurrentRoi.IsCropped == true)
            {
                fullPath = Path.GetDirectoryName(fullPath) + "\\" + Path.GetFileNameWithoutExtension(fullPath) + "_" + _dataContext.CurrentRoi.Name + ".res";
                ResFileManager.SaveFile(fullPath, resFileData);
            }
        }

        /// <summary>
        /// Changes the given object in place and returns that same instance, so the caller's loaded
        /// data become the cropped data. The header's numeric type and conversion factor are reset
        /// on every call, cropped or not.
        /// </summary>
        private ResFileData Cropped_Data(ResFileData resFileData)
        {
            int index = 0;
            if (this._dataContext != null && this._dataContext.CurrentRoi != null && this._dataContext.CurrentRoi.IsCropped == true)
            {
                int startX = this._dataContext.CurrentRoi.X;
                int startY = this._dataContext.CurrentRoi.Y;
                int width = this._dataContext.CurrentRoi.Width;
                int height = this._dataContext.CurrentRoi.Height;

                int endX = startX + width;
                int endY = startY + height;

                double[] croppedHeightData = new double[width * height];

                for (int y = startY; y < endY; y++)
                {
                    for (int x = startX; x < endX; x++)
                    {
                        // Copies the region row by row from the row-major grid. With X=2, Y=1,
                        // Width=3, Height=2 on a 10-column grid, source indices 12,13,14 then
                        // 22,23,24 fill the six entries. A region that extends past the grid
                        // throws IndexOutOfRangeException.
                        croppedHeightData[index] = resFileData.HeightData[y * resFileData.Header.Columns + x];
                        index++;
                    }
                }

                // The header takes the region's size only after the copy, because the loop reads
                // the original column count to compute indices.
                resFileData.Header.Lines = this._dataContext.CurrentRoi.Height;
                resFileData.Header.Columns = this._dataContext.CurrentRoi.Width;
                resFileData.HeightData = croppedHeightData;
            }

            resFileData.Header.NumericType = -7;
            resFileData.Header.ConversionFactor = 1;

            return resFileData;
        }

        /// <summary>
        /// Unlike the browse button, this keeps the current list and relies on
        /// Remove_Non_Existent_Files and the scan to update it.
        /// </summary>
        private void MI_Refresh_Click(object sender, RoutedEventArgs e)
        {
            if (_currentRootDirectory != null)
            {
                Get_Res_Files(_currentRootDirectory);
            }
        }
    }
}
