/*
 * Observable link tying a source identifier to a vault identifier and a vault location type, all
 * set through the constructor.
 */
using AppearanceElementsApp.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.Models;

public partial class DbLink : ObservableObject
{
    [ObservableProperty] private VaultLocationType _vaultLocationType;
    [ObservableProperty] private string _vaultId;
    [ObservableProperty] private string _sourceId;

    public DbLink(VaultLocationType vaultLocationType, string vaultId, string sourceId)
    {
        // Goes through the generated setters, so each assignment raises a change notification.
        VaultLocationType = vaultLocationType;
        VaultId = vaultId;
        SourceId = sourceId;
    }
}
