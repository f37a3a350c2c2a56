/*
 * Converts Aesthetix measurement results between the device SDK's DTO form and the WPF-side result
 * model, in both directions. MapToUiModel copies scalar values as they are, decodes each image
 * byte array into an ImageSource and tints grayscale overlay masks with a colour. It also turns
 * point DTOs into WPF Points and rebuilds nested plot, bloom, drill, micro-peak and error objects.
 * MapToDto walks the same fields in reverse: it re-encodes bitmaps as PNG bytes and converts
 * Points back to point DTOs. Image decode or encode failures are logged as warnings and yield
 * null, so one bad image leaves that field empty without aborting the rest of the mapping.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Models;
using DeviceAesthetix = Jalsavo.Sdk.Devices.Aesthetix.Models;

namespace AppearanceElementsApp.UI.Converters
{
    /// <summary>
    /// Stateless mapper: every member is static and works only on its arguments, so it can be
    /// called from any caller without setup or ordering requirements.
    /// </summary>
    internal static class AesthetixDtoToUiMapper
    {
        /// <summary>
        /// Convenience overload that builds a fresh model and fills it through the in-place
        /// overload below, so both entry points share exactly the same field mapping.
        /// </summary>
        internal static AesthetixCompositeResult MapToUiModel(DeviceAesthetix.AesthetixCompositeResultDto dto)
        {
            var ui = new AesthetixCompositeResult();
            MapToUiModel(dto, ui);
            return ui;
        }

        /// <summary>
        /// Fills an existing model in place, which lets a caller refresh an instance it already
        /// holds rather than swap it. Any model property not assigned here keeps its previous
        /// value. The dto must not be null, since its members are read immediately.
        /// </summary>
        internal static void MapToUiModel(DeviceAesthetix.AesthetixCompositeResultDto dto, AesthetixCompositeResult model)
        {
            model.SourceId         = dto.SourceId;
            model.Sample           = dto.Sample;
            model.Batch            = dto.Batch;
            model.ModuleId         = dto.ModuleId;
            model.UserComments     = dto.UserComments;
            model.MeasurementIndex = dto.MeasurementIndex;
            model.DateCreated      = dto.DateCreated;
            model.InstrumentSn     = dto.InstrumentSn;

            // Plain images go through ToImage, which returns null for missing, empty or
            // undecodable bytes, so each image property may end up null.
            model.SampleImage       = ToImage(dto.SampleImage);
            // Overlay masks go through ToOverlayImage with an overlay kind, which picks the tint
            // colour; an 8-bit grayscale mask becomes a coloured transparent layer, while any
            // other decoded format is kept unchanged.
            model.ScratchOverlay    = ToOverlayImage(dto.ScratchOverlay, AesthetixOverlay.Scratch);
            model.ScratchImage      = ToImage(dto.ScratchImage);
            model.ScratchVerticalOverlay   = ToOverlayImage(dto.ScratchVerticalOverlay,   AesthetixOverlay.ScratchVertical);
            model.CrossCutImage     = ToImage(dto.CrossCutImage);
            model.CrossCutFullOverlay      = ToOverlayImage(dto.CrossCutFullOverlay,      AesthetixOverlay.CrossCutFull);
            model.CrossCutFoundOverlay     = ToOverlayImage(dto.CrossCutFoundOverlay,     AesthetixOverlay.CrossCutFound);
            // The 'as' cast means that if the decoded image is not a BitmapSource, SurfaceImage
            // ends up null rather than causing an exception.
            model.SurfaceImage      = ToImage(dto.SurfaceImage) as BitmapSource;
            model.SparkleAlbedoImage = ToImage(dto.SparkleAlbedoImage);
            model.ScratchHorizontalOverlay = ToOverlayImage(dto.ScratchHorizontalOverlay, AesthetixOverlay.ScratchHorizontal);
            model.CellOverlay       = ToOverlayImage(dto.CellOverlay,       AesthetixOverlay.Feature);
            model.WavinessImage     = ToImage(dto.WavinessImage);
            model.SpotImage         = ToImage(dto.SpotImage);
            model.BloomImage        = ToImage(dto.BloomImage);
            model.BloomOverlayRImage = ToImage(dto.BloomOverlayRImage);
            model.BloomOverlayGImage = ToImage(dto.BloomOverlayGImage);
            model.BloomOverlayBImage = ToImage(dto.BloomOverlayBImage);
            // Same cast as for SurfaceImage: a decoded result that is not a BitmapSource is stored
            // as null.
            model.DrillImage        = ToImage(dto.DrillImage) as BitmapSource;

            // A null list in the DTO becomes an empty list, so consumers of these three properties
            // can enumerate them without null checks. Individual entries can still be null when a
            // frame fails to decode.
            model.LedSparkleImages   = dto.LedSparkleImages?.Select(ToImage).ToList()    ?? new List<ImageSource>();
            // The LED sparkle overlays are tinted with a fixed crimson rather than a palette
            // lookup; each mask is handled independently by ToOverlayImage.
            model.LedSparkleOverlays = dto.LedSparkleOverlays?.Select(b => ToOverlayImage(b, Colors.Crimson)).ToList() ?? new List<ImageSource>();
            model.LedShadeImages     = dto.LedShadeImages?.Select(ToImage).ToList()        ?? new List<ImageSource>();

            // Device sensitivity is translated to the UI enum; a null or unrecognised device value
            // becomes Unknown rather than null.
            model.ScratchSensitivity = MapScratchSensitivity(dto.ScratchSensitivity);
            model.CellNumber         = dto.CellNumber;
            model.SpotRadius         = dto.SpotRadius;
            model.SparkleDensity     = dto.SparkleDensity;
            model.GlossValue         = dto.GlossValue;
            model.VisualGlossValue   = dto.VisualGlossValue;
            model.SharpnessValue     = dto.SharpnessValue;
            model.LogHazeValue       = dto.LogHazeValue;
            model.McDoi              = dto.McDoi;
            model.CrossCutPercent    = dto.CrossCutPercent;
            model.SparkleGraininess  = dto.SparkleGraininess;
            model.CellAmplitude      = dto.CellAmplitude;
            model.CellSize           = dto.CellSize;
            model.Waviness           = dto.Waviness;
            model.PciWaviness        = dto.PciWaviness;
            model.Tension            = dto.Tension;
            model.Riq                = dto.Riq;
            model.SurfaceRgbMean     = dto.SurfaceRgbMean;
            model.SparkleRgb10       = dto.SparkleRgb10;
            model.SparkleRgb45       = dto.SparkleRgb45;

            // The sparkle arrays and the scratch selection are assigned directly from the DTO,
            // with no conversion or copying done in this method.
            model.SparkleVisibilityArray = dto.SparkleVisibilityArray;
            model.SparkleAreaArray       = dto.SparkleAreaArray;
            model.SparkleBrightnessArray = dto.SparkleBrightnessArray;
            model.SparkleHueArray        = dto.SparkleHueArray;
            model.ScratchSelection       = dto.ScratchSelection;

            model.LogHazeCValue          = dto.LogHazeCValue;
            model.HazeCValue             = dto.HazeCValue;
            model.ContrastHazeValue      = dto.ContrastHazeValue;
            model.VisualContrastValue    = dto.VisualContrastValue;
            model.VisualHazeIndoorsValue = dto.VisualHazeIndoorsValue;
            model.VisualHazeOutsideValue = dto.VisualHazeOutsideValue;

            model.CellMax    = dto.CellMax;
            model.CellMin    = dto.CellMin;
            model.CellStd    = dto.CellStd;
            model.HillSize   = dto.HillSize;
            model.FillFactor = dto.FillFactor;

            model.TextureR     = dto.TextureR;
            model.TextureRc    = dto.TextureRc;
            model.TextureRv    = dto.TextureRv;
            model.TextureRh    = dto.TextureRh;
            model.RoughnessStd = dto.RoughnessStd;

            model.WatershedMorphology        = dto.WatershedMorphology;
            model.WatershedSelectionPercent  = dto.WatershedSelectionPercent;
            model.CieL                       = dto.CieL;
            model.CieY                       = dto.CieY;
            model.WatershedThreshold         = dto.WatershedThreshold;
            model.RSpec                      = dto.RSpec;

            model.ScratchLength           = dto.ScratchLength;
            model.ScratchVisibility       = dto.ScratchVisibility;
            model.SparkleVisibilityMean   = dto.SparkleVisibilityMean;
            model.SparkleAreaMean         = dto.SparkleAreaMean;
            model.ScratchLengthMean       = dto.ScratchLengthMean;
            model.ScratchCount            = dto.ScratchCount;
            model.ScratchArea             = dto.ScratchArea;
            model.ScratchVisibilityMean   = dto.ScratchVisibilityMean;
            model.SparkleMonochrome       = dto.SparkleMonochrome;
            model.SparkleBrightnessMean   = dto.SparkleBrightnessMean;
            model.CrossCutClassAstm       = dto.CrossCutClassAstm;
            model.CrossCutClassIso        = dto.CrossCutClassIso;
            model.MapSize                 = dto.MapSize;

            // The drill overlay is decoded as a plain image, not tinted like the other overlays.
            model.DrillOverlayImage       = ToImage(dto.DrillOverlayImage);
            // The centre-of-mass point is a WPF Point struct, so a missing DTO point becomes
            // default, which is (0, 0). On the way back MapToDto always emits a point, so null
            // does not survive a round trip.
            model.ComPixelCoord           = dto.ComPixelCoord is { } com ? new Point(com.X, com.Y) : default;
            // ROI coordinate lists are converted element by element to Point arrays; a null list
            // stays null instead of becoming empty.
            model.GlossRoiCoords          = dto.GlossRoiCoords?.Select(p => new Point(p.X, p.Y)).ToArray();
            model.HazeTopRoiCoords        = dto.HazeTopRoiCoords?.Select(p => new Point(p.X, p.Y)).ToArray();
            model.HazeBottomRoiCoords     = dto.HazeBottomRoiCoords?.Select(p => new Point(p.X, p.Y)).ToArray();
            model.McHazeTopRoiCoords      = dto.McHazeTopRoiCoords?.Select(p => new Point(p.X, p.Y)).ToArray();
            model.McHazeCenterRoiCoords   = dto.McHazeCenterRoiCoords?.Select(p => new Point(p.X, p.Y)).ToArray();
            model.McHazeBottomRoiCoords   = dto.McHazeBottomRoiCoords?.Select(p => new Point(p.X, p.Y)).ToArray();

            // A 3D plot DTO, when present, is turned into the graphing plot type with each field
            // assigned one by one; no plot DTO gives a null model plot.
            model.Texture3DPlotData       = dto.Texture3DPlotData is { } t3
                ? new AppearanceElementsApp.Backend.Data_Management.Graphing._3DPlotData
                {
                    HeightData = t3.HeightData,
                    AlgoType   = t3.AlgoType,
                    Columns    = t3.Columns,
                    Rows       = t3.Rows,
                    CropOccured = t3.CropOccured,
                    DataUnit   = t3.DataUnit,
                    MaxValue   = t3.MaxValue,
                    MinValue   = t3.MinValue,
                    NumericType = t3.NumericType,
                    PixelSizeX = t3.PixelSizeX,
                    PixelSizeY = t3.PixelSizeY
                }
                : null;

            // Same field-by-field conversion as the texture plot, applied to the gloss height
            // data.
            model.Gloss3DPlotData         = dto.Gloss3DPlotData is { } g3
                ? new AppearanceElementsApp.Backend.Data_Management.Graphing._3DPlotData
                {
                    HeightData = g3.HeightData,
                    AlgoType   = g3.AlgoType,
                    Columns    = g3.Columns,
                    Rows       = g3.Rows,
                    CropOccured = g3.CropOccured,
                    DataUnit   = g3.DataUnit,
                    MaxValue   = g3.MaxValue,
                    MinValue   = g3.MinValue,
                    NumericType = g3.NumericType,
                    PixelSizeX = g3.PixelSizeX,
                    PixelSizeY = g3.PixelSizeY
                }
                : null;

            // Bloom results are rebuilt as the UI BloomData type only when the DTO carries them;
            // otherwise the model gets null.
            model.BloomData = dto.BloomData is { } b
                ? new BloomData
                {
                    BloomRArea  = b.BloomRArea,
                    BloomGArea = b.BloomGArea,
                    BloomBArea  = b.BloomBArea,
                    BloomR      = b.BloomR,
                    BloomG     = b.BloomG,
                    BloomB      = b.BloomB,
                    BloomRGRatio = b.BloomRGRatio,
                    BloomRBRatio = b.BloomRBRatio
                }
                : null;

            // Drill data is rebuilt with its nested circle set. Inside it, each null coordinate or
            // radius list is replaced by an empty list, so consumers of Circles see three non-null
            // lists whenever Circles itself is present.
            model.DrillData = dto.DrillData is { } dr
                ? new DrillData
                {
                    LayerDepths = dr.LayerDepths,
                    LayerAngles = dr.LayerAngles,
                    DrillAngle  = dr.DrillAngle,
                    Circles = dr.Circles is { } ci
                        ? new Circle
                        {
                            CenterX = ci.CenterX ?? new List<double>(),
                            CenterY = ci.CenterY ?? new List<double>(),
                            Radius  = ci.Radius  ?? new List<double>()
                        }
                        : null
                }
                : null;

            // Micro-peak results are converted only when present, leaving null otherwise.
            model.MicroPeaksData = dto.MicroPeaksData is { } mp
                ? new MicroPeaksData
                {
                    PeakDistance          = mp.PeakDistance,
                    AveragePeakAmplitude  = mp.AveragePeakAmplitude
                }
                : null;

            // Error entries are always materialised as a list: a null DTO list becomes an empty
            // one. MapToDto reverses this by sending null for an empty list, so 'no errors' keeps
            // the same meaning both ways.
            model.ErrorData = dto.ErrorData?.Select(e => new ErrorData
                {
                    ErrorMetricId = e.ErrorMetricId,
                    ErrorCode     = e.ErrorCode,
                    ErrorMessage  = e.ErrorMessage
                }).ToList() ?? new List<ErrorData>();
            // The image names collection is assigned directly, with no conversion.
            model.ImageNames = dto.ImageNames;
        }

        // ── UI → DTO ──────────────────────────────────────────────────────────

        internal static DeviceAesthetix.AesthetixCompositeResultDto MapToDto(AesthetixCompositeResult model)
        {
            // Built with a single object initializer covering the same fields as MapToUiModel, in
            // the same groups and order. Adding a field to one direction without the other makes
            // it silently drop on a round trip.
            var dto = new DeviceAesthetix.AesthetixCompositeResultDto
            {
                SourceId         = model.SourceId,
                Sample           = model.Sample,
                Batch            = model.Batch,
                ModuleId         = model.ModuleId,
                UserComments     = model.UserComments,
                MeasurementIndex = model.MeasurementIndex,
                DateCreated      = model.DateCreated,
                InstrumentSn     = model.InstrumentSn,

                SampleImage       = ToBytes(model.SampleImage),
                ScratchOverlay    = ToBytes(model.ScratchOverlay),
                ScratchImage      = ToBytes(model.ScratchImage),
                ScratchVerticalOverlay   = ToBytes(model.ScratchVerticalOverlay),
                CrossCutImage     = ToBytes(model.CrossCutImage),
                CrossCutFullOverlay      = ToBytes(model.CrossCutFullOverlay),
                CrossCutFoundOverlay     = ToBytes(model.CrossCutFoundOverlay),
                SurfaceImage      = ToBytes(model.SurfaceImage),
                SparkleAlbedoImage = ToBytes(model.SparkleAlbedoImage),
                ScratchHorizontalOverlay = ToBytes(model.ScratchHorizontalOverlay),
                CellOverlay       = ToBytes(model.CellOverlay),
                WavinessImage     = ToBytes(model.WavinessImage),
                SpotImage         = ToBytes(model.SpotImage),
                BloomImage        = ToBytes(model.BloomImage),
                BloomOverlayRImage = ToBytes(model.BloomOverlayRImage),
                BloomOverlayGImage = ToBytes(model.BloomOverlayGImage),
                BloomOverlayBImage = ToBytes(model.BloomOverlayBImage),
                DrillImage        = ToBytes(model.DrillImage),

                LedSparkleImages   = model.LedSparkleImages?.Select(ToBytes).ToList(),
                LedSparkleOverlays = model.LedSparkleOverlays?.Select(ToBytes).ToList(),
                LedShadeImages     = model.LedShadeImages?.Select(ToBytes).ToList(),

                ScratchSensitivity = MapScratchSensitivityReverse(model.ScratchSensitivity),
                CellNumber         = model.CellNumber,
                SpotRadius         = model.SpotRadius,
                SparkleDensity     = model.SparkleDensity,
                GlossValue         = model.GlossValue,
                VisualGlossValue   = model.VisualGlossValue,
                SharpnessValue     = model.SharpnessValue,
                LogHazeValue       = model.LogHazeValue,
                McDoi              = model.McDoi,
                CrossCutPercent    = model.CrossCutPercent,
                SparkleGraininess  = model.SparkleGraininess,
                CellAmplitude      = model.CellAmplitude,
                CellSize           = model.CellSize,
                Waviness           = model.Waviness,
                PciWaviness        = model.PciWaviness,
                Tension            = model.Tension,
                Riq                = model.Riq,
                SurfaceRgbMean     = model.SurfaceRgbMean,
                SparkleRgb10       = model.SparkleRgb10,
                SparkleRgb45       = model.SparkleRgb45,

                SparkleVisibilityArray = model.SparkleVisibilityArray,
                SparkleAreaArray       = model.SparkleAreaArray,
                SparkleBrightnessArray = model.SparkleBrightnessArray,
                SparkleHueArray        = model.SparkleHueArray,
                ScratchSelection       = model.ScratchSelection,

                LogHazeCValue          = model.LogHazeCValue,
                HazeCValue             = model.HazeCValue,
                ContrastHazeValue      = model.ContrastHazeValue,
                VisualContrastValue    = model.VisualContrastValue,
                VisualHazeIndoorsValue = model.VisualHazeIndoorsValue,
                VisualHazeOutsideValue = model.VisualHazeOutsideValue,

                CellMax    = model.CellMax,
                CellMin    = model.CellMin,
                CellStd    = model.CellStd,
                HillSize   = model.HillSize,
                FillFactor = model.FillFactor,

                TextureR     = model.TextureR,
                TextureRc    = model.TextureRc,
                TextureRv    = model.TextureRv,
                TextureRh    = model.TextureRh,
                RoughnessStd = model.RoughnessStd,

                WatershedMorphology       = model.WatershedMorphology,
                WatershedSelectionPercent = model.WatershedSelectionPercent,
                CieL                      = model.CieL,
                CieY                      = model.CieY,
                WatershedThreshold        = model.WatershedThreshold,
                RSpec                     = model.RSpec,

                ScratchLength         = model.ScratchLength,
                ScratchVisibility     = model.ScratchVisibility,
                SparkleVisibilityMean = model.SparkleVisibilityMean,
                SparkleAreaMean       = model.SparkleAreaMean,
                ScratchLengthMean     = model.ScratchLengthMean,
                ScratchCount          = model.ScratchCount,
                ScratchArea           = model.ScratchArea,
                ScratchVisibilityMean = model.ScratchVisibilityMean,
                SparkleMonochrome     = model.SparkleMonochrome,
                SparkleBrightnessMean = model.SparkleBrightnessMean,
                CrossCutClassAstm     = model.CrossCutClassAstm,
                CrossCutClassIso      = model.CrossCutClassIso,
                MapSize               = model.MapSize,

                DrillOverlayImage     = ToBytes(model.DrillOverlayImage),

                ComPixelCoord = new DeviceAesthetix.AesthetixPointDto { X = model.ComPixelCoord.X, Y = model.ComPixelCoord.Y },
                GlossRoiCoords          = model.GlossRoiCoords?.Select(p => new DeviceAesthetix.AesthetixPointDto { X = p.X, Y = p.Y }).ToList(),
                HazeTopRoiCoords        = model.HazeTopRoiCoords?.Select(p => new DeviceAesthetix.AesthetixPointDto { X = p.X, Y = p.Y }).ToList(),
                HazeBottomRoiCoords     = model.HazeBottomRoiCoords?.Select(p => new DeviceAesthetix.AesthetixPointDto { X = p.X, Y = p.Y }).ToList(),
                McHazeTopRoiCoords      = model.McHazeTopRoiCoords?.Select(p => new DeviceAesthetix.AesthetixPointDto { X = p.X, Y = p.Y }).ToList(),
                McHazeCenterRoiCoords   = model.McHazeCenterRoiCoords?.Select(p => new DeviceAesthetix.AesthetixPointDto { X = p.X, Y = p.Y }).ToList(),
                McHazeBottomRoiCoords   = model.McHazeBottomRoiCoords?.Select(p => new DeviceAesthetix.AesthetixPointDto { X = p.X, Y = p.Y }).ToList(),

                Texture3DPlotData = model.Texture3DPlotData is { } m3
                    ? new _3DPlotData(m3.HeightData ?? System.Array.Empty<float>())
                    {
                        AlgoType  = m3.AlgoType ?? 0,
                        Columns   = m3.Columns,
                        Rows      = m3.Rows,
                        CropOccured = m3.CropOccured,
                        DataUnit  = m3.DataUnit,
                        MaxValue  = m3.MaxValue,
                        MinValue  = m3.MinValue,
                        NumericType = m3.NumericType,
                        PixelSizeX = m3.PixelSizeX,
                        PixelSizeY = m3.PixelSizeY
                    }
                    : null,

                Gloss3DPlotData = model.Gloss3DPlotData is { } gm
                    ? new _3DPlotData(gm.HeightData ?? System.Array.Empty<float>())
                    {
                        AlgoType  = gm.AlgoType ?? 0,
                        Columns   = gm.Columns,
                        Rows      = gm.Rows,
                        CropOccured = gm.CropOccured,
                        DataUnit  = gm.DataUnit,
                        MaxValue  = gm.MaxValue,
                        MinValue  = gm.MinValue,
                        NumericType = gm.NumericType,
                        PixelSizeX = gm.PixelSizeX,
                        PixelSizeY = gm.PixelSizeY
                    }
                    : null,

                BloomData = model.BloomData is { } bm
                    ? new DeviceAesthetix.AesthetixBloomDto
                    {
                        BloomRArea = bm.BloomRArea, BloomGArea = bm.BloomGArea, BloomBArea = bm.BloomBArea,
                        BloomR = bm.BloomR, BloomG = bm.BloomG, BloomB = bm.BloomB,
                        BloomRGRatio = bm.BloomRGRatio, BloomRBRatio = bm.BloomRBRatio
                    }
                    : null,

                DrillData = model.DrillData is { } dm2
                    ? new DeviceAesthetix.AesthetixDrillDto
                    {
                        LayerDepths = dm2.LayerDepths, LayerAngles = dm2.LayerAngles, DrillAngle = dm2.DrillAngle,
                        Circles = dm2.Circles is { } cm
                            ? new DeviceAesthetix.AesthetixCircleDto { CenterX = cm.CenterX, CenterY = cm.CenterY, Radius = cm.Radius }
                            : null
                    }
                    : null,

                MicroPeaksData = model.MicroPeaksData is { } mpm
                    ? new DeviceAesthetix.AesthetixMicroPeaksDto
                    {
                        PeakDistance = mpm.PeakDistance, AveragePeakAmplitude = mpm.AveragePeakAmplitude
                    }
                    : null,

                ErrorData = model.ErrorData is { Count: > 0 }
                    ? model.ErrorData.Select(e => new DeviceAesthetix.AesthetixErrorDto
                        { ErrorMetricId = e.ErrorMetricId, ErrorCode = e.ErrorCode, ErrorMessage = e.ErrorMessage }).ToList()
                    : null,
                ImageNames = model.ImageNames
            };
            // Image lists that are empty stay empty lists here, while null image lists stay null;
            // only ErrorData turns an empty list into null.
            return dto;
        }

        /// <summary>
        /// Inverse of MapScratchSensitivity. Unknown and null both fall to the default arm and give
        /// null, so a device value that was mapped to Unknown returns to the DTO as null.
        /// </summary>
        private static DeviceAesthetix.AesthetixScratchSensitivity? MapScratchSensitivityReverse(ScratchSensitivityLevels? value) => value switch
        {
            ScratchSensitivityLevels.Highest  => DeviceAesthetix.AesthetixScratchSensitivity.Highest,
            ScratchSensitivityLevels.High     => DeviceAesthetix.AesthetixScratchSensitivity.High,
            ScratchSensitivityLevels.Moderate => DeviceAesthetix.AesthetixScratchSensitivity.Moderate,
            ScratchSensitivityLevels.Low      => DeviceAesthetix.AesthetixScratchSensitivity.Low,
            ScratchSensitivityLevels.Lowest   => DeviceAesthetix.AesthetixScratchSensitivity.Lowest,
            _ => (DeviceAesthetix.AesthetixScratchSensitivity?)null
        };

        // ── Helpers ───────────────────────────────────────────────────────────

        private static byte[]? ToBytes(ImageSource? image)
        {
            // Only BitmapSource can be encoded to PNG. Null or any other ImageSource, such as a
            // drawing-based image, gives null bytes.
            if (image is not BitmapSource bmp) return null;
            // Encoding failures are caught so that one bad bitmap does not stop the whole DTO from
            // being built.
            try
            {
                // PNG is lossless, so the encoded pixels match the bitmap exactly, including the
                // alpha channel of tinted overlays.
                BitmapEncoder encoder = new PngBitmapEncoder();
                // An encoder needs at least one frame before Save; the bitmap becomes the single
                // frame of the output.
                encoder.Frames.Add(BitmapFrame.Create(bmp));
                // The stream is disposed at the end of the try block, after ToArray has already
                // copied its contents into a new byte array.
                using var stream = new MemoryStream();
                encoder.Save(stream);
                return stream.ToArray();
            }
            catch (System.Exception ex)
            {
                // The failure is logged as a warning and the field is sent as null.
                RLog.Warning(ex, "Encoding the Aesthetix image failed.");
                return null;
            }
        }

        /// <summary>
        /// Device-to-UI direction of the sensitivity mapping. The five named levels map one to one;
        /// null or any other value maps to Unknown.
        /// </summary>
        private static ScratchSensitivityLevels? MapScratchSensitivity(DeviceAesthetix.AesthetixScratchSensitivity? value) => value switch
        {
            DeviceAesthetix.AesthetixScratchSensitivity.Highest  => ScratchSensitivityLevels.Highest,
            DeviceAesthetix.AesthetixScratchSensitivity.High     => ScratchSensitivityLevels.High,
            DeviceAesthetix.AesthetixScratchSensitivity.Moderate => ScratchSensitivityLevels.Moderate,
            DeviceAesthetix.AesthetixScratchSensitivity.Low      => ScratchSensitivityLevels.Low,
            DeviceAesthetix.AesthetixScratchSensitivity.Lowest   => ScratchSensitivityLevels.Lowest,
            _ => ScratchSensitivityLevels.Unknown
        };

        /// <summary>
        /// Shared image decoder for every image and overlay field. It returns null rather than
        /// throwing, so callers can assign its result directly.
        /// </summary>
        private static ImageSource? ToImage(byte[]? bytes)
        {
            // Null and zero-length arrays short-circuit to null without calling the loader, so an
            // empty payload is treated as 'no image'.
            if (bytes is null || bytes.Length == 0)
                return null;
            try
            {
                // The actual decoding is delegated to the shared image loader; whatever
                // ImageSource it produces is returned as is.
                return AppearanceElementsApp.Backend.Image_Manipulation.SharedImageManipulation.LoadImage(bytes);
            }
            catch (System.Exception ex)
            {
                // Any loader exception is logged as a warning and turned into null, matching the
                // empty-input case.
                RLog.Warning(ex, "Loading the Aesthetix image failed.");
                return null;
            }
        }

        /// <summary>
        /// Looks up the tint for this overlay kind in the palette and delegates to the colour
        /// overload, so the palette is the single place that decides overlay colours.
        /// </summary>
        private static ImageSource? ToOverlayImage(byte[]? bytes, AppearanceElementsApp.Models.Enums.AesthetixOverlay overlay) =>
            ToOverlayImage(bytes, AppearanceElementsApp.Business.Factories.AesthetixOverlayPalette.GetColour(overlay));

        /// <summary>
        /// Turns a grayscale mask into a coloured, otherwise transparent layer that can sit over
        /// the base image. Non-grayscale input is passed through untouched.
        /// </summary>
        private static ImageSource? ToOverlayImage(byte[]? bytes, Color color)
        {
            // Decoding goes through ToImage, so null, empty or undecodable bytes already yield
            // null here.
            var src = ToImage(bytes);
            // The per-pixel loop below assumes one byte per pixel, so only Gray8 bitmaps are
            // tinted. Null, non-bitmap and other formats are returned exactly as decoded.
            if (src is not BitmapSource bmp || bmp.Format != PixelFormats.Gray8)
                return src;

            // The buffers below are sized from these dimensions; a very large bitmap could
            // overflow the int products w*h and w*h*4.
            int w = bmp.PixelWidth;
            int h = bmp.PixelHeight;
            // One byte per Gray8 pixel, so a tightly packed buffer holds exactly w*h bytes.
            var gray = new byte[w * h];
            // Stride w means rows are copied with no padding between them, matching the buffer
            // layout so index i maps to pixel i in row-major order.
            bmp.CopyPixels(gray, w, 0);

            // Four bytes per output pixel in B, G, R, A order. A new array starts all zero, so
            // every pixel not written below stays fully transparent.
            var bgra = new byte[w * h * 4];
            // Walks every grayscale pixel once; output pixel i starts at byte i*4.
            for (int i = 0; i < gray.Length; i++)
            {
                // Only pure white (255) counts as a mask hit; every other gray level, even 254,
                // stays transparent. Example for a 2x1 mask [255, 128]: the first pixel gets the
                // colour's B, G, R and A bytes, and the second stays 0, 0, 0, 0.
                if (gray[i] == 255)
                {
                    // Bytes are written in Bgra32 order, so the colour's blue comes first and
                    // alpha last; the colour's own alpha sets the overlay's opacity.
                    bgra[i * 4 + 0] = color.B;
                    bgra[i * 4 + 1] = color.G;
                    bgra[i * 4 + 2] = color.R;
                    bgra[i * 4 + 3] = color.A;
                }
            }

            // Builds the tinted bitmap at 96 DPI with no palette; the stride w*4 matches the
            // packed four-byte pixels in the buffer.
            var colored = BitmapSource.Create(w, h, 96, 96, PixelFormats.Bgra32, null, bgra, w * 4);
            // Freezing makes the bitmap immutable, so WPF can use it from threads other than the
            // one that created it.
            colored.Freeze();
            // The tinted result replaces the grayscale mask; the mask itself is not returned.
            return colored;
        }
    }
}
