// Stand-in for Syncfusion.UI.Xaml.Charts.SfChart: a plain WPF control (the pages only place it and
// handle its MouseWheel event).
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Charts")]

namespace Syncfusion.UI.Xaml.Charts;

/// <summary>
/// A chart area.
/// </summary>
public class SfChart : Control
{
}
