/*
 * Holds one composite appearance measurement as bindable state: the CommunityToolkit source
 * generator turns each [ObservableProperty] field into a public property that raises change
 * notifications, and fields marked NotifyPropertyChangedFor also notify the read-only properties
 * derived from them. Those derived properties, such as SparkleDensity10 or SurfaceRgbMeanRed, each
 * pick one element out of a list and return null when the list is missing or too short. They also
 * carry CsvHelper attributes for export column name, order and number format. Two static methods
 * build cached lookups by reflection: GetDbInfos maps dotted property paths of
 * AesthetixCompositeResultDto to their DbInfo attributes, and GetDbParentLinks maps this class's
 * derived properties to their DbParentLink attributes.
 */
using AppearanceElementsApp.AppResources.Utils;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Business.Attributes;
using AppearanceElementsApp.Business.Models;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.Archive;
using AppearanceElementsApp.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using Jalsavo.Sdk.Devices.Business.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using BloomData = AppearanceElementsApp.Backend.Data_Management.Graphing.BloomData;
using DrillData = AppearanceElementsApp.Backend.Data_Management.Graphing.DrillData;
using ErrorData = AppearanceElementsApp.Backend.Data_Management.Graphing.ErrorData;
using MicroPeaksData = AppearanceElementsApp.Backend.Data_Management.Graphing.MicroPeaksData;

namespace AppearanceElementsApp.Models.Aesthetix
{
    public partial class AesthetixCompositeResult : ObservableObject, ICompositeResult
    {
        /// <summary>
        /// Resolved from the IoC container by the field initializer, so each new instance asks the
        /// container once, before the constructor body runs.
        /// </summary>
        private readonly IAesthetixModuleService _moduleService = Ioc.Resolve<IAesthetixModuleService>();

        /// <summary>
        /// Each instance gets its own fresh GUID; the standard 36-character text form loses its
        /// four hyphens, leaving 32 hex characters.
        /// </summary>
        [ObservableProperty]
        private string _sourceId = System.Guid.NewGuid().ToString().Replace("-", "");
        [ObservableProperty]
        private string? _sample;

        [ObservableProperty]
        private string? _batch;

        [ObservableProperty]
        private string? _moduleId;

        [ObservableProperty]
        private string? _userComments;
       
        [ObservableProperty]
        private int _measurementIndex;

        [ObservableProperty]
        private ImageSource? _sampleImage;
        [ObservableProperty]
        private ImageSource? _scratchOverlay;
        [ObservableProperty]
        private ImageSource? _scratchImage;
        [ObservableProperty]
        private ImageSource? _scratchVerticalOverlay;
        [ObservableProperty]
        private ImageSource? _crossCutImage;
        [ObservableProperty]
        private ImageSource? _crossCutFullOverlay;
        [ObservableProperty]
        private ImageSource? _crossCutFoundOverlay;
        [ObservableProperty]
        private ImageSource? _surfaceImage;
        [ObservableProperty]
        private ImageSource? _sparkleAlbedoImage;
        
        [ObservableProperty]
        private ImageSource? _scratchHorizontalOverlay;
        [ObservableProperty]
        private ImageSource? _cellOverlay;
        [ObservableProperty]
        private ImageSource? _wavinessImage;
        [ObservableProperty]
        private ImageSource? _spotImage;
        [ObservableProperty]
        private ImageSource? _bloomImage;
        [ObservableProperty]
        private ImageSource? _bloomOverlayRImage;
        [ObservableProperty]
        private ImageSource? _bloomOverlayGImage;
        [ObservableProperty]
        private ImageSource? _bloomOverlayBImage;
        [ObservableProperty]
        private ImageSource? _drillImage;
        [ObservableProperty]
        private ImageSource? _drillOverlayImage;

        /// <summary>
        /// Enumerable.ToList copies an array of seven nulls, so images can be stored by position
        /// with the indexer without growing the list; the overlay list below is preallocated with
        /// the same seven slots.
        /// </summary>
        [ObservableProperty]
        private List<ImageSource?> _ledSparkleImages = Enumerable.ToList(new ImageSource[7]);

