/*
 * Runs a wizard over a shared list of instruction steps, keeping one current step and its index.
 * The constructor starts on the first step and runs its enter action. The proceed and back
 * commands move between steps. Enter and exit actions run off the UI thread while IsBusy is set. A
 * nonzero result marks the step as failed and sends the view back one step. The proceed command is
 * enabled only while the current step has no validation errors, which is tracked through its
 * ErrorsChanged event, so that subscription must move with the current step.
 */
using System.Collections.ObjectModel;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.UI.User_Controls.GenericEntryInstruction;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows;

namespace AppearanceElementsApp.UI.Windows.StepByStepWindow
{


    public partial class StepByStepWindowViewModel : ObservableValidator
    {
        [ObservableProperty] private ObservableCollection<InstructionViewModelBase> _steps;

        [ObservableProperty]
        private string _windowTitle  = string.Empty;

        [ObservableProperty] private bool _isBusy;
        [ObservableProperty] private InstructionViewModelBase _currentStep;
        [ObservableProperty] private int _currentStepIndex;
        [ObservableProperty] private bool _isRetryStep;
        [ObservableProperty] private bool _isErrorStep;
        [ObservableProperty] private bool _onFirstStep = true;
        [ObservableProperty] private bool _onLastStep;
        [ObservableProperty] private int _instructionFontSize = 12;
        [ObservableProperty] private int _stepFontSize = 12;
        [ObservableProperty] private FontFamily _stepFontFamily = FontFamily.GenericSansSerif;

        [ObservableProperty] private int? _stepItemSpacing;

        /// <summary>
        /// Only the current step's errors count; this is the CanExecute check for the proceed
        /// command.
        /// </summary>
        private bool IsValid => !CurrentStep.HasErrors;

        public StepByStepWindowViewModel(ObservableCollection<InstructionViewModelBase> steps)
        {

            Steps = steps;
            // First() throws on an empty collection, so at least one step is required.
            CurrentStep = Steps.First();
            CurrentStepIndex = 0;
            CurrentStep.ErrorsChanged += Current_Step_ErrorsChanged;

            // The constructor starts the first step's enter action and returns without waiting for
            // it to finish.
            HandleEnterCommand();
        }

        private void Current_Step_ErrorsChanged(object? sender, DataErrorsChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsValid));
            // Makes bound buttons query IsValid again after the step's errors change.
            ProceedToNextStepCommand.NotifyCanExecuteChanged();
        }

        [RelayCommand(CanExecute = nameof(IsValid))]
        [LogCommand]
        private async Task ProceedToNextStep()
        {
            try
            {
                CurrentStep.ModifyUnlock = false; //Always disable modify after progressing

                await HandleExitCommand();

                // A retry keeps the same index and only reruns the enter action. For example,
                // going back onto step 2, which has an enter action, sets the flag; proceeding
                // then runs step 2's exit action, stays on 2, clears the flag and reruns its enter
                // action.
                if (IsRetryStep is false)
                {
                    // Stops at the end: with 3 steps at index 2, 3 <= 2 is false and the index
                    // stays put.
                    if (CurrentStepIndex + 1 <= Steps.Count - 1)
                    {
                        MoveToStep(CurrentStepIndex + 1);
                    }

                    CheckStepLogic();
                }

                IsRetryStep = false;

                await HandleEnterCommand();
            }
            catch (Exception e)
            {
                RLog.Error(e,"Error in ProceedToNextStep");
            }
        }

        [RelayCommand]
        [LogCommand]
        private void BackToPreviousStep()
        {
            try
            {
                CurrentStep.ModifyUnlock = false; //Always disable modify after progressing

                if (CurrentStepIndex - 1 >= 0)
                {
                    MoveToStep(CurrentStepIndex - 1);
                }

                CheckStepLogic();

                // Marks the step just entered as a retry if it has an enter action, so that
                // proceeding reruns that action instead of skipping past it.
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
            CurrentStep.ModifyUnlock = !CurrentStep.ModifyUnlock;
        }

        [RelayCommand]
        [LogCommand]
        private static void Finish(Window window)
        {
            Close(window);
        }

        [RelayCommand]
        [LogCommand]
        private static void Close(Window? window)
        {
            window?.Close();
        }

        [RelayCommand]
        [LogCommand]
        private static void Cancel(Window? window)
        {
            window?.Close();
        }

        private void CheckStepLogic()
        {
            OnFirstStep = CurrentStepIndex == 0;
            OnLastStep = CurrentStepIndex == Steps.Count - 1;
        }

        private async Task HandleEnterCommand()
        {
            if (CurrentStep.HasOnEnterCommand)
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

                // The flag is cleared before going back so the next action's result starts fresh.
                if (IsErrorStep)
                {
                    IsErrorStep = false;
                    BackToPreviousStep();
                }
                else if (CurrentStep.OnCommandCompleteProceed && CurrentStepIndex < Steps.Count - 1)
                {
                    // Steps that proceed on completion can chain through each other, because
                    // ProceedToNextStep calls HandleEnterCommand again. The index check stops the
                    // chain at the last step.
                    await ProceedToNextStep();
                }
                
            }
        }

        private async Task HandleExitCommand()
        {
            if (CurrentStep.HasOnExitCommand)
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

        private async Task ExecuteCommandAsync(Func<object?, object?>? command)
        {
            if (command != null)
            {
                await AsyncHelper.RunInThread(() =>
                {
                    // The action gets null as its argument, and its return value is converted to
                    // int through dynamic; 0 means success.
                    int result = (dynamic)command.Invoke(null)!;
                    IsErrorStep = result != 0;
                });
            }
        }

        private void MoveToStep(int stepIndex)
        {
            // Unsubscribes the old step first so that its later error changes no longer affect
            // whether proceed is enabled.
            CurrentStep.ErrorsChanged -= Current_Step_ErrorsChanged;

            CurrentStepIndex = stepIndex;
            CurrentStep = Steps[CurrentStepIndex];
            CurrentStep.ErrorsChanged += Current_Step_ErrorsChanged;
        }
    }
}
