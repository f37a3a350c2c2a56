// Stand-in for FontAwesome6's EFontAwesomeIcon enum: only the icons the application names
// (in code and through Enum.Parse of "Regular_Copy"/"Regular_FloppyDisk").
namespace FontAwesome6;

/// <summary>
/// The Font Awesome 6 icons the application shows, named "{Style}_{Icon}".
/// </summary>
public enum EFontAwesomeIcon
{
    /// <summary>No icon; nothing is drawn.</summary>
    None,

    /// <summary>Copy (two overlapping sheets).</summary>
    Regular_Copy,

    /// <summary>Save (a floppy disk).</summary>
    Regular_FloppyDisk,

    /// <summary>A filled circle with a check mark.</summary>
    Solid_CircleCheck,

    /// <summary>A filled circle with an exclamation mark.</summary>
    Solid_CircleExclamation,

    /// <summary>A filled circle with an "i".</summary>
    Solid_CircleInfo
}
