/*
 * Drives a step-by-step calibration wizard for the current Aesthetix device. It loads the device's
 * licensed calibrations plus placeholder entries for unlicensed modules, then moves through a
 * start page, per-calibration instruction steps and a summary page, saving calibration dates
 * through the calibration service. Start, Next and Skip pick a licensed calibration, and
 * ChangeCalibrationByIndex builds its steps. ProceedToNextStep and BackToPreviousStep move between
 * steps, while HandleExitCommand and HandleEnterCommand run each step's device commands through
 * AsyncHelper.RunInThread. IsOnStartPage, IsOnSummaryPage, IsRetryStep and the step flags together
 * decide PrimaryAction, and a device change reloads the list until Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.AesthetixCellCalibrationEntryInstruction;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.AesthetixGlossCalibrationEntryInstruction;
using AppearanceElementsApp.UI.User_Controls.GenericEntryInstruction;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.AesthetixCalibrationManager;

public partial class AesthetixCalibrationManagerViewModel : ObservableRecipient, IDisposable
{
    /// <summary>
    /// Services are resolved from the Ioc container when the view model is constructed rather than
    /// passed in.
    /// </summary>
    private readonly ICalibrationService _calibrationService = Ioc.Resolve<ICalibrationService>();

    private readonly ILicenceService _licenceService = Ioc.Resolve<ILicenceService>();

    private readonly IAesthetixModuleService _moduleService = Ioc.Resolve<IAesthetixModuleService>();

    private readonly IDialogService _dialogService = Ioc.Resolve<IDialogService>();

    /// <summary>
    /// Licensed calibrations come first, followed by unlicensed placeholders sorted by name;
    /// CurrentCalibrationIndex and FindNextLicensedIndex index into this list.
    /// </summary>
    [ObservableProperty] private ObservableCollection<CalibrationProperties> _availableCalibrations = [];

    [ObservableProperty] private CalibrationProperties? _currentCalibration;

    [ObservableProperty] private int _currentCalibrationIndex;

    /// <summary>
    /// The refresh task is started but not awaited, so the list may fill in after the constructor
    /// returns; the subscription makes later device changes reload it.
    /// </summary>
    public AesthetixCalibrationManagerViewModel()
    {
        RefreshCalibrationList();
        DeviceService.Instance.PropertyChanged += DeviceInstanceOnPropertyChanged;
    }

    private void DeviceInstanceOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a change of the current device reloads; other DeviceService property changes are
        // ignored.
        if (e.PropertyName == nameof(DeviceService.CurrentDevice))
        {
            RefreshCalibrationList();
        }
    }

    [ObservableProperty] private bool _isOnStartPage = true;

    [ObservableProperty] private bool _isOnSummaryPage;

    [ObservableProperty] private CalibrationPrimaryAction _primaryAction;

    /// <summary>
    /// Derived, so the start and summary page change handlers raise its notification manually.
    /// </summary>
    public bool IsWizardActive => !IsOnStartPage && !IsOnSummaryPage;

    [ObservableProperty] private bool _isBusy;

    [ObservableProperty] private ObservableCollection<InstructionViewModelBase>? _steps;

    [ObservableProperty] private InstructionViewModelBase? _currentStep;

    [ObservableProperty] private int _currentStepIndex;

    /// <summary>
    /// Set when the user leaves a step that has an enter command, so the next primary click reruns
    /// instead of advancing.
    /// </summary>
    [ObservableProperty] private bool _isRetryStep;

    [ObservableProperty] private bool _isErrorStep;

    [ObservableProperty] private bool _onFirstStep = true;

    [ObservableProperty] private bool _onLastStep;

    [ObservableProperty] private int _instructionFontSize = 12;

    [ObservableProperty] private int _stepFontSize = 12;

    [ObservableProperty] private FontFamily _stepFontFamily = FontFamily.GenericSansSerif;

    [ObservableProperty] private int? _stepItemSpacing;

    /// <summary>
    /// Computed, so RefreshCalibrationList raises its change notification and requeries
    /// StartCommand itself.
    /// </summary>
    public bool HasLicensedCalibrations => AvailableCalibrations.Any(c => c.IsLicensed);

    private void UpdatePrimaryAction()
    {
        // The first matching arm wins: the start page overrides everything, then summary, then
        // retry. Example: on the last step of the last licensed calibration with IsRetryStep false
        // the result is Finish; on the last step of an earlier one it is NextCalibration.
        PrimaryAction = this switch
        {
            { IsOnStartPage: true } => CalibrationPrimaryAction.Start,
            { IsOnSummaryPage: true } => CalibrationPrimaryAction.Close,
            { IsRetryStep: true } => CalibrationPrimaryAction.Retry,
            { OnLastStep: true } when IsCurrentCalibrationLast => CalibrationPrimaryAction.Finish,
            { OnLastStep: true } => CalibrationPrimaryAction.NextCalibration,
            _ => CalibrationPrimaryAction.Proceed
        };
    }

    [RelayCommand(CanExecute = nameof(HasLicensedCalibrations))]
    [LogCommand]
    private void Start()
    {
        // Start is enabled only while some calibration is licensed; -1 here means none was found.
        var nextIndex = FindNextLicensedIndex(0);
        if (nextIndex < 0)
        {
            return;
        }

        ChangeCalibrationByIndex(nextIndex);
    }

    [RelayCommand]
    [LogCommand]
    private void Finish()
    {
        GoToSummary();
    }

    /// <summary>
    /// Clearing Steps and CurrentStep leaves no step whose commands could run; the page flag
    /// setters trigger the IsWizardActive notification and the primary action update.
    /// </summary>
    private void GoToSummary()
    {
        Steps = null;
        CurrentStep = null;
        IsOnSummaryPage = true;
        IsOnStartPage = false;
    }

    /// <summary>
    /// A null step counts as valid, so Proceed stays enabled when no step is current.
    /// </summary>
    private bool IsValid => CurrentStep?.HasErrors != true;

    /// <summary>
    /// FindLastIndex returns -1 when nothing is licensed, so this is then false for every index of
    /// 0 or more. Example: licensed, licensed, unlicensed gives last licensed index 1.
    /// </summary>
    public bool IsCurrentCalibrationLast => CurrentCalibrationIndex ==
                                            AvailableCalibrations.ToList().FindLastIndex(c => c.IsLicensed);

    [RelayCommand(CanExecute = nameof(IsValid))]
    [LogCommand]
    private async Task ProceedToNextStep()
    {
        try
        {
            if (CurrentStep != null)
            {
                CurrentStep.ModifyUnlock = false;
            }

            // The exit command of the step being left, such as an entry step's exit command,
            // finishes before the index moves.
            await HandleExitCommand();
            // In retry mode the index stays put and only the current step's enter command reruns;
            // the bounds check keeps the index on the last step when already there.
            if (!IsRetryStep)
            {
                if (Steps != null && CurrentStepIndex + 1 <= Steps.Count - 1)
                {
                    MoveToStep(CurrentStepIndex + 1);
                }

                CheckStepLogic();
            }

            // Cleared before the enter command runs, so a failing command can set it again through
            // BackToPreviousStep.
            IsRetryStep = false;

            // The new step's enter command may call ProceedToNextStep or BackToPreviousStep in
            // turn; exceptions from that chain are logged here rather than rethrown.
            await HandleEnterCommand();
        }
        catch (Exception e)
        {
            RLog.Error(e, "Error in ProceedToNextStep");
        }
    }

    [RelayCommand]
    [LogCommand]
    private void BackToPreviousStep()
    {
        try
        {
            if (CurrentStep != null)
            {
                CurrentStep.ModifyUnlock = false;
                // Leaving a step with an enter command arms retry mode. Trace: Gloss step 3's
                // calibration returns non-zero, HandleEnterCommand calls this, IsRetryStep becomes
                // true and step 2 shows Retry; clicking it keeps step 2, clears the flag and
                // reruns step 2's enter command, if any.
                IsRetryStep = CurrentStep.HasOnEnterCommand;

                // On the first step the index stays at 0 while the flags are recomputed.
                if (CurrentStepIndex - 1 >= 0)
                {
                    MoveToStep(CurrentStepIndex - 1);
                }

                CheckStepLogic();
            }
        }
        catch (Exception e)
        {
            RLog.Error(e, "Error in BackToPreviousStep");
        }
    }

    [RelayCommand]
    [LogCommand]
    private void Next()
    {
        // Next and Skip both jump to the next licensed calibration after the current one, or to
        // the summary when none is left; neither saves anything.
        var nextIndex = FindNextLicensedIndex(CurrentCalibrationIndex + 1);
        if (nextIndex < 0)
        {
            GoToSummary();
            return;
        }

        ChangeCalibrationByIndex(nextIndex);
    }

    [RelayCommand]
    [LogCommand]
    private void Skip()
    {
        var nextIndex = FindNextLicensedIndex(CurrentCalibrationIndex + 1);
        if (nextIndex < 0)
        {
            GoToSummary();
            return;
        }

        ChangeCalibrationByIndex(nextIndex);
    }

    /// <summary>
    /// IsCurrentCalibrationLast is computed, so it is notified whenever the index changes.
    /// </summary>
    partial void OnCurrentCalibrationIndexChanged(int value)
    {
        OnPropertyChanged(nameof(IsCurrentCalibrationLast));
    }

    partial void OnIsOnStartPageChanged(bool value)
    {
        OnPropertyChanged(nameof(IsWizardActive));
        UpdatePrimaryAction();
    }

    partial void OnIsOnSummaryPageChanged(bool value)
    {
        OnPropertyChanged(nameof(IsWizardActive));
        UpdatePrimaryAction();
    }

    partial void OnIsRetryStepChanged(bool value) => UpdatePrimaryAction();

    /// <summary>
    /// Start, Next and Skip only pass indices found by FindNextLicensedIndex, never -1. An index at
    /// or past the end wraps to 0; example: with 3 calibrations, index 3 selects index 0.
    /// </summary>
    public void ChangeCalibrationByIndex(int index)
    {
        if (AvailableCalibrations.Count <= 0)
        {
            return;
        }

        CurrentCalibrationIndex = index;

        if (CurrentCalibrationIndex >= AvailableCalibrations.Count)
        {
            CurrentCalibrationIndex = 0;
        }

        CurrentCalibration = AvailableCalibrations[CurrentCalibrationIndex];

        // An unlicensed entry never gets steps: the wizard returns to the start page and a licence
        // dialog is shown.
        if (!CurrentCalibration.IsLicensed)
        {
            Steps = null;
            CurrentStep = null;
            IsOnStartPage = true;
            IsOnSummaryPage = false;
            ShowLicenceMissingInfo(CurrentCalibration);
            return;
        }

        IsOnStartPage = false;
        IsOnSummaryPage = false;
        // ConfigureCalibrationSteps resets to the first step, so CheckStepLogic then sets
        // OnFirstStep and recomputes PrimaryAction.
        ConfigureCalibrationSteps(CurrentCalibration);
        CheckStepLogic();
    }

    private void ShowLicenceMissingInfo(CalibrationProperties calibration)
    {
        // Takes the first module without a valid licence that offers a calibration of this name;
        // if none matches, the dialog gets a null module id and the calibration name for display.
        var module = _moduleService.AvailableModules.FirstOrDefault(m =>
            !m.IsLicenceValid && m.AvailableCalibrations.Any(c => c.Name == calibration.Name));
        LicenceMessages.ShowModuleNotLicensed(
            _dialogService,
            _licenceService,
            module?.Guid.ToString(),
            module?.DisplayName ?? calibration.Name);
    }

    private int FindNextLicensedIndex(int startIndex)
    {
        // Negative start indices are clamped to 0; -1 means no licensed entry exists at or after
        // startIndex.
        for (var i = Math.Max(0, startIndex); i < AvailableCalibrations.Count; i++)
        {
            if (AvailableCalibrations[i].IsLicensed)
            {
                return i;
            }
        }

        return -1;
    }

    private void ConfigureCalibrationSteps(CalibrationProperties calibration)
    {
        var baseDevice = DeviceService.Instance.CurrentDevice;

        // With no Aesthetix device the existing Steps and CurrentStep are left as they were.
        if (baseDevice is not AesthetixDevice device)
        {
            return;
        }

        var steps = new List<InstructionViewModelBase>();

        // Each list opens with an editable entry step whose exit command runs when the user
        // proceeds, and ends with a step whose enter command records and saves the calibration.
        switch (calibration.Name)
        {
            case "Gloss":
                // Gloss runs entry, Gloss_White image, VGU calibration, Gloss_Black image, SGU
                // calibration, then save. Calibration steps set OnCommandCompleteProceed so
                // success advances by itself. The save step runs UpdateCalibrationData on the
                // Application dispatcher so collection changes happen on the UI thread, and
                // .Result makes the command wait and return that method's int.
                steps.AddRange([
                    new AesthetixGlossCalibrationEntryInstructionViewModel(device, "LOC_Calibrate_Gloss_Step_1_Title", "LOC_Calibrate_Gloss_Step_1_Instruction")
                    {
                        CanModifyValue = true,
                        HasOnExitCommand = true
                    },
                    new InstructionViewModelBase("LOC_Calibrate_Gloss_Step_2_Title",
                        "LOC_Calibrate_Gloss_Step_2_Instruction")
                    {
                        Image = CalibrationImageProvider.GetImage("Gloss_White")
                    },
                    new InstructionViewModelBase("LOC_Calibrate_Gloss_Step_3_Title",
                        "LOC_Calibrate_Gloss_Step_3_Instruction")
                    {
                        HasOnEnterCommand = true,
                        OnEnterCommand = _ => device.Calibrate_Gloss("VGU"),
                        OnCommandCompleteProceed = true
                    },
                    new InstructionViewModelBase("LOC_Calibrate_Gloss_Step_4_Title",
                        "LOC_Calibrate_Gloss_Step_4_Instruction")
                    {
                        Image = CalibrationImageProvider.GetImage("Gloss_Black")
                    },
                    new InstructionViewModelBase("LOC_Calibrate_Gloss_Step_5_Title",
                        "LOC_Calibrate_Gloss_Step_5_Instruction")
                    {
                        HasOnEnterCommand = true,
                        OnEnterCommand = _ => device.Calibrate_Gloss("SGU"),
                        OnCommandCompleteProceed = true
                    },
                    new InstructionViewModelBase("LOC_Calibrate_Gloss_Step_6_Title",
                        "LOC_Calibrate_Gloss_Step_6_Instruction")
                    {
                        HasOnEnterCommand = true,
                        OnEnterCommand = _ => Application.Current.Dispatcher.InvokeAsync(async () =>
                            await UpdateCalibrationData(calibration)).Task.Unwrap().Result
                    }
                ]);
                break;
            // Texture uses four steps, with a single cell calibration in place of the two gloss
            // measurements.
            case "Texture":
                steps.AddRange([
                    new AesthetixCellCalibrationEntryInstructionViewModel(device, "LOC_Calibrate_SFS_Step_1_Title", "LOC_Calibrate_SFS_Step_1_Instruction")
                    {
                        CanModifyValue = true,
                        HasOnExitCommand = true
                    },
                    new InstructionViewModelBase("LOC_Calibrate_SFS_Step_2_Title", "LOC_Calibrate_SFS_Step_2_Instruction")
                    {
                        Image = CalibrationImageProvider.GetImage("Texture")
                    },
                    new InstructionViewModelBase("LOC_Calibrate_SFS_Step_3_Title", "LOC_Calibrate_SFS_Step_3_Instruction")
                    {
                        HasOnEnterCommand = true,
                        OnEnterCommand = _ => device.Calibrate_Cell(),
                        OnCommandCompleteProceed = true
                    },
                    new InstructionViewModelBase("LOC_Calibrate_SFS_Step_4_Title", "LOC_Calibrate_SFS_Step_4_Instruction")
                    {
                        HasOnEnterCommand = true,
                        OnEnterCommand = _ => Application.Current.Dispatcher.InvokeAsync(async () =>
                            await UpdateCalibrationData(calibration)).Task.Unwrap().Result
                    }
                ]);
                break;
            // Gloss_Inline leaves out the Gloss_White image and VGU steps, reusing gloss step
            // texts 1, 4, 5 and 6 and calibrating with SGU_Inline.
            case "Gloss_Inline":
                steps.AddRange([
                    new AesthetixGlossCalibrationEntryInstructionViewModel(device, "LOC_Calibrate_Gloss_Step_1_Title", "LOC_Calibrate_Gloss_Step_1_Instruction")
                    {
                        CanModifyValue = true,
                        HasOnExitCommand = true
                    },
                    new InstructionViewModelBase("LOC_Calibrate_Gloss_Step_4_Title",
                        "LOC_Calibrate_Gloss_Step_4_Instruction")
                    {
                        Image = CalibrationImageProvider.GetImage("Gloss_Black")
                    },
                    new InstructionViewModelBase("LOC_Calibrate_Gloss_Step_5_Title",
                        "LOC_Calibrate_Gloss_Step_5_Instruction")
                    {
                        HasOnEnterCommand = true,
                        OnEnterCommand = _ => device.Calibrate_Gloss("SGU_Inline"),
                        OnCommandCompleteProceed = true
                    },
                    new InstructionViewModelBase("LOC_Calibrate_Gloss_Step_6_Title",
                        "LOC_Calibrate_Gloss_Step_6_Instruction")
                    {
                        HasOnEnterCommand = true,
                        OnEnterCommand = _ => Application.Current.Dispatcher.InvokeAsync(async () =>
                            await UpdateCalibrationData(calibration)).Task.Unwrap().Result
                    }
                ]);
                break;
        }

        Steps = [.. steps];

        // Detaching from the previous step before replacing it keeps a single ErrorsChanged
        // subscription alive.
        if (CurrentStep is not null)
        {
            CurrentStep.ErrorsChanged -= Current_Step_ErrorsChanged;
        }

        CurrentStep = Steps.First();

        // The generated setter only notifies on a changed value, so passing through -1 forces a
        // notification for 0 even when the index was already 0.
        CurrentStepIndex = -1;
        CurrentStepIndex = 0;

        CurrentStep.ErrorsChanged += Current_Step_ErrorsChanged;

        // Not awaited, so any enter command of the first step keeps running after this method
        // returns.
        HandleEnterCommand();
    }

    /// <summary>
    /// Returns 0 after saving, or -1 for an unknown name, matching ExecuteCommandAsync where
    /// non-zero marks an error. The UTC timestamp goes to the device's gloss date for both gloss
    /// variants or its SFS date for Texture; without an Aesthetix device the calibration is still
    /// saved unchanged.
    /// </summary>
    private async Task<int> UpdateCalibrationData(CalibrationProperties calibration)
    {
        switch (calibration.Name)
        {
            case "Gloss" or "Gloss_Inline":
                if (DeviceService.Instance.CurrentDevice is AesthetixDevice device)
                {
                    calibration.LastCalibratedDate = DateTime.UtcNow;
                    calibration.Status = CalibrationStatus.Valid;
                    device.LastGlossCalibrationDate = calibration.LastCalibratedDate.Value;
                }

                break;
            case "Texture":
                if (DeviceService.Instance.CurrentDevice is AesthetixDevice device2)
                {
                    calibration.LastCalibratedDate = DateTime.UtcNow;
                    calibration.Status = CalibrationStatus.Valid;
                    device2.LastSFSCalibrationDate = calibration.LastCalibratedDate.Value;
                }

                break;
            default:
                return -1;
        }

        await SaveCalibration(calibration);

        return 0;
    }

    private async Task SaveCalibration(CalibrationProperties calibration)
    {
        // Replacing the item with itself raises a collection replace notification, and the
        // explicit notification covers bindings on the collection property itself.
        var index = AvailableCalibrations.IndexOf(calibration);
        if (index >= 0)
        {
            AvailableCalibrations[index] = calibration;
            OnPropertyChanged(nameof(AvailableCalibrations));
        }

        // The whole list, placeholders included, is sent under the device's serial number; without
        // a serial nothing is persisted.
        if (DeviceService.Instance.CurrentDevice is AesthetixDevice { SerialNumber: not null } device)
        {
            await _calibrationService.UpdateCalibrations(device.SerialNumber, AvailableCalibrations.ToList());
        }
    }


    /// <summary>
    /// With Steps null, OnLastStep keeps its previous value.
    /// </summary>
    private void CheckStepLogic()
    {
        OnFirstStep = CurrentStepIndex == 0;
        if (Steps != null)
        {
            OnLastStep = CurrentStepIndex == Steps.Count - 1;
        }

        UpdatePrimaryAction();
    }

    private async Task HandleEnterCommand()
    {
        if (CurrentStep is { HasOnEnterCommand: true })
        {
            // The 400 ms delay races the command, so IsBusy shows only if the command outlasts it
            // and fast commands never flash a busy state; finally clears it even when the command
            // throws.
            var progressDelay = Task.Delay(400);
            var commandTask = ExecuteCommandAsync(CurrentStep.OnEnterCommand);

            if (await Task.WhenAny(commandTask, progressDelay) == progressDelay)
            {
                IsBusy = true;
            }

            try
            {
                await commandTask;
            }
            finally
            {
                IsBusy = false;
            }

            // IsErrorStep comes from the command's result in ExecuteCommandAsync. An error steps
            // back and arms retry; success proceeds only on steps marked OnCommandCompleteProceed,
            // e.g. Gloss step 5 moves to step 6, whose own enter command then saves.
            if (IsErrorStep)
            {
                IsErrorStep = false;
                BackToPreviousStep();
            }
            else if (CurrentStep is { OnCommandCompleteProceed: true })
            {
                await ProceedToNextStep();
            }
        }
    }

    /// <summary>
    /// Same busy timing as HandleEnterCommand, but no error or auto-proceed handling follows.
    /// </summary>
    private async Task HandleExitCommand()
    {
        if (CurrentStep is { HasOnExitCommand: true })
        {
            var progressDelay = Task.Delay(400);
            var commandTask = ExecuteCommandAsync(CurrentStep.OnExitCommand);

            if (await Task.WhenAny(commandTask, progressDelay) == progressDelay)
            {
                IsBusy = true;
            }

            try
            {
                await commandTask;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// A null command completes without changing IsErrorStep.
    /// </summary>
    private async Task ExecuteCommandAsync(Func<object, object>? command)
    {
        if (command != null)
        {
            await AsyncHelper.RunInThread(() =>
            {
                // Commands receive a null argument and their boxed result is converted to int at
                // runtime through dynamic; 0 clears IsErrorStep and any other value sets it,
                // inside AsyncHelper.RunInThread.
                int result = (dynamic)command(null!);
                IsErrorStep = result != 0;
            });
        }
    }

    /// <summary>
    /// Moves the ErrorsChanged handler from the old step to the new one. With no current step the
    /// index is not updated and the step at the existing CurrentStepIndex is taken.
    /// </summary>
    private void MoveToStep(int stepIndex)
    {
        if (CurrentStep != null)
        {
            CurrentStep.ErrorsChanged -= Current_Step_ErrorsChanged;
            CurrentStepIndex = stepIndex;
        }

        CurrentStep = Steps?[CurrentStepIndex];
        if (CurrentStep is null)
        {
            return;
        }

        CurrentStep.ErrorsChanged += Current_Step_ErrorsChanged;
    }

    /// <summary>
    /// Keeps ProceedToNextStep's CanExecute, IsValid, in step with the current step's validation
    /// errors.
    /// </summary>
    private void Current_Step_ErrorsChanged(object? sender, DataErrorsChangedEventArgs e)
    {
        OnPropertyChanged(nameof(IsValid));
        ProceedToNextStepCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Only an Aesthetix device triggers a reload; without a serial number the list stays as it
    /// was, yet the wizard is still reset.
    /// </summary>
    private async Task RefreshCalibrationList()
    {
        if (DeviceService.Instance.CurrentDevice is AesthetixDevice device)
        {
            var licensedModules = _licenceService.GetLicensedModulesForAesthetixDevice(device);

            if (device.SerialNumber is { } serial)
            {
                var licensedCalibrations = await _calibrationService.GetCalibrationsAsync(serial, licensedModules);
                var calibrations = licensedCalibrations.ToList();
                // Every entry returned for the licensed modules is marked licensed.
                calibrations.ForEach(c => c.IsLicensed = true);

                // These are placeholder calibrations for the unlicensed modules.
                var unlicensedCalibrations = _moduleService.AvailableModules
                    .Where(m => !m.IsLicenceValid)
                    .SelectMany(m => m.AvailableCalibrations)
                    .Select(c => c.Name)
                    .Distinct()
                    .Where(name => calibrations.All(c => c.Name != name))
                    .OrderBy(name => name)
                    .Select(name => new CalibrationProperties(name) { IsLicensed = false });


                // Placeholders take names from modules without a valid licence that are absent
                // from the licensed list, deduplicated and sorted. Example: licensed Gloss with
                // unlicensed modules offering Texture and Gloss yields Gloss, then an unlicensed
                // Texture.
                AvailableCalibrations = new ObservableCollection<CalibrationProperties>(
                    calibrations.Concat(unlicensedCalibrations));
            }

            // Any wizard in progress is discarded and the view returns to the start page.
            Steps = null;
            CurrentStep = null;
            IsOnSummaryPage = false;
            IsOnStartPage = true;
            OnPropertyChanged(nameof(HasLicensedCalibrations));
            StartCommand.NotifyCanExecuteChanged();
            UpdatePrimaryAction();
        }
    }

    /// <summary>
    /// Without this, the DeviceService singleton keeps a reference to this view model through the
    /// event and keeps calling its handler.
    /// </summary>
    public void Dispose()
    {
        DeviceService.Instance.PropertyChanged -= DeviceInstanceOnPropertyChanged;
    }
}
