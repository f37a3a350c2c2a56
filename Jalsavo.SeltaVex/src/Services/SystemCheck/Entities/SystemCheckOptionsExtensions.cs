using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalsavo.SeltaVex.Services.SystemCheck.Entities;

/// <summary>
/// Reads a check's parameters from its <see cref="SystemCheckOptions"/> and turns its outcome into a status.
/// </summary>
public static class SystemCheckOptionsExtensions
{
    /// <summary>The value given under <paramref name="key"/>, or <paramref name="fallback"/> when none is given.</summary>
    public static string GetOption(this SystemCheckOptions? options, string key, string fallback) =>
        options != null && options.Options.TryGetValue(key, out string? value) && !string.IsNullOrWhiteSpace(value)
            ? value
            : fallback;

    /// <summary>The comma- or semicolon-separated values given under <paramref name="key"/>.</summary>
    public static IReadOnlyList<string> GetOptionList(this SystemCheckOptions? options, string key, string fallback) =>
        options.GetOption(key, fallback)
            .Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToList();

    /// <summary>Passed, or else Failed — Warning where the options say an error is only a warning.</summary>
    public static SystemCheckStatus ToStatus(this SystemCheckOptions? options, bool passed) =>
        passed
            ? SystemCheckStatus.Passed
            : options?.ErrorIsWarning == true
                ? SystemCheckStatus.Warning
                : SystemCheckStatus.Failed;
}
