// Part of the QuestPDF stand-in (the fonts QuestPDF brings along): finds a sans-serif TrueType font installed on the
// machine (DejaVu Sans on Debian, Liberation Sans, Arial, …) for PDFsharp, which has no font of its own on Linux.
using PdfSharp.Fonts;

namespace QuestPDF.Rendering;

/// <summary>
/// Gives PDFsharp the regular and bold faces of the first sans-serif font found in the machine's font folders;
/// a missing bold face is simulated from the regular one.
/// </summary>
internal sealed class SystemFontResolver : IFontResolver
{
    #region Fields

    /// <summary>The family name the stand-in asks PDFsharp for.</summary>
    public const string FamilyName = "Report Sans";

    private const string RegularFace = "ReportSans-Regular";
    private const string BoldFace = "ReportSans-Bold";

    private static readonly string[] _regularFiles = ["DejaVuSans.ttf", "LiberationSans-Regular.ttf", "arial.ttf", "Arial.ttf", "NotoSans-Regular.ttf", "FreeSans.ttf"];
    private static readonly string[] _boldFiles = ["DejaVuSans-Bold.ttf", "LiberationSans-Bold.ttf", "arialbd.ttf", "Arial Bold.ttf", "NotoSans-Bold.ttf", "FreeSansBold.ttf"];

    private static readonly Lazy<IReadOnlyList<string>> _fontFiles = new(FindFontFiles);

    #endregion

    #region Methods

    /// <summary>Lets PDFsharp use this resolver, unless the program has set one already.</summary>
    public static void Register()
    {
        lock (_fontFiles)
        {
            GlobalFontSettings.FontResolver ??= new SystemFontResolver();
        }
    }

    /// <inheritdoc/>
    public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
    {
        var hasBold = Find(_boldFiles) is not null;
        return bold && hasBold
            ? new FontResolverInfo(BoldFace, false, italic)
            : new FontResolverInfo(RegularFace, bold, italic);
    }

    /// <inheritdoc/>
    public byte[] GetFont(string faceName)
    {
        // With no .ttf file installed this throws, whereas QuestPDF uses the fonts it ships and
        // needs none from the machine.
        var file = (faceName == BoldFace ? Find(_boldFiles) : null)
                   ?? Find(_regularFiles)
                   ?? _fontFiles.Value.FirstOrDefault()
                   ?? throw new InvalidOperationException("No TrueType font (.ttf) was found in the machine's font folders; install one, e.g. fonts-dejavu-core.");
        return File.ReadAllBytes(file);
    }

    /// <summary>The first installed file among the names, in their order.</summary>
    private static string? Find(string[] names) =>
        names.Select(name => _fontFiles.Value.FirstOrDefault(file => Path.GetFileName(file) == name)).FirstOrDefault(file => file is not null);

    /// <summary>Every .ttf file in the usual font folders of Linux, Windows and macOS.</summary>
    private static IReadOnlyList<string> FindFontFiles()
    {
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        string[] folders =
        [
            "/usr/share/fonts", "/usr/local/share/fonts", Path.Combine(home, ".fonts"), Path.Combine(home, ".local/share/fonts"),
            Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/System/Library/Fonts", "/Library/Fonts"
        ];

        var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, MatchCasing = MatchCasing.CaseInsensitive };
        return folders
            .Where(folder => !string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            .SelectMany(folder => Directory.EnumerateFiles(folder, "*.ttf", options))
            .Order(StringComparer.Ordinal)
            .ToList();
    }

    #endregion
}
