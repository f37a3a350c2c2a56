/*
 * Holds one sample's inspection result as an observable object whose generated properties carry
 * CSV and JSON serializer attributes. Each instance starts with a fresh hyphen-free GUID as
 * SourceId (32 hex digits) and a creation timestamp; every other value stays null or default until
 * something sets it. Two static methods build lazily filled, type-wide caches: one maps dotted
 * property paths of TamsCompositeResultDto to their DbInfo attributes by walking containers
 * recursively, and the other maps this class's own property names to DbParentLinkAttribute. Image,
 * plot and UI-state members are kept off CSV output, and the images are kept off JSON too, so only
 * the measurement and metadata values travel through those formats.
 */
using Jalsavo.Sdk.Devices.Tams.Models;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Business.Attributes;
using AppearanceElementsApp.Business.Models;
using AppearanceElementsApp.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using CsvHelper.Configuration.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using DbInfo = Jalsavo.Sdk.Devices.Business.Attributes.DbInfo;
using DbContainerAttribute = Jalsavo.Sdk.Devices.Business.Attributes.DbContainerAttribute;
using ImageSource = System.Windows.Media.ImageSource;

namespace AppearanceElementsApp.Models.Tams
{
    /// <summary>
    /// TAMS (Ov Scan) inspection result stored per Sample.
    /// </summary>
    public partial class TamsCompositeResult : ObservableObject, ICompositeResult
    {
        /// <summary>
        /// The generated ErrorData property is written to JSON under the name "errors" and left out
        /// of CSV. NotifyPropertyChangedFor raises PropertyChanged for HasError only when the list
        /// reference is replaced through the property setter; adding to or clearing the existing
        /// list raises nothing, so bindings on HasError stay stale until a new list is assigned.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasError))]
        [property: CsvHelper.Configuration.Attributes.Ignore, JsonProperty("errors")]
        private List<ErrorData> _errorData = new List<ErrorData>();

        /// <summary>
        /// Evaluates to false both for an empty list and for a null one, because the
        /// null-conditional yields a null int? and null &gt; 0 is false. As a public read-only
        /// property with no ignore attributes, Newtonsoft writes it into JSON by default, and
        /// anything that reads that JSON back has nothing to set.
        /// </summary>
        public bool HasError => this.ErrorData?.Count > 0;

        /// <summary>
        /// Newtonsoft also runs this parameterless constructor during deserialization before it
        /// applies the JSON values. DateCreated and SourceId therefore keep the fresh values from
        /// construction unless the JSON supplies its own, and PersistenceStatus stays Volatile when
        /// the JSON leaves it out.
        /// </summary>
        public TamsCompositeResult()
        {
            // Takes the local wall-clock time. DateTimeOffset.DateTime drops the offset and
            // returns a DateTime of Kind Unspecified, so the stored value does not say which time
            // zone it came from. Assigning through the generated property rather than the field
            // raises PropertyChanged for DateCreated.
            DateCreated = DateTimeOffset.Now.DateTime;
        }

        /// <summary>
        /// DB metadata for the TamsCompositeResultDto properties.
        /// Cached — computed once per type.
        /// </summary>
        private static readonly Dictionary<string, DbInfo> _dbInfoCache =
            new Dictionary<string, DbInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the shared cache that maps each DbInfo-tagged property path of
        /// TamsCompositeResultDto to its attribute, and fills it on the first call. Callers get the
        /// live static dictionary rather than a copy, so anything they add or remove changes what
        /// later callers see.
        /// </summary>
        public static Dictionary<string, DbInfo> GetDbInfos()
        {
            // A non-empty cache counts as filled. If the DTO has no DbInfo properties at all, the
            // cache stays empty and every call runs the reflection scan again.
            if (_dbInfoCache.Count > 0)
            {
                return _dbInfoCache;
            }

            // The metadata comes from the DTO type, not from this class, so a DbInfo attribute
            // placed on a property here does not appear in the result.
            var type = typeof(TamsCompositeResultDto);
            foreach (var property in type.GetProperties())
            {
                // Each top-level property starts with an empty parent path, so its key is its bare
                // name, and GetDbItems writes straight into _dbInfoCache.
                GetDbItems(property, Array.Empty<string>());
            }
            return _dbInfoCache;
        }

