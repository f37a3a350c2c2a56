/*
 * An observable measurement record that serves as a data-bound view model, a CSV row and a
 * database-linked object at once. The CommunityToolkit generator turns each [ObservableProperty]
 * field into a public property that raises change notifications. CsvHelper attributes decide which
 * properties become columns: Ignore excludes them, while Name and Index fix the header text and
 * position. DbParentLink attributes tie each scalar or per-ROI value to a named parent value and,
 * for arrays, an index. Changing IsChecked raises IdResultCheckedChanged so that holders of the
 * record can react.
 */
using System;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Business.Attributes;
using AppearanceElementsApp.Business.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CsvHelper.Configuration.Attributes;
using CsvHelper;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CsvHelper.TypeConversion;
using Newtonsoft.Json;

namespace AppearanceElementsApp.Models.ID;

public partial class IdCompositeResult : ObservableObject, ICompositeResult
{
    #region Fields



    
	/// <summary>
	/// The tare and ROI geometry arrays stay out of CSV. The null! initializer only silences
	/// nullability warnings, so each array is null until something assigns it.
	/// </summary>
	[Ignore]
	public double[] RoiHazeTareData { get; set; } = null!;

	[Ignore]
	public double[][] RoiSharpnessTareData { get; set; } = null!;

	[Ignore]
	public double[][] RoiWavinessTareData { get; set; } = null!;

	[Ignore]
	public double[] RoiTransmissionTareData { get; set; } = null!;

	[Ignore]
	public int[][] RoiLocations { get; set; } = null!;

	[Ignore]
	public int[][] TransmissionRoiLocations { get; set; } = null!;

	[Ignore]
	public int[] ImageCropData { get; set; } = null!;

	[Ignore]
	public double[] MeasurementAreaSizeData { get; set; } = null!;

	/// <summary>
	/// For these nullable values, null! simply leaves the starting value as null.
	/// </summary>
	[Ignore]
	public int? RoiHeight { get; set; } = null!;

	[Ignore]
	public int? TransmissionRoiSize { get; set; } = null!;

	[Ignore]
	public double? PixelsPerMm { get; set; } = null!;

	[Ignore]
	public int? DarkValue { get; set; } = null!;

	[Ignore]
	public double[][] AstmCorrectionPoints { get; set; } = null!;

	#endregion

	/// <summary>
	/// UI-only state such as selection, persistence and the details panel is marked Ignore, which
	/// keeps it out of CSV output.
	/// </summary>
	[ObservableProperty]
	[property: Ignore]
	private bool _isSelected;

	/// <summary>
	/// Every new record starts as Volatile until its status is changed.
	/// </summary>
	[ObservableProperty]
	[property: Ignore]
	private DataPersistenceStatus _persistenceStatus = DataPersistenceStatus.Volatile;

	[ObservableProperty]
	[property: Ignore]
	private bool _isDetailsOpen;

	[ObservableProperty]
	[property: Ignore]
	private bool _filesLoaded;

	/// <summary>
	/// The default is a fresh GUID with its hyphens removed, giving 32 hex characters. It is
	/// written under the header SourceId at column position 0.
	/// </summary>
	[ObservableProperty]
	[property: Name("SourceId")]
	[property: Index(0)]
	private string _sourceId = Guid.NewGuid().ToString().Replace("-", "");

	[ObservableProperty]
	[property: Name("Batch")]
	[property: Index(2)]
	private string _batch;

	[ObservableProperty]
	[property: Name("ModuleId")]
	[property: Index(3)]
	private string _moduleId;

	[ObservableProperty]
	[property: Ignore]
	private int _measurementIndex;

	/// <summary>
	/// This value is filled in by the constructor and written under the header Date at column
	/// position 8.
	/// </summary>
	[ObservableProperty]
	[property: Name("Date")]
	[property: Index(8)]
	private DateTime _dateCreated;

