/*
 * Lets the user edit three gloss calibration targets as text and writes them back to an
 * AesthetixDevice when the instruction step is exited. The view model loads the device's gloss,
 * visual contrast and radiance-factor values as invariant-culture strings and checks each edit
 * against a non-negative decimal pattern. On exit it parses the strings back, runs the device's
 * calibration update command and logs the device's factory setup flags.
 */
namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.AesthetixGlossCalibrationEntryInstruction
{
	using CommunityToolkit.Mvvm.ComponentModel;
	using Jalsavo.SeltaVex.Logger;
	using System.ComponentModel.DataAnnotations;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using AppearanceElementsApp.Models.Aesthetix;
	using AppearanceElementsApp.UI.User_Controls.GenericEntryInstruction;
	using Newtonsoft.Json;

	/// <summary>
	/// Interaction logic for AesthetixGlossCalibrationEntryInstruction.xaml.
	/// </summary>
	public partial class AesthetixGlossCalibrationEntryInstruction : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AesthetixGlossCalibrationEntryInstruction"/> class.
		/// </summary>
		public AesthetixGlossCalibrationEntryInstruction()
		{
			InitializeComponent();
		}
	}
	public partial class AesthetixGlossCalibrationEntryInstructionViewModel : InstructionViewModelBase
	{
		#region Redeclarations
		private readonly AesthetixDevice _device;
		#endregion

		#region Input Properties
		/// <summary>
		/// The pattern accepts "0", "12" or "12.5" but rejects "012", ".5", "-1" and comma
		/// decimals, so text that passes it parses with double.Parse under invariant culture.
		/// </summary>
		[ObservableProperty]
		[Required]
		[RegularExpression(@"^(0|[1-9]\d*)(\.\d+)?$")]
		[NotifyDataErrorInfo]
		private string? _reflectanceCalTargetValue;

		[ObservableProperty]
		[Required]
		[RegularExpression(@"^(0|[1-9]\d*)(\.\d+)?$")]
		[NotifyDataErrorInfo]
		private string? _glossCalTargetValue;

		[ObservableProperty]
		[Required]
		[RegularExpression(@"^(0|[1-9]\d*)(\.\d+)?$")]
		[NotifyDataErrorInfo]
		private string? _visualContrastCalTargetValue;
		#endregion

		#region Output Properties
		[ObservableProperty]
		private string? _reflectanceCalTargetUnits = "%";

		[ObservableProperty]
		private string? _glossCalTargetUnits = "GU";

		[ObservableProperty]
		private string? _visualContrastCalTargetUnits = "%";
		#endregion
		#region Constructor
		public AesthetixGlossCalibrationEntryInstructionViewModel(AesthetixDevice device, string titleKey, string instructionKey)
		{
			Title = (string)Application.Current.Resources[titleKey];
			Instructions = (string)Application.Current.Resources[instructionKey];
			// The exit action ignores its argument and yields whatever Set_Calibration_Values
			// returns.
			OnExitCommand = (_) => Set_Calibration_Values();
			_device = device;
			// Invariant formatting keeps a '.' separator so the loaded text matches the validation
			// pattern; for example, 1.5 becomes "1.5" rather than "1,5".
			GlossCalTargetValue = _device.GlossCalTarget.ToString(CultureInfo.InvariantCulture);
			VisualContrastCalTargetValue = _device.VisualContrastCalTarget.ToString(CultureInfo.InvariantCulture);
			// The reflectance field is backed by the device's RadianceFactor.
			ReflectanceCalTargetValue = _device.RadianceFactor.ToString(CultureInfo.InvariantCulture);
		}
		#endregion
		private int Set_Calibration_Values()
		{
			if(_device is not null)
			{
				// All three targets are assigned before UpdateCalibrationValuesCommand runs, so
				// the command sees the edited values.
				_device.RadianceFactor = double.Parse(ReflectanceCalTargetValue, CultureInfo.InvariantCulture);
				_device.GlossCalTarget = double.Parse(GlossCalTargetValue, CultureInfo.InvariantCulture);
				_device.VisualContrastCalTarget = double.Parse(VisualContrastCalTargetValue, CultureInfo.InvariantCulture);
				_device.UpdateCalibrationValuesCommand.Execute(null);
				RLog.Info("Gloss Calibration has set values\r {@Calibration_Values}", JsonConvert.SerializeObject(_device.FactorySetupFlags, Formatting.Indented));
			}
			// Returns 0 whether or not the device is present.
			return 0;
		}
	}

}