        /// <summary>
        /// Recursive helper. A property that carries DbInfo becomes a leaf keyed by its dotted
        /// path. Otherwise, when it carries DbContainerAttribute, the method descends into that
        /// property's type. Properties with neither attribute are skipped, along with everything
        /// beneath them. DbInfo is checked first, so a property that has both attributes becomes a
        /// leaf and its members are never visited.
        /// </summary>
        private static void GetDbItems(PropertyInfo property, string[] parents)
        {
            var dbInfo = property.GetCustomAttribute<DbInfo>();

            if (dbInfo != null)
            {
                // Builds the key from the path of container names. For parents ["Optics",
                // "Camera"] and a property named Gain, the key is "Optics.Camera.Gain"; with no
                // parents it is just "Gain".
                string propertyName = (parents.Length > 0 ? string.Join(".", parents) + "." : "") + property.Name;
                // Indexer assignment lets a later path overwrite an earlier one. Because the
                // dictionary uses OrdinalIgnoreCase, two paths that differ only by case also
                // collide and keep only the last attribute.
                _dbInfoCache[propertyName] = dbInfo;
            }
            else
            {
                // Reached only when the property has no DbInfo. DbContainerAttribute marks a
                // property whose type holds further DB-mapped properties.
                var dbContainer = property.GetCustomAttribute<DbContainerAttribute>();
                if (dbContainer != null)
                {
                    // GetProperties without binding flags returns only the container type's public
                    // properties, so non-public members of a container are never mapped.
                    foreach (var subProperty in property.PropertyType.GetProperties())
                    {
                        // Append followed by ToArray builds a new array for each descent, so
                        // siblings at the same level keep their own parent path. Under container
                        // "Optics", a child "Lens" gets ["Optics", "Lens"] and a sibling "Camera"
                        // gets ["Optics", "Camera"], never both.
                        GetDbItems(subProperty, parents.Append(property.Name).ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Keyed by this class's property names with the default, case-sensitive comparer, unlike
        /// _dbInfoCache, so lookups here must match the exact casing of the generated property.
        /// </summary>
        private static readonly Dictionary<string, DbParentLinkAttribute> _dbParentInfoCache
                    = new Dictionary<string, DbParentLinkAttribute>();

        /// <summary>
        /// Returns the shared cache of DbParentLinkAttribute by property name of this class, filled
        /// on first use. As with GetDbInfos, callers receive the live static dictionary rather than
        /// a copy.
        /// </summary>
        public static Dictionary<string, DbParentLinkAttribute> GetDbParentLinks()
        {
            // An empty result is not remembered as filled: when no property carries the attribute,
            // every call scans again.
            if (_dbParentInfoCache.Count > 0) return _dbParentInfoCache;

            // DbParentLinkAttribute is declared on TamsCompositeResult itself,
            // not on the DTO, so we scan this type's own properties.
            var type = typeof(TamsCompositeResult);
            // Only public properties are scanned. For an ObservableProperty field, the attribute
            // must target the generated property (through the property: prefix), because an
            // attribute left on the private field is invisible to this loop.
            foreach (var property in type.GetProperties())
            {
                var attr = property.GetCustomAttribute<DbParentLinkAttribute>();
                if (attr == null) continue;
                // The key is the generated property name, so renaming a backing field, for example
                // _batch to _lot, changes the key from Batch to Lot for any caller that looks it
                // up.
                _dbParentInfoCache[property.Name] = attr;
            }

            return _dbParentInfoCache;
        }

        /// <summary>
        /// Datasource id from when a sample is sourced
        /// </summary>
        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("SourceId"), CsvHelper.Configuration.Attributes.Index(0)]
        private string _sourceId = Guid.NewGuid().ToString().Replace("-", "");

        /// <summary>
        /// UI selection state. It is left out of CSV, but it has no JsonIgnore, so Newtonsoft
        /// writes it into JSON by default, as it does IsDetailsOpen, FilesLoaded, PersistenceStatus
        /// and MeasurementIndex.
        /// </summary>
        [property: CsvHelper.Configuration.Attributes.Ignore]
        [ObservableProperty]
        private bool _isSelected;

        /// <summary>
        /// Each new instance starts as Volatile. Deserialized JSON overwrites this value only when
        /// the JSON contains a PersistenceStatus member.
        /// </summary>
        [property: CsvHelper.Configuration.Attributes.Ignore]
        [ObservableProperty]
        private DataPersistenceStatus _persistenceStatus = DataPersistenceStatus.Volatile;

        // ------------------------------------------------------------------------
        [ ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("Sample"), CsvHelper.Configuration.Attributes.Index(1)]
        private string? _sample;

        /// <summary>
        /// CsvHelper orders columns by Index, so SourceId (0), Sample (1) and Batch (2) lead each
        /// row whatever the declaration order in the class.
        /// </summary>
        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("Batch"), CsvHelper.Configuration.Attributes.Index(2)]
        private string? _batch;

        /// <summary>
        /// View state for a details panel, kept out of CSV and starting closed.
        /// </summary>
        [property: CsvHelper.Configuration.Attributes.Ignore]
        [ObservableProperty]
        private bool _isDetailsOpen = false;

        /// <summary>
        /// Starts false, and nothing in this class changes it.
        /// </summary>
        [property: CsvHelper.Configuration.Attributes.Ignore]
        [ObservableProperty]
        private bool _filesLoaded = false;

        // ------------------------------------------------------------------------
        //  Metadata

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("ResultType"), CsvHelper.Configuration.Attributes.Index(9)]
        private string? _resultType;

        /// <summary>
        /// Declared after ResultType but placed at CSV index 3, before ResultType at 9. Moving a
        /// declaration does not move its column; only the Index value does.
        /// </summary>
        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("ModuleId"), CsvHelper.Configuration.Attributes.Index(3)]
        private string? _moduleId;

        /// <summary>
        /// The generated property is UserComments, while the CSV header is "Comments". JSON has no
        /// override here, so JSON uses the property name "UserComments".
        /// </summary>
        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("Comments"), CsvHelper.Configuration.Attributes.Index(5)]
        private string? _userComments;

