/*
 * Turns result-grid columns into PdfData descriptors for PDF export by looking up each column's
 * binding name in a map built by reflection over a DTO type and a UI model type. Each device
 * family's map is built on its first call and cached in a static field, so later calls reuse it.
 * DTO properties carrying DbInfo are keyed by property path, with DbContainer properties walked
 * recursively, and UI properties with DbParentLink borrow their parent's DbInfo plus an index.
 * Unknown columns, metadata columns and repeated identifier/index pairs are dropped, and unindexed
 * RGB-list template columns become colour entries.
 */
using AppearanceElementsApp.Business.Attributes;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.ID;
using AppearanceElementsApp.Models.Tams;
using PdfExport;
using Jalsavo.Sdk.Devices.Business.Attributes;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using Jalsavo.Sdk.Devices.Id.Models;
using Jalsavo.Sdk.Devices.Tams.Models;
using Syncfusion.UI.Xaml.Grid;
using System.Reflection;
using DbInfo = Jalsavo.Sdk.Devices.Business.Attributes.DbInfo;

namespace AppearanceElementsApp.Business.Services.Shared
{
    public static class PdfColumnFactory
    {
        // clé = nom de la propriété UI (ex: "Haze"), valeur = métadonnées DB
        private static Dictionary<string, ColumnMeta>? _aesthetixMap;
        private static Dictionary<string, ColumnMeta>? _tamsMap;
        private static Dictionary<string, ColumnMeta>? _idMap;

        // Noms lisibles pour les colonnes couleur
        private static readonly Dictionary<string, string> ColorFallbackNames = new()
        {
            ["surfaceRgbMean"] = "Surface",
            ["sparkleRgb10"] = "Sparkle 10°",
            ["sparkleRgb45"] = "Sparkle 45°",
        };

        /// <summary>
        /// Identifier is the DbLocationName. Index is null for direct DTO properties and comes from
        /// DbParentLink otherwise. IsRgbList is set only by the DTO pass.
        /// </summary>
        private sealed record ColumnMeta(string Identifier, int? Index, bool IsMetaData, bool IsRgbList);

        // ------------------------------------------------------------------ Public

        public static List<PdfData> BuildAesthetixColumns(IEnumerable<GridColumn> columns)
            => BuildFromMap(columns, _aesthetixMap ??= BuildAttributeMap(
                typeof(AesthetixCompositeResultDto),
                typeof(AesthetixCompositeResult)));

        /// <summary>
        /// Same lazy caching as the Aesthetix builder: the map is built on the first call only.
        /// </summary>
        public static List<PdfData> BuildTamsColumns(IEnumerable<GridColumn> columns)
            => BuildFromMap(columns, _tamsMap ??= BuildAttributeMap(
                typeof(TamsCompositeResultDto),
                typeof(TamsCompositeResult)));

        /// <summary>Garde uniquement les colonnes visibles (IsHidden == false).</summary>
        public static IEnumerable<GridColumn> ShownColumns(IEnumerable<GridColumn> tableLayout)
            => tableLayout.Where(column => !column.IsHidden);

        /// <summary>
        /// ID columns are matched on Binding and labelled from Header rather than
        /// MappingName/HeaderText, and they never yield colour entries.
        /// </summary>
        public static List<PdfData> BuildIdColumns(IEnumerable<IdDeviceColumn> columns)
        {
            var map = _idMap ??= BuildAttributeMap(
                typeof(IdCompositeResultDto),
                typeof(IdCompositeResult));

            var result = new List<PdfData>();
            var seen = new HashSet<string>();
            foreach (var col in columns)
            {
                if (string.IsNullOrEmpty(col.Binding) || !map.TryGetValue(col.Binding, out var meta) || meta.IsMetaData)
                    continue;
                // The key keeps one column per DB location and index: identifier "A" with null
                // index gives "A#", with index 1 gives "A#1". Both survive, but a later column
                // resolving to "A#1" is skipped, so the first in input order wins.
                if (!seen.Add($"{meta.Identifier}#{meta.Index}"))
                    continue;
                var label = !string.IsNullOrWhiteSpace(col.Header) ? col.Header : meta.Identifier;
                result.Add(new PdfData(meta.Identifier, label, null, meta.Index));
            }
            return result;
        }

        // ----------------------------------------------------------------- Private

