/*
 * Uses reflection to set to null every public property of an object whose type is an ImageSource.
 * For generic list properties whose element type is an ImageSource, it nulls each slot instead.
 * The lists and all other properties stay as they are.
 */
using System.Collections;
using System.Reflection;
using System.Windows.Media;

namespace AppearanceElementsApp.Core.Base.Helpers;

public static class MemoryHelper
{
    // --- Clear ImageSource references only ---
    public static void ClearImageSources(object compositeResult)
    {
        foreach (var prop in compositeResult.GetType().GetProperties())
        {
            if (typeof(ImageSource).IsAssignableFrom(prop.PropertyType))
            {
                prop.SetValue(compositeResult, null);
            }
            else if (prop.PropertyType.IsGenericType && typeof(IList).IsAssignableFrom(prop.PropertyType))
            {
                // Only the first type argument is checked, so both List<ImageSource> and
                // List<BitmapImage> qualify.
                var elementType = prop.PropertyType.GetGenericArguments()[0];
                if (typeof(ImageSource).IsAssignableFrom(elementType))
                {
                    // A null list is skipped, and the list keeps its count because only its slots
                    // are emptied.
                    if (prop.GetValue(compositeResult) is IList list)
                    {
                        for (var i = 0; i < list.Count; i++)
                        {
                            list[i] = null;
                        }
                    }
                }
            }
        }
    }
}
