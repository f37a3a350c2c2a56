// Stand-in for Ometrix.Services.OmetrixBridgeConfig of the maker's Ometrix libraries: how the Ometrix viewer is
// to be opened.
namespace Ometrix.Services;

/// <summary>The options the app opens the Ometrix viewer with.</summary>
/// <param name="StandaloneEnabled">Whether the viewer may run on its own.</param>
/// <param name="AiChatIncluded">Whether the viewer shows its AI chat.</param>
/// <param name="SelectedMetricIds">The metrics the user has chosen to see.</param>
public record OmetrixBridgeConfig(bool StandaloneEnabled, bool AiChatIncluded, IReadOnlyList<string> SelectedMetricIds);
