/*
 * Row wrapping a system check result: run identifier and name are read from it, while status and
 * details are separate observable fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace AppearanceElementsApp.Models;

public partial class CheckRow : ObservableObject
{
    public int RunIdentifier => CheckResult.RunIdentifier;
    [ObservableProperty] private SystemCheckStatus _status;
    [ObservableProperty] private string? _details;

    public string LocalizedName
    {
        get => CheckResult.Check.LocalizedName;
        // Setting writes into the wrapped check.
        set => CheckResult.Check.LocalizedName = value;
    }

    public required SystemCheckResult CheckResult { get; set; }
}
