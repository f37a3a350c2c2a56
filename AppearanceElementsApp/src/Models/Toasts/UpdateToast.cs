/*
 * A toast that carries an update action: the generated OpenUpdate command, and a click on the
 * toast, run the action and then dismiss the toast.
 */
using System;
using AppearanceElementsApp.Base.Aspects;
using CommunityToolkit.Mvvm.Input;

namespace AppearanceElementsApp.Models.Toasts;

public partial class UpdateToast : ToastBase
{
    private Action _runUpdateAction;

    public UpdateToast(string headerKey, string descriptionKey, Action runUpdateAction) : base(headerKey, descriptionKey)
    {
        this._runUpdateAction = runUpdateAction;
    }

    [RelayCommand]
    [LogCommand]
    private void OpenUpdate()
    {
        // If the action throws, Dismiss is never reached and the toast stays.
        _runUpdateAction.Invoke();
        Dismiss();
    }

    /// <summary>A click on the toast opens the update.</summary>
    protected override void OnClicked() => OpenUpdate();
}
