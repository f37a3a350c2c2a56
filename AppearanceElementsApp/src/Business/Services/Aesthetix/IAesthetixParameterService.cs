/*
 * Lists, saves and deletes named parameter presets, each scoped to a user and a module, all
 * asynchronously.
 */
using AppearanceElementsApp.Models.Aesthetix;

namespace AppearanceElementsApp.Business.Services.Aesthetix;

public interface IAesthetixParameterService
{
    Task<IEnumerable<AesthetixParameterPresetDto>> GetParameterPresetsAsync(Guid userId, Guid moduleId);

    Task SaveParameterPresetAsync(Guid userId, Guid moduleId, AesthetixParameterPresetDto preset);

    Task DeleteParameterPresetAsync(Guid userId, Guid moduleId, string presetName);
}
