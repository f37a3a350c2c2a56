namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.AesthetixCellCalibrationEntryInstruction
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for AesthetixCellCalibrationEntryInstruction.xaml.
	/// </summary>
	public partial class AesthetixCellCalibrationEntryInstruction : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AesthetixCellCalibrationEntryInstruction"/> class.
		/// </summary>
		public AesthetixCellCalibrationEntryInstruction()
		{
			// Loads the XAML-defined visual tree; named elements stay null until this call has
			// run.
			InitializeComponent();
		}
	}
}
