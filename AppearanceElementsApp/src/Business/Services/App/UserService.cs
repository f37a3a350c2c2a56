/*
 * Keeps the list of user profiles and the current user in a single JSON settings file, and moves
 * per-user state between that file and the device, CNC and parameter-preset services. Loading
 * reads the file and converts the older bare-list layout to the versioned UserSettingsFile layout,
 * then loads each user's module presets. Saving first copies the live favourites, CNC state and
 * presets into the users, then writes the whole file. Module options are reconciled against the
 * modules that are currently available. State sits in static fields, so every caller shares it
 * through Instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.Tams;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.ID;
using AppearanceElementsApp.Models.Tams;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;
using Syncfusion.UI.Xaml.Grid;

// ReSharper disable InconsistentNaming

namespace AppearanceElementsApp.Business.Services.App;

public partial class UserService : ObservableObject

{
	/// <summary>
	/// Resolved once, when the type is first initialised, and shared by all static and instance
	/// methods.
	/// </summary>
	private static readonly IAesthetixModuleService _aesthetixModuleService = Ioc.Resolve<IAesthetixModuleService>();
	private static readonly ITamsModuleService _tamsModuleService = Ioc.Resolve<ITamsModuleService>();
	private static readonly IAesthetixParameterService _parameterService = Ioc.Resolve<IAesthetixParameterService>();

	/// <summary>
	/// Read from AppService.SettingsPath once, at type initialisation; the full file path below is
	/// fixed from then on.
	/// </summary>
	private static readonly string _userSettingsFolderPath = AppService.SettingsPath;

	private const string _userSettingsFileName = "Users_Settings.json";
	private static readonly string _userSettingsFullPath = Path.Combine(_userSettingsFolderPath, _userSettingsFileName);

	/// <summary>
	/// Used for both reading and writing the settings file, so enums are stored as camelCase
	/// strings rather than numbers.
	/// </summary>
	private static readonly JsonSerializerSettings _options = new()
	{
		//Convert enums to strings
		Converters = { new StringEnumConverter { NamingStrategy = new CamelCaseNamingStrategy() } },
		// Indent/prettify json
		Formatting = Formatting.Indented,
	};
	#region Observable Properties

	/// <summary>
	/// Static backing fields, so CurrentUser and AvailableUsers hold the same values for every
	/// UserService object.
	/// </summary>
	[ObservableProperty] private static User? _currentUser;
	[ObservableProperty] private static List<User>? _availableUsers;

	#endregion Observable Properties
	#region Properties

	public static UserService Instance
	{
		get
		{
			lock (_lock)
			{
			    // Lazily creates the single instance under the lock, so concurrent first calls get
			    // the same object.
			    return _instance ??= new UserService();
			}
		}
	}

	private static UserService? _instance;
	private static readonly Lock _lock = new();
	private const int _currentSettingsVersion = 1; // increment in a major version AFTER validation checks have been implemented.

	#endregion Properties

	#region Public Functions

	/// <summary>
	/// Does nothing when the file is absent: AvailableUsers keeps its value and no presets are
	/// loaded.
	/// </summary>
	public async Task LoadUsersAsync()
	{
		if (File.Exists(_userSettingsFullPath))
		{
			var jsonString = await File.ReadAllTextAsync(_userSettingsFullPath);

			UserSettingsFile? userSettingsFile = null;
			try
			{
				// A parse failure here is only logged; control still falls through to the
				// old-format attempt below.
				userSettingsFile = JsonConvert.DeserializeObject<UserSettingsFile>(jsonString, _options);
			}
			catch (JsonException ex)
			{
				RLog.Error($"Failed to load user settings: {ex.Message}");
			}

			// Taken only when the file parsed as the versioned object and actually contained a
			// Users list; otherwise the text is tried as a plain user array.
			if (userSettingsFile?.Users != null)
			{
				AvailableUsers = userSettingsFile.Users;
			}
			else
			{
				// Handle non-conforming files (old single user settings format).
				try
				{
					// If this returns null, AvailableUsers is left unchanged and the code falls
					// through to preset loading.
					var users = JsonConvert.DeserializeObject<List<User>>(jsonString, _options);
					if (users != null)
					{
						AvailableUsers = users;
						await SaveUsersAsync(); // Resave in the current format.
						if (users.Count > 0) // an empty list is not saved, so a reload would read the old file again
						{
										  // Reload just to complete upgrade
							await LoadUsersAsync();
							// Returns so presets are loaded only once, by the recursive call that
							// reads the newly written file.
							return;
						}
					}
				}
				catch (JsonException ex)
				{
					RLog.Error($"Failed to load old user settings: {ex.Message}");
					// Both formats failed, so the user list is reset to empty rather than left
					// stale.
					AvailableUsers = [];
				}

			}

			// Temp - loading from json libDB - should be handled by DB itself
			await LoadModulePresets();
		}
	}

	/// <summary>
	/// Overwrites the whole file each time; callers must have set AvailableUsers, and CurrentUser
	/// if favourites and CNC state should be kept.
	/// </summary>
	public async Task SaveUsersAsync()
	{
		if (!Directory.Exists(_userSettingsFolderPath))
		{
			// The folder is created even when the early return below then skips writing.
			Directory.CreateDirectory(_userSettingsFolderPath);
		}

		// Prevent saving an empty global list file...
		if (AvailableUsers == null || AvailableUsers.Count == 0)
		{
			return;
		}
		// These three run before serialising so the file holds the services' current state;
		// favourites and CNC state go only into CurrentUser, while presets are saved for every
		// user.
		SaveFavouriteDeviceList();
		SaveCncSettings();
		await SaveModulePresets();							  
		var userFile = new UserSettingsFile
		{
			Version = _currentSettingsVersion,
			Users = AvailableUsers
		};

		await File.WriteAllTextAsync(_userSettingsFullPath, JsonConvert.SerializeObject(userFile, _options));
	}

	/// <summary>
	/// Rebuilds the current user's module options from scratch, then saves; with no current user it
	/// still saves the existing list.
	/// </summary>
	public async Task ClearUserModuleSettings()
	{
		if (CurrentUser != null)
			CreateUserConfiguredModuleOptions(CurrentUser, true);
		await SaveUsersAsync();
	}
	/// <summary>
	/// Matches by Module Guid and returns the first hit or null; a null module matches a setting
	/// whose Module is also null.
	/// </summary>
	public static UserConfiguredAesthetixModule? GetUserConfigAesthetixModuleByModule(User user, AesthetixModule module)
	{
		return user.UserAesthetixModuleSettings
			.FirstOrDefault(m => m.Module?.Guid == module?.Guid);
	}

	public static UserConfiguredTamsModule? GetUserConfigTamsModuleByModule(User user, TamsModule module)
	{
		return user.UserTamsModuleSettings
			.FirstOrDefault(m => m.Module?.Guid == module?.Guid);
	}

	/// <summary>
	/// With overwrite false, existing settings are merged with the available modules; with true,
	/// both lists are emptied first so every module gets a fresh default entry.
	/// </summary>
	public static void CreateUserConfiguredModuleOptions(User user, bool overwrite)
	{
		if (overwrite)
		{
			user.UserAesthetixModuleSettings.Clear();
			user.UserTamsModuleSettings.Clear();
		}

		foreach (var module in _aesthetixModuleService.AvailableModules)
		{
			// Else see if exists already
			var found = false;
			// Only the first setting with this ModuleId is reconciled, because of the break below.
			foreach (var userConfigModule in user.UserAesthetixModuleSettings.Where(userConfigModule => userConfigModule.ModuleId == module.Guid))
			{
				found = true;
				// Columns are compared by MappingName. Example: available A,B,C and visible A,C,X
				// gives add B and remove X, ending with A,B,C.
				var colsToAdd = module.AvailableColumns.Where(p => userConfigModule.VisibleColumns.All(l => p.MappingName != l.MappingName)).ToList();
				var colsToRemove = userConfigModule.VisibleColumns.Where(p => module.AvailableColumns.All(l => p.MappingName != l.MappingName)).ToList();

				// Insert all columns that need to be added at the correct locations.
				foreach (var column in colsToAdd)
					InsertMissingColumn(userConfigModule.VisibleColumns, module.AvailableColumns, column);
				// Remove any outdated columns.
				for (var i = 0; i < colsToRemove.Count; i++)
					userConfigModule.VisibleColumns.Remove(colsToRemove[i]);
				// After reconciliation the visible count can only exceed the available count
				// through repeated MappingNames, so duplicates are dropped, keeping the first of
				// each.
				if (userConfigModule.VisibleColumns.Count > module.AvailableColumns.Count)
				{
					RLog.Warning("Duplicate Visible columns have been detected please check all user saving for the memory problem.");
					userConfigModule.VisibleColumns = [.. userConfigModule.VisibleColumns.DistinctBy(c => c.MappingName).ToList()];
				}

				// Any previous choice of active metrics is discarded: every available metric
				// becomes active on each call.
				userConfigModule.ActiveMetricIds = new ObservableCollection<AesthetixMetricIds>();
				foreach (var metricId in module.AvailableMetricIds)
					userConfigModule.ActiveMetricIds.Add(metricId);

				break;
			}

			// Else create a new class for it if not found.
			if (!found)
			{
				// New settings start with every available metric active.
				UserConfiguredAesthetixModule userConfigModule = new(module.Guid)
				{
					ActiveMetricIds = []
				};
				foreach (var metricId in module.AvailableMetricIds)
					userConfigModule.ActiveMetricIds.Add(metricId);
				user.UserAesthetixModuleSettings.Add(userConfigModule);
			}
		}

		foreach (var module in _tamsModuleService.AvailableModules)
		{
			// Else see if exists already
			var found = false;
			// Unlike the Aesthetix loop, an existing Tams setting keeps its ActiveAlgorithmIds;
			// only its columns are reconciled.
			foreach (var userConfigModule in user.UserTamsModuleSettings.Where(userConfigModule => userConfigModule.ModuleId == module.Guid))
			{
				found = true;
				var colsToAdd = module.AvailableColumns.Where(p => userConfigModule.VisibleColumns.All(l => p.MappingName != l.MappingName)).ToList();
				var colsToRemove = userConfigModule.VisibleColumns.Where(p => module.AvailableColumns.All(l => p.MappingName != l.MappingName)).ToList();

				// Insert all columns that need to be added at the correct locations.
				foreach (var column in colsToAdd)
					InsertMissingColumn(userConfigModule.VisibleColumns, module.AvailableColumns, column);
				// Remove any outdated columns.
				for (var i = 0; i < colsToRemove.Count; i++)
					userConfigModule.VisibleColumns.Remove(colsToRemove[i]);
				if (userConfigModule.VisibleColumns.Count > module.AvailableColumns.Count)
				{
					RLog.Warning("Duplicate Visible columns have been detected please check all user saving for the memory problem.");
					userConfigModule.VisibleColumns = [.. userConfigModule.VisibleColumns.DistinctBy(c => c.MappingName).ToList()];
				}

				break;
			}

			// Else create a new class for it if not found.
			if (!found)
			{
				TamsModule tamsModule = module;
				// New Tams settings start with every available algorithm active.
				UserConfiguredTamsModule userConfigModule = new(module.Guid)
				{
					ActiveAlgorithmIds = new ObservableCollection<TamsAlgorithmIds>(),
				};
				foreach (var algorithmId in tamsModule.AvailableAlgorithmIds)
					userConfigModule.ActiveAlgorithmIds.Add(algorithmId);

				user.UserTamsModuleSettings.Add(userConfigModule);
			}
		}
	}

	/// <summary>
	/// Non-draggable columns go to their index in the available list, clamped to the end of the
	/// visible list.
	/// </summary>
	private static void InsertMissingColumn(Columns visibleColumns, Columns availableColumns, GridColumn column)
	{
		if (!column.AllowDragging)
		{
			// Example: a column at available index 5 with only 3 visible columns is inserted at 3,
			// which appends it.
			var insertIndex = Math.Min(availableColumns.IndexOf(column), visibleColumns.Count);
			visibleColumns.Insert(insertIndex, column);
		}
		else
			// Assumes there is atleast 1 column that cannot be moved.
			visibleColumns.Insert(visibleColumns.IndexOf(visibleColumns.Last()) - 1, column);
	}

	/// <summary>
	/// Delegates to each setting's UpdateColumnLinks for both module kinds, in list order.
	/// </summary>
	public static void UpdateUserConfiguredModuleOptions(User user)
	{
		foreach (var userConfigModule in user.UserAesthetixModuleSettings)
		{
			userConfigModule.UpdateColumnLinks();
		}

		foreach (var userConfigModule in user.UserTamsModuleSettings)
			userConfigModule.UpdateColumnLinks();
	}

	// Favourite setting saving
	private void SaveFavouriteDeviceList()
	{
		// Get the reference to the current user instance.
		var user = CurrentUser;
		// Favourites are stored only on the current user; with none, nothing is copied.
		if (user == null)
		{
			return;
		}

		// Get the current list from the DeviceService.
		var currentFavourites = DeviceService.Instance.FavouriteDeviceList;

		// Map the DeviceBase objects to the FavouriteDeviceInfo model and assign it.
		user.UserFavourites = currentFavourites.Select(d => new FavouriteDeviceInfo
		{
			SerialNumber = d.SerialNumber ?? "Unknown",
			DeviceType = d.Type ?? DeviceType.Unknown,
			LastUsed = d.LastUsed
		}).ToList();
	}

	/// <summary>
	/// Clears the service's favourites first, so with no current user or no stored list the service
	/// ends up empty.
	/// </summary>
	public void LoadFavouriteDeviceList()
	{
		// Use '?' to safely access the list to prevent a warning
		var storedFavourites = CurrentUser?.UserFavourites;

		DeviceService.Instance.FavouriteDeviceList.Clear();		

		if (storedFavourites != null)
		{
			// Iterate over storedFavourites, ordered by LastUsed date, to reconstruct the favourites ObservableCollection
			foreach (var fav in storedFavourites.OrderBy(d => d.LastUsed))
			{
				// Rebuilds devices oldest-used first; a favourite whose type is Unknown or
				// otherwise unmatched yields null and is skipped.
				DeviceBase? deviceInstance = fav.DeviceType switch
				{
					DeviceType.Aesthetix => new AesthetixDevice()
					{
						SerialNumber = fav.SerialNumber,
						LastUsed = fav.LastUsed,
					},
					DeviceType.Tams => new TamsDeviceAdaptor()
					{
						SerialNumber = fav.SerialNumber,
						LastUsed = fav.LastUsed,
					},
					DeviceType.IdMini => new IdDeviceAdaptor(DeviceType.IdMini)
					{
						SerialNumber = fav.SerialNumber,
						LastUsed = fav.LastUsed,
					},
					DeviceType.IdInline => new IdDeviceAdaptor(DeviceType.IdInline)
					{
						SerialNumber = fav.SerialNumber,
						LastUsed = fav.LastUsed,
					},
					_ => null
				};

				if (deviceInstance != null)
				{
					DeviceService.Instance.FavouriteDeviceList.Add(deviceInstance);
				}
			}
		}
	}


	// CNC settings saving
	private void SaveCncSettings()
	{
		if (CurrentUser == null)
			return;
		// Profiles are copied into a new list, or an empty one when the service has none.
		CurrentUser.CNCUserSettings.Profiles = CNCService.Instance.Profiles?.ToList() ?? [];
		CurrentUser.CNCUserSettings.SelectedBed = CNCService.Instance.SelectedBed;
		CurrentUser.CNCUserSettings.SelectedProfile = CNCService.Instance.SelectedProfile;

		// Offsets are written only when the service has a value, so a null offset keeps the
		// previously stored one.
		if (CNCService.Instance.OffsetX.HasValue)
			CurrentUser.CNCUserSettings.OffsetX = CNCService.Instance.OffsetX.Value;

		if (CNCService.Instance.OffsetY.HasValue)
			CurrentUser.CNCUserSettings.OffsetY = CNCService.Instance.OffsetY.Value;
	}

	public void LoadCncSettings()
	{
		if (CurrentUser == null)
			return;

		// Stored profiles replace the service's collection only when present; the selections and
		// offsets are assigned unconditionally.
		if (CurrentUser.CNCUserSettings.Profiles != null)
			CNCService.Instance.Profiles = new ObservableCollection<JobProfiles2D>(CurrentUser.CNCUserSettings.Profiles);
		CNCService.Instance.SelectedBed = CurrentUser.CNCUserSettings.SelectedBed;
		CNCService.Instance.SelectedProfile = CurrentUser.CNCUserSettings.SelectedProfile;
		CNCService.Instance.OffsetX = CurrentUser.CNCUserSettings.OffsetX;
		CNCService.Instance.OffsetY = CurrentUser.CNCUserSettings.OffsetY;
	}

	/// <summary>
	/// Runs sequentially for every user, and covers only Aesthetix module settings; Tams settings
	/// have no presets here.
	/// </summary>
	public async Task SaveModulePresets()
	{
		if (AvailableUsers == null)
			return;
		foreach (var user in AvailableUsers)
		{
			foreach (var userConfigModule in user.UserAesthetixModuleSettings)
			{
				await userConfigModule.SaveModuleParameterPresets(user.Id);
			}
		}
	}

	public async Task LoadModulePresets()
	{
		if (AvailableUsers == null)
			return;
		foreach (var user in AvailableUsers)
		{
			foreach (var module in user.UserAesthetixModuleSettings)
			{
				// Fetches stored presets first so the ensure step can compare against them.
				await module.GetModuleParameterPresets(user.Id);
				await EnsureModulePresets(user, module);
			}
		}
	}

	/// <summary>
	/// Skips settings whose Module cannot be resolved. Otherwise it brings locked presets in line
	/// with the generated set, adds missing ones and saves all presets.
	/// </summary>
	private async Task EnsureModulePresets(User user, UserConfiguredAesthetixModule userConfigModule)
	{
		if (userConfigModule.Module is not { } module)
			return;

		// Every module gets a locked "Default"; the BoringThickness module also gets two marker
		// presets that differ only in Inverted.
		var generatedLockedPresets = new List<AesthetixParameterPreset>
		{
			// Default preset for module
			new()
			{
				Version = 1,
				IsLocked = true,
				Name = "Default",
				Description = "Default preset for " + module.Name,
				Parameters = new MeasurementParametersJsonData()
			}
		};

		// Add additional presets if needed, e.g. can check module.Guid and have # of Virtual Presets predefined here.
		if (module.Guid == _aesthetixModuleService.GetModule(AesthetixModuleNames.BoringThickness).Guid)
		{
			generatedLockedPresets.Add(new AesthetixParameterPreset
			{
				Version = 1,
				IsLocked = true,
				Name = "Black Marker 5.7",
				Description = "This preset is for the use of a black marker pen, on light paint samples",
				Parameters = new MeasurementParametersJsonData
				{
					BoringThicknessParameters = new BoringThicknessParameters
					{
						DrillAngle = 5.7f,
						Inverted = false
					}
				}
			});

			generatedLockedPresets.Add(new AesthetixParameterPreset
			{
				Version = 1,
				IsLocked = true,
				Name = "White Marker 5.7",
				Description = "This preset is for the use of a white marker pen, on dark paint samples",
				Parameters = new MeasurementParametersJsonData
				{
					BoringThicknessParameters = new BoringThicknessParameters
					{
						DrillAngle = 5.7f,
						Inverted = true
					}
				}
			});
		}

		userConfigModule.ParameterPresets ??= [];

		var lockedNames = new HashSet<string>(generatedLockedPresets.Select(p => p.Name));
		// Collected before any removal: locked presets whose names are no longer generated. These
		// names never overlap the outdated set below, so nothing is removed twice.
		var obsoletePresets = userConfigModule.ParameterPresets.Where(p => p.IsLocked && !lockedNames.Contains(p.Name)).ToList();

		foreach (var genPreset in generatedLockedPresets)
		{
			// Example: a stored locked "Default" at version 0 is removed here and in storage, then
			// re-added at version 1 further down.
			var outdatedPresets = userConfigModule.ParameterPresets
			.Where(p => p.IsLocked && p.Name == genPreset.Name && p.Version < genPreset.Version)
			.ToList();

			foreach (var outdated in outdatedPresets)
			{
				userConfigModule.ParameterPresets.Remove(outdated);
				await _parameterService.DeleteParameterPresetAsync(user.Id, userConfigModule.ModuleId, outdated.Name);
			}
		}

		foreach (var preset in obsoletePresets)
		{
			userConfigModule.ParameterPresets.Remove(preset);
			await _parameterService.DeleteParameterPresetAsync(user.Id, userConfigModule.ModuleId, preset.Name);
		}

		foreach (var genPreset in generatedLockedPresets)
		{
			// Matching is by name only, so a locked preset at an equal or newer version stays as
			// it is.
			var alreadyHasLatest = userConfigModule.ParameterPresets
				.Any(p => p.IsLocked && p.Name == genPreset.Name);

			if (!alreadyHasLatest)
			{
				userConfigModule.ParameterPresets.Add(genPreset);
			}
		}

		// All presets, including unlocked user presets, are written back on each load.
		foreach (var preset in userConfigModule.ParameterPresets)
		{
			// Need to save these presets to libDb
			AesthetixParameterPresetDto presetNoGuid = new()
			{
				Name = preset.Name,
				Version = preset.Version,
				Description = preset.Description,
				IsLocked = preset.IsLocked,
				ParametersJson = JsonConvert.SerializeObject(preset.Parameters), // important!
			};

			await _parameterService.SaveParameterPresetAsync(user.Id, userConfigModule.ModuleId, presetNoGuid);
		}

	}
	#endregion Public Functions

}
