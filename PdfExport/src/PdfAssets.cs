/*
 * Exposes embedded PNG logos as byte arrays; each property access calls the resource lookup again.
 */
using PdfExport.Helpers;

namespace PdfExport;

public struct PdfAssets
{
    public static byte[] AppearanceElementsLogo => EmbeddedResourceHelper.GetEmbeddedResource("PdfExport.Assets.ae-icon.png");
    public static byte[] JalsavoInstrumentsLogo => EmbeddedResourceHelper.GetEmbeddedResource("PdfExport.Assets.jalsavo-instruments-logo.png");
}
