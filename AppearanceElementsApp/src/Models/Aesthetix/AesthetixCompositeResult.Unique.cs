/*
 * Gives the Aesthetix composite result row its observable plot and image properties, a way to
 * rebuild display data from loaded measurements, and reflection-built maps that tie database
 * entries to properties. GetDbInfos walks AesthetixCompositeResultDto for DbInfo attributes,
 * descending into DbContainer properties and keying each entry by its dotted property path.
 * GetDbParentLinks collects the DbParentLink attributes of this class. Both fill static caches on
 * the first call that finds anything and return those same dictionaries afterwards. The closing
 * properties split list values such as SparkleDensity and SurfaceRgbMean into single CSV columns.
 */
using AppearanceElementsApp.Business.Attributes;
using AppearanceElementsApp.Business.Services.Aesthetix;
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using Jalsavo.Sdk.Devices.Business.Attributes;
using DbInfo = Jalsavo.Sdk.Devices.Business.Attributes.DbInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;

namespace AppearanceElementsApp.Models.Aesthetix
{
    // The members of AesthetixCompositeResult that only the left-out flattened copy
    // (src/Models/Aesthetix/AesthetixCompositeResult.Flattened.cs) declares.
    public partial class AesthetixCompositeResult
    {
        /// <summary>
        /// Resolved from the container whenever a row is constructed.
        /// </summary>
        private readonly IAesthetixModuleService _moduleService = Ioc.Resolve<IAesthetixModuleService>();

        /// <summary>
        /// Each [ObservableProperty] field gets a generated public property that raises change
        /// notifications for bindings.
        /// </summary>
        [ObservableProperty]
        private GraphCoord[] _scratchLengthBellCurveData;

        [ObservableProperty]
        private GraphCoord[] _scratchVisibilityHistogramData;

        [ObservableProperty]
        private GraphCoord[] _scratchVisibilityBellCurveData;

        /// <summary>
        /// The image properties carry JsonIgnore and the CSV Ignore attribute, so the bitmaps are
        /// written to neither saved JSON nor exported CSV.
        /// </summary>
        [ObservableProperty]
        [property: Newtonsoft.Json.JsonIgnore]
        [property: CsvHelper.Configuration.Attributes.Ignore]
        private ImageSource _cellPlotImageData3D;

        [ObservableProperty]
        [property: Newtonsoft.Json.JsonIgnore]
        [property: CsvHelper.Configuration.Attributes.Ignore]
        private ImageSource _glossPlotImageData3D;

        [ObservableProperty]
        [property: Newtonsoft.Json.JsonIgnore]
        [property: CsvHelper.Configuration.Attributes.Ignore]
        private ImageSource _hdrImage;

        [ObservableProperty]
        [property: Newtonsoft.Json.JsonIgnore]
        [property: CsvHelper.Configuration.Attributes.Ignore]
        private BitmapSource _hdrImageOriginal;

        [ObservableProperty]
        [property: Newtonsoft.Json.JsonIgnore]
        [property: CsvHelper.Configuration.Attributes.Ignore]
        private ImageSource _hdrImageNormalised;

        [ObservableProperty]
        [property: Newtonsoft.Json.JsonIgnore]
        [property: CsvHelper.Configuration.Attributes.Ignore]
        private BitmapSource _shapeImageOriginal;
        [ObservableProperty]
        [property: Newtonsoft.Json.JsonIgnore]
        [property: CsvHelper.Configuration.Attributes.Ignore]
        private ImageSource _shapeImageNormalized;

        public AesthetixCompositeResult()
        {
            // DateTimeOffset.Now.DateTime keeps the local clock time and drops the offset.
            DateCreated = DateTimeOffset.Now.DateTime;
        }

        /// <summary>
        /// Builds the display data derived from the row's loaded measurement data (the 3D plot and gloss images and the
        /// histograms), once its files have been loaded from the vault.
        /// </summary>
        public void ApplyMetaToSelf()
        {
            // The image data is calculated before the histogram data, and both calculations are
            // handed this row.
            var resultService = AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix.AesthetixResultService.Instance;
            resultService.CalculateImageData(this);
            resultService.CalculateAesthetixHistogramDataFromRaw(this);
        }

        public static Dictionary<string, DbInfo> GetDbInfos()
        {
            // An empty cache counts as not built yet, so if no property carries DbInfo the scan
            // repeats on every call.
            if (_dbInfoCache.Count > 0)
            {
                return _dbInfoCache;
            }

            // The attributes come from the DTO type, not from this class, so the keys name DTO
            // property paths.
            var classProperties = typeof(AesthetixCompositeResultDto).GetProperties();
            foreach (var property in classProperties)
            {

                // Top-level properties start with no parents, so their keys are bare property
                // names.
                GetDbItems(property, Array.Empty<string>());
            }

            return _dbInfoCache;

        }

