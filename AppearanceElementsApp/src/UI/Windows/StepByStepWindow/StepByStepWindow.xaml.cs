/*
 * Constructs the window, building its controls from the partial class's paired XAML markup.
 */
using AppearanceElementsApp.UI.Windows.StepByStepWindow;

namespace AppearanceElementsApp.UI.Windows.StepByStepWindow;

public partial class StepByStepWindow
{
    public StepByStepWindow()
    {
        InitializeComponent();
    }
}
