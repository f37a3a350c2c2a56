/*
 * Converts TAMS composite measurement results between the SDK transfer object and the UI model in
 * both directions. MapToUiModel copies identity, error, field and metric values one property at a
 * time, normalises the module id, decodes stored image bytes into ImageSource objects and converts
 * the 3D plot data; MapToDto does the reverse, re-encoding images as PNG. The two directions are
 * not exact mirrors: error lists, module ids, images and AlgoType can come back different after a
 * round trip, as noted at each step. Image failures are logged as warnings and yield null rather
 * than throwing.
 */
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Backend.Image_Manipulation;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Tams;
using Jalsavo.SeltaVex.Logger;
using SdkTamsDtos = Jalsavo.Sdk.Devices.Tams.Models;
using SdkBusinessModels = Jalsavo.Sdk.Devices.Business.Models;

namespace AppearanceElementsApp.UI.Converters;

/// <summary>
/// Stateless; every member is static and works only on the objects passed in.
/// </summary>
internal static class TamsDtoToUiMapper
{
    /// <summary>
    /// Convenience overload: builds a fresh model and fills it through the in-place overload below,
    /// so both paths share one mapping.
    /// </summary>
    internal static TamsCompositeResult MapToUiModel(SdkTamsDtos.TamsCompositeResultDto dto)
    {
        TamsCompositeResult model = new TamsCompositeResult();
        MapToUiModel(dto, model);
        return model;
    }