        private static void GetDbItems(PropertyInfo property, string[] parents)
        {
            var attribute = property.GetCustomAttribute<DbInfo>();
            if (attribute != null)
            {
                // Keys join the container names with dots, e.g. a DbInfo property Value inside a
                // container property Gloss gives Gloss.Value; a later property with the same path
                // overwrites the earlier entry.
                var key = (parents.Length > 0 ? String.Join(".", parents) + "." : "") + property.Name;
                _dbInfoCache[key] = attribute;
            }
            else if (property.GetCustomAttribute<DbContainerAttribute>() is DbContainerAttribute containerAttribute)
            {
                // A property with DbInfo is never searched further even if it is also a container;
                // a container is searched through its type's properties with its own name added to
                // the path, and properties with neither attribute are skipped.
                foreach (var childProperty in property.PropertyType.GetProperties())
                {
                    GetDbItems(childProperty, parents.Append(property.Name).ToArray());
                }
            }
        }

        public static Dictionary<string, DbParentLinkAttribute> GetDbParentLinks()
        {

            // Same cache rule as GetDbInfos: an empty dictionary triggers a fresh scan.
            if (_dbParentInfoCache.Count > 0)
            {
                return _dbParentInfoCache;
            }

            // Unlike GetDbInfos, this scans this class's own properties, such as SparkleDensity10
            // below, and keys them by plain property name.
            var classProperties = typeof(AesthetixCompositeResult).GetProperties();
            foreach (var property in classProperties)
            {

                var attribute = property.GetCustomAttribute<DbParentLinkAttribute>();
                if (attribute != null)
                {
                    _dbParentInfoCache[property.Name] = attribute;
                }
            }

            return _dbParentInfoCache;

        }

        /// <summary>
        /// Each of these properties reads one element of a list, and its DbParentLink names that
        /// list and the index, e.g. SparkleDensity10 is element 6 of SparkleDensity.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Density 10°")]
        [CsvHelper.Configuration.Attributes.Index(200, -1)]
        [CsvHelper.Configuration.Attributes.Format("0")]
        [DbParentLink(nameof(SparkleDensity), 6)]
        public int? SparkleDensity10 => (SparkleDensity?.Count ?? 0) > 6 ? SparkleDensity[6] : null;

        /// <summary>
        /// Needs at least 8 entries: with 7 entries SparkleDensity45 is null while SparkleDensity10
        /// still reads index 6.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Density 45°")]
        [CsvHelper.Configuration.Attributes.Index(201, -1)]
        [CsvHelper.Configuration.Attributes.Format("0")]
        [DbParentLink(nameof(SparkleDensity), 7)]
        public int? SparkleDensity45 => (SparkleDensity?.Count ?? 0) > 7 ? SparkleDensity[7] : null;

        /// <summary>
        /// A null list, or one too short for the index, gives null rather than throwing.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Surface Red")]
        [CsvHelper.Configuration.Attributes.Index(100, -1)]
        [CsvHelper.Configuration.Attributes.Format("0")]
        [DbParentLink(nameof(SurfaceRgbMean), 0)]
        public double? SurfaceRgbMeanRed => (SurfaceRgbMean?.Count ?? 0) > 0 ? SurfaceRgbMean[0] : null;

        [CsvHelper.Configuration.Attributes.Name("Surface Green")]
        [CsvHelper.Configuration.Attributes.Index(101, -1)]
        [CsvHelper.Configuration.Attributes.Format("0")]
        [DbParentLink(nameof(SurfaceRgbMean), 1)]
        public double? SurfaceRgbMeanGreen => (SurfaceRgbMean?.Count ?? 0) > 1 ? SurfaceRgbMean[1] : null;

        /// <summary>
        /// The three surface columns take indices 0–2 of SurfaceRgbMean in red, green, blue order,
        /// at CSV positions 100–102.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Surface Blue")]
        [CsvHelper.Configuration.Attributes.Index(102, -1)]
        [CsvHelper.Configuration.Attributes.Format("0")]
        [DbParentLink(nameof(SurfaceRgbMean), 2)]
        public double? SurfaceRgbMeanBlue => (SurfaceRgbMean?.Count ?? 0) > 2 ? SurfaceRgbMean[2] : null;

        /// <summary>
        /// Red of the 45° sparkle colour is element 0 of SparkleRgb45, at CSV position 110.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Sparkle 45° Red")]
        [CsvHelper.Configuration.Attributes.Index(110, -1)]
        [CsvHelper.Configuration.Attributes.Format("0")]
        [DbParentLink(nameof(SparkleRgb45), 0)]
        public double? SparkleRgb45Red => (SparkleRgb45?.Count ?? 0) > 0 ? SparkleRgb45[0] : null;
    }
}
