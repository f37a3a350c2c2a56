/*
 * Loads the stored licences from the licence service at construction and exposes them for binding,
 * with commands to go back to the home menu, import licences and remove selected ones after a
 * yes/no confirmation. After each import or removal the list is reloaded from the service and
 * assigned to Licences as a new collection, so the generated property raises a change notification
 * for the grid.
 */
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Core.Base.Services.Dialog;
using Jalsavo.SeltaVex.Services.Dialog;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.UI.Views.HomeMenu;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Jalsavo.SeltaVex.Services.Ioc;
using Syncfusion.Data.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;

namespace AppearanceElementsApp.UI.Views.LicenceManager
{
    /// <summary>
    /// Licence manager screens view model
    /// </summary>
    public partial class LicenceManagerViewModel : ObservableRecipient
    {
        /// <summary>
        /// Resolved when the instance is created; only RemoveKeys uses it, to ask for confirmation.
        /// </summary>
        private readonly IDialogService _dialogService = Ioc.Resolve<IDialogService>();

        /// <summary>
        /// Constructor
        /// </summary>
        public LicenceManagerViewModel()
        {
            LicenceService = Ioc.Resolve<ILicenceService>();

            // Only Item1 of the returned tuple is used; its other values are ignored here.
            Licences = LicenceService.GetStoredLicences(true).Item1.ToObservableCollection();
        }

        /// <summary>
        /// List of licences
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<LicenceDetails> _licences;

        /// <summary>
        /// Service for licences
        /// </summary>
        public readonly ILicenceService LicenceService;

        [RelayCommand]
        [LogCommand]
        private void NavigateHomeView()
        {
            NavigationService.Instance.NavigateToMain<HomeMenuViewModel>();
        }

        [RelayCommand]
        [LogCommand]
        private void ImportKeys()
        {
            LicenceService.ImportLicences();

            Licences = LicenceService.GetStoredLicences(true).Item1.ToObservableCollection();
        }

        [RelayCommand]
        [LogCommand]
        private void RemoveKeys(ObservableCollection<object> input)
        {
            // The count picks the message key and is also passed to the dialog: one selected item
            // uses the singular key, three use the plural key with 3. Answering no leaves the
            // licences untouched.
            if (!_dialogService.ShowYesNoMessageBox("LOC_Warning", input.Count == 1 ? "LOC_Delete_Selected_Licence_Confirmation" : "LOC_Delete_Selected_Licences_Confirmation", input.Count))
            {
                return;
            }

            // Cast throws InvalidCastException if any selected item is not a LicenceDetails.
            ObservableCollection<LicenceDetails> toRemove = input.Cast<LicenceDetails>().ToObservableCollection();

            if (toRemove is not null && toRemove?.Count > 0)
            {
                LicenceService.RemoveLicences(toRemove);

                // Reloaded only when something was removed, so the grid shows the service's stored
                // state.
                Licences = LicenceService.GetStoredLicences(true).Item1.ToObservableCollection();
            }

        }


    }
}
