/*
 * Turns an Aesthetix composite result into display data. When a result is updated, it first builds
 * frozen WPF bitmaps from the texture and gloss height grids on the UI dispatcher, then computes
 * histogram and bell-curve series from the per-sparkle and scratch measurement lists. A lazily
 * created singleton, built from services resolved through Ioc, wraps the cached composite results
 * in a collection cache tied to the application dispatcher. Both calculation methods are public
 * and can be called again: histogram data is rebuilt each time, while the original shape and HDR
 * images are created only once per result.
 */
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Backend.Image_Manipulation;
using AppearanceElementsApp.Core.Base.Helpers;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.Business.Services.Vault;
using Jalsavo.SeltaVex.Services.Ioc;
using Point = System.Drawing.Point;
using Jalsavo.Sdk.Devices.Business.Converters;

namespace AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix;

/// <summary>
/// Aesthetix result processing service.
/// </summary>
public class AesthetixResultService : BaseResultsService<AesthetixCompositeResult, AesthetixModule>
{
    /// <summary>
    /// Guards the lazy creation in Instance so that concurrent first accesses build a single
    /// service.
    /// </summary>
    private static readonly object _lock = new();
    private static AesthetixResultService _instance;
    
    public AesthetixResultService(IVaultService vaultService, IMeasurementResultConverter<AesthetixCompositeResult> converter) : base(vaultService, converter)
    {
        
    }
    
    /// <summary>
    /// Singleton instance.
    /// </summary>
    public static AesthetixResultService Instance
    {
        get
        {
            lock (_lock)
            {
                if (_instance is not null) return _instance;
                
                _instance = new AesthetixResultService(Ioc.Resolve<IVaultService>(), Ioc.Resolve<IMeasurementResultConverter<AesthetixCompositeResult>>());
                // Runs inside the lock, so no other caller gets the instance before its cache is
                // set. It reads Application.Current, so the first access needs a running WPF
                // application.
                _instance.CompositeResultCache = new SynchronizedObservableCollectionCache<AesthetixCompositeResult>(_instance.CachedCompositeResults, Application.Current.Dispatcher);
                return _instance;
            }
        }
    }

    protected override void OnResultUpdated(AesthetixCompositeResult compositeResult)
    {
        // Dispatcher.Invoke blocks until the images are built, so the histograms below are
        // computed afterwards on the calling thread.
        CalculateImageData(compositeResult);
        
        CalculateAesthetixHistogramDataFromRaw(compositeResult);
    }
    