        [ObservableProperty]
        private List<ImageSource?> _ledSparkleOverlays = Enumerable.ToList(new ImageSource[7]);
        /// <summary>
        /// Six slots rather than seven, preallocated the same way so positions can be assigned
        /// directly.
        /// </summary>
        [ObservableProperty]
        private List<ImageSource?> _ledShadeImages = Enumerable.ToList(new ImageSource[6]);
        [ObservableProperty]
        private BloomData _bloomData = new BloomData();
        [ObservableProperty]
        private DrillData _drillData = new DrillData();
        [ObservableProperty]
        private MicroPeaksData _microPeaksData = new MicroPeaksData();

        /// <summary>
        /// Assigning a new list also raises PropertyChanged for HasError; adding to or removing
        /// from the existing list raises nothing, because the generated setter fires only on
        /// assignment.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasError))]
        private List<ErrorData> _errorData = new List<ErrorData>();

        [ObservableProperty]
        private string? _instrumentSn;

        [ObservableProperty]
        private string? _crossCutClassAstm;

        [ObservableProperty]
        private string? _crossCutClassIso;

        [ObservableProperty]
        private string? _mapSize;

        [ObservableProperty]
        private DateTime _dateCreated;

        [ObservableProperty]
        private ScratchSensitivityLevels? _scratchSensitivity;

        [ObservableProperty]
        private int? _cellNumber;

        [ObservableProperty]
        private int? _spotRadius;

        /// <summary>
        /// The generated setter also notifies SparkleDensity10 and SparkleDensity45, because those
        /// read-only properties compute from this list and have no setter of their own to raise the
        /// event.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SparkleDensity10))]
        [NotifyPropertyChangedFor(nameof(SparkleDensity45))]
        private List<int>? _sparkleDensity;

        [ObservableProperty]
        private double? _scratchSelection;

        [ObservableProperty]
        private double? _glossValue;

        [ObservableProperty]
        private double? _visualGlossValue;

        [ObservableProperty]
        private double? _sharpnessValue;

        [ObservableProperty]
        private double? _logHazeValue;

        [ObservableProperty]
        private double? _logHazeCValue;

        [ObservableProperty]
        private double? _hazeCValue;

        [ObservableProperty]
        private double? _contrastHazeValue;

        [ObservableProperty]
        private double? _mcDoi;

        [ObservableProperty]
        private double? _visualContrastValue;

        [ObservableProperty]
        private double? _visualHazeIndoorsValue;

        [ObservableProperty]
        private double? _visualHazeOutsideValue;

        [ObservableProperty]
        private double? _crossCutPercent;

        [ObservableProperty]
        private double? _sparkleGraininess;

        [ObservableProperty]
        private double? _cellAmplitude;

        [ObservableProperty]
        private double? _cellSize;

        [ObservableProperty]
        private double? _cellMax;

        [ObservableProperty]
        private double? _cellMin;

        [ObservableProperty]
        private double? _cellStd;

        [ObservableProperty]
        private double? _hillSize;

        [ObservableProperty]
        private double? _fillFactor;

        [ObservableProperty]
        private double? _textureR;

        [ObservableProperty]
        private double? _textureRc;

        [ObservableProperty]
        private double? _textureRv;

        [ObservableProperty]
        private double? _textureRh;

        [ObservableProperty]
        private double? _roughnessStd;

        [ObservableProperty]
        private double? _watershedMorphology;

        [ObservableProperty]
        private double? _watershedSelectionPercent;

        [ObservableProperty]
        private double? _waviness;

        [ObservableProperty]
        private double? _pciWaviness;

        [ObservableProperty]
        private double? _tension;

        [ObservableProperty]
        private double? _cieL;

        [ObservableProperty]
        private double? _cieY;

        [ObservableProperty]
        private double? _watershedThreshold;

        [ObservableProperty]
        private double? _rSpec;

        [ObservableProperty]
        private double? _riq;
        [ObservableProperty]
        private List<double>? _scratchLength;
        [ObservableProperty]
        private List<double>? _scratchVisibility;

