namespace AppearanceElementsApp.Business.Services.Plot3D;

/// <summary>Central place for <see cref="IPersistedSettingsService"/> keys used by 3D grain-plot controls.</summary>
public static class Plot3DViewStateKeys
{
    /// <summary>Global key for Aesthetix 3D grain-plot rendering style (FlatTexture vs Physical).</summary>
    public const string AesthetixTexture = "Aesthetix.Texture";
}
