namespace AppearanceElementsApp.Business.Settings
{
    /// <summary>
    /// Maps each help key to the last path segment of its article, and several keys may share one
    /// segment. With indexer initialisers a repeated key silently overwrites the earlier entry
    /// instead of throwing. The Default entry must stay in the map: GetDocId falls back to it when
    /// a key is missing or maps to null, and indexing it would throw KeyNotFoundException if it
    /// were absent.
    /// </summary>
    public static class HelpArticles
    {
        /// <summary>
        /// Key = (provider, article), Value = documentation path (no base URL)
        /// </summary>
        /// <remarks>
        /// Note that the value is the last part of the URL of the help article.
        /// e.g. https://www.example.com/help/articles/
        /// </remarks>
        private static readonly Dictionary<HelpArticleKey, string> _articleIds = new()
        {
            // Landing
            [HelpArticleKey.Default] = "WELCOME",
            [HelpArticleKey.Welcome] = "WELCOME",

            // Adjust parameter page
            [HelpArticleKey.HTextureParameters] = "TEXTURE_MODULE_ADJUST_PARAMETERS",
            [HelpArticleKey.HPolishingParameters] = "POLISHING_QUALITY_MODULE_ADJUST_PARAMETERS",
            [HelpArticleKey.HCrossCutParameters] = "CROSSCUT_MODULE_ADJUST_PARAMETERS",
            [HelpArticleKey.HLinearScratchParameters] = "LINEAR_SCRATCH_ADJUST_PARAMETERS",
            [HelpArticleKey.HBoringThicknessParameters] = "BORING_THICKNESS_MODULE_ADJUST_PARAMETERS",
            [HelpArticleKey.HDemoModule] = "DEMO_MODULE_FAQ",

            // Measurement Page
            [HelpArticleKey.HSurfaceBrilliancePreview] = "SURFACE_BRILLIANCE_PREVIEW",
            [HelpArticleKey.HEffectFinishPreview] = "EFFECT_FINISH_PREVIEW",
            [HelpArticleKey.HCalibrationHelp] = "CALIBRATION_HELP",
            [HelpArticleKey.HMetricHelpSurfaceBrilliance] = "METRIC_HELP_SURFACE_BRILLIANCE",
            [HelpArticleKey.HMetricHelpEffectFinish] = "METRIC_HELP_EFFECT_FINISH",
            [HelpArticleKey.HMetricHelpTexture] = "METRIC_HELP_TEXTURE",
            [HelpArticleKey.HMetricHelpCrossCutAdhesion] = "METRIC_HELP_CROSSCUT_ADHESION",
            [HelpArticleKey.HMetricHelpLinearScratch] = "METRIC_HELP_LINEAR_SCRATCH",
            [HelpArticleKey.HMetricHelpPolishingQuality] = "METRIC_HELP_POLISHING_QUALITY",

            // Utility Pages
            [HelpArticleKey.HAesthetixMeasureHelp] = "AESTHETIX_MEASURE_HELP",
            [HelpArticleKey.HIdInlineMeasureHelp] = "ID_INLINE_MEASURE_HELP",
            [HelpArticleKey.HLicenceManager] = "AE_LICENCE_MANAGER",
            [HelpArticleKey.HTamsMeasureHelp] = "TAMS_MEASURE_HELP",

            [HelpArticleKey.E1ApplicationHangsOnLoadingScreen] = "APP_HANGS_LOADING",
        };

        /// <summary>
        /// Gets the help article ID for the specified article key.
        /// </summary>
        /// <returns>The article ID if a match is found; otherwise, the default article ID.</returns>
        public static string GetDocId(HelpArticleKey article)
            => _articleIds.TryGetValue(article, out var page) && page != null
                ? page
                : _articleIds[HelpArticleKey.Default];
    }
}
