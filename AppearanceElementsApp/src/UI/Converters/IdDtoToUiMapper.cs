/*
 * Copies ID measurement results between the SDK's DTO and the app's row model in both directions.
 * Metadata and user columns are copied one to one. The per-region sharpness, clarity, haze and
 * waviness lists are split into named fields through ValueAt, Horizontal and Vertical, then
 * rebuilt on the way back as fixed seven-entry lists, with transmission as three entries. Missing
 * aggregates and missing region values become 0 in the row, and the camera picture is decoded from
 * stored bytes into a bitmap and encoded back to PNG bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.Backend.Image_Manipulation;
using AppearanceElementsApp.Models.ID;
using Jalsavo.SeltaVex.Logger;
using SdkIdDtos = Jalsavo.Sdk.Devices.Id.Models;

namespace AppearanceElementsApp.UI.Converters;

/// <summary>
/// Maps between the ID result of the device SDK (<see cref="SdkIdDtos.IdCompositeResultDto"/>) and the row the app
/// shows and stores (<see cref="IdCompositeResult"/>). The SDK keeps the values per region in lists: the horizontal
/// regions first (H1–H4), then the vertical ones (V1–V3); the transmission regions T1–T3.
/// </summary>
internal static class IdDtoToUiMapper
{
    #region Constants

    /// <summary>Number of horizontal sharpness regions (H1–H4); the vertical ones (V1–V3) follow them.</summary>
    private const int HorizontalRoiCount = 4;

    #endregion

    #region DTO to UI

    /// <summary>Makes a new row from an SDK result.</summary>
    internal static IdCompositeResult MapToUiModel(SdkIdDtos.IdCompositeResultDto dto)
    {
        // Delegates to the filling overload so that both entry points map identically.
        IdCompositeResult model = new IdCompositeResult();
        MapToUiModel(dto, model);
        return model;
    }

    /// <summary>Fills an existing row from an SDK result.</summary>
    internal static void MapToUiModel(SdkIdDtos.IdCompositeResultDto dto, IdCompositeResult model)
    {
        // Filling an existing row overwrites every mapped field except the picture, which changes
        // only when the DTO carries image bytes.
        model.SourceId = dto.SourceId;
        model.Batch = dto.Batch;
        model.ModuleId = dto.ModuleId;
        model.MeasurementIndex = dto.MeasurementIndex;
        model.DateCreated = dto.DateCreated;
        // Date and Time are display strings built from DateCreated in the current culture's short
        // date and long time patterns, so they differ between machines; MapToDto reads back only
        // DateCreated.
        model.Date = dto.DateCreated.ToString("d", CultureInfo.CurrentCulture);
        model.Time = dto.DateCreated.ToString("T", CultureInfo.CurrentCulture);
        model.InstrumentSn = dto.InstrumentSn;
        model.Comment = dto.Comment;
        model.Distance = dto.Distance;
        model.Astm = dto.Astm;
        model.AutoExposure = dto.AutoExposure;
        model.AutoAlignment = dto.AutoAlignment;

        model.UserColumn1 = dto.UserColumn1;
        model.UserColumn2 = dto.UserColumn2;
        model.UserColumn3 = dto.UserColumn3;
        model.UserColumn4 = dto.UserColumn4;
        model.UserColumn5 = dto.UserColumn5;
        model.UserColumn6 = dto.UserColumn6;
        model.UserColumn7 = dto.UserColumn7;
        model.UserColumn8 = dto.UserColumn8;
        model.UserColumn9 = dto.UserColumn9;
        model.UserColumn10 = dto.UserColumn10;

        // A null aggregate becomes 0, so the row cannot tell an unmeasured value from a measured
        // zero, and MapToDto later writes that 0 back.
        model.S = dto.Sharpness ?? 0;
        model.Sh = dto.Sh ?? 0;
        model.Sv = dto.Sv ?? 0;
        (model.Sh1, model.Sh2, model.Sh3, model.Sh4) = Horizontal(dto.RoiSharpnessValues);
        (model.Sv1, model.Sv2, model.Sv3) = Vertical(dto.RoiSharpnessValues);

        // Every region list is split the same way: Horizontal takes indices 0–3 and Vertical takes
        // indices 4–6, the offset coming from HorizontalRoiCount.
        model.C = dto.Clarity ?? 0;
        model.Ch = dto.Ch ?? 0;
        model.Cv = dto.Cv ?? 0;
        (model.Ch1, model.Ch2, model.Ch3, model.Ch4) = Horizontal(dto.RoiClarityValues);
        (model.Cv1, model.Cv2, model.Cv3) = Vertical(dto.RoiClarityValues);

        model.Vt = dto.VisualTransmission ?? 0;
        model.Dt = dto.DiffuseTransmission ?? 0;
        model.Tt = dto.TotalTransmission ?? 0;
        // ValueAt gives 0 for a null list or an index past its end, e.g. a two-entry transmission
        // list leaves T3 at 0.
        model.T1 = ValueAt(dto.RoiTransmissionValues, 0);
        model.T2 = ValueAt(dto.RoiTransmissionValues, 1);
        model.T3 = ValueAt(dto.RoiTransmissionValues, 2);

        model.H = dto.Haze ?? 0;
        model.Hh = dto.Hh ?? 0;
        model.Hv = dto.Hv ?? 0;
        (model.Hh1, model.Hh2, model.Hh3, model.Hh4) = Horizontal(dto.RoiHazeValues);
        (model.Hv1, model.Hv2, model.Hv3) = Vertical(dto.RoiHazeValues);

        model.W = dto.Waviness ?? 0;
        model.Wh = dto.Wh ?? 0;
        model.Wv = dto.Wv ?? 0;
        (model.Wh1, model.Wh2, model.Wh3, model.Wh4) = Horizontal(dto.RoiWavinessValues);
        (model.Wv1, model.Wv2, model.Wv3) = Vertical(dto.RoiWavinessValues);

        // The tare, location, crop and calibration data are assigned as they are, without any
        // conversion.
        model.RoiHazeTareData = dto.RoiHazeTareData;
        model.RoiSharpnessTareData = dto.RoiSharpnessTareData;
        model.RoiWavinessTareData = dto.RoiWavinessTareData;
        model.RoiTransmissionTareData = dto.RoiTransmissionTareData;
        model.RoiLocations = dto.RoiLocations;
        model.TransmissionRoiLocations = dto.TransmissionRoiLocations;
        model.ImageCropData = dto.ImageCropData;
        model.MeasurementAreaSizeData = dto.MeasurementAreaSizeData;
        model.RoiHeight = dto.RoiHeight;
        model.TransmissionRoiSize = dto.TransmissionRoiSize;
        model.PixelsPerMm = dto.PixelsPerMm;
        model.DarkValue = dto.DarkValue;
        model.AstmCorrectionPoints = dto.AstmCorrectionPoints;

        // A null or empty byte array leaves model.Image untouched, so the filling overload keeps
        // any picture the row already had.
        if (dto.Image is { Length: > 0 } image)
        {
            model.Image = DecodeImage(image);
        }
    }

    #endregion

    #region UI to DTO

    /// <summary>Makes the SDK result of a row, to store or export it.</summary>
    internal static SdkIdDtos.IdCompositeResultDto MapToDto(IdCompositeResult model)
    {
        // The region lists are always written full length, seven entries in the order H1–H4 then
        // V1–V3, so a result read with fewer values comes back padded with zeros; e.g. a
        // five-entry sharpness list returns as seven entries with the last two 0.
        return new SdkIdDtos.IdCompositeResultDto
        {
            SourceId = model.SourceId,
            // The default batch is stored as no batch (the table shows it as an empty name).
            Batch = string.IsNullOrEmpty(model.Batch) ? null : model.Batch,
            ModuleId = model.ModuleId,
            MeasurementIndex = model.MeasurementIndex,
            DateCreated = model.DateCreated,
            InstrumentSn = model.InstrumentSn,
            Comment = model.Comment,
            Distance = model.Distance,
            Astm = model.Astm,
            AutoExposure = model.AutoExposure,
            AutoAlignment = model.AutoAlignment,

            UserColumn1 = model.UserColumn1,
            UserColumn2 = model.UserColumn2,
            UserColumn3 = model.UserColumn3,
            UserColumn4 = model.UserColumn4,
            UserColumn5 = model.UserColumn5,
            UserColumn6 = model.UserColumn6,
            UserColumn7 = model.UserColumn7,
            UserColumn8 = model.UserColumn8,
            UserColumn9 = model.UserColumn9,
            UserColumn10 = model.UserColumn10,

            Sharpness = model.S, Sh = model.Sh, Sv = model.Sv,
            RoiSharpnessValues = [model.Sh1, model.Sh2, model.Sh3, model.Sh4, model.Sv1, model.Sv2, model.Sv3],
            Clarity = model.C, Ch = model.Ch, Cv = model.Cv,
            RoiClarityValues = [model.Ch1, model.Ch2, model.Ch3, model.Ch4, model.Cv1, model.Cv2, model.Cv3],
            VisualTransmission = model.Vt, DiffuseTransmission = model.Dt, TotalTransmission = model.Tt,
            RoiTransmissionValues = [model.T1, model.T2, model.T3],
            Haze = model.H, Hh = model.Hh, Hv = model.Hv,
            RoiHazeValues = [model.Hh1, model.Hh2, model.Hh3, model.Hh4, model.Hv1, model.Hv2, model.Hv3],
            Waviness = model.W, Wh = model.Wh, Wv = model.Wv,
            RoiWavinessValues = [model.Wh1, model.Wh2, model.Wh3, model.Wh4, model.Wv1, model.Wv2, model.Wv3],

            RoiHazeTareData = model.RoiHazeTareData,
            RoiSharpnessTareData = model.RoiSharpnessTareData,
            RoiWavinessTareData = model.RoiWavinessTareData,
            RoiTransmissionTareData = model.RoiTransmissionTareData,
            RoiLocations = model.RoiLocations,
            TransmissionRoiLocations = model.TransmissionRoiLocations,
            ImageCropData = model.ImageCropData,
            MeasurementAreaSizeData = model.MeasurementAreaSizeData,
            RoiHeight = model.RoiHeight,
            TransmissionRoiSize = model.TransmissionRoiSize,
            PixelsPerMm = model.PixelsPerMm,
            DarkValue = model.DarkValue,
            AstmCorrectionPoints = model.AstmCorrectionPoints,

            Image = EncodeImage(model.Image),
        };
    }

    #endregion

    #region Helpers

    /// <summary>The value of a region, or 0 when the result has no value for it.</summary>
    private static double ValueAt(List<double>? values, int index) =>
        values is not null && index < values.Count ? values[index] : 0;

    /// <summary>The values of the four horizontal regions.</summary>
    private static (double, double, double, double) Horizontal(List<double>? values) =>
        (ValueAt(values, 0), ValueAt(values, 1), ValueAt(values, 2), ValueAt(values, 3));

    /// <summary>The values of the three vertical regions, which follow the horizontal ones.</summary>
    private static (double, double, double) Vertical(List<double>? values) =>
        (ValueAt(values, HorizontalRoiCount), ValueAt(values, HorizontalRoiCount + 1), ValueAt(values, HorizontalRoiCount + 2));

    /// <summary>Decodes the stored camera picture; a picture that cannot be read leaves the row without one.</summary>
    private static BitmapSource? DecodeImage(byte[] image)
    {
        // Only these three kinds of decode error are caught; any other exception from LoadImage
        // propagates out of the mapping.
        try
        {
            return SharedImageManipulation.LoadImage(image);
        }
        catch (Exception ex) when (ex is NotSupportedException or FileFormatException or IOException)
        {
            RLog.Warning(ex, "Could not decode the camera picture of an ID result.");
            // The row then simply has no picture, and MapToDto will store none for it.
            return null;
        }
    }

    /// <summary>Encodes the camera picture losslessly for storage (PNG), or null without a picture.</summary>
    private static byte[]? EncodeImage(BitmapSource? image)
    {
        // With no picture the DTO gets null, not an empty array.
        if (image is null)
        {
            return null;
        }

        PngBitmapEncoder encoder = new PngBitmapEncoder();
        // Only one frame is written, made from the bitmap through BitmapFrame.Create.
        encoder.Frames.Add(BitmapFrame.Create(image));
        using MemoryStream stream = new MemoryStream();
        encoder.Save(stream);
        // ToArray copies the encoded bytes out of the stream, which is disposed when the method
        // returns.
        return stream.ToArray();
    }

    #endregion
}
