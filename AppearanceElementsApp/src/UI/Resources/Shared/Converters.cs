/*
 * Converters that XAML bindings use to turn view-model values into visibility, booleans, doubles,
 * brushes, bitmaps and graph arrays. Each one is independent and keeps no state between calls,
 * apart from properties such as TrueDouble, Colors or Invert that markup sets once on the
 * instance. Most Convert methods check for DependencyProperty.UnsetValue or null before unboxing,
 * because a binding reports that while its source is still unresolved. Only IntSubtractor and
 * DoubleToBoolConverter support the reverse direction; every other ConvertBack throws, so those
 * converters suit one-way bindings only.
 */
using AppearanceElementsApp.Backend.Image_Manipulation;
using GlmNet;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AppearanceElementsApp.UI.Resources.Shared
{
  /// <summary>
  /// Offsets an int by a constant given as the ConverterParameter string, e.g. value 10 with
  /// parameter "3" gives 7, and ConvertBack adds it back to give 10. Convert casts the parameter to
  /// string, while ConvertBack only calls ToString on it.
  /// </summary>
  public class IntSubtractor : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      int a = int.Parse((string)parameter);
      return (int)value - a;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return (int)value + int.Parse(parameter.ToString());
    }
  }
  /// <summary>
  /// Reports whether an angle in radians lies inside an 88-degree sector centred on the parameter,
  /// which is given in degrees, so a group of toggles can each claim one quadrant of a dial.
  /// </summary>
  public class DoubleToBoolConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The value must be a boxed float, since unboxing to any other type throws. Angles between
      // -2π and 0 are shifted up by one full turn, e.g. -π/2 becomes 3π/2 (270 degrees).
      if ((float)value < glm.radians(0) && (float)value > glm.radians(-360))
      {
        value = glm.radians(360) + (float)value;
      }
      else if ((float)value < -glm.radians(360))
      {
        // C# % keeps the sign of the dividend, so for -450 degrees the remainder is -90, and
        // adding a full turn gives 270.
        value = glm.radians(360) + (float)value % glm.radians(360);
      }
      // The sector around 0 degrees wraps, so for angles past 270 the centre is moved to 360. For
      // example, 350 degrees with parameter "0" is then tested against 316..404 and matches. The
      // boxed int 360 still parses through ToString below.
      if ((float)(value) > glm.radians(270) && glm.radians(float.Parse(parameter.ToString())) == glm.radians(0))
      {
        parameter = 360;
      }
      if ((float)value > glm.radians(360))
      {
        value = (float)value % glm.radians(360);
      }

      // Both bounds are inclusive, giving 44 degrees on either side of the centre.
      if ((float)value >= (glm.radians(float.Parse(parameter.ToString())) - glm.radians(44)) && (float)value <=
          (glm.radians(float.Parse(parameter.ToString())) + glm.radians(44)))
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// Returns the sector's centre angle in radians whatever the incoming value, so checking a
    /// toggle writes that angle back to the source.
    /// </summary>
    public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
    {
      return glm.radians(float.Parse(parameter.ToString()));
    }
  }
  /// <summary>
  /// Maps a bool to one of two configurable doubles, both 0 until markup sets them. A non-bool
  /// value throws on the cast.
  /// </summary>
  public class BoolToDoubleConverter : IValueConverter
  {
    public double TrueDouble { get; set; }
    public double FalseDouble { get; set; }
    public BoolToDoubleConverter()
    {
      TrueDouble = 0;
      FalseDouble = 0;
    }
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if ((bool)value == true)
      {
        return TrueDouble;
      }
      else
      {
        return FalseDouble;
      }
    }
    public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  /// <summary>
  /// Returns FalseDouble as soon as any bound bool is false, and TrueDouble when all are true. It
  /// also returns TrueDouble while any binding is unset or null, so the element keeps its "true"
  /// state until every source resolves.
  /// </summary>
  public class MultiBoolToDoubleConverter : IMultiValueConverter
  {
    public double TrueDouble { get; set; }
    public double FalseDouble { get; set; }
    public MultiBoolToDoubleConverter()
    {
      TrueDouble = 0;
      FalseDouble = 0;
    }
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (!values.Contains(DependencyProperty.UnsetValue) && !values.Contains(null))
      {
        foreach (var item in values)
        {
          if ((bool)item == false)
          {
            return FalseDouble;
          }
        }

        return TrueDouble;
      }
      return TrueDouble;
    }
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  /// <summary>
  /// Visible for any resolved non-null value, Collapsed for null or unset.
  /// InverseNullableToVisibility below swaps the two results.
  /// </summary>
  public class NullableToVisibility : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is not null && value != DependencyProperty.UnsetValue)
      {
        return Visibility.Visible;
      }
      else
      {
        return Visibility.Collapsed;
      }

    }
    public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  public class InverseNullableToVisibility : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is not null && value != DependencyProperty.UnsetValue)
      {
        return Visibility.Collapsed;
      }
      else
      {
        return Visibility.Visible;
      }

    }
    public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  /// <summary>
  /// Visible when the string value equals the parameter string. Two nulls compare equal, and a
  /// non-string value throws on the cast.
  /// </summary>
  public class StringToVisibility : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if ((string)value == (string)parameter)
      {
        return Visibility.Visible;
      }
      else
      {
        return Visibility.Collapsed;
      }

    }
    public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  public class InverseStringToVisibility : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if ((string)value == (string)parameter)
      {
        return Visibility.Collapsed;
      }
      else
      {
        return Visibility.Visible;
      }

    }
    public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  /// <summary>
  /// Compares the exact runtime type's full name with the view-model namespace plus the simple
  /// class name given as the parameter, so a derived class does not match its base.
  /// </summary>
  public class ViewmodelToBool : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value != DependencyProperty.UnsetValue && value != null)
      {
        if (value.GetType().ToString() == "AppearanceElementsApp.UI.ViewModels." + (string)parameter)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      return false;

    }
    public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  /// <summary>
  /// Parses with the current thread culture rather than the culture argument, and returns null when
  /// the value is missing or not numeric.
  /// </summary>
  public class StringToDoubleConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value != DependencyProperty.UnsetValue && value != null && double.TryParse(value.ToString(), out double valueasdouble))
      {
        return valueasdouble;
      }
      else { return null; }
    }
    public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  /// <summary>
  /// Compares value.ToString() with the parameter, so enums and numbers can be matched by their
  /// text. Null or unset gives false here and in the inverse converter below, so the inverse is not
  /// a strict negation.
  /// </summary>
  public class StringToBoolConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value != DependencyProperty.UnsetValue && value != null)
      {
        if ((value.ToString()) == (string)parameter)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      return false;

    }
    public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  public class InverseStringToBoolConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value != DependencyProperty.UnsetValue && value != null)
      {
        if (value.ToString() == (string)parameter)
        {
          return false;
        }
        else
        {
          return true;
        }
      }
      return false;

    }
    public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  /// <summary>
  /// Converts polar coordinates to a Cartesian offset. values[0] is the radius and values[1] is the
  /// angle in degrees, and both must be boxed doubles. For example, r=10 and θ=90 give about 0 with
  /// "COS" and 10 with "SIN". Any other parameter, or a missing binding, yields 0.
  /// </summary>
  public class CircleCoordFinder : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (!values.Contains(DependencyProperty.UnsetValue) && !values.Contains(null))
      {
        double r = (double)values[0];
        double theta = (double)values[1];
        if ((string)parameter == "COS")
        {
          return r * Math.Cos((2 * Math.PI * theta) / 360);
        }
        else if ((string)parameter == "SIN")
        {
          return r * Math.Sin( (2 * Math.PI * theta) / 360);
        }
        else
        {
          return 0;
        }

      }
      else
      {
        return 0d;
      }
    }
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  /// <summary>
  /// Expects six bindings in a fixed order: the right, left and merged checked flags, followed by
  /// the right, left and merged bitmaps.
  /// </summary>
  public class BoolSwitchToImageSourceConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      bool isRightPlanarChecked = false;
      bool isLeftPlanarChecked = false;
      bool isMergedPlanarChecked = false;
      BitmapSource rPlanar = null;
      BitmapSource lPlanar = null;
      BitmapSource mPlanar = null;

      // An unset binding leaves its flag false or its bitmap null, so an unresolved source never
      // selects an image.
      if (values[0] != DependencyProperty.UnsetValue)
      {
        isRightPlanarChecked = (bool)values[0];
      }
      if (values[1] != DependencyProperty.UnsetValue)
      {
        isLeftPlanarChecked = (bool)values[1];
      }
      if (values[2] != DependencyProperty.UnsetValue)
      {
        isMergedPlanarChecked = (bool)values[2];
      }
      if (values[3] != DependencyProperty.UnsetValue)
      {
        rPlanar = (BitmapSource)values[3];
      }
      if (values[4] != DependencyProperty.UnsetValue)
      {
        lPlanar = (BitmapSource)values[4];
      }
      if (values[5] != DependencyProperty.UnsetValue)
      {
        mPlanar = (BitmapSource)values[5];
      }

      // Right takes precedence over left, and left over merged. With nothing checked, the image
      // source is null.
      if (isRightPlanarChecked == true)
      {
        return rPlanar;
      }
      else if (isLeftPlanarChecked == true)
      {
        return lPlanar;
      }
      else if (isMergedPlanarChecked == true)
      {
        return mPlanar;
      }
      else
      {
        return null;
      }
    }
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  /// <summary>
  /// Uses the int value as a zero-based index into Colors. For example, with three brushes, value 2
  /// gives the third brush, while 3 or any negative value falls through to HotPink.
  /// </summary>
  public class IntSolidColorConverter : IValueConverter
  {
    public List<SolidColorBrush> Colors { get; set; }
    public bool Invert { get; set; }
    public IntSolidColorConverter()
    {
      Colors = new List<SolidColorBrush>();
    }
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      int i = 0;
      foreach (var item in Colors)
      {
        if ((int)value == i)
        {
          return item;
        }
        ++i;
      }
      //returns default error color if color does not match any in the list.
      return System.Windows.Media.Brushes.HotPink;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  /// <summary>
  /// Green for true and red for false unless markup overrides them. Invert flips the input before
  /// the choice.
  /// </summary>
  public class BoolSolidColorConverter : IValueConverter
  {
    public SolidColorBrush TrueColor { get; set; }
    public SolidColorBrush FalseColor { get; set; }
    public bool Invert { get; set; }
    public BoolSolidColorConverter()
    {
      TrueColor = System.Windows.Media.Brushes.Green;
      FalseColor = System.Windows.Media.Brushes.Red;
    }
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var inValue = (bool)value;
      if (Invert)
      {
        inValue = !inValue;
      }

      if (!(inValue))
      {
        return FalseColor;
      }
      else
      {
        return TrueColor;
      }
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  /// <summary>
  /// Returns a boxed int sign of -1, 0 or 1 for a boxed double, and 0 when the value is missing.
  /// </summary>
  public class DoubleDeltaSignConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is null || value == DependencyProperty.UnsetValue)
      {
        return 0;
      }
      else
      {
        var valueasDouble = (double)value;
        if (valueasDouble > 0)
        {
          return 1;
        }
        else if (valueasDouble < 0)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }
    }
    public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  /// <summary>
  /// Computes how far a stored result differs from a new value. values[0] is the new double,
  /// values[1] is a property name on the composite result in values[2], and the name may carry a
  /// list index such as "Name[2]".
  /// </summary>
  public class AesthetixDoubleDeltaConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (!values.Contains(DependencyProperty.UnsetValue) && !values.Contains(null))
      {
        double value1 = (double)values[0];
        string property_to_access = (string)values[1];
        var aesthetix_composite_result = (Models.Aesthetix.AesthetixCompositeResult)values[2];

        double? old_value = null;

        //Property is actually an array, accesss index.
        if (property_to_access.Contains('['))
        {
          // For "Name[2]", Split gives "Name" and "2]", and Remove at the last ']' leaves "2". The
          // property must be a List<double>; an index outside the list throws.
          string[] property_value_pair = property_to_access.Split('[');
          string property = property_value_pair[0];
          int index = int.Parse(property_value_pair[1].Remove(property_value_pair[1].LastIndexOf(']')));

          // Reflection returns null for an unknown property name, so old_value stays null and the
          // result is NaN.
          var target_array = (List<double>)aesthetix_composite_result.GetType().GetProperty(property)?.GetValue(aesthetix_composite_result, null);

          if (target_array is not null)
            old_value = target_array[index];
        }
        else
          old_value = (double?)aesthetix_composite_result.GetType().GetProperty(property_to_access)?.GetValue(aesthetix_composite_result, null);



        if (old_value is not null)
        {
          // Subtracting on double? produces double?, and ?? unwraps it. The result is old minus
          // new rounded to two decimals, e.g. 1.234 and 1.0 give 0.23.
          double diff = old_value - value1 ?? 0;
          return Math.Round(diff, 2);
        }
        else return double.NaN;
      }
      else
      {
        return double.NaN;
      }
    }
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  /// <summary>
  /// Builds the x-axis for a graph: an array 0, 1, 2 and so on with one entry per element of the
  /// float pixel data. Only the length of that data is used.
  /// </summary>
  public class ImageSourceToGraphXLineConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      float[] ypoints = SharedImageManipulation.Get_Pixel_Data_As_Float((BitmapSource)value);

      double[] doubles = new double[ypoints.Length];
      int i = 0;
      foreach (var item in ypoints)
      {
        doubles[i] = (double)i;
        ++i;
      }
      return doubles;

    }
    public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  public class ImageSourceToGraphYLineConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Keeps elements whose index is at most PixelWidth times half the height, using integer
      // division. For example, width 4 and height 5 give a limit of 8, so indices 0..8 are kept,
      // which is nine values.
      float[] ypoints = SharedImageManipulation.Get_Pixel_Data_As_Float((BitmapSource)value).Where((x, i) => i <= ((BitmapSource)value).PixelWidth * (((BitmapSource)value).PixelHeight/2)).ToArray();
      double[] doubles = Array.ConvertAll(ypoints, x => (double)x);
      return doubles;
    }
    public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  /// <summary>
  /// Visible only when every bound bool is true. Unlike MultiBoolToDoubleConverter, an unset or
  /// null binding gives Collapsed here.
  /// </summary>
  public class MultiBoolToVisibilityConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (!values.Contains(DependencyProperty.UnsetValue) && !values.Contains(null))
      {
        return values.Any(value => !(bool)value) ? Visibility.Collapsed : Visibility.Visible;
      }
      else
      {
        return Visibility.Collapsed;
      }
    }
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
