/*
 * Plain holder for the ID measurement options: images are saved by default, three per sample.
 */
namespace AppearanceElementsApp.Business.Services.DeviceServices.ID;

/// <summary>
/// ID measurement settings.
/// </summary>
public class IdMeasurementSettings
{
    public bool SaveImages { get; set; } = true;

    public int ImagesPerSample { get; set; } = 3;

    public bool AlignPerMeasurement { get; set; }

    public bool AutoExposePerMeasurement { get; set; }
}
