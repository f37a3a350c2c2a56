/*
 * Turns measurement errors into text by grouping each "code : message" pair under its metric id.
 * One layout is for logs and one is for dialogs.
 */
using System.Collections.Generic;
using System.Linq;
using AppearanceElementsApp.Models;

namespace AppearanceElementsApp.Business.Services.DeviceServices;

public static class MeasurementErrorFormatter
{
    public static string FormatForLog(IEnumerable<ErrorData> errors)
    {
        // In the log layout, groups are separated by a blank line and errors are indented two
        // spaces. For example, errors (M1, E1, bad) and (null, E2, x) become M1, then "  E1 :
        // bad", then a blank line, Unknown, then "  E2 : x".
        return string.Join(
            System.Environment.NewLine + System.Environment.NewLine,
            GroupByMetric(errors).Select(kvp =>
                $"{kvp.Key}:{System.Environment.NewLine}  {string.Join(System.Environment.NewLine + "  ", kvp.Value)}"));
    }

    public static string FormatForDialog(IEnumerable<ErrorData> errors)
    {
        return string.Join(
            System.Environment.NewLine,
            GroupByMetric(errors).Select(kvp =>
                kvp.Key + ": => " + string.Join(System.Environment.NewLine, kvp.Value)));
    }

    private static Dictionary<string, List<string>> GroupByMetric(IEnumerable<ErrorData> errors)
    {
        var grouped = new Dictionary<string, List<string>>();

        foreach (var error in errors)
        {
            // Errors without a metric id share the Unknown group.
            var metricId = error.ErrorMetricId ?? "Unknown";
            var errorText = $"{error.ErrorCode} : {error.ErrorMessage}";

            if (!grouped.ContainsKey(metricId))
                grouped[metricId] = new List<string>();

            grouped[metricId].Add(errorText);
        }

        return grouped;
    }
}
