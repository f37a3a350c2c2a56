using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Settings;
using AppearanceElementsApp.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Syncfusion.UI.Xaml.Grid;
using System.Collections.ObjectModel;
using System.Linq;

namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Represents a user-configured Aesthetix module, encapsulating user-specific settings and preferences for an Aesthetix
/// instrument.
/// </summary>
/// <remarks>This class is intended to be constructed with a valid module identifier, which is used to retrieve
/// the associated module and initialize the available columns for the module. The module is loaded only if a valid <see
/// cref="ModuleId"/> is provided.</remarks>
public partial class UserConfiguredAesthetixModule : ObservableObject
{
    /// <summary>
    /// The current version of the user-configured Aesthetix module.
    /// </summary>
    private const int _currentVersion = 1;

    /// <summary>
    /// The unique identifier for the module.
    /// </summary>
    [ObservableProperty]
    private Guid _moduleId;

    /// <summary>
    /// The module.
    /// </summary>
    [ObservableProperty]
    [property: JsonIgnore]
    private AesthetixModule _module;

    /// <summary>
    /// Active metrics Ids.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<AesthetixMetricIds> _activeMetricIds = [];

    /// <summary>
    /// The column links for the module, defining the mapping between module columns and user-defined columns.
    /// </summary>
    [ObservableProperty]
    private List<ColumnLink> _columnLinks = [];

    /// <summary>
    /// The visible columns for the module, containing a subset of the module columns based on user preferences.
    /// </summary>
    [ObservableProperty]
    [property: JsonIgnore]
    private Columns _visibleColumns = [];

    /// <summary>
    /// The parameter presets for the module, allowing users to save and reuse measurement parameter configurations.
    /// </summary>
    [ObservableProperty]
    [property: JsonIgnore]
    private List<AesthetixParameterPreset> _parameterPresets = [];

    /// <summary>
    /// The module service instance.
    /// </summary>
    private readonly IAesthetixModuleService _moduleService = Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<IAesthetixModuleService>();
    /// <summary>
    /// Field initializers run before either constructor body, so both services are already resolved
    /// when GetModuleById is called.
    /// </summary>
    private readonly IAesthetixParameterService _parameterService = Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<IAesthetixParameterService>();

