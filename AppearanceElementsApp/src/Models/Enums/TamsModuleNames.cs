/*
 * Module names with HighGloss as zero, and no Unknown entry unlike AesthetixModuleNames.
 */
namespace AppearanceElementsApp.Models.Enums;

public enum TamsModuleNames
{
	HighGloss,
	LowGloss,
	VisualDemo
}
