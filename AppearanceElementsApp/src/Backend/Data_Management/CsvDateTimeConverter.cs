/*
 * A CsvHelper type converter that writes DateTime values as invariant-culture text in one of two
 * fixed layouts and reads them back. ForUtc writes UTC with a literal Z suffix, and ForLocal
 * writes local time with its offset. Reading ignores the chosen layout and returns null for empty
 * or unparsable text.
 */
using System.Globalization;

using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace AppearanceElementsApp.Backend.Data_Management;

public sealed class CsvDateTimeConverter : ITypeConverter {
  private readonly string _format;
  private readonly bool _convertToLocal;

  private CsvDateTimeConverter(string format, bool convertToLocal) {
    _format = format;
    _convertToLocal = convertToLocal;
  }

  public static CsvDateTimeConverter ForUtc() {
    return new CsvDateTimeConverter(
      format: "yyyy-MM-dd\\THH:mm:ss\\Z",
      convertToLocal: false
    );
  }

  public static CsvDateTimeConverter ForLocal() {
    return new CsvDateTimeConverter(
      format: "yyyy-MM-ddTHH:mm:sszzz",
      convertToLocal: true
    );
  }

  public string? ConvertToString(
    object? value,
    IWriterRow row,
    MemberMapData memberMapData) {

    if (value is not DateTime dt)
      return null;

    // ForLocal shifts only Utc values and writes Local or Unspecified values unchanged. ForUtc
    // calls ToUniversalTime, which treats an Unspecified value as local time.
    var toWrite = _convertToLocal
      ? (dt.Kind == DateTimeKind.Utc ? dt.ToLocalTime() : dt)
      : dt.ToUniversalTime();

    return toWrite.ToString(_format, CultureInfo.InvariantCulture);
  }

  public object? ConvertFromString(
    string? text,
    IReaderRow row,
    MemberMapData memberMapData) {

    if (string.IsNullOrEmpty(text))
      return null;

    // RoundtripKind keeps a trailing Z as Kind Utc, and turns an offset into Local time.
    if (!DateTime.TryParse(
      text,
      CultureInfo.InvariantCulture,
      DateTimeStyles.RoundtripKind,
      out var parsed)) {

      return null;
    }

    return parsed;
  }
}
