using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.UI.User_Controls.Shared.ModuleBar
{
    /// <summary>
    /// One entry of the device panel's module bar.
    /// </summary>
    public partial class ModuleBarItem : ObservableObject
    {
        /// <param name="key">Identifier of the module.</param>
        /// <param name="name">Text displayed for the module.</param>
        /// <param name="isVisible">Whether the module shows.</param>
        public ModuleBarItem(string key, string name, bool isVisible)
        {
            Key = key;
            Name = name;
            // The field is set directly, so the generated IsVisible setter raises no change notice
            // during construction. Later changes go through IsVisible so the bar updates.
            _isVisible = isVisible;
        }

        /// <summary>Identifier of the module.</summary>
        public string Key { get; }

        /// <summary>Text the user recognises the module by.</summary>
        public string Name { get; }

        /// <summary>Whether the module shows.</summary>
        [ObservableProperty]
        private bool _isVisible;
    }
}
