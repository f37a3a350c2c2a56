/*
 * Drives a calibration wizard for the current TAMS device, with a start page, a sequence of
 * instruction steps for each calibration and a summary page. RefreshCalibrationList builds the
 * calibration list from the licence, calibration and module services, placing licensed entries
 * first and appending unlicensed names after them, and it runs again whenever the device service
 * reports a new CurrentDevice. Start, Next and Skip choose the next licensed entry through
 * FindNextLicensedIndex and ChangeCalibrationByIndex, which then builds that calibration's steps.
 * Moving between steps runs each step's exit and enter commands on a worker thread, and a non-zero
 * device result sends the wizard back one step. PrimaryAction is recomputed after each page or
 * step change, so the view always has one main action to show.
 */
using System;
using System.CodeDom.Compiler;
using Jalsavo.SeltaVex;
using AppearanceElementsApp.Base.Aspects;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Xml.Serialization;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.SeltaVex.Logger;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Tams;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.UI.User_Controls.GenericEntryInstruction;

namespace AppearanceElementsApp.UI.User_Controls.Tams.TamsCalibrationManager;

public partial class TamsCalibrationManagerViewModel : ObservableRecipient, IDisposable
{
    /// <summary>
    /// The services are resolved from the container when the view model is constructed, before the
    /// constructor body runs.
    /// </summary>
    private readonly ICalibrationService _calibrationService = Ioc.Resolve<ICalibrationService>();
    private readonly ILicenceService _licenceService = Ioc.Resolve<ILicenceService>();
    private readonly ITamsModuleService _moduleService = Ioc.Resolve<ITamsModuleService>();
    private readonly IDialogService _dialogService = Ioc.Resolve<IDialogService>();

    [ObservableProperty]
    private ObservableCollection<CalibrationProperties> _availableCalibrations = [];

    /// <summary>
    /// Set only by ChangeCalibrationByIndex, and passed to UpdateCalibrationData by Finish and
    /// Next.
    /// </summary>
    [ObservableProperty]
    private CalibrationProperties _currentCalibration;

    /// <summary>
    /// Position of CurrentCalibration in AvailableCalibrations; Next, Skip and
    /// IsCurrentCalibrationLast all work from it.
    /// </summary>
    [ObservableProperty]
    private int _currentCalibrationIndex;

    [ObservableProperty]
    private bool _isOnStartPage = true;

    [ObservableProperty]
    private bool _isOnSummaryPage;

    [ObservableProperty]
    private CalibrationPrimaryAction _primaryAction;

    /// <summary>
    /// True while a step's enter or exit command is running, and reset in a finally block even if
    /// the command throws.
    /// </summary>
    [ObservableProperty]
    private bool _isBusy;

    public TamsCalibrationManagerViewModel()
    {
        // The list loads asynchronously, so AvailableCalibrations can still be empty when the
        // constructor returns; the subscription below is removed again in Dispose.
        RefreshCalibrationList();
        DeviceService.Instance.PropertyChanged += DeviceInstanceOnPropertyChanged;
    }