    /// <summary>
    /// Overwrites the properties below on an existing model, which lets an instance already bound
    /// to the UI be refreshed without swapping the reference. Both dto and model must be non-null,
    /// as their members are used without checks.
    /// </summary>
    internal static void MapToUiModel(SdkTamsDtos.TamsCompositeResultDto dto, TamsCompositeResult model)
    {
        model.SourceId = dto.SourceId;
        model.Sample = dto.Sample;
        model.Batch = dto.Batch;
        // Only the module id is transformed on the way in; MapToDto copies ModuleId back as it
        // stands on the model, with no reverse step.
        model.ModuleId = MapModuleId(dto.ModuleId);
        model.UserComments = dto.UserComments;
        model.MeasurementIndex = dto.MeasurementIndex;
        model.DateCreated = dto.DateCreated;
        model.InstrumentSn = dto.InstrumentSn;
        model.ResultType = dto.ResultType;
        // A null error list becomes an empty list, so UI code can enumerate it without a null
        // check; each entry is copied into a new ErrorData rather than shared with the dto.
        model.ErrorData = dto.ErrorData?.Select(e => new ErrorData
        {
            ErrorMetricId = e.ErrorMetricId,
            ErrorCode = e.ErrorCode,
            ErrorMessage = e.ErrorMessage
        }).ToList() ?? new System.Collections.Generic.List<ErrorData>();

        model.ProjectSerial = dto.ProjectSerial;
        model.UCID = dto.UCID;

        // Fifteen numbered title/item pairs, copied verbatim; MapToDto mirrors the same fifteen,
        // so adding a pair means editing both methods.
        model.FieldTitle1 = dto.FieldTitle1;
        model.FieldItem1 = dto.FieldItem1;
        model.FieldTitle2 = dto.FieldTitle2;
        model.FieldItem2 = dto.FieldItem2;
        model.FieldTitle3 = dto.FieldTitle3;
        model.FieldItem3 = dto.FieldItem3;
        model.FieldTitle4 = dto.FieldTitle4;
        model.FieldItem4 = dto.FieldItem4;
        model.FieldTitle5 = dto.FieldTitle5;
        model.FieldItem5 = dto.FieldItem5;
        model.FieldTitle6 = dto.FieldTitle6;
        model.FieldItem6 = dto.FieldItem6;
        model.FieldTitle7 = dto.FieldTitle7;
        model.FieldItem7 = dto.FieldItem7;
        model.FieldTitle8 = dto.FieldTitle8;
        model.FieldItem8 = dto.FieldItem8;
        model.FieldTitle9 = dto.FieldTitle9;
        model.FieldItem9 = dto.FieldItem9;
        model.FieldTitle10 = dto.FieldTitle10;
        model.FieldItem10 = dto.FieldItem10;
        model.FieldTitle11 = dto.FieldTitle11;
        model.FieldItem11 = dto.FieldItem11;
        model.FieldTitle12 = dto.FieldTitle12;
        model.FieldItem12 = dto.FieldItem12;
        model.FieldTitle13 = dto.FieldTitle13;
        model.FieldItem13 = dto.FieldItem13;
        model.FieldTitle14 = dto.FieldTitle14;
        model.FieldItem14 = dto.FieldItem14;
        model.FieldTitle15 = dto.FieldTitle15;
        model.FieldItem15 = dto.FieldItem15;

        // Metric values are copied one-to-one. A few names differ in casing between the sides
        // (C1x/C1X, C1y/C1Y, Sd_DOI/SD_DOI, Sd_Gloss/SD_Gloss), so a text search for one spelling
        // misses the other.
        model.OTF = dto.OTF;
        model.C1 = dto.C1;
        model.C1x = dto.C1X;
        model.C1y = dto.C1Y;
        model.C_Ref = dto.C_Ref;
        model.Contrast = dto.Contrast;
        model.DOI = dto.DOI;
        model.D_Ref = dto.D_Ref;
        model.Dimension = dto.Dimension;
        model.Gloss = dto.Gloss;
        model.HLI = dto.HLI;
        model.HTQ = dto.HTQ;
        model.HW = dto.HW;
        model.Harmony = dto.Harmony;
        model.LongWave = dto.LongWave;
        model.OpticalRa = dto.OpticalRa;
        model.OpticalRq = dto.OpticalRq;
        model.PCI = dto.PCI;
        model.Quality = dto.Quality;
        model.RSM_0p8 = dto.RSM_0p8;
        model.RSM_1 = dto.RSM_1;
        model.RSM_1to10 = dto.RSM_1to10;
        model.RSM_1to5 = dto.RSM_1to5;
        model.RSM_2 = dto.RSM_2;
        model.RSM_A = dto.RSM_A;
        model.RSM_B = dto.RSM_B;
        model.RSM_C = dto.RSM_C;
        model.RSM_D = dto.RSM_D;
        model.RSM_E = dto.RSM_E;
        model.RSM_Lw = dto.RSM_Lw;
        model.RSM_Sw = dto.RSM_Sw;
        model.RaX_0p8 = dto.RaX_0p8;
        model.RaX_1 = dto.RaX_1;
        model.RaX_1to10 = dto.RaX_1to10;
        model.RaX_1to5 = dto.RaX_1to5;
        model.RaX_2 = dto.RaX_2;
        model.RaX_A = dto.RaX_A;
        model.RaX_B = dto.RaX_B;
        model.RaX_C = dto.RaX_C;
        model.RaX_D = dto.RaX_D;
        model.RaX_E = dto.RaX_E;
        model.RaX_Lw = dto.RaX_Lw;
        model.RaX_Sw = dto.RaX_Sw;
        model.RaY_0p8 = dto.RaY_0p8;
        model.RaY_1 = dto.RaY_1;
        model.RaY_1to10 = dto.RaY_1to10;
        model.RaY_1to5 = dto.RaY_1to5;
        model.RaY_2 = dto.RaY_2;
        model.RaY_A = dto.RaY_A;
        model.RaY_B = dto.RaY_B;
        model.RaY_C = dto.RaY_C;
        model.RaY_D = dto.RaY_D;
        model.RaY_E = dto.RaY_E;
        model.RaY_Lw = dto.RaY_Lw;
        model.RaY_Sw = dto.RaY_Sw;
        model.SD_Contrast = dto.SD_Contrast;
        model.Sd_DOI = dto.SD_DOI;
        model.SD_Dimension = dto.SD_Dimension;
        model.Sd_Gloss = dto.SD_Gloss;
        model.SD_Sharpness = dto.SD_Sharpness;
        model.SD_SharpnessQ = dto.SD_SharpnessQ;
        model.SD_Waviness = dto.SD_Waviness;
        model.SQ_Ref = dto.SQ_Ref;
        model.S_Ref = dto.S_Ref;
        model.Sa_0p8 = dto.Sa_0p8;
        model.Sa_1 = dto.Sa_1;
        model.Sa_1to10 = dto.Sa_1to10;
        model.Sa_1to5 = dto.Sa_1to5;
        model.Sa_2 = dto.Sa_2;
        model.Sa_A = dto.Sa_A;
        model.Sa_B = dto.Sa_B;
        model.Sa_C = dto.Sa_C;
        model.Sa_D = dto.Sa_D;
        model.Sa_E = dto.Sa_E;
        model.Sa_Lw = dto.Sa_Lw;
        model.Sa_Sw = dto.Sa_Sw;
        model.Sharpness = dto.Sharpness;
        model.SharpnessQ = dto.SharpnessQ;
        model.ShortWave = dto.ShortWave;
        model.Std_Dev_HW = dto.Std_Dev_HW;
        model.Std_Dev_VW = dto.Std_Dev_VW;
        model.Tension = dto.Tension;
        model.VLI = dto.VLI;
        model.VTQ = dto.VTQ;
        model.VW = dto.VW;
        model.W_Ref = dto.W_Ref;
        model.Waviness = dto.Waviness;
        model.Waviness_Raw = dto.Waviness_Raw;
        model.H_Val_OK_Delta_S_Detected = dto.H_Val_OK_Delta_S_Detected;

        // Each image is decoded independently; an empty, missing or undecodable byte array gives a
        // null image for that slot only, leaving the rest of the result intact.
        model.SurfaceImage = ToImage(dto.SurfaceImage);
        model.CurveXImage = ToImage(dto.CurveXImage);
        model.CurveYImage = ToImage(dto.CurveYImage);
        model.SampleImage = ToImage(dto.SampleImage);
        // The null check is required because ToUiPlotData reads members of its argument without
        // guarding.
        model.MapPlotData = dto.MapPlotData == null ? null : ToUiPlotData(dto.MapPlotData);
    }

