/*
 * Provides WPF binding converters, a loader for text embedded in the assembly, visual-tree search
 * extensions, and an attached property that turns lightly tagged text into formatted TextBlock
 * inlines. Each converter is a separate one-way conversion, and every ConvertBack throws. Setting
 * FormattedText triggers OnFormattedTextChanged, which clears the TextBlock's inlines and refills
 * them from ParseInlines. ParseInlines walks the [b] and [i] tags, recursing into each tagged span
 * with the formatting gathered so far. It hands every untagged stretch to SplitLines, which
 * creates the actual Run and LineBreak elements.
 */
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace AppearanceElementsApp.UI.Resources.Shared
{
    /// <summary>
    /// Reports whether a metric-ID collection has an entry whose text contains the converter
    /// parameter; a null or empty collection yields true, so the result defaults to true when there
    /// is nothing to check.
    /// </summary>
    public class MetricIDsToBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be an ObservableCollection of AesthetixMetricIds; any other non-null
            // type makes the cast throw.
            if (value != null && ((ObservableCollection<AesthetixMetricIds>)value).Count > 0)
            {
                foreach (var metric in (ObservableCollection<AesthetixMetricIds>)value)
                {
                    // Matching is a case-sensitive substring test on the enum member's name, so a
                    // parameter "AB" matches names such as "XAB" and "ABY". A null parameter never
                    // matches, giving false for a non-empty collection, and a non-string parameter
                    // throws on the cast.
                    if (parameter != null && metric.ToString().Contains((string)parameter))
                    {
                        return true;
                    }
                }

                return false;
            }

            return true;
        }

        public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Shows the element only when the module's Name equals the parameter's text. An unset or null
    /// value gives Collapsed, and a null parameter is compared as null, so it matches only a module
    /// whose Name is null.
    /// </summary>
    [ValueConversion(typeof(AesthetixModule), typeof(Visibility), ParameterType = typeof(AesthetixModuleNames))]
    public class ModuleNameToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != System.Windows.DependencyProperty.UnsetValue && value != null)
                return ((AesthetixModule)value).Name == (parameter != null ? parameter.ToString() : null) ? Visibility.Visible : Visibility.Collapsed;
            else return Visibility.Collapsed;
        }

        public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Same comparison as ModuleNameToVisibility, but yields a bool, with false for an unset or
    /// null value.
    /// </summary>
    [ValueConversion(typeof(AesthetixModule), typeof(bool), ParameterType = typeof(AesthetixModuleNames))]
    public class ModuleNameToBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != System.Windows.DependencyProperty.UnsetValue && value != null)
                return ((AesthetixModule)value).Name == (parameter != null ? parameter.ToString() : null) ? true : false;
            else return false;
        }

        public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(AesthetixModule), typeof(bool), ParameterType = typeof(AesthetixModuleNames))]
    public class InverseModuleNameToBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True when the module's Name differs from the parameter's text; there is no
            // UnsetValue or null check here, so both the value and the parameter must be present.
            return ((AesthetixModule)value).Name != parameter.ToString() ? true : false;
        }

        public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(double), typeof(double))]
    public class MultiDoubleSmallestConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Yields the smallest bound value, e.g. 300.0 and 250.5 give 250.5, and falls back to
            // 1 if any binding is unset or null. Cast<double> unboxes, so each value must already
            // be a boxed double; a boxed int throws InvalidCastException.
            if (!values.Contains(System.Windows.DependencyProperty.UnsetValue) && !values.Contains(null))
                return values.Cast<double>().ToArray().Min();
            else return 1;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(int[]), typeof(System.Windows.Media.Color))]
    public class RgbConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Builds an opaque colour from the first three values as red, green and blue, and
            // ignores any extra values. Convert.ToByte rounds fractional numbers, e.g. 12.6
            // becomes 13, and throws OverflowException outside 0–255.
            if (!values.Contains(System.Windows.DependencyProperty.UnsetValue) && !values.Contains(null))
            {
                byte red = System.Convert.ToByte(values[0]);
                byte green = System.Convert.ToByte(values[1]);
                byte blue = System.Convert.ToByte(values[2]);

                return System.Windows.Media.Color.FromRgb(red, green, blue);
            }
            // Any unset or null input gives White rather than a partly built colour.
            return System.Windows.Media.Colors.White;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A static class for loading resources from the embedded dll.
    /// </summary>
    public static class ManifestResourceLoader
    {
        /// <summary>Loads a text file from the embedded dll if it exists.</summary>
        /// <param name="textFileName">A full or partial path to the text file in the embedded dll.</param>
        /// <returns>The text file as string if it exists inside the embedded dll. Otherwise returns string.Empty.</returns>
        public static string LoadTextFile(string textFileName)
        {
            Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Manifest resource names are the assembly name with spaces turned into underscores, a
            // dot, then the path with backslashes turned into dots. For example,
            // "Shaders\grid.txt" in an assembly named "My App" becomes "My_App.Shaders.grid.txt";
            // forward slashes are left unchanged.
            string textFileNameCorrect = textFileName.Replace("\\", ".");
            string resourceName = $"{assembly.GetName().Name?.Replace(" ", "_")}" +
                                  $".{textFileNameCorrect}";
            // GetManifestResourceStream returns null when no resource has exactly this name, which
            // leads to string.Empty below; the using block accepts a null stream.
            using (Stream? stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }

                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Extension methods that walk the visual tree through VisualTreeHelper, as opposed to the
    /// logical tree.
    /// </summary>
    public static class VisualTreeHelpers
    {
        /// <summary>
        /// Finds an ancestor in the visual tree of a specifed type by searching upwards.
        /// </summary>
        /// <typeparam name="T">The type of the object to find.</typeparam>
        /// <param name="child">The child object to search upwards from.</param>
        /// <returns>The ancestor element</returns>
        public static T? FindParentOfType<T>(this DependencyObject child)
            where T : DependencyObject
        {
            DependencyObject parent = child;
            do
            {
                // The search starts at the child's parent, so the child itself is never returned
                // even when it is a T. GetParent of the root returns null, which ends the loop and
                // makes the method return null.
                parent = VisualTreeHelper.GetParent(parent);
                T? result = parent as T;
                if (result != null)
                    return result;
            } while (parent != null);
            return null;
        }

        /// <summary>
        /// Finds all descendants in the visual tree of a specified type by searching down recursively.
        /// </summary>
        /// <typeparam name="T">The type of the object to find.</typeparam>
        /// <param name="depObj">The parent object to search downwards from.</param>
        /// <returns>A list of descendant objects.</returns>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj == null)
            {
                yield break;
            }

            // Depth-first, pre-order: a matching child is yielded before its own descendants, and
            // matches nested inside other matches are yielded as well. Because this is an
            // iterator, the tree is read only while the caller enumerates.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject ithChild = VisualTreeHelper.GetChild(depObj, i);
                if (ithChild == null)
                {
                    continue;
                }
                if (ithChild is T child)
                {
                    yield return child;
                }
                foreach (T childOfChild in FindVisualChildren<T>(ithChild))
                {
                    yield return childOfChild;
                }
            }
        }
    }

    public static class TextBlockHelper
    {
        /// <summary>
        /// Attached string property whose change callback replaces the TextBlock's Inlines, which
        /// also replaces any Text set earlier. The default is null, which creates no inlines.
        /// </summary>
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.RegisterAttached(
                "FormattedText",
                typeof(string),
                typeof(TextBlockHelper),
                new PropertyMetadata(null, OnFormattedTextChanged));

        public static void SetFormattedText(TextBlock element, string value)
        {
            element.SetValue(FormattedTextProperty, value);
        }

        public static string GetFormattedText(TextBlock element)
        {
            return (string)element.GetValue(FormattedTextProperty);
        }

        private static void OnFormattedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only TextBlocks react; on any other object the value is stored and ignored. A null
            // new value leaves the existing inlines as they are.
            if (d is TextBlock textBlock)
            {
                // The object that was passed from the source to the target
                if (e.NewValue is string newText)
                {
                    // Clearing first stops repeated changes from appending to the previous
                    // content.
                    textBlock.Inlines.Clear();
                    foreach (var inline in ParseInlines(newText))
                        textBlock.Inlines.Add(inline);
                }
            }
        }

        /// <summary>
        /// The markup is [b]...[/b] and [i]...[/i], matched case-insensitively. Tags may nest, and
        /// the flags carry the enclosing formatting into recursive calls. For example,
        /// "a[b]x[i]y[/i][/b]z" yields "a" plain, "x" bold, "y" bold italic and "z" plain.
        /// </summary>
        private static IEnumerable<Inline> ParseInlines(string text, bool isBold = false, bool isItalic = false)
        {
            var pos = 0;
            while (pos < text.Length)
            {
                var nextBoldStart = text.IndexOf("[b]", pos, StringComparison.OrdinalIgnoreCase);
                var nextItalicStart = text.IndexOf("[i]", pos, StringComparison.OrdinalIgnoreCase);

                int nextTagStart = -1;
                string? tag = null;

                // Whichever tag opens first is handled next; the two searches can't return the
                // same index, so the strict comparison decides every case where both are found.
                if ((nextBoldStart != -1) && (nextItalicStart == -1 || (nextBoldStart < nextItalicStart)))
                {
                    nextTagStart = nextBoldStart;
                    tag = "[b]";
                }
                else if (nextItalicStart != -1)
                {
                    nextTagStart = nextItalicStart;
                    tag = "[i]";
                }
                // If both are -1 then break as no tags has been found
                if (nextTagStart == -1)
                {
                    // No More Tags Found
                    foreach (var textPart in SplitLines(text.Substring(pos), isBold, isItalic))
                        yield return textPart;
                    break;
                }
                else
                {
                    if (nextTagStart > pos)
                    {
                        foreach (var textPart in SplitLines(text.Substring(pos, nextTagStart - pos), isBold, isItalic))
                            yield return textPart;
                    }

                    // The closing tag is made by inserting a slash after the bracket, so "[b]"
                    // becomes "[/b]". The first closer of that kind after the opener ends the
                    // span.
                    string? endTag = tag?.Insert(1, "/");
                    int endTagIdx = -1;
                    if (endTag != null)
                    {
                        endTagIdx = text.IndexOf(endTag, nextTagStart, StringComparison.OrdinalIgnoreCase);
                    }

                    if (endTagIdx == -1)
                    {
                        // Unclosed tag
                        foreach (var textPart in SplitLines(text.Substring(nextTagStart), isBold, isItalic))
                            yield return textPart;
                        break;
                    }
                    else
                    {
                        // Skips the three-character opener. In "a[b]x[/b]y" the opener is at 1 and
                        // the closer at 5, so the inner text is Substring(4, 1) = "x"; pos then
                        // becomes 9 and parsing continues with "y".
                        var innerText = text.Substring(nextTagStart + 3, endTagIdx - nextTagStart - 3);
                        // Recursively parse for nested tags
                        foreach (var inline in ParseInlines(innerText, (isBold || tag == "[b]"), (isItalic || tag == "[i]")))
                        {
                            yield return inline;
                        }
                        pos = endTagIdx + 4; // Move past the end tag
                        tag = null;
                    }
                }
            }
        }

        /// <summary>
        /// Splits text by newlines and inserts LineBreak elements between them.
        /// </summary>
        private static IEnumerable<Inline> SplitLines(string text, bool isBold = false, bool isItalic = false)
        {
            // The separators are the literal escaped texts: a backslash followed by n, and
            // backslash-r backslash-n. Real line-break characters do not split. For example, the
            // text one, backslash, n, two gives Run "one", LineBreak, Run "two".
            var lines = text.Split(["\\r\\n", "\\n"], StringSplitOptions.None);

            for (int i = 0; i < lines.Length; i++)
            {
                // Empty pieces give no Run but still get their LineBreak, so consecutive
                // separators produce blank lines and a leading separator begins with a break.
                if (!string.IsNullOrEmpty(lines[i]))
                {
                    var run = new Run(lines[i]);
                    if (isBold) run.FontWeight = FontWeights.Bold;
                    if (isItalic) run.FontStyle = FontStyles.Italic;
                    yield return run;
                }

                // Add LineBreak between lines (but not after the last one)
                if (i < lines.Length - 1)
                    yield return new LineBreak();
            }
        }
    }
}
