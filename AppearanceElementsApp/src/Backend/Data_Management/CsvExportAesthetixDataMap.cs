/*
 * Builds a CsvHelper class map for AesthetixCompositeResult by auto-mapping its members for the
 * given culture. It then attaches the supplied converter to each DateTime or nullable DateTime
 * member.
 */
namespace AppearanceElementsApp.Backend.Data_Management;

using System.Globalization;
using System.Reflection;

using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

using AppearanceElementsApp.Models.Aesthetix;

public sealed class CsvExportAesthetixDataMap
  : ClassMap<AesthetixCompositeResult> {

  public CsvExportAesthetixDataMap(
    CultureInfo culture,
    ITypeConverter dateTimeConverter) {

    AutoMap(culture);
    // This must follow AutoMap, because MemberMaps is filled by that call.
    ApplyDateTimeConverter(dateTimeConverter);
  }

  private void ApplyDateTimeConverter(ITypeConverter converter) {
    foreach (var member in MemberMaps) {
      var propertyType =
        (member.Data.Member as PropertyInfo)?.PropertyType
        ?? (member.Data.Member as FieldInfo)?.FieldType;

      // Unwrapping Nullable lets DateTime? members get the converter too. A member that is neither
      // a property nor a field gives null and is skipped.
      var underlying = propertyType == null
        ? null
        : Nullable.GetUnderlyingType(propertyType) ?? propertyType;
      if (underlying == typeof(DateTime))
        member.Data.TypeConverter = converter;
    }
  }
}
