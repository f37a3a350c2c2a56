using AppearanceElementsApp.Base.Aspects;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Windows;
using System.Windows.Media;

namespace AppearanceElementsApp.UI.User_Controls.GenericEntryInstruction
{
    /// <summary>
    /// View model used to display instructions to the user
    /// And optionally modify their values
    /// </summary>
    public partial class InstructionViewModelBase : ObservableValidator
    {
        /// <summary>
        /// Title of Instructions
        /// </summary>
        [ObservableProperty]
        private string? _title;

        /// <summary>
        /// Instructions of form
        /// </summary>
        [ObservableProperty]
        private string? _instructions;

        /// <summary>
        /// Optional Image to help show
        /// </summary>
        [ObservableProperty]
        private ImageSource? _image;

        /// <summary>
        /// If modification of values is unlocked
        /// </summary>
        [ObservableProperty]
        private bool _modifyUnlock;

        /// <summary>
        /// Can the user modify fields
        /// </summary>
        [ObservableProperty]
        private bool _canModifyValue;

        /// <summary>
        /// Does this have an OnEnterCommand to execute?
        /// </summary>
        [ObservableProperty]
        private bool _hasOnEnterCommand;

        /// <summary>
        /// On entry command to run to get back required instructions
        /// </summary>
        [ObservableProperty]
        private Func<object, object>? _onEnterCommand;

        /// <summary>
        /// Does this have an OnExitCommand to execute?
        /// </summary>
        [ObservableProperty]
        private bool _hasOnExitCommand;

        /// <summary>
        /// On exit command after OK has been selected
        /// </summary>
        [ObservableProperty]
        private Func<object, object>? _onExitCommand;

        /// <summary>
        /// Once the OnCommand finishes. Should it proceed as normal, even if the result is failed
        /// </summary>
        [ObservableProperty]
        private bool _onCommandCompleteProceed;

        /// <summary>
        /// Constructor for instructions with no title or instructions set
        /// </summary>
        public InstructionViewModelBase()
        {
        }

        /// <summary>
        /// Constructor for instructions with Title and Instructions looked up
        /// from the application resources
        /// </summary>
        /// <param name="titleKey">The resource key of the Title of the instructions</param>
        /// <param name="instructionKey">The resource key of the Instructions of the element</param>
        public InstructionViewModelBase(string titleKey, string instructionKey)
        {
            // A key missing from the resources leaves the property null instead of throwing.
            // Application.Current must already exist, so this only works inside a running WPF
            // application.
            Instructions = Application.Current.Resources[instructionKey]?.ToString();
            Title = Application.Current.Resources[titleKey]?.ToString();
        }

        /// <summary>
        /// Constructor for instructions with formattable instructions using args
        /// </summary>
        /// <param name="instructionKey"></param>
        /// <param name="args"></param>
        public InstructionViewModelBase(string instructionKey, object[] args)
        {
            // Throws if the key is missing or the resource is not a string. It also throws if the
            // text names more placeholders than args holds. For example, "{0} of {1}" with args
            // {2, 5} gives "2 of 5". Title is never set by this constructor and stays null.
            Instructions = string.Format((string)Application.Current.Resources[instructionKey], args);
        }


        /// <summary>
        /// Command used to modify the entries
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void Modify()
        {
            // Each execution flips the lock, so running it twice returns to the starting state.
            // CanModifyValue is a separate flag and is not changed here.
            ModifyUnlock = !ModifyUnlock;
        }
    }
}
