using AppearanceElementsApp.Base.Aspects;
using CommunityToolkit.Mvvm.Input;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.ModuleAdaptingTableControl;

public partial class ModuleAdaptingTableControlViewModel
{
    #region Commands

    /// <summary>
    /// Moves the rows dropped onto another row (or group) of the table into that row's batch.
    /// </summary>
    /// <param name="parameters">The grid's drop event arguments and the grid itself.</param>
    [RelayCommand]
    [LogCommand]
    private Task RowDragDrop(object[] parameters) => OnDropGridRow(parameters.ToList());

    #endregion
}