        /// <summary>
        /// Each list in this group feeds the per-index properties named in its
        /// NotifyPropertyChangedFor attributes; assigning a new list refreshes those bindings,
        /// while editing the current list in place does not.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SurfaceRgbMeanRed))]
        [NotifyPropertyChangedFor(nameof(SurfaceRgbMeanGreen))]
        [NotifyPropertyChangedFor(nameof(SurfaceRgbMeanBlue))]
        private List<double>? _surfaceRgbMean;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SparkleRgb45Red))]
        [NotifyPropertyChangedFor(nameof(SparkleRgb45Green))]
        [NotifyPropertyChangedFor(nameof(SparkleRgb45Blue))]
        private List<double>? _sparkleRgb45;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SparkleVisibility10))]
        [NotifyPropertyChangedFor(nameof(SparkleVisibility45))]
        private List<double>? _sparkleVisibilityMean;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SparkleArea10))]
        [NotifyPropertyChangedFor(nameof(SparkleArea45))]
        private List<double>? _sparkleAreaMean;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ScratchMeanLength))]
        [NotifyPropertyChangedFor(nameof(ScratchMeanLengthV))]
        [NotifyPropertyChangedFor(nameof(ScratchMeanLengthH))]
        private List<double>? _scratchLengthMean;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ScratchCountVAndH))]
        [NotifyPropertyChangedFor(nameof(ScratchCountH))]
        [NotifyPropertyChangedFor(nameof(ScratchCountV))]
        private List<double>? _scratchCount;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ScratchAreaVAndH))]
        [NotifyPropertyChangedFor(nameof(ScratchAreaH))]
        [NotifyPropertyChangedFor(nameof(ScratchAreaV))]
        private List<double>? _scratchArea;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ScratchVisibilityVAndH))]
        [NotifyPropertyChangedFor(nameof(ScratchVisibilityH))]
        [NotifyPropertyChangedFor(nameof(ScratchVisibilityV))]
        private List<double>? _scratchVisibilityMean;

        [ObservableProperty]
        private List<double>? _sparkleMonochrome;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SparkleBrightness10))]
        [NotifyPropertyChangedFor(nameof(SparkleBrightness45))]
        private List<double>? _sparkleBrightnessMean;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SparkleRgb10Red))]
        [NotifyPropertyChangedFor(nameof(SparkleRgb10Green))]
        [NotifyPropertyChangedFor(nameof(SparkleRgb10Blue))]
        private List<double>? _sparkleRgb10;

        [ObservableProperty]
        private List<List<double>>? _sparkleAreaArray;

        [ObservableProperty]
        private List<List<double>>? _sparkleBrightnessArray;

        [ObservableProperty]
        private List<List<double>>? _sparkleHueArray;

        [ObservableProperty]
        private List<List<double>>? _sparkleVisibilityArray;

        [ObservableProperty]
        private Point _comPixelCoord;
        
        [ObservableProperty]
        private Point[]? _glossRoiCoords;
        [ObservableProperty]
        private Point[]? _hazeBottomRoiCoords;
        [ObservableProperty]
        private Point[]? _hazeTopRoiCoords;
        [ObservableProperty]
        private Point[]? _mcHazeBottomRoiCoords;
        [ObservableProperty]
        private Point[]? _mcHazeCenterRoiCoords;
        [ObservableProperty]
        private Point[]? _mcHazeTopRoiCoords;

        [ObservableProperty]
        private _3DPlotData? _gloss3DPlotData;

        [ObservableProperty]
        private _3DPlotData? _texture3DPlotData;
        [ObservableProperty]
        private string[]? _imageNames;
        [ObservableProperty]
        private bool _isSelected;
        [ObservableProperty]
        private bool _isDetailsOpen;
        [ObservableProperty]
        private bool _filesLoaded;

        [ObservableProperty]
        private bool _isRecalculationAvailable = false;

        [ObservableProperty]
        private List<GraphCoord[]> _ledHueHistogramData;
        [ObservableProperty]
        private List<GraphCoord[]> _ledBrightnessHistogramData;
        [ObservableProperty]
        private List<GraphCoord[]> _ledVisibilityHistogramData;
        [ObservableProperty]
        private List<GraphCoord[]> _ledAreaHistogramData;

        [ObservableProperty]
        private List<GraphCoord[]> _ledBrightnessBellCurveData;
        [ObservableProperty]
        private List<GraphCoord[]> _ledHueBellCurveData;
        [ObservableProperty]
        private List<GraphCoord[]> _ledVisibilityBellCurveData;
        [ObservableProperty]
        private List<GraphCoord[]> _ledAreaBellCurveData;

        [ObservableProperty]
        private GraphCoord[] _scratchLengthHistogramData;

        [ObservableProperty]
        private GraphCoord[] _scratchLengthBellCurveData;

        [ObservableProperty]
        private GraphCoord[] _scratchVisibilityHistogramData;

        [ObservableProperty]
        private GraphCoord[] _scratchVisibilityBellCurveData;

        [ObservableProperty]
        private ImageSource _cellPlotImageData3D;

        [ObservableProperty]
        private ImageSource _glossPlotImageData3D;

        [ObservableProperty]
        private ImageSource _hdrImage;

        [ObservableProperty]
        private ImageSource _hdrImageOriginal;

        [ObservableProperty]
        private ImageSource _hdrImageNormalised;

        [ObservableProperty]
        private ImageSource _shapeImageOriginal;
        [ObservableProperty]
        private ImageSource _shapeImageNormalized;

        [ObservableProperty]
        private DataPersistenceStatus _persistenceStatus = DataPersistenceStatus.Volatile;

        [ObservableProperty]
        private bool _isSparkleOverlaysVisible = true;

        public AesthetixCompositeResult()
        {
            // Stamps creation with local wall-clock time; DateTimeOffset.DateTime drops the offset
            // and yields a DateTime of Unspecified kind.
            DateCreated = DateTimeOffset.Now.DateTime;
        }


        /// <summary>
        /// Returns DbInfo attributes keyed by property path, filling the static cache on the first
        /// call that finds any and reusing it afterwards.
        /// </summary>
        public static Dictionary<string, DbInfo> GetDbInfos()
        {
            // The cache counts as filled only when non-empty: if no DTO property carries DbInfo,
            // the dictionary stays empty and the reflection walk repeats on every call.
            if (_dbInfoCache.Count > 0)
            {
                return _dbInfoCache;
            }

            // Reflects over the DTO type, not this class, so the keys follow the DTO's property
            // names and nesting.
            var classProperties = typeof(AesthetixCompositeResultDto).GetProperties();
            foreach (var property in classProperties)
            {

                // Top-level properties start with an empty parent path, so their keys are their
                // bare names.
                GetDbItems(property, Array.Empty<string>());
            }

            // Callers receive the shared static dictionary itself, so any change they make to it
            // is seen by every later caller.
            return _dbInfoCache;

        }

        /// <summary>
        /// Walks one property recursively: a property with DbInfo becomes a cache entry, and a
        /// property with DbContainer is descended into, with its name added to the path.
        /// </summary>
        private static void GetDbItems(PropertyInfo property, string[] parents)
        {
            var attribute = property.GetCustomAttribute<DbInfo>();
            if (attribute != null)
            {
                // The key joins the parent names and the property name with dots; e.g. parents
                // ["Optics"] and property Gloss give "Optics.Gloss", and an empty parent array
                // gives just "Gloss".
                var key = (parents.Length > 0 ? String.Join(".", parents) + "." : "") + property.Name;
                // Indexer assignment overwrites, so if two walks produce the same dotted path, the
                // attribute found last is kept.
                _dbInfoCache[key] = attribute;
            }
            else if (property.GetCustomAttribute<DbContainerAttribute>() is DbContainerAttribute containerAttribute)
            {
                // DbInfo wins over DbContainer on the same property, because the container branch
                // is only reached when DbInfo is absent; a container is expanded through every
                // public property of its declared type.
                foreach (var childProperty in property.PropertyType.GetProperties())
                {
                    // Append builds a new array, so sibling children each get their own path and
                    // deeper levels never change the caller's array; e.g. parents ["A"] and
                    // property B give ["A","B"] for B's children.
                    GetDbItems(childProperty, parents.Append(property.Name).ToArray());
                }
            }
        }

        /// <summary>
        /// Returns DbParentLink attributes keyed by property name, cached in a static dictionary
        /// after the first call that finds any.
        /// </summary>
        public static Dictionary<string, DbParentLinkAttribute> GetDbParentLinks()
        {

            // Same emptiness test as GetDbInfos: an empty result is never treated as cached.
            if (_dbParentInfoCache.Count > 0)
            {
                return _dbParentInfoCache;
            }

            // Unlike GetDbInfos this reflects over this class, where the derived per-index
            // properties carry DbParentLink, and keys are plain names, not dotted paths; e.g.
            // SparkleDensity10 maps to a link naming SparkleDensity and index 6.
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
        /// Returns element 6 of SparkleDensity only when the list holds at least seven entries:
        /// with eight entries it yields SparkleDensity[6], with six entries or a null list it
        /// yields null. The CsvHelper attributes set the export header, place the value at column
        /// index 200 and format it with no decimals; the DbParentLink index matches the element
        /// read.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Density 10°")]
        [CsvHelper.Configuration.Attributes.Index(200, -1)]
        [CsvHelper.Configuration.Attributes.Format("0")]
        [DbParentLink(nameof(SparkleDensity), 6)]
        public int? SparkleDensity10 => (SparkleDensity?.Count ?? 0) > 6 ? SparkleDensity[6] : null;

        /// <summary>
        /// Same guard one slot later: the list needs at least eight entries for index 7 to be read,
        /// and the value exports at column 201.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Density 45°")]
        [CsvHelper.Configuration.Attributes.Index(201, -1)]
        [CsvHelper.Configuration.Attributes.Format("0")]
        [DbParentLink(nameof(SparkleDensity), 7)]
        public int? SparkleDensity45 => (SparkleDensity?.Count ?? 0) > 7 ? SparkleDensity[7] : null;

        /// <summary>
        /// Red, green and blue come from indices 0, 1 and 2 of SurfaceRgbMean, each null when the
        /// list is null or too short to reach its index; e.g. a two-entry list gives red and green
        /// but a null blue. Export columns run from 100 to 102.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Surface Red")]
        [CsvHelper.Configuration.Attributes.Index(100, -1)]
        [CsvHelper.Configuration.Attributes.Format("0")]
        [DbParentLink(nameof(SurfaceRgbMean), 0)]
        public double? SurfaceRgbMeanRed => (SurfaceRgbMean?.Count ?? 0) > 0 ? SurfaceRgbMean[0] : null;

        /// <summary>
        /// Needs at least two entries to read index 1.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Surface Green")]
        [CsvHelper.Configuration.Attributes.Index(101, -1)]
        [CsvHelper.Configuration.Attributes.Format("0")]
        [DbParentLink(nameof(SurfaceRgbMean), 1)]
        public double? SurfaceRgbMeanGreen => (SurfaceRgbMean?.Count ?? 0) > 1 ? SurfaceRgbMean[1] : null;

        /// <summary>
        /// Needs at least three entries to read index 2.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Surface Blue")]
        [CsvHelper.Configuration.Attributes.Index(102, -1)]
        [CsvHelper.Configuration.Attributes.Format("0")]
        [DbParentLink(nameof(SurfaceRgbMean), 2)]
        public double? SurfaceRgbMeanBlue => (SurfaceRgbMean?.Count ?? 0) > 2 ? SurfaceRgbMean[2] : null;

        /// <summary>
        /// Reads index 0 of SparkleRgb45 under the same null-or-short-list guard; it exports at
        /// column 110, and the "0" format rounds it to a whole number.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Sparkle 45° Red")]
        [CsvHelper.Configuration.Attributes.Index(110, -1)]
        [CsvHelper.Configuration.Attributes.Format("0")]
        [DbParentLink(nameof(SparkleRgb45), 0)]
        public double? SparkleRgb45Red => (SparkleRgb45?.Count ?? 0) > 0 ? SparkleRgb45[0] : null;
    }
}
