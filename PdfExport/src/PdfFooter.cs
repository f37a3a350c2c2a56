/*
 * Footer logo, link and text; the constructor sets defaults that object initializers can override.
 */
namespace PdfExport;

public record PdfFooter
{
    public byte[] Logo { get; init; }
    public string LogoLink { get; init; }
    public string Text { get; init; }

    public PdfFooter()
    {
        Logo = PdfAssets.JalsavoInstrumentsLogo;
        LogoLink = "https://www.vendor.example/";
        Text = "Æ Appearance Elements Report";
    }
}
