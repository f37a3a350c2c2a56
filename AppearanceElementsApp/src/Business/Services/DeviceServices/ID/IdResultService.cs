/*
 * Holds a single ID results service that is built lazily on first access to Instance, using a
 * vault service and a result converter resolved from the Ioc container.
 */
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Core.Base.Helpers;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.ID;
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.Sdk.Devices.Business.Converters;
using System.Windows;

namespace AppearanceElementsApp.Business.Services.DeviceServices.ID;

public partial class IdResultService : BaseResultsService<IdCompositeResult, IdModule>
{
    private static readonly object _lock = new object();
    private static IdResultService? _instance;

    public IdResultService(IVaultService vaultService, IMeasurementResultConverter<IdCompositeResult> converter) 
        : base(vaultService, converter)
    {
    }

    /// <summary>
    /// Gets the singleton instance of the IdResultService.
    /// </summary>
    public static IdResultService Instance
    {
        get
        {
            // The lock lets concurrent first calls build only one instance. The public constructor
            // can still create other instances outside this property.
            lock (_lock)
            {
                if (_instance != null)
                {
                    return _instance;
                }

                _instance = new IdResultService(
                    Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<IVaultService>(),
                    Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<IMeasurementResultConverter<IdCompositeResult>>());
                // The cache wraps the inherited cached results and is bound to the WPF application
                // dispatcher, so the first access needs Application.Current to exist.
                _instance.CompositeResultCache = new SynchronizedObservableCollectionCache<IdCompositeResult>(_instance.CachedCompositeResults, Application.Current.Dispatcher, true);
                _instance.CurrentModule = IdModule.Default;
                // The default module and a page size of 100 are set only when the instance is
                // first built.
                _instance.MeasurementPageSize = 100;
                return _instance;
            }
        }
    }

    /// <summary>
    /// Empty on purpose: an updated ID result gets no extra processing here.
    /// </summary>
    protected override void OnResultUpdated(IdCompositeResult compositeResult)
    {
    }

    [ObservableProperty] private bool _isCalculatingBandImage;
}