    /// <summary>
    /// A null result is ignored. Each of the four sparkle lists yields one histogram array and one
    /// bell-curve array per inner series. The target lists are replaced with empty ones first, so a
    /// null source leaves them empty rather than stale.
    /// </summary>
    public void CalculateAesthetixHistogramDataFromRaw(AesthetixCompositeResult compositeResult)
    {
        if(compositeResult != null)
        {
            //Led visibility
            compositeResult.LedVisibilityHistogramData = [];
            compositeResult.LedVisibilityBellCurveData = [];
            
            // When SparkleVisibilityArray is null, the lifted comparison with a null count is
            // false and the loop body never runs.
            for (int i = 0; i < compositeResult.SparkleVisibilityArray?.Count; i++)
            {
                // Index 0 of the returned series is stored as the histogram and index 1 as the
                // bell curve. The second argument differs per measure: 0.1 here, 50 for area, 1
                // for hue and brightness, and 20 for scratch length.
                var resultGraphingData = AppearanceElementsApp.Backend.Data_Management.Graphing.CalculateHistogramData(compositeResult.SparkleVisibilityArray[i].ToArray(), 0.1);
                compositeResult.LedVisibilityHistogramData.Add(resultGraphingData[0].ToArray());
                compositeResult.LedVisibilityBellCurveData.Add(resultGraphingData[1].ToArray());
            }
            
            //Led area
            compositeResult.LedAreaHistogramData = [];
            compositeResult.LedAreaBellCurveData = [];
            for (int i = 0; i < compositeResult.SparkleAreaArray?.Count; i++)
            {
                var resultGraphingData = AppearanceElementsApp.Backend.Data_Management.Graphing.CalculateHistogramData(compositeResult.SparkleAreaArray[i].ToArray(), 50);
                compositeResult.LedAreaHistogramData.Add(resultGraphingData[0].ToArray());
                compositeResult.LedAreaBellCurveData.Add(resultGraphingData[1].ToArray());
            }
            
            //Led hue
            compositeResult.LedHueHistogramData = [];
            compositeResult.LedHueBellCurveData = [];
            for (int i = 0; i < compositeResult.SparkleHueArray?.Count; i++)
            {
                var resultGraphingData = AppearanceElementsApp.Backend.Data_Management.Graphing.CalculateHistogramData(compositeResult.SparkleHueArray[i].ToArray(), 1);
                compositeResult.LedHueHistogramData.Add(resultGraphingData[0].ToArray());
                compositeResult.LedHueBellCurveData.Add(resultGraphingData[1].ToArray());
            }
            
            //Led brightness
            compositeResult.LedBrightnessHistogramData = [];
            compositeResult.LedBrightnessBellCurveData = [];
            for (int i = 0; i < compositeResult.SparkleBrightnessArray?.Count; i++)
            {
                var resultGraphingData = AppearanceElementsApp.Backend.Data_Management.Graphing.CalculateHistogramData(compositeResult.SparkleBrightnessArray[i].ToArray(), 1);
                compositeResult.LedBrightnessHistogramData.Add(resultGraphingData[0].ToArray());
                compositeResult.LedBrightnessBellCurveData.Add(resultGraphingData[1].ToArray());
            }
                
            // Scratch data is a single list, not one per series. When it is null or empty, earlier
            // scratch histogram values are left as they were, unlike the sparkle lists, which are
            // always reset.
            if(compositeResult.ScratchLength is { Count: > 0 })
            {
                var scratchLengthGraphingData = AppearanceElementsApp.Backend.Data_Management.Graphing.CalculateHistogramData(compositeResult.ScratchLength.ToArray(), 20);
                compositeResult.ScratchLengthHistogramData = scratchLengthGraphingData[0].ToArray();
                compositeResult.ScratchLengthBellCurveData = scratchLengthGraphingData[1].ToArray();
            }
            
            if(compositeResult.ScratchVisibility is { Count: > 0 })
            {
                var scratchVisibilityGraphingData = AppearanceElementsApp.Backend.Data_Management.Graphing.CalculateHistogramData(compositeResult.ScratchVisibility.ToArray(), 1);
                compositeResult.ScratchVisibilityHistogramData = scratchVisibilityGraphingData[0].ToArray();
                compositeResult.ScratchVisibilityBellCurveData = scratchVisibilityGraphingData[1].ToArray();
            }
        }
    }