    /// <summary>
    /// Builds a new dto from the model without modifying it. An empty or null error list is written
    /// as null, the reverse of MapToUiModel, so a dto whose error list was empty comes back with
    /// null after a round trip. The model must be non-null.
    /// </summary>
    internal static SdkTamsDtos.TamsCompositeResultDto MapToDto(TamsCompositeResult model)
    {
        SdkTamsDtos.TamsCompositeResultDto dto = new SdkTamsDtos.TamsCompositeResultDto
        {
            SourceId = model.SourceId,
            Sample = model.Sample,
            Batch = model.Batch,
            ModuleId = model.ModuleId,
            UserComments = model.UserComments,
            MeasurementIndex = model.MeasurementIndex,
            DateCreated = model.DateCreated,
            InstrumentSn = model.InstrumentSn,
            ResultType = model.ResultType,
            ErrorData = model.ErrorData is { Count: > 0 }
                ? model.ErrorData.Select(e => new SdkTamsDtos.TamsErrorDto
                {
                    ErrorMetricId = e.ErrorMetricId,
                    ErrorCode = e.ErrorCode,
                    ErrorMessage = e.ErrorMessage
                }).ToList()
                : null,

            ProjectSerial = model.ProjectSerial,
            UCID = model.UCID,
            FieldTitle1 = model.FieldTitle1, FieldItem1 = model.FieldItem1,
            FieldTitle2 = model.FieldTitle2, FieldItem2 = model.FieldItem2,
            FieldTitle3 = model.FieldTitle3, FieldItem3 = model.FieldItem3,
            FieldTitle4 = model.FieldTitle4, FieldItem4 = model.FieldItem4,
            FieldTitle5 = model.FieldTitle5, FieldItem5 = model.FieldItem5,
            FieldTitle6 = model.FieldTitle6, FieldItem6 = model.FieldItem6,
            FieldTitle7 = model.FieldTitle7, FieldItem7 = model.FieldItem7,
            FieldTitle8 = model.FieldTitle8, FieldItem8 = model.FieldItem8,
            FieldTitle9 = model.FieldTitle9, FieldItem9 = model.FieldItem9,
            FieldTitle10 = model.FieldTitle10, FieldItem10 = model.FieldItem10,
            FieldTitle11 = model.FieldTitle11, FieldItem11 = model.FieldItem11,
            FieldTitle12 = model.FieldTitle12, FieldItem12 = model.FieldItem12,
            FieldTitle13 = model.FieldTitle13, FieldItem13 = model.FieldItem13,
            FieldTitle14 = model.FieldTitle14, FieldItem14 = model.FieldItem14,
            FieldTitle15 = model.FieldTitle15, FieldItem15 = model.FieldItem15,

            OTF = model.OTF,
            C1 = model.C1, C1X = model.C1x, C1Y = model.C1y,
            C_Ref = model.C_Ref, Contrast = model.Contrast,
            DOI = model.DOI, D_Ref = model.D_Ref, Dimension = model.Dimension,
            Gloss = model.Gloss, HLI = model.HLI, HTQ = model.HTQ, HW = model.HW,
            Harmony = model.Harmony, LongWave = model.LongWave,
            OpticalRa = model.OpticalRa, OpticalRq = model.OpticalRq,
            PCI = model.PCI, Quality = model.Quality,
            RSM_0p8 = model.RSM_0p8, RSM_1 = model.RSM_1, RSM_1to10 = model.RSM_1to10,
            RSM_1to5 = model.RSM_1to5, RSM_2 = model.RSM_2,
            RSM_A = model.RSM_A, RSM_B = model.RSM_B, RSM_C = model.RSM_C,
            RSM_D = model.RSM_D, RSM_E = model.RSM_E, RSM_Lw = model.RSM_Lw, RSM_Sw = model.RSM_Sw,
            RaX_0p8 = model.RaX_0p8, RaX_1 = model.RaX_1, RaX_1to10 = model.RaX_1to10,
            RaX_1to5 = model.RaX_1to5, RaX_2 = model.RaX_2,
            RaX_A = model.RaX_A, RaX_B = model.RaX_B, RaX_C = model.RaX_C,
            RaX_D = model.RaX_D, RaX_E = model.RaX_E, RaX_Lw = model.RaX_Lw, RaX_Sw = model.RaX_Sw,
            RaY_0p8 = model.RaY_0p8, RaY_1 = model.RaY_1, RaY_1to10 = model.RaY_1to10,
            RaY_1to5 = model.RaY_1to5, RaY_2 = model.RaY_2,
            RaY_A = model.RaY_A, RaY_B = model.RaY_B, RaY_C = model.RaY_C,
            RaY_D = model.RaY_D, RaY_E = model.RaY_E, RaY_Lw = model.RaY_Lw, RaY_Sw = model.RaY_Sw,
            SD_Contrast = model.SD_Contrast, SD_DOI = model.Sd_DOI,
            SD_Dimension = model.SD_Dimension, SD_Gloss = model.Sd_Gloss,
            SD_Sharpness = model.SD_Sharpness, SD_SharpnessQ = model.SD_SharpnessQ,
            SD_Waviness = model.SD_Waviness,
            SQ_Ref = model.SQ_Ref, S_Ref = model.S_Ref,
            Sa_0p8 = model.Sa_0p8, Sa_1 = model.Sa_1, Sa_1to10 = model.Sa_1to10,
            Sa_1to5 = model.Sa_1to5, Sa_2 = model.Sa_2,
            Sa_A = model.Sa_A, Sa_B = model.Sa_B, Sa_C = model.Sa_C,
            Sa_D = model.Sa_D, Sa_E = model.Sa_E, Sa_Lw = model.Sa_Lw, Sa_Sw = model.Sa_Sw,
            Sharpness = model.Sharpness, SharpnessQ = model.SharpnessQ, ShortWave = model.ShortWave,
            Std_Dev_HW = model.Std_Dev_HW, Std_Dev_VW = model.Std_Dev_VW,
            Tension = model.Tension, VLI = model.VLI, VTQ = model.VTQ,
            VW = model.VW, W_Ref = model.W_Ref,
            Waviness = model.Waviness, Waviness_Raw = model.Waviness_Raw,
            H_Val_OK_Delta_S_Detected = model.H_Val_OK_Delta_S_Detected,

            SurfaceImage = ToBytes(model.SurfaceImage),
            CurveXImage = ToBytes(model.CurveXImage),
            CurveYImage = ToBytes(model.CurveYImage),
            SampleImage = ToBytes(model.SampleImage),
            MapPlotData = model.MapPlotData == null ? null : ToDtoPlotData(model.MapPlotData),
        };
        return dto;
    }

