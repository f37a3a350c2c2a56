/*
 * Configures CsvHelper export of TamsCompositeResult rows: members are auto-mapped for the given
 * culture, then every member typed DateTime or DateTime? gets the caller's converter, so all date
 * columns are formatted by one shared rule. Order matters: AutoMap fills MemberMaps, which the
 * converter pass then walks.
 */
using AppearanceElementsApp.Models.ID;
using AppearanceElementsApp.Models.Tams;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System;
using System.Globalization;

namespace AppearanceElementsApp.Backend.Data_Management
{
    public sealed class CsvExportTamsDataMap : ClassMap<TamsCompositeResult>
    {
        public CsvExportTamsDataMap(CultureInfo culture, ITypeConverter dateTimeConverter)
        {
            AutoMap(culture);
            ApplyDateTimeConverter(dateTimeConverter);
        }

        private void ApplyDateTimeConverter(ITypeConverter converter)
        {
            foreach (var memberMap in MemberMaps)
            {
                var memberType = ((memberMap.Data.Member as System.Reflection.PropertyInfo)?.PropertyType) ?? ((memberMap.Data.Member as System.Reflection.FieldInfo)?.FieldType);
                // Nullable.GetUnderlyingType returns null for non-nullable types, so a plain
                // DateTime member falls through to the second check below.
                if (memberType != null && Nullable.GetUnderlyingType(memberType) is Type underlying && underlying == typeof(DateTime))
                {
                    memberMap.Data.TypeConverter = converter;
                }
                // also catch DateTime (if somehow present)
                if (memberType == typeof(DateTime))
                {
                    memberMap.Data.TypeConverter = converter;
                }
            }
        }
    }
}