    /// <summary>
    /// All bitmap work runs on the UI thread, and each bitmap is frozen so other threads can read
    /// it. The hdrImageModifier argument only scales the final HdrImage. The originals are kept
    /// between calls, so a later call with another modifier only rebuilds the derived images.
    /// </summary>
    public void CalculateImageData(AesthetixCompositeResult compositeResult, double hdrImageModifier = 1)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (compositeResult?.Texture3DPlotData is not null)
            {
                // Rows are flipped by Inverse_Data_Y_Axis before the bitmap is created. The stride
                // is Columns times 32 bits over 8, for example 640 columns gives 2560 bytes per
                // row.
                compositeResult.ShapeImageOriginal ??= BitmapSource.Create(compositeResult.Texture3DPlotData.Columns, compositeResult.Texture3DPlotData.Rows, 92, 92, System.Windows.Media.PixelFormats.Gray32Float, null, SharedImageManipulation.Inverse_Data_Y_Axis(compositeResult.Texture3DPlotData.HeightData, compositeResult.Texture3DPlotData.Rows), compositeResult.Texture3DPlotData.Columns * System.Windows.Media.PixelFormats.Gray32Float.BitsPerPixel / 8);
                compositeResult.ShapeImageOriginal.Freeze();
                
                compositeResult.ShapeImageNormalized = SharedImageManipulation.Normalise_Image_Pixels((BitmapSource)compositeResult.ShapeImageOriginal);
                compositeResult.ShapeImageNormalized.Freeze();

                // The surface image is cropped around its centre to the shape image's pixel size
                // so the two line up in the 3D plot. Without a surface image the else branch
                // copies that null through unchanged.
                if (compositeResult is not null && compositeResult.ShapeImageOriginal is not null && compositeResult.SurfaceImage is not null)
                {
                    compositeResult.CellPlotImageData3D = SharedImageManipulation.Crop_Image_To_Centre((BitmapSource)compositeResult.SurfaceImage, ((BitmapSource)compositeResult.ShapeImageOriginal).PixelWidth, ((BitmapSource)compositeResult.ShapeImageOriginal).PixelHeight);
                    compositeResult.CellPlotImageData3D.Freeze();
                }
                else
                {
                    compositeResult.CellPlotImageData3D = compositeResult.SurfaceImage;
                }
            }
            
            if(compositeResult is not null && compositeResult.Gloss3DPlotData is not null)
            {
                if(compositeResult is not null && compositeResult.HdrImageOriginal is null)
                {
                    var clampedData = compositeResult.Gloss3DPlotData.HeightData;
                    // LINQ Max throws on an empty array. The peak is rescaled to the measured
                    // gloss value: a max of 2.5 with GlossValue 90 gives a modifier of 36, so
                    // every sample is multiplied by 36 and the new peak is 90.
                    float max = clampedData.Max();
                    // With no GlossValue no HDR image is made, and every later gloss step is
                    // skipped except clearing GlossPlotImageData3D.
                    if (compositeResult.GlossValue is { } measuredMax)
                    {
                        float modifier = (float)(measuredMax / max);

                        float[] temptData = SharedImageManipulation.Inverse_Data_Y_Axis(clampedData, compositeResult.Gloss3DPlotData.Rows).Select(d => d * modifier).ToArray();

                        compositeResult.HdrImageOriginal = BitmapSource.Create(
                            compositeResult.Gloss3DPlotData.Columns,
                            compositeResult.Gloss3DPlotData.Rows,
                            92, 92,
                            System.Windows.Media.PixelFormats.Gray32Float, null,
                            temptData,
                            compositeResult.Gloss3DPlotData.Columns * System.Windows.Media.PixelFormats.Gray32Float.BitsPerPixel / 8);
                    }
                    
                    // The null-conditional call is needed because HdrImageOriginal stays null when
                    // GlossValue is missing.
                    compositeResult.HdrImageOriginal?.Freeze();
                }
                
                if (compositeResult is not null && compositeResult.HdrImageOriginal is not null)
                {
                   compositeResult.HdrImageNormalised = SharedImageManipulation.Normalise_Image_Pixels((BitmapSource)compositeResult.HdrImageOriginal);
                   compositeResult.HdrImageNormalised.Freeze();
                }
                
                // Assigned even when null, so the gloss plot shows nothing when no normalised HDR
                // image exists.
                compositeResult.GlossPlotImageData3D = compositeResult.HdrImageNormalised;
                
                if (compositeResult is not null && compositeResult.HdrImageNormalised is not null)
                {
                    // Recomputed on every call from the normalised image, so the current
                    // hdrImageModifier always applies.
                    compositeResult.HdrImage = SharedImageManipulation.Multiply_Image_Pixel_Value_By_Double((BitmapSource)compositeResult.HdrImageNormalised, hdrImageModifier);
                    compositeResult.HdrImage.Freeze();
                }
            }
        });
    }
}
