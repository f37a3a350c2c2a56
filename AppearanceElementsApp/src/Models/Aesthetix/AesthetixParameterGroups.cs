using System;

namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Identifies a related group of Aesthetix parameters. Flags, so a parameter can belong to more than
/// one group at the same time.
/// </summary>
[Flags]
public enum AesthetixParameterGroups
{
	/// <summary>
	/// Zero so that a value with no group bit set tests false against every flag.
	/// </summary>
	None = 0,

	/// <summary>
	/// Each group owns one bit, so Scratch | Drill is 2 + 8 = 10.
	/// </summary>
	Texture = 1 << 0,
	Scratch = 1 << 1,
	CrossCut = 1 << 2,
	Drill = 1 << 3
}
