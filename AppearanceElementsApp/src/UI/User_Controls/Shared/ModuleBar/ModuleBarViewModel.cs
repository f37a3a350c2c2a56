using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using AppearanceElementsApp.Business.Services;

namespace AppearanceElementsApp.UI.User_Controls.Shared.ModuleBar
{
    /// <summary>
    /// The modules one device type declares, with the visibility the user last chose for each.
    /// </summary>
    /// <typeparam name="TModule">The device type's module enum.</typeparam>
    public class ModuleBarViewModel<TModule> : ObservableObject
        where TModule : struct, Enum
    {
        /// <summary>
        /// The stored choices are read once, in the constructor, and written back on every
        /// visibility change.
        /// </summary>
        private readonly ModuleBarSettingsService _settingsService = new();
        private readonly string _deviceType;
        private readonly List<string> _unknownHiddenModules;

        /// <param name="deviceType">The device type the choices persist under.</param>
        /// <param name="modules">The modules with their localisation resource keys, in display order.</param>
        public ModuleBarViewModel(string deviceType, IEnumerable<(TModule Module, string ResourceKey)> modules)
        {
            _deviceType = deviceType;
            // Keys are the enum member names, so a module shows unless its name is in the hidden
            // list stored for this device type.
            var hidden = _settingsService.LoadHiddenModules(deviceType);

            var items = new List<ModuleBarItem>();
            // Items keep the order of the modules sequence; each starts visible unless the stored
            // list names it.
            items.AddRange(modules.Select(m => new ModuleBarItem(
                m.Module.ToString(), LocalizedName(m.ResourceKey), !hidden.Contains(m.Module.ToString()))));
            Items = items.AsReadOnly();

            // Stored hidden keys that match no module here, such as a renamed or removed enum
            // member, are kept so that saving does not drop them.
            _unknownHiddenModules = hidden.Where(h => Items.All(i => i.Key != h)).ToList();

            foreach (var item in Items)
            {
                item.PropertyChanged += Item_PropertyChanged;
            }
        }

        /// <summary>The modules, in display order.</summary>
        public IReadOnlyList<ModuleBarItem> Items { get; }

        /// <summary>Looks a module up by its key.</summary>
        public ModuleBarItem this[string module] => Items.First(i => i.Key == module);

        /// <summary>Whether any module still shows.</summary>
        public bool HasVisibleModules => Items.Any(i => i.IsVisible);

        /// <summary>The first module still showing, or none when every module is hidden.</summary>
        public TModule? FirstVisibleModule => Items.FirstOrDefault(i => i.IsVisible) is { } visible
            ? Enum.Parse<TModule>(visible.Key)
            : null;

        /// <summary>
        /// The position in <see cref="Items"/> of the <paramref name="number"/>-th module still showing (counting
        /// from 1, as Ctrl+1…9 picks them), or -1 when fewer modules show.
        /// </summary>
        public int IndexOfVisible(int number) =>
            Items.Where(i => i.IsVisible).ElementAtOrDefault(number - 1) is { } item ? Items.ToList().IndexOf(item) : -1;

        /// <summary>
        /// The module's display name for the current culture, falling back to the key when
        /// the resource is unknown.
        /// </summary>
        private static string LocalizedName(string resourceKey) =>
            System.Windows.Application.Current?.TryFindResource(resourceKey) as string ?? resourceKey;

        /// <summary>
        /// Keeps HasVisibleModules and the stored hidden list in step with any item's IsVisible
        /// change.
        /// </summary>
        private void Item_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ModuleBarItem.IsVisible))
            {
                return;
            }

            OnPropertyChanged(nameof(HasVisibleModules));

            // The whole hidden list is rewritten on each change: the keys hidden now, then the
            // unmatched keys carried from loading. Example: with B just hidden and stored unknown
            // X, the list saved is B, X.
            var hidden = Items.Where(i => !i.IsVisible).Select(i => i.Key).Concat(_unknownHiddenModules);
            _settingsService.SaveHiddenModules(_deviceType, hidden);
        }
    }
}