        /// <summary>
        /// The CSV header "SN" differs from the property name InstrumentSn, and the JSON name is
        /// the property name.
        /// </summary>
        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("SN"), CsvHelper.Configuration.Attributes.Index(7)]
        private string? _instrumentSn;

        // ------------------------------------------------------------------------
        //  Dates

        [property: CsvHelper.Configuration.Attributes.Ignore]
        [ObservableProperty]
        private int _measurementIndex;

        /// <summary>
        /// Set by the constructor. Written as the CSV "Date" column at index 8, it carries no zone
        /// information because its Kind is Unspecified.
        /// </summary>
        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("Date"), CsvHelper.Configuration.Attributes.Index(8)]
        private DateTime _dateCreated;

        // ------------------------------------------------------------------------
        //  Surface image

        [property: Newtonsoft.Json.JsonIgnore, CsvHelper.Configuration.Attributes.Ignore]
        [ObservableProperty]
        private ImageSource? _surfaceImage;

        // ------------------------------------------------------------------------
        // Field names

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("ProjectSerial"), CsvHelper.Configuration.Attributes.Index(11)]
        private string? _projectSerial;

        /// <summary>
        /// The toolkit strips the underscore from _uCID and uppercases the first letter, which
        /// gives the property UCID, matching its CSV header.
        /// </summary>
        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("UCID"), CsvHelper.Configuration.Attributes.Index(12)]
        private string? _uCID;

        /// <summary>
        /// The fifteen title/item pairs sit in adjacent CSV columns: pair n has its title at 11 +
        /// 2n and its item at 12 + 2n. For pair 4 that is 11 + 8 = 19 for FieldTitle4 and 20 for
        /// FieldItem4, as declared below.
        /// </summary>
        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle1"), CsvHelper.Configuration.Attributes.Index(13)]
        private string? _fieldTitle1;

        /// <summary>
        /// Each item is plain text like its title, so nothing here ties an item to its title except
        /// the shared number and adjacent columns.
        /// </summary>
        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem1"), CsvHelper.Configuration.Attributes.Index(14)]
        private string? _fieldItem1;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle2"), CsvHelper.Configuration.Attributes.Index(15)]
        private string? _fieldTitle2;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem2"), CsvHelper.Configuration.Attributes.Index(16)]
        private string? _fieldItem2;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle3"), CsvHelper.Configuration.Attributes.Index(17)]
        private string? _fieldTitle3;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem3"), CsvHelper.Configuration.Attributes.Index(18)]
        private string? _fieldItem3;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle4"), CsvHelper.Configuration.Attributes.Index(19)]
        private string? _fieldTitle4;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem4"), CsvHelper.Configuration.Attributes.Index(20)]
        private string? _fieldItem4;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle5"), CsvHelper.Configuration.Attributes.Index(21)]
        private string? _fieldTitle5;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem5"), CsvHelper.Configuration.Attributes.Index(22)]
        private string? _fieldItem5;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle6"), CsvHelper.Configuration.Attributes.Index(23)]
        private string? _fieldTitle6;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem6"), CsvHelper.Configuration.Attributes.Index(24)]
        private string? _fieldItem6;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle7"), CsvHelper.Configuration.Attributes.Index(25)]
        private string? _fieldTitle7;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem7"), CsvHelper.Configuration.Attributes.Index(26)]
        private string? _fieldItem7;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle8"), CsvHelper.Configuration.Attributes.Index(27)]
        private string? _fieldTitle8;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem8"), CsvHelper.Configuration.Attributes.Index(28)]
        private string? _fieldItem8;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle9"), CsvHelper.Configuration.Attributes.Index(29)]
        private string? _fieldTitle9;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem9"), CsvHelper.Configuration.Attributes.Index(30)]
        private string? _fieldItem9;

        /// <summary>
        /// Pair 10 follows the same rule: 11 + 20 = 31 for the title and 32 for the item.
        /// </summary>
        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle10"), CsvHelper.Configuration.Attributes.Index(31)]
        private string? _fieldTitle10;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem10"), CsvHelper.Configuration.Attributes.Index(32)]
        private string? _fieldItem10;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle11"), CsvHelper.Configuration.Attributes.Index(33)]
        private string? _fieldTitle11;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem11"), CsvHelper.Configuration.Attributes.Index(34)]
        private string? _fieldItem11;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle12"), CsvHelper.Configuration.Attributes.Index(35)]
        private string? _fieldTitle12;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem12"), CsvHelper.Configuration.Attributes.Index(36)]
        private string? _fieldItem12;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle13"), CsvHelper.Configuration.Attributes.Index(37)]
        private string? _fieldTitle13;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem13"), CsvHelper.Configuration.Attributes.Index(38)]
        private string? _fieldItem13;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle14"), CsvHelper.Configuration.Attributes.Index(39)]
        private string? _fieldTitle14;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem14"), CsvHelper.Configuration.Attributes.Index(40)]
        private string? _fieldItem14;

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldTitle15"), CsvHelper.Configuration.Attributes.Index(41)]
        private string? _fieldTitle15;

        /// <summary>
        /// FieldItem15 ends the field block at index 42; the GoI metrics continue at 43.
        /// </summary>
        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Name("FieldItem15"), CsvHelper.Configuration.Attributes.Index(42)]
        private string? _fieldItem15;

        // ------------------------------------------------------------------------
        //  GoI Analysis — curve

        [ObservableProperty]
        [property: JsonProperty("c-1"), CsvHelper.Configuration.Attributes.Name("C-1"), CsvHelper.Configuration.Attributes.Index(129)]
        private float? _c1;

        /// <summary>
        /// The C-1 values are declared near the top of the analysis section but sit at CSV indexes
        /// 129–131, the last columns of a row after Tension and PCI. Their JSON names use a hyphen,
        /// "c-1x", which differs from the generated C1x property name.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("c-1x"), CsvHelper.Configuration.Attributes.Name("C-1X"), CsvHelper.Configuration.Attributes.Index(130)]
        private float? _c1x;

        [ObservableProperty]
        [property: JsonProperty("c-1y"), CsvHelper.Configuration.Attributes.Name("C-1Y"), CsvHelper.Configuration.Attributes.Index(131)]
        private float? _c1y;

        /// <summary>
        /// The curve images are WPF ImageSource objects and are excluded from both JSON and CSV, so
        /// they exist only in memory and must be rebuilt after loading a result.
        /// </summary>
        [ObservableProperty]
        [property: Newtonsoft.Json.JsonIgnore, CsvHelper.Configuration.Attributes.Ignore]
        private ImageSource? _curveXImage;

        [ObservableProperty]
        [property: Newtonsoft.Json.JsonIgnore, CsvHelper.Configuration.Attributes.Ignore]
        private ImageSource? _curveYImage;

        // ------------------------------------------------------------------------
        //  GoI Analysis — metrics

        [ObservableProperty]
        [property: JsonProperty("contrast"), CsvHelper.Configuration.Attributes.Name("Contrast"), CsvHelper.Configuration.Attributes.Index(43)]
        private float? _contrast;

        /// <summary>
        /// Every metric here has an explicit lowercase JSON name, so renaming the C# field changes
        /// the property name but not the JSON key, and existing JSON files still bind.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("sharpness"), CsvHelper.Configuration.Attributes.Name("Sharpness"), CsvHelper.Configuration.Attributes.Index(44)]
        private float? _sharpness;

        [ObservableProperty]
        [property: JsonProperty("sharpnessq"), CsvHelper.Configuration.Attributes.Name("SharpnessQ"), CsvHelper.Configuration.Attributes.Index(45)]
        private float? _sharpnessQ;

        [ObservableProperty]
        [property: JsonProperty("waviness"), CsvHelper.Configuration.Attributes.Name("Waviness"), CsvHelper.Configuration.Attributes.Index(46)]
        private float? _waviness;

        [ObservableProperty]
        [property: JsonProperty("dimension"), CsvHelper.Configuration.Attributes.Name("Dimension"), CsvHelper.Configuration.Attributes.Index(47)]
        private float? _dimension;

        [ObservableProperty]
        [property: JsonProperty("quality"), CsvHelper.Configuration.Attributes.Name("Quality"), CsvHelper.Configuration.Attributes.Index(48)]
        private float? _quality;

        [ObservableProperty]
        [property: JsonProperty("harmony"), CsvHelper.Configuration.Attributes.Name("Harmony"), CsvHelper.Configuration.Attributes.Index(49)]
        private float? _harmony;

        /// <summary>
        /// Each SD_ value sits at its base metric's index plus seven, for example Contrast at 43
        /// and SD_Contrast at 50. The field _sD_Contrast generates the property SD_Contrast.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("sd_contrast"), CsvHelper.Configuration.Attributes.Name("SD_Contrast"), CsvHelper.Configuration.Attributes.Index(50)]
        private float? _sD_Contrast;

        [ObservableProperty]
        [property: JsonProperty("sd_sharpness"), CsvHelper.Configuration.Attributes.Name("SD_Sharpness"), CsvHelper.Configuration.Attributes.Index(51)]
        private float? _sD_Sharpness;

        [ObservableProperty]
        [property: JsonProperty("sd_sharpnessq"), CsvHelper.Configuration.Attributes.Name("SD_SharpnessQ"), CsvHelper.Configuration.Attributes.Index(52)]
        private float? _sD_SharpnessQ;

        [ObservableProperty]
        [property: JsonProperty("sd_waviness"), CsvHelper.Configuration.Attributes.Name("SD_Waviness"), CsvHelper.Configuration.Attributes.Index(53)]
        private float? _sD_Waviness;

        [ObservableProperty]
        [property: JsonProperty("sd_dimension"), CsvHelper.Configuration.Attributes.Name("SD_Dimension"), CsvHelper.Configuration.Attributes.Index(54)]
        private float? _sD_Dimension;

        /// <summary>
        /// This is the one whole-number value in the metrics group, declared as int? where its
        /// neighbours are float?.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("h_val_ok_delta_s_detected"), CsvHelper.Configuration.Attributes.Name("H_Val_OK_Delta_S_Detected"), CsvHelper.Configuration.Attributes.Index(55)]
        private int? _h_Val_OK_Delta_S_Detected;

        // ------------------------------------------------------------------------
        //  GoI Analysis — reference values

        [ObservableProperty]
        [property: JsonProperty("c_ref"), CsvHelper.Configuration.Attributes.Name("C_Ref"), CsvHelper.Configuration.Attributes.Index(56)]
        private float? _c_Ref;

        /// <summary>
        /// The five reference values take CSV indexes 56–60, one for each of C_Ref, S_Ref, SQ_Ref,
        /// W_Ref and D_Ref in declared order.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("s_ref"), CsvHelper.Configuration.Attributes.Name("S_Ref"), CsvHelper.Configuration.Attributes.Index(57)]
        private float? _s_Ref;

        [ObservableProperty]
        [property: JsonProperty("sq_ref"), CsvHelper.Configuration.Attributes.Name("SQ_Ref"), CsvHelper.Configuration.Attributes.Index(58)]
        private float? _sQ_Ref;

        [ObservableProperty]
        [property: JsonProperty("w_ref"), CsvHelper.Configuration.Attributes.Name("W_Ref"), CsvHelper.Configuration.Attributes.Index(59)]
        private float? _w_Ref;

        [ObservableProperty]
        [property: JsonProperty("d_ref"), CsvHelper.Configuration.Attributes.Name("D_Ref"), CsvHelper.Configuration.Attributes.Index(60)]
        private float? _d_Ref;

        // ------------------------------------------------------------------------
        //  GoI Analysis — profile metrics

        [ObservableProperty]
        [property: JsonProperty("htq"), CsvHelper.Configuration.Attributes.Name("HTQ"), CsvHelper.Configuration.Attributes.Index(61)]
        private float? _hTQ;

        /// <summary>
        /// The profile metrics continue the column sequence from 61 (HTQ) to 72 (ShortWave) without
        /// gaps.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("vtq"), CsvHelper.Configuration.Attributes.Name("VTQ"), CsvHelper.Configuration.Attributes.Index(62)]
        private float? _vTQ;

        [ObservableProperty]
        [property: JsonProperty("hw"), CsvHelper.Configuration.Attributes.Name("HW"), CsvHelper.Configuration.Attributes.Index(63)]
        private float? _hW;

        [ObservableProperty]
        [property: JsonProperty("vw"), CsvHelper.Configuration.Attributes.Name("VW"), CsvHelper.Configuration.Attributes.Index(64)]
        private float? _vW;

        /// <summary>
        /// OTF is a list of floats rather than a single nullable value; Newtonsoft writes it as a
        /// JSON array, or as null when unset.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("otf"), CsvHelper.Configuration.Attributes.Name("OTF"), CsvHelper.Configuration.Attributes.Index(65)]
        private List<float>? _oTF;

        [ObservableProperty]
        [property: JsonProperty("hli"), CsvHelper.Configuration.Attributes.Name("HLI"), CsvHelper.Configuration.Attributes.Index(66)]
        private float? _hLI;

        [ObservableProperty]
        [property: JsonProperty("vli"), CsvHelper.Configuration.Attributes.Name("VLI"), CsvHelper.Configuration.Attributes.Index(67)]
        private float? _vLI;

        [ObservableProperty]
        [property: JsonProperty("std_dev_hw"), CsvHelper.Configuration.Attributes.Name("Std_Dev_HW"), CsvHelper.Configuration.Attributes.Index(68)]
        private float? _std_Dev_HW;

        [ObservableProperty]
        [property: JsonProperty("std_dev_vw"), CsvHelper.Configuration.Attributes.Name("Std_Dev_VW"), CsvHelper.Configuration.Attributes.Index(69)]
        private float? _std_Dev_VW;

        [ObservableProperty]
        [property: JsonProperty("waviness_raw"), CsvHelper.Configuration.Attributes.Name("Waviness_Raw"), CsvHelper.Configuration.Attributes.Index(70)]
        private float? _waviness_Raw;

        /// <summary>
        /// LongWave and ShortWave take indexes 71 and 72 and close the profile group.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("longwave"), CsvHelper.Configuration.Attributes.Name("LongWave"), CsvHelper.Configuration.Attributes.Index(71)]
        private float? _longWave;

        [ObservableProperty]
        [property: JsonProperty("shortwave"), CsvHelper.Configuration.Attributes.Name("ShortWave"), CsvHelper.Configuration.Attributes.Index(72)]
        private float? _shortWave;

        // ------------------------------------------------------------------------
        //  GoI Analysis — gloss / DOI

        [ObservableProperty]
        [property: JsonProperty("gloss"), CsvHelper.Configuration.Attributes.Name("Gloss"), CsvHelper.Configuration.Attributes.Index(73)]
        private float? _gloss;

        /// <summary>
        /// The field _sd_Gloss generates Sd_Gloss with a lowercase d, unlike SD_Contrast, although
        /// its explicit CSV and JSON names read SD_Gloss and sd_gloss. Code must refer to the
        /// property as Sd_Gloss.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("sd_gloss"), CsvHelper.Configuration.Attributes.Name("SD_Gloss"), CsvHelper.Configuration.Attributes.Index(74)]
        private float? _sd_Gloss;

        [ObservableProperty]
        [property: JsonProperty("doi"), CsvHelper.Configuration.Attributes.Name("DOI"), CsvHelper.Configuration.Attributes.Index(75)]
        private float? _dOI;

        [ObservableProperty]
        [property: JsonProperty("sd_doi"), CsvHelper.Configuration.Attributes.Name("SD_DOI"), CsvHelper.Configuration.Attributes.Index(76)]
        private float? _sd_DOI;

        /// <summary>
        /// Tension (127) and PCI (128) are declared in the gloss group, but their indexes place
        /// them after the roughness block, just before the C-1 columns.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("tension"), CsvHelper.Configuration.Attributes.Name("Tension"), CsvHelper.Configuration.Attributes.Index(127)]
        private float? _tension;

        [ObservableProperty]
        [property: JsonProperty("pci"), CsvHelper.Configuration.Attributes.Name("PCI"), CsvHelper.Configuration.Attributes.Index(128)]
        private float? _pCI;

        // ------------------------------------------------------------------------
        //  GoI Analysis — roughness / orange peel

        [ObservableProperty]
        [property: JsonProperty("opticalra"), CsvHelper.Configuration.Attributes.Name("OpticalRa"), CsvHelper.Configuration.Attributes.Index(77)]
        private float? _opticalRa;

        /// <summary>
        /// OpticalRa (77) and OpticalRq (78) come right before the roughness region, which starts
        /// at 79.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("opticalrq"), CsvHelper.Configuration.Attributes.Name("OpticalRq"), CsvHelper.Configuration.Attributes.Index(78)]
        private float? _opticalRq;

        #region 4X4 MM
        // Raw props
        // Ra 0.8mm cutoff
        [ObservableProperty]
        [property: JsonProperty("sa_0p8"), CsvHelper.Configuration.Attributes.Name("Sa_0p8"), CsvHelper.Configuration.Attributes.Index(79)]
        private float? _sa_0p8;

        /// <summary>
        /// In this region each cutoff group holds Sa, RaX, RaY and RSM at four consecutive indexes,
        /// and group k (counting from 0) starts at 79 + 4k. Group C is k = 5, giving 99–102 as
        /// declared below.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("rax_0p8"), CsvHelper.Configuration.Attributes.Name("RaX_0p8"), CsvHelper.Configuration.Attributes.Index(80)]
        private float? _raX_0p8;

        [ObservableProperty]
        [property: JsonProperty("ray_0p8"), CsvHelper.Configuration.Attributes.Name("RaY_0p8"), CsvHelper.Configuration.Attributes.Index(81)]
        private float? _raY_0p8;

        [ObservableProperty]
        [property: JsonProperty("rsm_0p8"), CsvHelper.Configuration.Attributes.Name("RSM_0p8"), CsvHelper.Configuration.Attributes.Index(82)]
        private float? _rSM_0p8;

        // Ra 1 to 5 microns cutoff
        [ObservableProperty]
        [property: JsonProperty("sa_1to5"), CsvHelper.Configuration.Attributes.Name("Sa_1to5"), CsvHelper.Configuration.Attributes.Index(83)]
        private float? _sa_1to5;

        /// <summary>
        /// The 1to5 group is k = 1, so its four values occupy 83–86.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("rax_1to5"), CsvHelper.Configuration.Attributes.Name("RaX_1to5"), CsvHelper.Configuration.Attributes.Index(84)]
        private float? _raX_1to5;

        [ObservableProperty]
        [property: JsonProperty("ray_1to5"), CsvHelper.Configuration.Attributes.Name("RaY_1to5"), CsvHelper.Configuration.Attributes.Index(85)]
        private float? _raY_1to5;

        [ObservableProperty]
        [property: JsonProperty("rsm_1to5"), CsvHelper.Configuration.Attributes.Name("RSM_1to5"), CsvHelper.Configuration.Attributes.Index(86)]
        private float? _rSM_1to5;

        // Ra 1 to 10 microns cutoff
        [ObservableProperty]
        [property: JsonProperty("sa_1to10"), CsvHelper.Configuration.Attributes.Name("Sa_1to10"), CsvHelper.Configuration.Attributes.Index(87)]
        private float? _sa_1to10;

        [ObservableProperty]
        [property: JsonProperty("rax_1to10"), CsvHelper.Configuration.Attributes.Name("RaX_1to10"), CsvHelper.Configuration.Attributes.Index(88)]
        private float? _raX_1to10;

        [ObservableProperty]
        [property: JsonProperty("ray_1to10"), CsvHelper.Configuration.Attributes.Name("RaY_1to10"), CsvHelper.Configuration.Attributes.Index(89)]
        private float? _raY_1to10;

        [ObservableProperty]
        [property: JsonProperty("rsm_1to10"), CsvHelper.Configuration.Attributes.Name("RSM_1to10"), CsvHelper.Configuration.Attributes.Index(90)]
        private float? _rSM_1to10;

        // Ra 3 micron cutoff (A)
        [ObservableProperty]
        [property: JsonProperty("sa_a"), CsvHelper.Configuration.Attributes.Name("Sa_A"), CsvHelper.Configuration.Attributes.Index(91)]
        private float? _sa_A;

        /// <summary>
        /// Group A is k = 3: 79 + 12 = 91, so it spans 91–94.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("rax_a"), CsvHelper.Configuration.Attributes.Name("RaX_A"), CsvHelper.Configuration.Attributes.Index(92)]
        private float? _raX_A;

        [ObservableProperty]
        [property: JsonProperty("ray_a"), CsvHelper.Configuration.Attributes.Name("RaY_A"), CsvHelper.Configuration.Attributes.Index(93)]
        private float? _raY_A;

        [ObservableProperty]
        [property: JsonProperty("rsm_a"), CsvHelper.Configuration.Attributes.Name("RSM_A"), CsvHelper.Configuration.Attributes.Index(94)]
        private float? _rSM_A;

        // Ra 0.2 millimetre cutoff (B)
        [ObservableProperty]
        [property: JsonProperty("sa_b"), CsvHelper.Configuration.Attributes.Name("Sa_B"), CsvHelper.Configuration.Attributes.Index(95)]
        private float? _sa_B;

        [ObservableProperty]
        [property: JsonProperty("rax_b"), CsvHelper.Configuration.Attributes.Name("RaX_B"), CsvHelper.Configuration.Attributes.Index(96)]
        private float? _raX_B;

        [ObservableProperty]
        [property: JsonProperty("ray_b"), CsvHelper.Configuration.Attributes.Name("RaY_B"), CsvHelper.Configuration.Attributes.Index(97)]
        private float? _raY_B;

        [ObservableProperty]
        [property: JsonProperty("rsm_b"), CsvHelper.Configuration.Attributes.Name("RSM_B"), CsvHelper.Configuration.Attributes.Index(98)]
        private float? _rSM_B;

        // Ra 0.8 millimetre cutoff (C)
        [ObservableProperty]
        [property: JsonProperty("sa_c"), CsvHelper.Configuration.Attributes.Name("Sa_C"), CsvHelper.Configuration.Attributes.Index(99)]
        private float? _sa_C;

        /// <summary>
        /// Group C spans 99–102, per 79 + 4 × 5.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("rax_c"), CsvHelper.Configuration.Attributes.Name("RaX_C"), CsvHelper.Configuration.Attributes.Index(100)]
        private float? _raX_C;

        [ObservableProperty]
        [property: JsonProperty("ray_c"), CsvHelper.Configuration.Attributes.Name("RaY_C"), CsvHelper.Configuration.Attributes.Index(101)]
        private float? _raY_C;

        [ObservableProperty]
        [property: JsonProperty("rsm_c"), CsvHelper.Configuration.Attributes.Name("RSM_C"), CsvHelper.Configuration.Attributes.Index(102)]
        private float? _rSM_C;

        // Ra 5 millimetre cutoff (D)
        [ObservableProperty]
        [property: JsonProperty("sa_d"), CsvHelper.Configuration.Attributes.Name("Sa_D"), CsvHelper.Configuration.Attributes.Index(103)]
        private float? _sa_D;

        [ObservableProperty]
        [property: JsonProperty("rax_d"), CsvHelper.Configuration.Attributes.Name("RaX_D"), CsvHelper.Configuration.Attributes.Index(104)]
        private float? _raX_D;

        [ObservableProperty]
        [property: JsonProperty("ray_d"), CsvHelper.Configuration.Attributes.Name("RaY_D"), CsvHelper.Configuration.Attributes.Index(105)]
        private float? _raY_D;

        [ObservableProperty]
        [property: JsonProperty("rsm_d"), CsvHelper.Configuration.Attributes.Name("RSM_D"), CsvHelper.Configuration.Attributes.Index(106)]
        private float? _rSM_D;

        // Ra no cutoff (no filtering) (E)
        [ObservableProperty]
        [property: JsonProperty("sa_e"), CsvHelper.Configuration.Attributes.Name("Sa_E"), CsvHelper.Configuration.Attributes.Index(107)]
        private float? _sa_E;

        /// <summary>
        /// Group E is k = 7, at 107–110.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("rax_e"), CsvHelper.Configuration.Attributes.Name("RaX_E"), CsvHelper.Configuration.Attributes.Index(108)]
        private float? _raX_E;

        [ObservableProperty]
        [property: JsonProperty("ray_e"), CsvHelper.Configuration.Attributes.Name("RaY_E"), CsvHelper.Configuration.Attributes.Index(109)]
        private float? _raY_E;

        [ObservableProperty]
        [property: JsonProperty("rsm_e"), CsvHelper.Configuration.Attributes.Name("RSM_E"), CsvHelper.Configuration.Attributes.Index(110)]
        private float? _rSM_E;

        // Waviness long wave cutoff
        [ObservableProperty]
        [property: JsonProperty("sa_lw"), CsvHelper.Configuration.Attributes.Name("Sa_Lw"), CsvHelper.Configuration.Attributes.Index(111)]
        private float? _sa_Lw;

        [ObservableProperty]
        [property: JsonProperty("rax_lw"), CsvHelper.Configuration.Attributes.Name("RaX_Lw"), CsvHelper.Configuration.Attributes.Index(112)]
        private float? _raX_Lw;

        [ObservableProperty]
        [property: JsonProperty("ray_lw"), CsvHelper.Configuration.Attributes.Name("RaY_Lw"), CsvHelper.Configuration.Attributes.Index(113)]
        private float? _raY_Lw;

        [ObservableProperty]
        [property: JsonProperty("rsm_lw"), CsvHelper.Configuration.Attributes.Name("RSM_Lw"), CsvHelper.Configuration.Attributes.Index(114)]
        private float? _rSM_Lw;

        // Waviness short wave cutoff
        [ObservableProperty]
        [property: JsonProperty("sa_sw"), CsvHelper.Configuration.Attributes.Name("Sa_Sw"), CsvHelper.Configuration.Attributes.Index(115)]
        private float? _sa_Sw;

        /// <summary>
        /// The short-wave group is k = 9: 79 + 36 = 115, so it spans 115–118.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("rax_sw"), CsvHelper.Configuration.Attributes.Name("RaX_Sw"), CsvHelper.Configuration.Attributes.Index(116)]
        private float? _raX_Sw;

        [ObservableProperty]
        [property: JsonProperty("ray_sw"), CsvHelper.Configuration.Attributes.Name("RaY_Sw"), CsvHelper.Configuration.Attributes.Index(117)]
        private float? _raY_Sw;

        [ObservableProperty]
        [property: JsonProperty("rsm_sw"), CsvHelper.Configuration.Attributes.Name("RSM_Sw"), CsvHelper.Configuration.Attributes.Index(118)]
        private float? _rSM_Sw;

        // Ra at location 1
        [ObservableProperty]
        [property: JsonProperty("sa_1"), CsvHelper.Configuration.Attributes.Name("Sa_1"), CsvHelper.Configuration.Attributes.Index(119)]
        private float? _sa_1;

        [ObservableProperty]
        [property: JsonProperty("rax_1"), CsvHelper.Configuration.Attributes.Name("RaX_1"), CsvHelper.Configuration.Attributes.Index(120)]
        private float? _raX_1;

        [ObservableProperty]
        [property: JsonProperty("ray_1"), CsvHelper.Configuration.Attributes.Name("RaY_1"), CsvHelper.Configuration.Attributes.Index(121)]
        private float? _raY_1;

        [ObservableProperty]
        [property: JsonProperty("rsm_1"), CsvHelper.Configuration.Attributes.Name("RSM_1"), CsvHelper.Configuration.Attributes.Index(122)]
        private float? _rSM_1;

        // Ra at location 2
        [ObservableProperty]
        [property: JsonProperty("sa_2"), CsvHelper.Configuration.Attributes.Name("Sa_2"), CsvHelper.Configuration.Attributes.Index(123)]
        private float? _sa_2;

        /// <summary>
        /// The location-2 group is the last, k = 11, spanning 123–126.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("rax_2"), CsvHelper.Configuration.Attributes.Name("RaX_2"), CsvHelper.Configuration.Attributes.Index(124)]
        private float? _raX_2;

        [ObservableProperty]
        [property: JsonProperty("ray_2"), CsvHelper.Configuration.Attributes.Name("RaY_2"), CsvHelper.Configuration.Attributes.Index(125)]
        private float? _raY_2;

        /// <summary>
        /// RSM_2 at 126 closes the region; a group added here would collide with Tension at 127
        /// unless the later indexes are shifted.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("rsm_2"), CsvHelper.Configuration.Attributes.Name("RSM_2"), CsvHelper.Configuration.Attributes.Index(126)]
        private float? _rSM_2;
        #endregion 4X4 MM

        // ------------------------------------------------------------------------
        // Ra — plot image

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Ignore, JsonIgnore]
        private _3DPlotData? _mapPlotData;

        /// <summary>
        /// MapPlotData above uses _3DPlotData, which resolves without qualification because of the
        /// using static import of Graphing. It is excluded from both serializers, like the map
        /// images here, so plot data and rendered images must be rebuilt after loading.
        /// </summary>
        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Ignore, JsonIgnore]
        private ImageSource? _mapPlotImageData3D;

        /// <summary>
        /// This holds the unprocessed map image next to the normalized one below; neither is
        /// persisted by CSV or JSON.
        /// </summary>
        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Ignore, JsonIgnore]
        private ImageSource? _mapImageOriginal;

        /// <summary>
        /// Like every image member, this is a WPF ImageSource, so the type depends on
        /// System.Windows.Media being available.
        /// </summary>
        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Ignore, JsonIgnore]
        private ImageSource? _mapImageNormalized;

        // ------------------------------------------------------------------------
        // Combined views

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Ignore, Newtonsoft.Json.JsonIgnore]
        private ImageSource? _curveXYImage;

        // ------------------------------------------------------------------------
        //  Sample display image (left panel)

        [ObservableProperty]
        [property: CsvHelper.Configuration.Attributes.Ignore, Newtonsoft.Json.JsonIgnore]
        private ImageSource? _sampleImage;
    }
}