    /// <summary>
    /// Replaces the two recognised module id strings with the string form of the matching
    /// TamsModuleIds member; any other value, including null, is returned as given. Example:
    /// "LowGloss" yields TamsModuleIds.LowGloss.ToString(), while "Custom" stays "Custom".
    /// </summary>
    private static string MapModuleId(string moduleId)
    {
        // String constant patterns compare ordinally and case-sensitively, so "highgloss" falls
        // through to the discard arm unchanged.
        return moduleId switch
        {
            "HighGloss" => TamsModuleIds.HighGloss.ToString(),
            "LowGloss" => TamsModuleIds.LowGloss.ToString(),
            _ => moduleId,
        };
    }

    /// <summary>
    /// Copies the SDK plot data into the UI type: height data goes through the constructor, and the
    /// grid size, value range, pixel sizes and metadata flags are set by the initialiser
    /// afterwards. The caller must pass a non-null argument.
    /// </summary>
    private static _3DPlotData ToUiPlotData(SdkBusinessModels._3DPlotData sdkPlotData)
    {
        _3DPlotData uiPlotData = new _3DPlotData(sdkPlotData.HeightData)
        {
            Rows = sdkPlotData.Rows,
            Columns = sdkPlotData.Columns,
            MaxValue = sdkPlotData.MaxValue,
            MinValue = sdkPlotData.MinValue,
            PixelSizeX = sdkPlotData.PixelSizeX,
            PixelSizeY = sdkPlotData.PixelSizeY,
            AlgoType = sdkPlotData.AlgoType,
            DataUnit = sdkPlotData.DataUnit,
            NumericType = sdkPlotData.NumericType,
            CropOccured = sdkPlotData.CropOccured,
        };
        return uiPlotData;
    }