	/// <summary>
	/// This event is raised only from OnIsCheckedChanged.
	/// </summary>
	public event EventHandler IdResultCheckedChanged;

	[ObservableProperty]
	private string _instrumentSn;


	/// <summary>
	/// SampleImage is another view of Image. The setter uses an `as` cast, so any ImageSource that
	/// is not a BitmapSource is stored as null.
	/// </summary>
	[JsonIgnore]
	[Ignore]
	public ImageSource? SampleImage
	{
		get => Image;
		set => Image = value as BitmapSource;
	}


	#region ID15

	/// <summary>
	/// S links to the parent value Sharpness. Sh1 to Sh4 map to indices 0 to 3 of
	/// RoiSharpnessValues and Sv1 to Sv3 to indices 4 to 6, so the horizontal ROIs come first. Sh
	/// and Sv carry no link.
	/// </summary>
	[ObservableProperty][property: DbParentLink("Sharpness")]
	private double _s;

	[ObservableProperty]
	private double _sh;

	[ObservableProperty][property: DbParentLink("RoiSharpnessValues", 0)]
	private double _sh1;

	[ObservableProperty][property: DbParentLink("RoiSharpnessValues", 1)]
	private double _sh2;

	[ObservableProperty][property: DbParentLink("RoiSharpnessValues", 2)]
	private double _sh3;

	[ObservableProperty][property: DbParentLink("RoiSharpnessValues", 3)]
	private double _sh4;

	[ObservableProperty]
	private double _sv;

	[ObservableProperty][property: DbParentLink("RoiSharpnessValues", 4)]
	private double _sv1;

	[ObservableProperty][property: DbParentLink("RoiSharpnessValues", 5)]
	private double _sv2;

	[ObservableProperty][property: DbParentLink("RoiSharpnessValues", 6)]
	private double _sv3;


	/// <summary>
	/// Clarity uses the same layout: C links to the total, the horizontal values go to indices 0 to
	/// 3 and the vertical values to indices 4 to 6.
	/// </summary>
	[ObservableProperty][property: DbParentLink("Clarity")]
	private double _c;

	[ObservableProperty]
	private double _ch;

	[ObservableProperty][property: DbParentLink("RoiClarityValues", 0)]
	private double _ch1;

	[ObservableProperty][property: DbParentLink("RoiClarityValues", 1)]
	private double _ch2 ;

	[ObservableProperty][property: DbParentLink("RoiClarityValues", 2)]
	private double _ch3;

	[ObservableProperty][property: DbParentLink("RoiClarityValues", 3)]
	private double _ch4;

	[ObservableProperty]
	private double _cv;

	[ObservableProperty][property: DbParentLink("RoiClarityValues", 4)]
	private double _cv1;

	[ObservableProperty][property: DbParentLink("RoiClarityValues", 5)]
	private double _cv2 ;

	[ObservableProperty][property: DbParentLink("RoiClarityValues", 6)]
	private double _cv3 ;


	/// <summary>
	/// Three transmission totals each link to their own parent value. T1 to T3 fill indices 0 to 2
	/// of RoiTransmissionValues.
	/// </summary>
	[ObservableProperty][property: DbParentLink("VisualTransmission")]
	private double _vt;

	[ObservableProperty][property: DbParentLink("DiffuseTransmission")]
	private double _dt;

	[ObservableProperty][property: DbParentLink("TotalTransmission")]
	private double _tt;

	[ObservableProperty][property: DbParentLink("RoiTransmissionValues", 0)]
	private double _t1;

	[ObservableProperty][property: DbParentLink("RoiTransmissionValues", 1)]
	private double _t2;

	[ObservableProperty][property: DbParentLink("RoiTransmissionValues", 2)]
	private double _t3;


	/// <summary>
	/// Haze follows the sharpness layout: 4 horizontal ROI values, then 3 vertical ones.
	/// </summary>
	[ObservableProperty][property: DbParentLink("Haze")]
	private double _h;

	[ObservableProperty]
	private double _hh;

