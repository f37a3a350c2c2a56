using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules;
using AppearanceElementsApp.UI.User_Controls.Tams.Modules;
using AppearanceElementsApp.UI.Views.AesthetixDeviceView;
using AppearanceElementsApp.UI.Views.DataCollectionPage;
using AppearanceElementsApp.UI.Views.HomePage;
using AppearanceElementsApp.UI.Views.IdDeviceView;
using AppearanceElementsApp.UI.Views.TamsDeviceView;
using Jalsavo.SeltaVex.Services.Ioc;
using AppearanceElementsApp.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using AppearanceElementsApp.Models.Enums;
using Newtonsoft.Json;

namespace AppearanceElementsApp.Business.Services.App;

/// <summary>
/// Navigation service that is thread safe and will dispose of the current view model when navigating to a new one.
/// It allows for navigation between a main view model and a sub view model, and their respective parameters.
/// </summary>
public class NavigationService : ObservableObject
{
    #region Singleton

    /// <summary>
    /// Every read of Instance takes this lock, so only one instance is ever created even when the
    /// first reads race.
    /// </summary>
    private static readonly Lock _lock = new();
    private static NavigationService _instance;

    public static NavigationService Instance
    {
        get
        {
            using (_lock.EnterScope())
            {
                return  _instance ?? (_instance = new NavigationService());
            }
        }
    }

    #endregion

    #region Current

    private ObservableObject _currentMainViewModel;

    /// <summary>
    /// The current main view model.
    /// </summary>
    public ObservableObject CurrentMainViewModel
    {
        get => _currentMainViewModel;
        set
        {
            // The outgoing view model is deactivated before it is disposed, so an
            // ObservableRecipient stops receiving messenger messages before it is torn down. The
            // new one is activated only after it is stored.
            if (_currentMainViewModel is ObservableRecipient previous) previous.IsActive = false;
            (_currentMainViewModel as IDisposable)?.Dispose();
            _currentMainViewModel = value;
            if (_currentMainViewModel is ObservableRecipient current) current.IsActive = true;

            // PropertyChanged is raised even when the same instance is assigned again. In that
            // case it has already been deactivated and disposed.
            OnPropertyChanged();
        }
    }

    private ObservableObject _currentSubViewModel;

    /// <summary>
    /// The current sub view model.
    /// </summary>
    public ObservableObject CurrentSubViewModel
    {
        get => _currentSubViewModel;
        set
        {
            if (_currentSubViewModel is ObservableRecipient previous) previous.IsActive = false;
            (_currentSubViewModel as IDisposable)?.Dispose();
            _currentSubViewModel = value;
            if (_currentSubViewModel is ObservableRecipient current) current.IsActive = true;

            OnPropertyChanged();
        }
    }

    private AesthetixModuleBaseViewModel _currentModuleViewModel;

    /// <summary>
    /// The current module view model.
    /// </summary>
    public AesthetixModuleBaseViewModel CurrentModuleViewModel
    {
        get => _currentModuleViewModel;
        set
        {
            // The module and algorithm slots are mutually exclusive. Assigning a non-null module
            // clears the algorithm slot and notifies its binding. Assigning null leaves the
            // algorithm slot as it is.
            if (_currentAlgoViewModel != null && value != null)
            {
                if (_currentAlgoViewModel is ObservableRecipient algo) algo.IsActive = false;
                _currentAlgoViewModel = null;
                OnPropertyChanged(nameof(CurrentAlgoViewModel));
            }
            if (_currentModuleViewModel is ObservableRecipient previous) previous.IsActive = false;
            (_currentModuleViewModel as IDisposable)?.Dispose();
            _currentModuleViewModel = value;
            if (_currentModuleViewModel is ObservableRecipient current) current.IsActive = true;

            OnPropertyChanged();
        }
    }

    private TamsModuleBaseViewModel _currentAlgoViewModel;

    /// <summary>
    /// The current algorithm view model.
    /// </summary>
    public TamsModuleBaseViewModel CurrentAlgoViewModel
    {
        get => _currentAlgoViewModel;
        set
        {
            // This mirrors the module setter. A non-null algorithm clears the module slot,
            // deactivating and disposing it first.
            if (_currentModuleViewModel != null && value != null)
            {
                if (_currentModuleViewModel is ObservableRecipient module) module.IsActive = false;
                (_currentModuleViewModel as IDisposable)?.Dispose();
                _currentModuleViewModel = null;
                OnPropertyChanged(nameof(CurrentModuleViewModel));
            }
            if (_currentAlgoViewModel is ObservableRecipient previous) previous.IsActive = false;
            (_currentAlgoViewModel as IDisposable)?.Dispose();
            _currentAlgoViewModel = value;
            if (_currentAlgoViewModel is ObservableRecipient current) current.IsActive = true;

            OnPropertyChanged();
        }
    }

    #endregion
    #region Navigation

    /// <summary>
    /// Navigates to the main view based on the given parameters.
    /// </summary>
    /// <typeparam name="TViewModel">The type of the view model.</typeparam>
    public void NavigateToMain<TViewModel>()
        where TViewModel : ObservableObject
    {
        CurrentModuleViewModel = null;
        CurrentSubViewModel = null;
        // A request for the home page is redirected to the data collection page. HomePageViewModel
        // itself is never resolved here.
        if (typeof(TViewModel) == typeof(HomePageViewModel))
        {
            CurrentMainViewModel = Ioc.Resolve<DataCollectionPageViewModel>();
            return;
        }

        CurrentMainViewModel = Ioc.Resolve<TViewModel>();
    }