    private void DeviceInstanceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only a change of CurrentDevice reloads the list; any other property notification from
        // the device service is ignored.
        if (e.PropertyName == nameof(DeviceService.CurrentDevice))
        {
            RefreshCalibrationList();
        }
    }

    [ObservableProperty]
    private ObservableCollection<InstructionViewModelBase> _steps;

    [ObservableProperty]
    private InstructionViewModelBase _currentStep;

    [ObservableProperty]
    private int _currentStepIndex;

    /// <summary>
    /// Set when going back onto a step that has an enter command; ProceedToNextStep then reruns
    /// that step's command instead of moving forward.
    /// </summary>
    [ObservableProperty]
    private bool _isRetryStep;

    /// <summary>
    /// Written on the worker thread in ExecuteCommandAsync, then read and cleared by
    /// HandleEnterCommand.
    /// </summary>
    [ObservableProperty]
    private bool _isErrorStep;

    [ObservableProperty]
    private bool _onFirstStep = true;

    [ObservableProperty]
    private bool _onLastStep;

    /// <summary>
    /// Compares against the last licensed index, not the list end. For example, with licensed
    /// entries at 0 and 1 and an unlicensed one at 2, index 1 counts as last, so its final step
    /// offers Finish rather than NextCalibration.
    /// </summary>
    public bool IsCurrentCalibrationLast => CurrentCalibrationIndex ==
                                            AvailableCalibrations.ToList().FindLastIndex(c => c.IsLicensed);

    [ObservableProperty]
    private int _instructionFontSize = 12;

    [ObservableProperty]
    private int _stepFontSize = 12;

    [ObservableProperty]
    private System.Drawing.FontFamily _stepFontFamily = System.Drawing.FontFamily.GenericSansSerif;

    [ObservableProperty]
    private int? _stepItemSpacing;

    /// <summary>
    /// These change hooks keep IsWizardActive and PrimaryAction in line with the page flags.
    /// </summary>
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

    partial void OnIsRetryStepChanged(bool value)
    {
        UpdatePrimaryAction();
    }

    public bool IsWizardActive => !IsOnStartPage && !IsOnSummaryPage;
    public bool HasLicensedCalibrations => AvailableCalibrations.Any(c => c.IsLicensed);

    private void UpdatePrimaryAction()
    {
        // Cases are tested top to bottom: the start page wins over the summary page, both win over
        // a retry, and the last step yields Finish only for the last licensed calibration. Any
        // other step yields Proceed.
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
        // Returns without any change when no licensed entry exists.
        var next = FindNextLicensedIndex(0);
        if (next < 0)
        {
            return;
        }

        ChangeCalibrationByIndex(next);
    }

    [RelayCommand]
    [LogCommand]
    private async Task Finish()
    {
        await UpdateCalibrationData(CurrentCalibration);
        GoToSummary();
    }

    private void GoToSummary()
    {
        // Steps are cleared before the flags change, so the hook fired by IsOnSummaryPage computes
        // Close with no step loaded.
        Steps = [];
        CurrentStep = null;
        IsOnSummaryPage = true;
        IsOnStartPage = false;
    }

    /// <summary>
    /// A missing step counts as valid; only a step that reports errors disables ProceedToNextStep.
    /// </summary>
    private bool IsValid => CurrentStep?.HasErrors != true;

    [RelayCommand(CanExecute = nameof(IsValid))]
    [LogCommand]
    private async Task ProceedToNextStep()
    {
        try
        {
            if (CurrentStep != null)
            {
                // Leaving a step locks it again after Modify may have unlocked it.
                CurrentStep.ModifyUnlock = false;
            }

            await HandleExitCommand();

            // On a retry the index stays where it is, so the enter command below reruns the same
            // step. Otherwise the index advances, except on the last step: with seven steps, index
            // 6 is not moved.
            if (!IsRetryStep)
            {
                if (CurrentStepIndex + 1 <= Steps.Count - 1)
                {
                    MoveToStep(CurrentStepIndex + 1);
                }

                CheckStepLogic();
            }

            // The flag is cleared before the enter command runs. HandleEnterCommand may call this
            // method again, which chains through consecutive auto-proceeding steps.
            IsRetryStep = false;

            await HandleEnterCommand();
        }
        catch (Exception e)
        {
            // Exceptions are logged and not rethrown, so the command's task does not fault.
            RLog.Error(e, "Error in ProceedToNextStep");
        }
    }

    [RelayCommand]
    [LogCommand]
    private void BackToPreviousStep()
    {
        try
        {
            if (CurrentStep == null)
            {
                return;
            }

            CurrentStep.ModifyUnlock = false;

            // At index 0 no move happens, but the flags and the retry state are still recomputed.
            if (CurrentStepIndex - 1 >= 0)
            {
                MoveToStep(CurrentStepIndex - 1);
            }

            CheckStepLogic();
            // In Focus, for example, a failed "surface" command at index 1 returns to index 0,
            // which has no command. IsRetryStep is therefore false there, and Proceed moves
            // forward into the command again.
            IsRetryStep = CurrentStep.HasOnEnterCommand;
        }
        catch (Exception e)
        {
            RLog.Error(e, "Error in BackToPreviousStep");
        }
    }

    [RelayCommand]
    [LogCommand]
    private void Modify()
    {
        if (CurrentStep != null)
        {
            CurrentStep.ModifyUnlock = !CurrentStep.ModifyUnlock;
        }
    }

    [RelayCommand]
    [LogCommand]
    private async Task Next()
    {
        // The current calibration is saved before moving on; when no licensed entry follows, the
        // wizard goes to the summary page instead.
        await UpdateCalibrationData(CurrentCalibration);
        var next = FindNextLicensedIndex(CurrentCalibrationIndex + 1);
        if (next < 0)
        {
            GoToSummary();
        }
        else
        {
            ChangeCalibrationByIndex(next);
        }
    }

    [RelayCommand]
    [LogCommand]
    private void Skip()
    {
        // Same navigation as Next, but without saving the current calibration.
        var next = FindNextLicensedIndex(CurrentCalibrationIndex + 1);
        if (next < 0)
        {
            GoToSummary();
        }
        else
        {
            ChangeCalibrationByIndex(next);
        }
    }

    public void ChangeCalibrationByIndex(int index)
    {
        // An empty list leaves every property unchanged.
        if (AvailableCalibrations.Count <= 0)
        {
            return;
        }

        CurrentCalibrationIndex = index;

        // An index past the end wraps to 0; for example, index 5 on a three-entry list selects
        // entry 0.
        if (CurrentCalibrationIndex >= AvailableCalibrations.Count)
        {
            CurrentCalibrationIndex = 0;
        }

        CurrentCalibration = AvailableCalibrations[CurrentCalibrationIndex];
        // An unlicensed entry returns the view to the start page with no steps and shows a message
        // naming the module.
        if (!CurrentCalibration.IsLicensed)
        {
            Steps = [];
            CurrentStep = null;
            IsOnStartPage = true;
            IsOnSummaryPage = false;
            ShowLicenceMissingInfo(CurrentCalibration);
            return;
        }

        IsOnStartPage = false;
        IsOnSummaryPage = false;
        // ConfigureCalibrationSteps resets to step 0 and starts its enter command before
        // CheckStepLogic sets the first and last flags.
        ConfigureCalibrationSteps(CurrentCalibration);
        CheckStepLogic();
    }

    private void ShowLicenceMissingInfo(CalibrationProperties calibration)
    {
        // Takes the display name of the first module with an invalid licence that offers a
        // calibration of this name, falling back to the calibration's own name.
        var moduleName = _moduleService.AvailableModules
                             .Where(m => !m.IsLicenceValid && m.AvailableCalibrations.Any(c => c.Name == calibration.Name))
                             .Select(m => m.DisplayName).FirstOrDefault() ?? calibration.Name;
        _dialogService.ShowMessageBox("LOC_Warning",
            "LOC_No_Licences_For_Module",
            new object[] { moduleName },
            MessageIcons.Alert);
    }

    private int FindNextLicensedIndex(int startIndex)
    {
        // A negative start is clamped to 0. The result is -1 when no licensed entry exists at or
        // after the start, and callers treat that as the end of the wizard.
        for (var i = Math.Max(0, startIndex); i < AvailableCalibrations.Count; i++)
        {
            if (AvailableCalibrations[i].IsLicensed)
                return i;
        }
        return -1;
    }

    private void ConfigureCalibrationSteps(CalibrationProperties calibration)
    {
        var device = DeviceService.Instance.CurrentDevice;
        // For any other device type, Steps and CurrentStep keep their previous values.
        if (device is not TamsDeviceAdaptor tamDevice)
        {
            return;
        }

        var steps = new List<InstructionViewModelBase>();

        // Only Focus gets device steps: three pairs, each a setup step with an image followed by a
        // command step. Each command step calls Calibrate with a target name and proceeds
        // automatically once the command completes. Every calibration ends with the finished step,
        // so any other name produces a single step.
        if (calibration.Name == "Focus")
        {
            steps.AddRange(new[]
            {
                new InstructionViewModelBase("LOC_Calibrate_Tams_Step_1_Title", "LOC_Calibrate_Tams_Step_1_Instruction")
                    {
                        Image = CalibrationImageProvider.GetImage("Focus_Plastic")
                    },
                new InstructionViewModelBase("LOC_Calibrate_Tams_Step_2_Title", "LOC_Calibrate_Tams_Step_2_Instruction")
                    {
                        HasOnEnterCommand = true,
                        OnEnterCommand = _ => tamDevice.Calibrate("surface"),
                        OnCommandCompleteProceed = true
                    },
                new InstructionViewModelBase("LOC_Calibrate_Tams_Step_3_Title", "LOC_Calibrate_Tams_Step_3_Instruction")
                    {
                        Image = CalibrationImageProvider.GetImage("Focus_Silver")
                    },
                new InstructionViewModelBase("LOC_Calibrate_Tams_Step_4_Title", "LOC_Calibrate_Tams_Step_4_Instruction")
                    {
                        HasOnEnterCommand = true,
                        OnEnterCommand = _ => tamDevice.Calibrate("screen"),
                        OnCommandCompleteProceed = true
                    },
                new InstructionViewModelBase("LOC_Calibrate_Tams_Step_5_Title", "LOC_Calibrate_Tams_Step_5_Instruction")
                    {
                        Image = CalibrationImageProvider.GetImage("Focus_Gloss")
                    },
                new InstructionViewModelBase("LOC_Calibrate_Tams_Step_6_Title", "LOC_Calibrate_Tams_Step_6_Instruction")
                    {
                        HasOnEnterCommand = true,
                        OnEnterCommand = _ => tamDevice.Calibrate("gloss"),
                        OnCommandCompleteProceed = true
                    }
            });
        }

        steps.Add(new InstructionViewModelBase("LOC_Calibration_Finished_Title", "LOC_Calibration_Finished_Instruction"));

        Steps = new ObservableCollection<InstructionViewModelBase>(steps);

        // Unhooking the old step stops its validation changes from reaching this view model after
        // it is replaced.
        if (CurrentStep != null)
        {
            CurrentStep.ErrorsChanged -= Current_Step_ErrorsChanged;
        }

        CurrentStep = Steps.First();
        // Assigning -1 first makes the assignment of 0 a real change, so bindings are notified
        // even if the previous calibration was also on step 0.
        CurrentStepIndex = -1;
        CurrentStepIndex = 0;
        CurrentStep.ErrorsChanged += Current_Step_ErrorsChanged;

        // The task is discarded, so the first step's command starts without being awaited; Focus's
        // first step has no command.
        _ = HandleEnterCommand();
    }

    private async Task UpdateCalibrationData(CalibrationProperties calibration)
    {
        if (DeviceService.Instance.CurrentDevice is TamsDeviceAdaptor tamsDevice)
        {
            if (calibration.Name == "Focus")
            {
                // For Focus, a "calibration" command goes to the connected device before the date
                // and status are stamped. If the command object or the device is missing, the
                // early return skips both the stamp and the save.
                if (CommsService.Instance.Command != null && CommsService.Instance.ConnectedDevice != null)
                {
                    await CommsService.Instance.Command!.ExecuteCommand(CommsService.Instance.ConnectedDevice, "calibration");
                }
                else
                {
                    RLog.Error("Cannot request calibration date: Command or ConnectedDevice is null.");
                    return;
                }

                // The timestamp is stored in UTC.
                calibration.LastCalibratedDate = DateTime.UtcNow;
                calibration.Status = CalibrationStatus.Valid;
            }

            await SaveCalibration(calibration);
        }
    }

    private async Task SaveCalibration(CalibrationProperties calibration)
    {
        // When the entry is found, it is written back at its own index and a change notice is
        // raised for the whole collection.
        var index = AvailableCalibrations.IndexOf(calibration);
        if (index >= 0)
        {
            AvailableCalibrations[index] = calibration;
            OnPropertyChanged(nameof(AvailableCalibrations));
        }

        if (DeviceService.Instance.CurrentDevice is TamsDeviceAdaptor tamsDevice)
        {
            // The whole list, licensed and unlicensed entries alike, is sent together with the
            // device serial number.
            await _calibrationService.UpdateCalibrations(tamsDevice.SerialNumber, AvailableCalibrations.ToList());
        }
    }

    private void CheckStepLogic()
    {
        // Steps is null until a list refresh or a calibration sets it; in that case OnLastStep
        // keeps its previous value.
        OnFirstStep = CurrentStepIndex == 0;
        if (Steps != null)
        {
            OnLastStep = CurrentStepIndex == Steps.Count - 1;
        }

        UpdatePrimaryAction();
    }

    private async Task HandleEnterCommand()
    {
        // After the command, an error result clears the flag and goes back one step; otherwise, a
        // step marked OnCommandCompleteProceed advances by itself.
        if (CurrentStep is { HasOnEnterCommand: true })
        {
            IsBusy = true;
            try
            {
                await ExecuteCommandAsync(CurrentStep.OnEnterCommand);
            }
            finally
            {
                IsBusy = false;
            }
            if (IsErrorStep)
            {
                IsErrorStep = false;
                BackToPreviousStep();
            }
            else if (CurrentStep.OnCommandCompleteProceed)
            {
                await ProceedToNextStep();
            }
        }
    }

    private async Task HandleExitCommand()
    {
        if (CurrentStep is { HasOnExitCommand: true })
        {
            IsBusy = true;
            try
            {
                await ExecuteCommandAsync(CurrentStep.OnExitCommand);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }

    private async Task ExecuteCommandAsync(Func<object, object> command)
    {
        if (command != null)
        {
            // A null command leaves IsErrorStep unchanged, so the step counts as succeeded.
            await AsyncHelper.RunInThread(() =>
            {
                // The TAMS steps answer with the task of the device's calibration; its result decides the step
                var outcome = command.Invoke(null);
                // A Task<int> result is awaited synchronously on the worker thread. For example, a
                // task yielding 0 clears the error flag, and one yielding 3 sets it.
                dynamic result = outcome is Task<int> pending ? pending.GetAwaiter().GetResult() : outcome;
                IsErrorStep = result != 0;
            });
        }
    }

    private void MoveToStep(int stepIndex)
    {
        if (CurrentStep != null)
        {
            CurrentStep.ErrorsChanged -= Current_Step_ErrorsChanged;
            // The index is only updated when a step is already loaded; with no current step, the
            // existing CurrentStepIndex selects the step.
            CurrentStepIndex = stepIndex;
        }

        CurrentStep = Steps[CurrentStepIndex];
        CurrentStep.ErrorsChanged += Current_Step_ErrorsChanged;
    }

    /// <summary>
    /// Raised by the current step's validation; it re-evaluates IsValid so the Proceed command
    /// enables or disables to match.
    /// </summary>
    private void Current_Step_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
    {
        OnPropertyChanged(nameof(IsValid));
        ProceedToNextStepCommand.NotifyCanExecuteChanged();
    }

    private void InstanceOnCurrentDeviceChanged(object sender, DeviceBase e)
    {
        RefreshCalibrationList();
    }

    private async Task RefreshCalibrationList()
    {
        if (DeviceService.Instance.CurrentDevice is not TamsDeviceAdaptor tamsDevice)
        {
            return;
        }

        IEnumerable<TamsModule> licensedModules = _licenceService.GetLicensedModulesForTamsDevice(tamsDevice);
        var calibrations = (await _calibrationService.GetCalibrationsAsync(tamsDevice.SerialNumber, licensedModules)).ToList();

        // Every calibration returned for the licensed modules is marked as licensed.
        calibrations.ForEach(c => c.IsLicensed = true);

        // Calibration names from modules with an invalid licence are deduplicated, filtered to
        // those not already returned as licensed, and sorted. They become placeholder entries that
        // are appended after all licensed ones.
        var unlicensedCalibrations = _moduleService.AvailableModules
            .Where(m => !m.IsLicenceValid)
            .SelectMany(m => m.AvailableCalibrations)
            .Select(c => c.Name)
            .Distinct()
            .Where(name => calibrations.All(c => c.Name != name))
            .OrderBy(name => name)
            .Select(name => new CalibrationProperties(name) { IsLicensed = false })
            .ToList();

        AvailableCalibrations = new ObservableCollection<CalibrationProperties>(
            calibrations.Concat(unlicensedCalibrations));

        var firstLicensedIdx = FindNextLicensedIndex(0);
        if (firstLicensedIdx >= 0)
        {
            AvailableCalibrations[firstLicensedIdx].LastCalibratedDate = DateTime.MinValue;
        }

        // Any wizard in progress is abandoned, and the view returns to the start page with no
        // steps.
        Steps = [];
        CurrentStep = null;
        IsOnSummaryPage = false;
        IsOnStartPage = true;
        // HasLicensedCalibrations is computed, so its change notice and Start's CanExecute are
        // raised by hand after the list is replaced.
        OnPropertyChanged(nameof(HasLicensedCalibrations));
        StartCommand.NotifyCanExecuteChanged();
        UpdatePrimaryAction();
    }

    public void Dispose()
    {
        // Without this unsubscription, the device service singleton keeps this instance reachable
        // and its handler keeps reloading the list.
        DeviceService.Instance.PropertyChanged -= DeviceInstanceOnPropertyChanged;
    }
}
