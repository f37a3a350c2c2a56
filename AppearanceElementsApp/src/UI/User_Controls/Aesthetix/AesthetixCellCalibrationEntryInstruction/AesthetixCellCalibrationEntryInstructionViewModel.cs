using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Windows;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.UI.User_Controls.GenericEntryInstruction;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.AesthetixCellCalibrationEntryInstruction;

/// <summary>
/// View-Model class for entering Cell Calibration Values
/// </summary>
public partial class AesthetixCellCalibrationEntryInstructionViewModel : InstructionViewModelBase
{
    /// <summary>
    /// reference to device for setting cell calibration
    /// </summary>
    private readonly AesthetixDevice _device;

	/// <summary>
    /// Cell Calibration Target Value
    /// </summary>
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Required]
    [RegularExpression(@"^(0|[1-9]\d*)(\.\d+)?$")]
    private string _cellCalTargetValue;

    /// <summary>
    /// Calibration Units
    /// </summary>
    [ObservableProperty]
    private string _cellCalTargetUnits = "μm";

	/// <summary>
	/// default constructor
	/// </summary>
	public AesthetixCellCalibrationEntryInstructionViewModel()
	{
	}

    
		/// <summary>
		/// The title and instructions come from application resources. The entry is seeded with the
		/// device's current height target in invariant culture, so 12.5 shows as "12.5" and parses
		/// back unchanged on exit.
		/// </summary>
		public AesthetixCellCalibrationEntryInstructionViewModel(
            AesthetixDevice device,
            string titleKey, 
            string instructionKey)
	{
		Title = (string)Application.Current.Resources[titleKey];
		
        Instructions = (string)Application.Current.Resources[instructionKey];        
        
        OnExitCommand = _ => Set_Calibration_Values();

		// store reference to the device.
		_device = device;
        
        // initialize the calibration properties
		CellCalTargetValue = _device.HeightCalTarget.ToString(CultureInfo.InvariantCulture);

    }

    /// <summary>
	/// Parameterized constructor - Instruction is sent with <see cref="string.Format(string?,object?[])"/> names key values.
	/// </summary>
	/// <param name="instructionKey"> Entry Instruction </param>
    /// <param name="args"></param>
	public AesthetixCellCalibrationEntryInstructionViewModel(string instructionKey, object[] args)
	{
		// Only Instructions is set here. With no device, exiting writes nothing.
		Instructions = string.Format((string)Application.Current.Resources[instructionKey], args);
	}

    /// <summary>
    /// Set Calibration Values.
    /// </summary>
    private int
        Set_Calibration_Values()
    {
        // Only the device constructor sets _device, so the other constructors skip the update and
        // still return 0.
        if (_device != null)
        {
            
            // set updated calibration value to device properties
            _device.HeightCalTarget = double.Parse(CellCalTargetValue, CultureInfo.InvariantCulture);
            // HeightCalTarget must be assigned before this runs so the update command sends the
            // new target.
            _device.UpdateCalibrationValuesCommand.Execute(null);
            
            RLog.Info("Cell Calibration has set values\r {@Calibration_Values}",
                [ JsonConvert.SerializeObject(_device.FactorySetupFlags,Formatting.Indented) ]);
			
        }
        return 0;
    }
}
