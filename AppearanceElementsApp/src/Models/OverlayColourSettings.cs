/*
 * Observable colours for drawing overlays, one for each region or detected feature kind. Each is a
 * string in #AARRGGBB form, so bound views refresh when a colour changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.Models;

public partial class OverlayColourSettings : ObservableObject
{
    [ObservableProperty]
    private string _textureRoi = "#FFFF4500";

    [ObservableProperty]
    private string _scratchRoi = "#FF0000FF";

    /// <summary>
    /// This is the only default with alpha below FF (64 hex, or 100 of 255), so the grid is drawn
    /// partly transparent.
    /// </summary>
    [ObservableProperty]
    private string _crossCutGrid = "#640000FF";

    [ObservableProperty]
    private string _sparkleRoi = "#FF0000FF";

    [ObservableProperty]
    private string _standardGlossRoi = "#FFFF4500";

    [ObservableProperty]
    private string _miniGlossRoi = "#FFFF4500";

    [ObservableProperty]
    private string _specGloss = "#FFFF4500";

    [ObservableProperty]
    private string _drillCircles = "#FFFF0000";

    [ObservableProperty]
    private string _feature = "#FFDC143C";

    [ObservableProperty]
    private string _scratch = "#FFDC143C";

    [ObservableProperty]
    private string _scratchHorizontal = "#FF2E8B57";

    [ObservableProperty]
    private string _scratchVertical = "#FF00008B";

    [ObservableProperty]
    private string _crossCutFound = "#FF2E8B57";

    [ObservableProperty]
    private string _crossCutFull = "#FFDC143C";
}