    /// <summary>
    /// Navigates to a sub view based on the given parameters.
    /// The view model type must have a constructor with the given parameters.
    /// </summary>
    /// <typeparam name="TViewModel">The type of the view model.</typeparam>
    /// <param name="parameters">The parameters to pass to the view model.</param>
    public void NavigateToSub<TViewModel>(params object[] parameters)
        where TViewModel : ObservableObject
    {
        CurrentModuleViewModel = null;
        CurrentAlgoViewModel = null;
        // The sub view model is built by reflection, not by the container. The argument list must
        // match a public constructor of TViewModel or CreateInstance throws.
        CurrentSubViewModel = (ObservableObject)Activator.CreateInstance(typeof(TViewModel), parameters);
    }

    /// <summary>
    /// Navigates to the module view models to display the device module view.
    /// </summary>
    /// <typeparam name="TViewModel">The type of the view model.</typeparam>
    public void NavigateToModule<TViewModel>()
        where TViewModel : AesthetixModuleBaseViewModel
    {
        // If a module of the same type is already shown, it is kept, along with its state.
        if(_currentModuleViewModel is TViewModel)
            return;
            
        CurrentAlgoViewModel = null;
        // Clearing first tears down the old module before the new one is resolved.
        CurrentModuleViewModel = null;
        CurrentModuleViewModel = Ioc.Resolve<TViewModel>();
    }

    /// <summary>
    /// Navigates to the algorithm view models to display the device algorithm view.
    /// </summary>
    /// <typeparam name="TViewModel">The type of the view model.</typeparam>
    public void NavigateToAlgo<TViewModel>()
        where TViewModel : TamsModuleBaseViewModel
    {
        // If an algorithm of the same type is already shown, it is kept.
        if (_currentAlgoViewModel is TViewModel)
            return;

        CurrentModuleViewModel = null;
        CurrentAlgoViewModel = Ioc.Resolve<TViewModel>();
    }

    /// <summary>
    /// Navigates to a main view based on the given parameters.
    /// The view model type must be registered in the IoC container.
    /// Required for navigating from xaml files.
    /// </summary>
    /// <param name="viewModelType">The type of the view model.</param>
    public void NavigateToMain(Type viewModelType)
    {
        CurrentModuleViewModel = null;
        CurrentSubViewModel = null;
        // If the type does not resolve to an ObservableObject, the main view is left unchanged.
        // The module and sub slots have still been cleared.
        var viewModel = Ioc.Resolve(viewModelType) as ObservableObject;
        if (viewModel != null)
        {
            CurrentMainViewModel = viewModel;
        }
    }

    /// <summary>
    /// Navigates to a sub view based on the given parameters.
    /// The view model type must be registered in the IoC container.
    /// Required for navigating from xaml files.
    /// The view model type must have a constructor with the given parameters.
    /// </summary>
    /// <param name="viewModelType">The type of the view model.</param>
    public void NavigateToSub(Type viewModelType)
    {
        CurrentModuleViewModel = null;
        CurrentAlgoViewModel = null;
        // On a failed resolve, the module and algorithm slots are left cleared and the sub view is
        // left as it was.
        var viewModel = Ioc.Resolve(viewModelType) as ObservableObject;
        if (viewModel != null)
        {
            CurrentSubViewModel = viewModel;
        }
    }

    public void NavigateToDeviceView(DeviceBase device)
    {
        // Device types not listed here cause no navigation.
        switch(device.Type)
        {
            case DeviceType.Aesthetix:
                NavigateToSub<AesthetixDeviceViewModel>();
                break;
            case DeviceType.Tams:
                NavigateToSub<TamsDeviceViewModel>();
                break;
            case DeviceType.IdMini:
            case DeviceType.IdInline:
            case DeviceType.IdMock:
                NavigateToSub<IdDeviceViewModel>();
                break;
        }
    }

    #endregion

    #region Load & Save

    private readonly string _navigationStateFile = Path.Combine(AppService.SettingsPath, "NavigationState.json");

    /// <summary>
    /// Saves the current navigation state to a file.
    /// </summary>
    public void SaveState()
    {
        // create a list of NavigationAction objects with each action in the order they were performed
        List<NavigationAction> actions = [];
        // Only the main and sub views are recorded, main first, so a replay rebuilds the main view
        // before the sub view. Module and algorithm views are not saved.
        if (_currentMainViewModel != null)
        {
            // FullName is stored so that the type can be looked up again by name when the state is
            // read back.
            actions.Add(new NavigationAction{ Action = "NavigateToMain", ViewModelType = _currentMainViewModel.GetType().FullName });
        }
        if (_currentSubViewModel != null)
        {
            actions.Add(new NavigationAction{ Action = "NavigateToSub", ViewModelType = _currentSubViewModel.GetType().FullName });
        }

        NavigationState state = new()
        {
            Actions = actions
        };

        var json = JsonConvert.SerializeObject(state, Formatting.Indented);
        File.WriteAllText(Path.Combine(AppService.SettingsPath, _navigationStateFile), json);
    }

    #endregion
}
