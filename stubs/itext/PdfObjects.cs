// Stand-in for iText.Kernel.Pdf's object types (PdfName, PdfDictionary, PdfArray, PdfString, PdfStream)
// over PDFsharp's: typed lookups that follow indirect references and return null for a missing entry or
// an entry of another type.
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharpArray = PdfSharp.Pdf.PdfArray;
using PdfSharpDictionary = PdfSharp.Pdf.PdfDictionary;
using PdfSharpString = PdfSharp.Pdf.PdfString;

namespace iText.Kernel.Pdf;

/// <summary>
/// A PDF name, such as /Names.
/// </summary>
public sealed class PdfName
{
    public static readonly PdfName Names = new("Names");
    public static readonly PdfName EmbeddedFiles = new("EmbeddedFiles");
    public static readonly PdfName EF = new("EF");
    public static readonly PdfName F = new("F");

    public PdfName(string value)
    {
        Key = "/" + value;
    }

    /// <summary>Gets the name as a dictionary key ("/Names").</summary>
    internal string Key { get; }

    public override string ToString() => Key;
}

/// <summary>Follows indirect references.</summary>
internal static class PdfItems
{
    public static PdfItem? Resolve(PdfItem? item) => item is PdfReference reference ? reference.Value : item;
}

/// <summary>
/// A PDF dictionary.
/// </summary>
public class PdfDictionary
{
    /// <summary>
    /// Each getter below wraps the entry in a new object, so two lookups of one entry never give
    /// the same instance, unlike iText, which returns the stored object.
    /// </summary>
    internal PdfDictionary(PdfSharpDictionary dictionary)
    {
        Dictionary = dictionary;
    }

    internal PdfSharpDictionary Dictionary { get; }

    /// <summary>Returns the entry <paramref name="key"/> if it is a dictionary, else null.</summary>
    public PdfDictionary? GetAsDictionary(PdfName key) =>
        PdfItems.Resolve(Dictionary.Elements[key.Key]) is PdfSharpDictionary dictionary ? new PdfDictionary(dictionary) : null;

    /// <summary>Returns the entry <paramref name="key"/> if it is an array, else null.</summary>
    public PdfArray? GetAsArray(PdfName key) =>
        PdfItems.Resolve(Dictionary.Elements[key.Key]) is PdfSharpArray array ? new PdfArray(array) : null;

    /// <summary>Returns the entry <paramref name="key"/> if it is a stream, else null.</summary>
    public PdfStream? GetAsStream(PdfName key) =>
        PdfItems.Resolve(Dictionary.Elements[key.Key]) is PdfSharpDictionary { Stream: not null } dictionary ? new PdfStream(dictionary) : null;
}

/// <summary>
/// A PDF stream: a dictionary with data.
/// </summary>
public sealed class PdfStream : PdfDictionary
{
    internal PdfStream(PdfSharpDictionary dictionary) : base(dictionary)
    {
    }

    /// <summary>Returns the stream's data, decoded through its filters.</summary>
    public byte[] GetBytes() => Dictionary.Stream.UnfilteredValue;
}

/// <summary>
/// A PDF array.
/// </summary>
public sealed class PdfArray
{
    private readonly PdfSharpArray _array;

    internal PdfArray(PdfSharpArray array)
    {
        _array = array;
    }

    /// <summary>Returns the number of elements.</summary>
    public int Size() => _array.Elements.Count;

    /// <summary>Returns element <paramref name="index"/> if it is a string, else null.</summary>
    public PdfString? GetAsString(int index) =>
        PdfItems.Resolve(_array.Elements[index]) is PdfSharpString text ? new PdfString(text.Value) : null;

    /// <summary>Returns element <paramref name="index"/> if it is a dictionary, else null.</summary>
    public PdfDictionary? GetAsDictionary(int index) =>
        PdfItems.Resolve(_array.Elements[index]) is PdfSharpDictionary dictionary ? new PdfDictionary(dictionary) : null;
}

/// <summary>
/// A PDF string.
/// </summary>
public sealed class PdfString(string value)
{
    /// <summary>Returns the string's text.</summary>
    public override string ToString() => value;
}
