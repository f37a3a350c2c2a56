/*
 * The kind of data a column holds, where Text is zero and so the default.
 */
namespace AppearanceElementsApp.Models.Enums;

public enum IdDeviceColumnType
{
    Text,
    Numeric,
    Date,
    Checkbox
}