    /// <summary>
    /// Initializes a new instance of the <see cref="UserConfiguredAesthetixModule"/> class with the specified module
    /// identifier.
    /// </summary>
    /// <param name="moduleId">The unique identifier for the module. Must be a valid <see cref="Guid"/>.</param>
    public UserConfiguredAesthetixModule(Guid moduleId)
    {
        // Set module id.
        ModuleId = moduleId;

        // Load the module.
        Module = _moduleService.GetModuleById(moduleId);

        // If module wasn't successfully loaded, return.
        if (Module == null)
        {
            // If the module is missing, ColumnLinks and VisibleColumns both stay empty.
            return;
        }

        // Setup column links.
        GetDefaultColumnLinks(Module);

        // Setup visible columns based on the column links.
        GetVisibleColumnsFromColumnLinks(Module, ColumnLinks);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UserConfiguredAesthetixModule"/> class with the specified module id and column links.
    /// </summary>
    /// <param name="moduleId">The unique identifier for the module. Must be a valid <see cref="Guid"/>.</param>
    /// <param name="columnLinks">A list of column links that define the mapping between module columns and user-defined columns.</param>
    [JsonConstructor]
    public UserConfiguredAesthetixModule(Guid moduleId, List<ColumnLink> columnLinks)
    {
        // Set module id.
        ModuleId = moduleId;

        // Set column links.
        _columnLinks = columnLinks;

        // Load the module.
        Module = _moduleService.GetModuleById(moduleId);

        // If module wasn't successfully loaded, return.
        if (Module == null)
        {
            // If the module is missing, the deserialized links are left untouched and
            // VisibleColumns stays empty.
            return;
        }

        // Setup default column links if none were provided (for first-time initialization).
        if (ColumnLinks.Count == 0)
        {
            // Only an empty list triggers defaults. A non-empty list is kept as stored, even if
            // the module has gained columns since it was saved.
            GetDefaultColumnLinks(Module);
        }

        // Setup visible columns based on the column links.
        GetVisibleColumnsFromColumnLinks(Module, ColumnLinks);
    }

    /// <summary>
    /// Populates the <see cref="VisibleColumns"/> collection with columns from the specified module based on a set of
    /// column links, applying visibility settings according to the corresponding column link.
    /// </summary>
    private void GetVisibleColumnsFromColumnLinks(AesthetixModule module, List<ColumnLink> columnLinks)
    {
        // Iterate over columns and check for matches in column links.
        foreach (var columnLink in columnLinks.ToList())
        {
            // Find the grid column in the available columns that matches the mapping name of the current column link.
            GridColumn? columnMatch = module.AvailableColumns.FirstOrDefault(c => c.MappingName == columnLink.MappingName);

            // If real grid column that matches the mapping name of the current column did not match, remvoe column link as it is no longer valid.
            if(columnMatch == null)
            {
                // This removes the link from the caller's list, which is normally ColumnLinks
                // itself. That is why the loop walks a ToList() copy: removing from the list being
                // enumerated would throw InvalidOperationException. Stale links are dropped so a
                // later save does not persist them.
                columnLinks.Remove(columnLink);
                continue;
            }

            // Apply the column link's visibility to the column and add it to the visible columns collection.
            columnMatch.IsHidden = columnLink.IsHidden;
            // columnMatch is the module's own GridColumn instance, so setting IsHidden changes the
            // module's column as well. VisibleColumns follows link order, and any module column
            // without a link is never added.
            VisibleColumns.Add(columnMatch);
        }
    }

    /// <summary>
    /// Creates default column links from the available columns of the specified module, replacing any existing
    /// column links.
    /// </summary>
    /// <param name="module">The <see cref="AesthetixModule"/> instance whose available columns are used. Cannot be
    /// null.</param>
    private void GetDefaultColumnLinks(AesthetixModule module)
    {
        // Clear existing column links.
        ColumnLinks.Clear();

        // Create default column links based on the available columns from the module.
        foreach (var column in module.AvailableColumns)
        {
            // Each link captures the column's IsHidden value as it is at this moment.
            ColumnLinks.Add(new ColumnLink(column.MappingName, column.IsHidden));
        }
    }

    /// <summary>
    /// Updates the collection of column links to reflect the current set of visible columns.
    /// </summary>
    /// <remarks>This method clears any existing column links and repopulates them based on the columns
    /// currently marked as visible. Use this method when the visibility settings of columns have changed and you need
    /// to synchronize the column links accordingly.</remarks>
    public void UpdateColumnLinks()
    {
        // Clear existing column links.
        ColumnLinks.Clear();

        // Create updated column links based on the current visible columns.
        foreach (var column in VisibleColumns)
        {
            // Hidden columns are in VisibleColumns too, so their links are rebuilt with IsHidden
            // set. The new link order matches the VisibleColumns order.
            ColumnLinks.Add(new ColumnLink(column.MappingName, column.IsHidden));
        }
    }

    /// <summary>
    /// Loads this user's presets for ModuleId and migrates any stored below _currentVersion.
    /// Afterwards ParameterPresets is replaced with the result.
    /// </summary>
    public async Task GetModuleParameterPresets(Guid userId)
    {
        // Get parameter presets from the database for the current user.
        var parameterPresetsDto = await _parameterService.GetParameterPresetsAsync(userId, ModuleId);

        // Translate each parameter preset DTO into its corresponding model representation.
        List<AesthetixParameterPreset> parameterPresets = [];
        foreach (var storedPresetDto in parameterPresetsDto)
        {
            // A foreach variable cannot be reassigned, so a copy is used to let the migrated DTO
            // replace it.
            var presetDto = storedPresetDto;

            # region Versioning

                // Undergo any necessary version migration before deserializing the data to ensure compatibility with the current model version.
                if (presetDto.Version < _currentVersion)
                {
                    // Migrate the preset data to the current version before further processing.
                    var migratedDto = MigratePresetDto(presetDto);

                    // Save the migrated DTO back to the database to update its version and persist the migration.
                    await _parameterService.SaveParameterPresetAsync(userId, ModuleId, migratedDto);

                    // Update the reference to use the migrated DTO for subsequent deserialization.
                    presetDto = migratedDto;
                }

            #endregion

                // Deserialize the JSON parameters into a MeasurementParametersJsonData object.
                var parameters = JsonConvert.DeserializeObject<MeasurementParametersJsonData>(presetDto.ParametersJson)!;

            // Create the model and add to the list.
            var aesthetixParameterPreset = new AesthetixParameterPreset
            {
                Version = presetDto.Version,
                Name = presetDto.Name,
                Description = presetDto.Description,
                IsLocked = presetDto.IsLocked,
                Parameters = parameters
            };
            parameterPresets.Add(aesthetixParameterPreset);
        }

        // The list is assigned once, so property change is raised a single time. If any await
        // throws, the earlier presets stay in place.
        ParameterPresets = parameterPresets;
    }

    /// <summary>
    /// Returns without calling the service when there are no presets. Otherwise each preset is
    /// written with the Version the model holds, and this method issues save calls only.
    /// </summary>
    public async Task SaveModuleParameterPresets(Guid userId)
    {
        // If there are no parameter presets, there is nothing to save.
        if (ParameterPresets == null || ParameterPresets.Count == 0) return;

        // Save each parameter preset to the database, updating existing presets or creating new ones as necessary.
        foreach (var parameterPreset in ParameterPresets)
        {
            var parameterPresetDto = new AesthetixParameterPresetDto
            {
                Version = parameterPreset.Version,
                Name = parameterPreset.Name,
                Description = parameterPreset.Description,
                IsLocked = parameterPreset.IsLocked,
                ParametersJson = JsonConvert.SerializeObject(parameterPreset.Parameters)
            };

            // Saves run one at a time, so if one fails, the presets after it are not saved.
            await _parameterService.SaveParameterPresetAsync(userId, ModuleId, parameterPresetDto);
        }
    }

    /// <summary>
    /// Migrates an existing <see cref="AesthetixParameterPresetDto"/> to the latest version by adding or modifying
    /// parameter properties as needed.
    /// </summary>
    /// <remarks>Use this method to upgrade older preset data to a version compatible with the current
    /// application. The original DTO is not modified; a new instance containing the migrated parameters is
    /// returned.</remarks>
    /// <param name="dto">The preset DTO to migrate. Must not be <c>null</c> and should contain the parameters to be migrated.</param>
    /// <returns>A new <see cref="AesthetixParameterPresetDto"/> instance with the migrated parameters applied. The original DTO
    /// is not modified.</returns>
    private AesthetixParameterPresetDto MigratePresetDto(AesthetixParameterPresetDto dto)
    {
        // This copies the DTO so the caller's instance stays unchanged. The copy still carries the
        // old Version until the steps below update it.
        AesthetixParameterPresetDto migratedDto = new()
        {
            Name = dto.Name,
            Description = dto.Description,
            IsLocked = dto.IsLocked,
            Version = dto.Version,
            ParametersJson = dto.ParametersJson,
        };

        // Version 1 -> Version 2.
        if (migratedDto.Version < 2)
        {
            // Round-tripping through the current model gives any property missing from the old
            // JSON its default value. Properties the model no longer has are dropped.
            var parameters_v1 = JsonConvert.DeserializeObject<MeasurementParametersJsonData>(migratedDto.ParametersJson);

            var migratedJson = JsonConvert.SerializeObject(parameters_v1);
            migratedDto.ParametersJson = migratedJson;
            // A DTO below version 2 leaves this step at version 2, for example version 0 becomes
            // 2.
            migratedDto.Version = 2;
        }

        return migratedDto;
    }
}
