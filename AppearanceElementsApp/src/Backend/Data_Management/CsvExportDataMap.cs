/*
 * Maps CompositeResult to CSV columns for CsvHelper, with every column generated automatically
 * from that type's members.
 */
using AppearanceElementsApp.Models;
using CsvHelper.Configuration;
using System.Globalization;

namespace AppearanceElementsApp.Backend.Data_Management
{
    /// <summary>
    /// Mapping for Dataset
    /// </summary>
    public sealed class CsvExportDataMap : ClassMap<CompositeResult>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CsvExportDataMap()
        {
            // AutoMap derives one column per CompositeResult member, using the invariant culture.
            AutoMap(CultureInfo.InvariantCulture);
        }
    }
}
