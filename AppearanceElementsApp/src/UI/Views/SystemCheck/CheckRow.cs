/*
 * A row for one system check, shown in a list. Its run identifier and localized name are read from
 * the wrapped check result, and its status and details are generated observable properties that
 * the row keeps itself.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;

using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.UI.Views.HomeMenu;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.SystemCheck;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace AppearanceElementsApp.UI.Views.SystemCheck;

public partial class CheckRow : ObservableObject
{
    public required SystemCheckResult CheckResult
    {
        get;
        set;
    }

    public int RunIdentifier
    {
        get { return CheckResult.RunIdentifier; }
    }

    [ObservableProperty] private SystemCheckStatus status;
    [ObservableProperty] private string? details;

    public string LocalizedName
    {
        // The null-forgiving operator passes a null name through unchanged. The setter writes into
        // the shared check object, not into the row.
        get => CheckResult.Check.LocalizedName!;
        set => CheckResult.Check.LocalizedName = value;
    }
}