        /// <summary>
        /// Correspondance des propriétés affichées sur le tableau :
        ///   - Propriétés de la DTO portant un DbInfo (y compris dans les conteneurs DbContainer)
        ///   - Propriétés de UiModel reliées à une propriété de la DTO par DbParentLink
        /// Les propriétés absentes du dictionnaire sont ignorées par BuildFromMap.
        /// </summary>
        private static Dictionary<string, ColumnMeta> BuildAttributeMap(Type dtoType, Type uiModelType)
        {
            // Case-insensitive keys let a grid binding name that differs from the property name
            // only in case still match.
            var map = new Dictionary<string, ColumnMeta>(StringComparer.OrdinalIgnoreCase);

            // 1. Lecture de tous les DbInfo depuis la DTO (attributs de sérialisation)
            AddDtoProperties(dtoType, prefix: "", map);

            // 2. Propriétés de UiModel ayant une relation DbParentLink
            //    (ex: SparkleRgb10/45 → SparklePercentage10/45)
            foreach (var prop in uiModelType.GetProperties())
            {
                // UI properties without DbParentLink are ignored here; they can only match if the
                // DTO pass added the same name.
                var parentLink = prop.GetCustomAttributes<DbParentLinkAttribute>().FirstOrDefault();
                if (parentLink == null) continue;

                // If the parent name is not a DTO property or that property has no DbInfo, the UI
                // property gets no entry. When it does, it overwrites any DTO entry with the same
                // name.
                var parentDtoProp = dtoType.GetProperty(parentLink.DbParentProperty);
                var dbInfo = parentDtoProp?.GetCustomAttributes<DbInfo>().FirstOrDefault();
                if (dbInfo != null)
                    map[prop.Name] = new ColumnMeta(dbInfo.DbLocationName, parentLink.Index, dbInfo.IsMetaData, false);
            }

            return map;
        }

        private static void AddDtoProperties(Type type, string prefix, Dictionary<string, ColumnMeta> map)
        {
            foreach (var prop in type.GetProperties())
            {
                // Nested keys join with dots: a container property "C" holding "P" yields the key
                // "C.P".
                var column = $"{prefix}{prop.Name}";
                var dbInfo = prop.GetCustomAttributes<DbInfo>().FirstOrDefault();

                if (dbInfo != null)
                {
                    // A property with DbInfo is recorded as a leaf and not descended into, even if
                    // it also carries DbContainer.
                    map[column] = new ColumnMeta(dbInfo.DbLocationName, null, dbInfo.IsMetaData, IsRgbList(prop.PropertyType));
                }
                else if (prop.GetCustomAttributes<DbContainerAttribute>().Any())
                {
                    AddDtoProperties(prop.PropertyType, $"{column}.", map);
                }
            }
        }

        /// <summary>
        /// Only an exact List&lt;double&gt; counts; arrays or other list types give false.
        /// </summary>
        private static bool IsRgbList(Type type) =>
            type == typeof(List<double>);

        private static List<PdfData> BuildFromMap(IEnumerable<GridColumn> columns, IReadOnlyDictionary<string, ColumnMeta> map)
        {
            var result = new List<PdfData>();
            var seen = new HashSet<string>();
            foreach (var col in columns)
            {
                // Columns with no mapping name, no map entry, or metadata flagged in DbInfo
                // produce nothing in the PDF.
                if (string.IsNullOrEmpty(col.MappingName) || !map.TryGetValue(col.MappingName, out var meta) || meta.IsMetaData)
                    continue;
                if (!seen.Add($"{meta.Identifier}#{meta.Index}"))
                    continue;

                // GridTemplateColumn avec RGB list non-indexée → colonne couleur pour PdfColor
                if (meta.IsRgbList && meta.Index is null && col is GridTemplateColumn)
                {
                    // A blank header falls back to the readable name table, then to the identifier
                    // itself when the table has no entry.
                    var name = !string.IsNullOrWhiteSpace(col.HeaderText) ? col.HeaderText
                               : ColorFallbackNames.GetValueOrDefault(meta.Identifier, meta.Identifier);
                    result.Add(new PdfColorData(meta.Identifier, name));
                }
                else
                {
                    var header = !string.IsNullOrWhiteSpace(col.HeaderText) ? col.HeaderText : meta.Identifier;
                    result.Add(new PdfData(meta.Identifier, header, null, meta.Index));
                }
            }

            return result;
        }
    }
}
