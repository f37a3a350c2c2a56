/*
 * A view model that lists stored licences and lets the user import, remove, and check them. Each
 * command that changes licences, and each change of ShowRedundantLicences, ends in LoadLicences.
 * LoadLicences rechecks licences against the current device (if there is one), reloads the full
 * and filtered lists, and rebuilds VisibleLicences. The constructor runs it once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Syncfusion.Data.Extensions;

namespace AppearanceElementsApp.UI.User_Controls.LicenceManager;

public partial class LicenceManagerViewModel : ObservableRecipient
{
	private readonly IDialogService _dialogService = Ioc.Resolve<IDialogService>();
	/// <summary>
	/// Hold the latest pair from GetStoredLicences; VisibleLicences gets a new collection built
	/// from one of them.
	/// </summary>
	private List<LicenceDetails> _allLicences;
	private List<LicenceDetails> _filteredLicences;

	[ObservableProperty]
	private ObservableCollection<LicenceDetails> _visibleLicences;

	[ObservableProperty]
	private bool _showRedundantLicences;

	[ObservableProperty]
	private bool _canShowRedundantLicences;

	private readonly ILicenceService _licenceService;

	public LicenceManagerViewModel()
	{
		_licenceService = Ioc.Resolve<ILicenceService>();

		LoadLicences();
	}

	[RelayCommand]
	[LogCommand]
	private async Task ImportKeys()
	{
		await _licenceService.ImportLicences();


		LoadLicences();
	}

	[RelayCommand]
	[LogCommand]
	private void RemoveKeys(ObservableCollection<object> input)
	{
		// The text key depends on the count: 1 selected gives the singular key, 3 gives the plural
		// key with 3. Answering no leaves everything unchanged.
		if (!_dialogService.ShowYesNoMessageBox("LOC_Warning", input.Count == 1 ? "LOC_Delete_Selected_Licence_Confirmation" : "LOC_Delete_Selected_Licences_Confirmation", new object[] { input.Count }))
		{
			return;
		}

		// Cast throws if any selected item is not a LicenceDetails.
		ObservableCollection<LicenceDetails> licencesToRemove = input.Cast<LicenceDetails>().ToObservableCollection();
		if (licencesToRemove == null || licencesToRemove?.Count < 0)
		{
			return;
		}

		_licenceService.RemoveLicences(licencesToRemove);
		LoadLicences();
	}

	[RelayCommand]
	[LogCommand]
	private void OpenLicenceCheckWebsite(object details)
	{
		try
		{
			// A non-LicenceDetails argument yields null, so the query gets an empty token. Errors
			// are logged, not rethrown.
			LicenceDetails licence = details as LicenceDetails;
			ShellHelper.ExecuteFile($"https://licence-check.example/?licence={licence?.Token}");
		}
		catch (Exception ex)
		{
			RLog.Error(ex, "Unable to open licence check page.");
		}
	}

	private void LoadLicences()
	{
		if (DeviceService.Instance.CurrentDevice != null)
		{
			_licenceService.CheckLicences(DeviceService.Instance.CurrentDevice);
		}

		(_allLicences, _filteredLicences) = _licenceService.GetStoredLicences(true);
		VisibleLicences = (ShowRedundantLicences ? _allLicences : _filteredLicences).ToObservableCollection();

		// With 5 stored and 3 filtered this is true; equal counts hide the toggle.
		CanShowRedundantLicences = _allLicences.Count != _filteredLicences.Count;
	}

	/// <summary>
	/// Generated change hook, so the visible list follows the toggle.
	/// </summary>
	partial void OnShowRedundantLicencesChanged(bool value)
	{
		LoadLicences();
	}
}
