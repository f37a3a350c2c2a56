using System.Collections.ObjectModel;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.VisualDemo;
using Jalsavo.SeltaVex.Services.Ioc;
using Timer = System.Timers.Timer;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.EffectFinish;

public partial class EffectFinishModuleViewModel
{
    #region Constants

    /// <summary>How long each ring LED stays lit during the LED animation, in milliseconds.</summary>
    private const double _ledAnimationInterval = 1000;

    #endregion

    #region Constructor

    /// <summary>
    /// Creates the Effect Finish module for the current user's configuration of that module.
    /// </summary>
    public EffectFinishModuleViewModel()
        : base(UserService.GetUserConfigAesthetixModuleByModule(UserService.Instance.CurrentUser,
            Ioc.Resolve<IAesthetixModuleService>().GetModuleById(AesthetixModuleIds.EffectFinish)))
    {
        // AspecArcs is created once and never replaced. GenerateAspecArcs clears and refills this
        // same instance, so bindings to it stay valid.
        AspecArcs = new ObservableCollection<ArcSegmentModel>();
        // AutoReset makes the timer fire every interval until it is stopped. The Elapsed handler
        // is attached in OnActivated, not here.
        _ledAnimationTimer = new Timer(_ledAnimationInterval) { AutoReset = true };
    }

    #endregion
}
