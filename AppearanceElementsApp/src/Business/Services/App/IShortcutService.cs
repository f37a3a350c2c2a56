/*
 * Exposes a single Initialize call for setting up shortcuts.
 */
namespace AppearanceElementsApp.Business.Services.App;

public interface IShortcutService
{
    void Initialize();
}
