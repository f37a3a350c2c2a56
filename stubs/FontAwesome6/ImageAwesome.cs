// Stand-in for FontAwesome6.Svg.ImageAwesome: an Image whose Source is a drawing of the chosen icon
// in PrimaryColor. The shapes are simple own outlines of each icon, not Font Awesome's glyphs.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.fontawesome.com/icons/svg", "FontAwesome6.Svg")]

namespace FontAwesome6.Svg;

/// <summary>
/// Shows a Font Awesome icon as an image.
/// </summary>
public class ImageAwesome : Image
{
    #region Dependency properties

    /// <summary>The icon to show.</summary>
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(EFontAwesomeIcon), typeof(ImageAwesome),
        new PropertyMetadata(EFontAwesomeIcon.None, OnIconChanged));

    /// <summary>The brush the icon is drawn with.</summary>
    public static readonly DependencyProperty PrimaryColorProperty = DependencyProperty.Register(
        nameof(PrimaryColor), typeof(Brush), typeof(ImageAwesome),
        new PropertyMetadata(Brushes.Black, OnIconChanged));

    #endregion

    #region Constructors

    public ImageAwesome()
    {
        Stretch = Stretch.Uniform;
        Render();
    }

    #endregion

    #region Properties

    /// <summary>Gets or sets the icon to show.</summary>
    public EFontAwesomeIcon Icon
    {
        get => (EFontAwesomeIcon)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    /// <summary>Gets or sets the brush the icon is drawn with (black when null).</summary>
    public Brush? PrimaryColor
    {
        get => (Brush?)GetValue(PrimaryColorProperty);
        set => SetValue(PrimaryColorProperty, value);
    }

    #endregion

    #region Drawing

    private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ImageAwesome)d).Render();

    /// <summary>Builds the image of the current icon on a 16×16 grid.</summary>
    private void Render()
    {
        // Only these five icons are drawn, as simple outlines. Any other icon, including None,
        // leaves Source null, whereas the real ImageAwesome draws each Font Awesome glyph.
        string? data = Icon switch
        {
            EFontAwesomeIcon.Regular_Copy => "M5,1 H14 V11 H5 Z M6,2 V10 H13 V2 Z M2,5 H4 V6 H3 V14 H10 V12 H11 V15 H2 Z",
            EFontAwesomeIcon.Regular_FloppyDisk => "M1,1 H12 L15,4 V15 H1 Z M2,2 V14 H14 V4.5 L11.5,2 H11 V6 H4 V2 Z M5,2 V5 H10 V2 Z M8,8.5 A2,2 0 1 0 8,12.5 A2,2 0 1 0 8,8.5 Z",
            EFontAwesomeIcon.Solid_CircleCheck => "M8,0 A8,8 0 1 1 8,16 A8,8 0 1 1 8,0 Z M3.5,8 L6.5,11 L12.5,5 L11.5,4 L6.5,9 L4.5,7 Z",
            EFontAwesomeIcon.Solid_CircleExclamation => "M8,0 A8,8 0 1 1 8,16 A8,8 0 1 1 8,0 Z M7,3 H9 L8.5,9.5 H7.5 Z M7,11 H9 V13 H7 Z",
            EFontAwesomeIcon.Solid_CircleInfo => "M8,0 A8,8 0 1 1 8,16 A8,8 0 1 1 8,0 Z M7,3 H9 V5 H7 Z M6,6.5 H9 V11.5 H10 V13 H6 V11.5 H7 V8 H6 Z",
            _ => null
        };

        if (data is null)
        {
            Source = null;
            return;
        }

        Geometry geometry = Geometry.Parse("F0 " + data);
        DrawingImage image = new(new GeometryDrawing(PrimaryColor ?? Brushes.Black, null, geometry));
        if (image.CanFreeze)
        {
            image.Freeze();
        }
        Source = image;
    }

    #endregion
}
