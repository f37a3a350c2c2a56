using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Backend.Image_Manipulation;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Core.Base.Helpers;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Tams;
using CommunityToolkit.Mvvm.ComponentModel;
using MathNet.Numerics;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.RilNetCalculations.Business.Tams;
using Jalsavo.RilNetCalculations.Business.Tams.Models;
using Jalsavo.Sdk.Devices.Business.Converters;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace AppearanceElementsApp.Business.Services.DeviceServices.Tams
{
    public partial class TamsResultService : BaseResultsService<TamsCompositeResult, TamsModule>
    {
        /// <summary>
        /// One lock guards the lazy creation of the shared instance.
        /// </summary>
        private static readonly object _lock = new object();
        private static TamsResultService? _instance;

        private const double Dpi = 92d;
        private const int BytesPerPixel = 4;
        private const double CutOffRatio = 0.037;

        #region Member Variables for Caching FFT Master Data

        // These fields are used to cache the master 2D FFT (spectrum) and wavelength data.
        // They allow us to bypass repeated computation when switching bands for the same measurement.
        private Complex32[,]? _cachedDataFftMaster;
        private double[][]? _cachedWavelength;
        private string? _cachedMeasurementId;
        /// <summary>
        /// Together with the measurement identifier, the dimensions form the cache key for the
        /// spectrum.
        /// </summary>
        private int _cachedDimX, _cachedDimY;
        [ObservableProperty] private bool _isCalculatingBandImage;

        #endregion

        [ObservableProperty] private ImageSource? _band3DImage;
        [ObservableProperty] private _3DPlotData? _bandPlotData;
        
        public TamsResultService(IVaultService vaultService, IMeasurementResultConverter<TamsCompositeResult> converter)
            : base(vaultService, converter)
        {
        }

        public static TamsResultService Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance =  new TamsResultService(
                            Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<IVaultService>(),
                            Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<IMeasurementResultConverter<TamsCompositeResult>>());
                        // The cache needs the application's dispatcher, so the first read of
                        // Instance needs a running WPF application.
                        _instance.CompositeResultCache = new SynchronizedObservableCollectionCache<TamsCompositeResult>(_instance.CachedCompositeResults,
                            Application.Current.Dispatcher, false);
                    }
                    return _instance;
                }
            }
        }

        protected override void OnResultUpdated(TamsCompositeResult compositeResult)
        {
            // Every updated result gets its images rebuilt.
            CalculateImageData(compositeResult);
        }

        /// <summary>
        /// Builds the original, normalised and 3D map images of a result on the UI thread.
        /// </summary>
        public void CalculateImageData(TamsCompositeResult compositeResult)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A null result, or one without map data, builds no images.
                if (compositeResult?.MapPlotData == null)
                {
                    return;
                }

                // The original image is built only once. Gray32Float takes 4 bytes per pixel, so
                // the stride for 512 columns is 2048 bytes. The rows are flipped on the Y axis
                // before the bitmap is built.
                if (compositeResult.MapImageOriginal is null)
                {
                    compositeResult.MapImageOriginal = BitmapSource.Create(
                        compositeResult.MapPlotData.Columns, 
                        compositeResult.MapPlotData.Rows, 
                        Dpi, 
                        Dpi,
                        PixelFormats.Gray32Float,
                        null,
                        SharedImageManipulation.Inverse_Data_Y_Axis(compositeResult.MapPlotData.HeightData, compositeResult.MapPlotData.Rows),
                        compositeResult.MapPlotData.Columns * BytesPerPixel);
                }
                
                // Frozen images can be read off the UI thread. Freezing again is harmless.
                compositeResult.MapImageOriginal.Freeze();
                
                compositeResult.MapImageNormalized = SharedImageManipulation
                    .Normalise_Image_Pixels((BitmapSource)compositeResult.MapImageOriginal);
                compositeResult.MapImageNormalized.Freeze();
                
                // The 3D image is the same object as the normalised image, not a copy.
                compositeResult.MapPlotImageData3D = compositeResult.MapImageNormalized;
                compositeResult.MapPlotImageData3D.Freeze();
            });
        }

        /// <summary>
        /// Clears the cached FFT/wavelength data so the next measurement triggers a fresh computation.
        /// </summary>
        private void ClearBandImageCache()
        {
            _cachedDataFftMaster = null;
            _cachedWavelength = null;
            _cachedMeasurementId = null;
            _cachedDimX = 0;
            _cachedDimY = 0;
            
            RLog.Info("Band image cache cleared");
        }

        /// <summary>
        /// Params:
        ///   compositeResult - The TAMS measurement result.
        ///   config - The band configuration (filter type, cutoffs, etc.).
        ///
        /// This method performs the following steps:
        /// 1. Checks for a valid 2D measurement.
        /// 2. Extracts the height data.
        /// 3. If we already computed FFT and wavelength for this measurement (cache hit),
        ///    reuses them; otherwise computes and caches them.
        /// 4. Filters a copy of the spectrum for the band, transforms it back and
        ///    publishes the band image and plot data on the UI thread.
        /// </summary>
        public async Task CalculateBandImageAsync(TamsCompositeResult compositeResult, BandStructure config)
        {
            // The flag stays set for the whole calculation. The finally block clears it even when
            // a filter type is unknown or the transform throws.
            IsCalculatingBandImage = true;
            try
            {
                await Task.Run(() =>
                {
                    // Without map data nothing is computed, and the band image and plot data keep
                    // their current values.
                    if (compositeResult?.MapPlotData is { } mapPlotData)
                    {
                        var heightDataFloat = mapPlotData.HeightData;
                        var dimY = mapPlotData.Rows;
                        var dimX = mapPlotData.Columns;
                        // For example, 640 columns by 480 rows gives 307200 points.
                        var totalPoints = dimX * dimY;
                        
                        var data = new double[totalPoints];

                        Complex32[,] dataFftMaster;
                        double[][] wavelength;

                        // CHECK CACHE: If this measurement was already processed (FFT computed and wavelength computed),
                        // then reuse the cached values.
                        if (_cachedMeasurementId == compositeResult.SourceId &&
                            _cachedDimX == dimX && _cachedDimY == dimY &&
                            _cachedDataFftMaster != null &&
                            _cachedWavelength != null)
                        {
                            dataFftMaster = _cachedDataFftMaster;
                            wavelength = _cachedWavelength;
                            RLog.Info($"Using cached FFT and wavelength for band: {config.Name}");
                        }
                        else
                        {
                            { // Prepare a wavelength array (2D: one row for X and one for Y)
                                wavelength = new double[2][];
                                wavelength[0] = new double[dimX]; // wavelengths for X
                                wavelength[1] = new double[dimY]; // wavelengths for Y
                                
                                    // Build a 2D complex array (dataFft) from height data.
                                    // Note: We convert height data into Complex32 with imaginary part 0.
                                dataFftMaster = new Complex32[dimX, dimY];
                                for (var j = 0; j < dimY; j++)
                                {
                                    for (var i = 0; i < dimX; i++)
                                    {
                                        // The height data is row-major (index j * dimX + i), while
                                        // the complex array is indexed [x, y].
                                        dataFftMaster[i, j] = new Complex32(heightDataFloat[j * dimX + i], 0);
                                    }
                                }
                                // Perform the forward 2D FFT only once.
                                dataFftMaster = FourierTransform.PerformForward2DFFT(dataFftMaster, dimX, dimY);
                                        
                                // Compute wavelengths once and cache them.
                                wavelength = Filtering.ComputeWavelengths(wavelength, dimX, dimY);

                                // CACHE the results for future band changes.
                                _cachedDataFftMaster = dataFftMaster;
                                _cachedWavelength = wavelength;
                                _cachedMeasurementId = compositeResult.SourceId;
                                _cachedDimX = dimX;
                                _cachedDimY = dimY;
                                RLog.Info($"Cached FFT and wavelength for measurement: {compositeResult.SourceId}");
                            }
                        }

                        // Now, clone the master FFT for this band.
                        var dataFft = (Complex32[,])dataFftMaster.Clone();

                        // Apply filtering based on band configuration.
                        switch (config.FilterType.ToLower())
                        {
                            case "hpf":
                                // High-pass passes 0 as the high cutoff and only uses the low one.
                                // Low-pass does the reverse below.
                                Filtering.Field2DGaussFilteringBis(dataFft, wavelength, new[] { dimX, dimY },
                                    config.LowCutoff,
                                    0.0,
                                    CutOffRatio, config.FilterType);
                                break;
                            case "lpf":
                                Filtering.Field2DGaussFilteringBis(dataFft, wavelength, new[] { dimX, dimY },
                                    0.0,
                                    config.HighCutoff,
                                    CutOffRatio, config.FilterType);
                                break;
                            case "bpf":
                                Filtering.Field2DGaussFilteringBis(dataFft, wavelength, new[] { dimX, dimY },
                                    config.LowCutoff, config.HighCutoff,
                                    CutOffRatio, config.FilterType);
                                break;
                            default:
                                throw new ArgumentException("Unknown filter type: " + config.FilterType);
                        }

                        dataFft = FourierTransform.PerformInverse2DFFT(dataFft, dimX, dimY);

                        // Convert the filtered data back to a double array.
                        for (int j = 0; j < dimY; j++)
                        {
                            for (int i = 0; i < dimX; i++)
                            {
                                // Only the real part of the inverse transform is kept. The
                                // imaginary part is discarded.
                                data[j * dimX + i] = dataFft[i, j].Real;
                            }
                        }
                        Filtering.NormalizeArray(data, totalPoints);

                        // Convert to float[] for UI display
                        float[] floatArray = Array.ConvertAll(data, d => (float)d);

                        // Create new image and plot data objects from the filtered data.
                        // Then update the UI.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // This runs later on the UI thread, so the map data is checked again
                            // there.
                            if (compositeResult?.MapPlotData is { } mapData)
                            {
                                Band3DImage = null;
                                BandPlotData = null;

                                var plotData = new _3DPlotData
                                {
                                    Columns = dimX,
                                    Rows = dimY,
                                    HeightData = floatArray,
                                    PixelSizeX = mapData.PixelSizeX,
                                    PixelSizeY = mapData.PixelSizeY
                                };

                                var bitmap = BitmapSource.Create(
                                    dimX,
                                    dimY,
                                    Dpi,
                                    Dpi,
                                    PixelFormats.Gray32Float,
                                    null,
                                    SharedImageManipulation.Inverse_Data_Y_Axis(floatArray, dimY),
                                    dimX * BytesPerPixel
                                );
                                bitmap.Freeze();

                                var image = SharedImageManipulation.Normalise_Image_Pixels(bitmap);
                                image.Freeze();

                                // The plot data and the image are set together, after both are
                                // built and frozen.
                                BandPlotData = plotData;
                                Band3DImage = image;
                                RLog.Info($"Band3DImage and BandPlotData updated for band: {config.Name}");
                            }
                        });
                    }
                });
            }
            finally
            {
                IsCalculatingBandImage = false;
            }
        }
        
        /**
         * PERFORMANCE NOTES:
         * 1. Expensive FFT and wavelength computations are cached.
         *    When the same measurement is processed for multiple bands, the FFT is computed only once.
         *
         * 2. Only the spatial filtering (Field2DGaussFilteringBis) and inverse FFT are recomputed per band.
         *    Filtering is less expensive and band-specific.
         *
         * 3. The cache is cleared when the expanded result changes.
         */

        public void CalculateBandImage(TamsCompositeResult compositeResult, BandStructure config)
        {
            // Synchronous wrapper – blocks until the async work completes.
            var task = CalculateBandImageAsync(compositeResult, config);
            // On the UI thread, blocking directly would deadlock: the task waits on
            // Dispatcher.Invoke, which needs this thread. A nested frame keeps the dispatcher
            // pumping until the task ends.
            if (Application.Current.Dispatcher.CheckAccess() && !task.IsCompleted)
            {
                var frame = new DispatcherFrame();
                // The continuation runs on the thread pool, so it can end the frame without
                // needing the UI thread.
                task.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
                Dispatcher.PushFrame(frame);
            }
            // Rethrows the task's exception, such as an unknown filter type. Off the UI thread
            // this simply blocks.
            task.GetAwaiter().GetResult();
        }
        
        protected override void OnExpandedResultChangedValue(TamsCompositeResult compositeResult)
        {
            // The spectrum cache is dropped on every change of the expanded result, even when the
            // same result is expanded again.
            ClearBandImageCache();
            if (compositeResult == null)
            {
                // Collapsing a result clears the band view.
                Band3DImage = null;
                BandPlotData = null;
            }
            else
            {
                // Combine the X and Y curvature channels into XY on every expand,
                // so XY stays in sync with the X/Y images the result carries.
                CombineCurvatureMaps(compositeResult);
                if (compositeResult.MapPlotData is { } mapPlotData)
                {
                    RLog.Info($"Expanding result {compositeResult.SourceId}: MapPlotData Columns={mapPlotData.Columns}, Rows={mapPlotData.Rows}, HeightData={mapPlotData.HeightData?.Length ?? 0} values, PixelSize={mapPlotData.PixelSizeX}x{mapPlotData.PixelSizeY}.");
                }
                else
                {
                    RLog.Info($"Expanding result {compositeResult.SourceId}: no MapPlotData.");
                }

                // Until a band is calculated, the band view shows the unfiltered map.
                Band3DImage = compositeResult.MapPlotImageData3D;
                BandPlotData = compositeResult.MapPlotData;
            }
        }

        /// <summary>
        /// XY is the pixel-average of the X and Y curvature channels.
        /// </summary>
        private void CombineCurvatureMaps(TamsCompositeResult compositeResult)
        {
            // If either channel is missing or is not a bitmap source, XY is cleared rather than
            // left stale.
            if (compositeResult.CurveXImage is not BitmapSource imageX ||
                compositeResult.CurveYImage is not BitmapSource imageY)
            {
                compositeResult.CurveXYImage = null;
                return;
            }

            var sourceX = EnsureGray8(imageX);
            var sourceY = EnsureGray8(imageY);
            // Only the overlapping area is combined. For example, 640x480 and 600x500 give
            // 600x480.
            var width = Math.Min(sourceX.PixelWidth, sourceY.PixelWidth);
            var height = Math.Min(sourceX.PixelHeight, sourceY.PixelHeight);
            if (width <= 0 || height <= 0)
            {
                compositeResult.CurveXYImage = null;
                return;
            }

            // Gray8 takes one byte per pixel, so a row is exactly width bytes.
            var stride = width; // Gray8
            var x = new byte[stride * height];
            var y = new byte[stride * height];
            var xy = new byte[stride * height];
            new CroppedBitmap(sourceX, new Int32Rect(0, 0, width, height)).CopyPixels(x, stride, 0);
            new CroppedBitmap(sourceY, new Int32Rect(0, 0, width, height)).CopyPixels(y, stride, 0);
            for (var i = 0; i < xy.Length; i++)
            {
                // The sum is taken as an int, so it cannot overflow a byte: 200 + 100 = 300,
                // halved to 150. Odd sums round down, so 3 + 4 gives 3.
                xy[i] = (byte)((x[i] + y[i]) / 2);
            }

            // The combined image takes its DPI from the X channel.
            var image = BitmapSource.Create(width, height, sourceX.DpiX, sourceX.DpiY,
                PixelFormats.Gray8, null, xy, stride);
            image.Freeze();
            compositeResult.CurveXYImage = image;
        }

        private static BitmapSource EnsureGray8(BitmapSource source)
        {
            // Gray8 input is returned as is. Any other format is converted and frozen.
            if (source.Format == PixelFormats.Gray8)
            {
                return source;
            }

            var converted = new FormatConvertedBitmap();
            converted.BeginInit();
            converted.Source = source;
            converted.DestinationFormat = PixelFormats.Gray8;
            converted.EndInit();
            converted.Freeze();
            return converted;
        }
    }
}