	[ObservableProperty][property: DbParentLink("RoiHazeValues", 0)]
	private double _hh1;

	[ObservableProperty][property: DbParentLink("RoiHazeValues", 1)]
	private double _hh2;

	[ObservableProperty][property: DbParentLink("RoiHazeValues", 2)]
	private double _hh3 ;

	[ObservableProperty][property: DbParentLink("RoiHazeValues", 3)]
	private double _hh4 ;

	[ObservableProperty]
	private double _hv;

	[ObservableProperty][property: DbParentLink("RoiHazeValues", 4)]
	private double _hv1;

	[ObservableProperty][property: DbParentLink("RoiHazeValues", 5)]
	private double _hv2 ;

	[ObservableProperty][property: DbParentLink("RoiHazeValues", 6)]
	private double _hv3 ;


	/// <summary>
	/// Waviness follows the same 4 + 3 index layout over RoiWavinessValues.
	/// </summary>
	[ObservableProperty][property: DbParentLink("Waviness")]
	private double _w;

	[ObservableProperty]
	private double _wh;

	[ObservableProperty][property: DbParentLink("RoiWavinessValues", 0)]
	private double _wh1;

	[ObservableProperty][property: DbParentLink("RoiWavinessValues", 1)]
	private double _wh2 ;

	[ObservableProperty][property: DbParentLink("RoiWavinessValues", 2)]
	private double _wh3;

	[ObservableProperty][property: DbParentLink("RoiWavinessValues", 3)]
	private double _wh4;

	[ObservableProperty]
	private double _wv;

	[ObservableProperty][property: DbParentLink("RoiWavinessValues", 4)]
	private double _wv1;

	[ObservableProperty][property: DbParentLink("RoiWavinessValues", 5)]
	private double _wv2;

	[ObservableProperty][property: DbParentLink("RoiWavinessValues", 6)]
	private double _wv3;

	/// <summary>
	/// For fields without an underscore, the generator capitalizes the first letter, so distance
	/// becomes the property Distance.
	/// </summary>
	[ObservableProperty] private string distance;
	[ObservableProperty] private string date;
	[ObservableProperty] private string time;
	[ObservableProperty] private string comment;
	[ObservableProperty] private bool _astm;
	[ObservableProperty] private bool _autoExposure;
	[ObservableProperty] private bool _autoAlignment;
	[ObservableProperty] private string userColumn1;
	[ObservableProperty] private string userColumn2;
	[ObservableProperty] private string userColumn3;
	[ObservableProperty] private string userColumn4;
	[ObservableProperty] private string userColumn5;
	[ObservableProperty] private string userColumn6;
	[ObservableProperty] private string userColumn7;
	[ObservableProperty] private string userColumn8;
	[ObservableProperty] private string userColumn9;
	[ObservableProperty] private string userColumn10;
	/// <summary>
	/// Image is excluded from both JSON and CSV output.
	/// </summary>
	[property: JsonIgnore]
	[property: Ignore]
	[ObservableProperty]
	private BitmapSource? _image;

	/// <summary>
	/// Because this defaults to true, every new record starts out checked.
	/// </summary>
	[property: Ignore]
	[ObservableProperty]
	private bool _isChecked = true;

	#endregion

	#region Constructor

	/// <summary>
	/// DateTimeOffset.Now.DateTime gives the current local clock time, with DateTimeKind
	/// Unspecified.
	/// </summary>
	public IdCompositeResult()
	{
		DateCreated = DateTimeOffset.Now.DateTime;
	}

	#endregion


	/// <summary>
	/// The generated IsChecked setter calls this hook only when the new value differs from the old
	/// one, so assigning the same value raises no event. The null-conditional call skips the event
	/// when nothing is subscribed.
	/// </summary>
	partial void OnIsCheckedChanged(bool value)
	{
		IdResultCheckedChanged?.Invoke(this, EventArgs.Empty);
	}
}
