/*
 * Keys for help articles, used with IHelpService.ShowHelp(HelpArticleKey). Default is 0, so an
 * unset key means Default. The sample document id in IHelpService, HTextureParameters, also
 * appears here as a member name.
 */
namespace AppearanceElementsApp.Business.Settings;

public enum HelpArticleKey
{
    Default,
    Welcome,
    HTextureParameters,
    HPolishingParameters,
    HCrossCutParameters,
    HLinearScratchParameters,
    HBoringThicknessParameters,
    HDemoModule,
    HSurfaceBrilliancePreview,
    HEffectFinishPreview,
    HCalibrationHelp,
    HMetricHelpSurfaceBrilliance,
    HMetricHelpEffectFinish,
    HMetricHelpTexture,
    HMetricHelpCrossCutAdhesion,
    HMetricHelpLinearScratch,
    HMetricHelpPolishingQuality,
    HAesthetixMeasureHelp,
    HIdInlineMeasureHelp,
    HTamsMeasureHelp,
    HLicenceManager,
    E1ApplicationHangsOnLoadingScreen
}