    /// <summary>
    /// Reverse of ToUiPlotData with one difference: the UI AlgoType may be null, and the SDK side
    /// then receives 0, so a null algorithm type does not survive a round trip.
    /// </summary>
    private static SdkBusinessModels._3DPlotData ToDtoPlotData(_3DPlotData uiPlotData)
    {
        return new SdkBusinessModels._3DPlotData(uiPlotData.HeightData)
        {
            Rows = uiPlotData.Rows,
            Columns = uiPlotData.Columns,
            MaxValue = uiPlotData.MaxValue,
            MinValue = uiPlotData.MinValue,
            PixelSizeX = uiPlotData.PixelSizeX,
            PixelSizeY = uiPlotData.PixelSizeY,
            AlgoType = uiPlotData.AlgoType ?? 0,
            DataUnit = uiPlotData.DataUnit,
            NumericType = uiPlotData.NumericType,
            CropOccured = uiPlotData.CropOccured,
        };
    }

    /// <summary>
    /// Turns stored image bytes into a displayable ImageSource via
    /// SharedImageManipulation.LoadImage. Null and zero-length arrays short-circuit to null without
    /// attempting a decode; decode failures of any exception type are logged as warnings and also
    /// return null, so the result alone cannot distinguish a missing image from a corrupt one.
    /// </summary>
    private static ImageSource? ToImage(byte[]? bytes)
    {
        if (bytes == null || bytes.Length == 0)
        {
            return null;
        }

        try
        {
            return SharedImageManipulation.LoadImage(bytes);
        }
        catch (System.Exception ex)
        {
            // A failed preview must not fail the whole result.
            RLog.Warning(ex, "Could not decode a stored TAMS image.");
            return null;
        }
    }

    /// <summary>
    /// Encodes an image back to bytes for the dto. Only BitmapSource instances can be encoded; any
    /// other ImageSource, such as a drawing-based one, and null both give null. The output is
    /// always PNG, whatever format the bytes originally had, so bytes read by ToImage need not
    /// match bytes written here.
    /// </summary>
    private static byte[]? ToBytes(ImageSource? image)
    {
        if (image is not BitmapSource bitmap)
        {
            return null;
        }

        try
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            // Wraps the bitmap as the single frame the encoder writes; Save requires at least one
            // frame.
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using MemoryStream stream = new MemoryStream();
            encoder.Save(stream);
            // ToArray copies the written bytes out before the using declaration disposes the
            // stream at method exit.
            return stream.ToArray();
        }
        catch (System.Exception ex)
        {
            // Encoding failures are logged and the slot becomes null, matching how ToImage handles
            // decode failures.
            RLog.Warning(ex, "Could not encode a TAMS image for storage.");
            return null;
        }
    }
}
