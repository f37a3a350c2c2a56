/*
 * Per-check settings: ErrorIsWarning turns a failed outcome into Warning, and Options holds
 * check-specific string values.
 */
using System.Collections.Generic;

namespace Jalsavo.SeltaVex.Services.SystemCheck.Entities;

public class SystemCheckOptions
{
    public bool ErrorIsWarning { get; set; } = false;

    public Dictionary<string, string> Options { get; } = new();
}
